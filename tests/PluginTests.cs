/*
 * Tests the plugin layer: PluginManager's lookup of HttpUploadPlugin, posting to an upload server
 * and to a port with no server, and the settings form committing what is typed into it.
 */
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Xunit;

using CyriNo.Imadoko;
using CyriNo.Imadoko.Plugins;

namespace CyriNo.Imadoko.Tests
{
	public class PluginTests
	{
		private static PluginManager CreateManager()
		{
			// A new random path has no file, so Load keeps the defaults and each test starts free
			// of settings left by another test.
			Setting.Initialize( Path.Combine( Path.GetTempPath(), Path.GetRandomFileName() ) );
			Setting.Instance.Load();
			return new PluginManager();
		}

		[Fact]
		public void PluginManagerFindsTheShippedPluginAndGivesTheActiveOne()
		{
			PluginManager manager = CreateManager();
			PluginBase plugin = manager.PluginInstances["HttpUploadPlugin"];
			Assert.Equal( "HTTPアップロード", plugin.Name );
			Assert.Equal( "1.0", plugin.Version );

			Setting.Instance.SettingData.ActivePlugin = "HttpUploadPlugin";
			// The active plugin is looked up from ActivePlugin on each call: a known type gives
			// the same instance, and an unknown type gives null.
			Assert.Same( plugin, manager.GetActivePluginInstance() );
			Setting.Instance.SettingData.ActivePlugin = "OtherPlugin";
			Assert.Null( manager.GetActivePluginInstance() );
		}

		[Fact]
		public void PostsReachTheServerAndItsPageIsReturned()
		{
			string folder = Path.Combine( Path.GetTempPath(), Path.GetRandomFileName() );
			string url;
			Process server = StandIns.StartUploadServer( folder, out url );
			try
			{
				PluginBase plugin = CreateManager().PluginInstances["HttpUploadPlugin"];
				plugin.Setting = new PluginSettingEntry[] { new PluginSettingEntry( "Url", url ) };
				string photo = Path.Combine( Path.GetTempPath(), "photo.jpg" );
				// Nine bytes, so the server must report 9 バイト and store them unchanged.
				byte[] bytes = { 0xff, 0xd8, 0, 13, 10, 45, 45, 0xff, 0xd9 };
				File.WriteAllBytes( photo, bytes );

				UploadResult result = plugin.PostPicture( photo, "東京駅なう", StandIns.Latitude, StandIns.Longitude, new bool[0] );
				Assert.True( result.Successed );
				Assert.Contains( "<dt>comment</dt><dd>東京駅なう</dd>", result.HtmlPage );
				// The server lists each posted field by name, so these lines fix which fields
				// PostPicture sends and their format for the test coordinates.
				Assert.Contains( "<dt>latitude</dt><dd>N35:41:23</dd>", result.HtmlPage );
				Assert.Contains( "<dt>longitude</dt><dd>E139:45:12</dd>", result.HtmlPage );
				Assert.Contains( "<dt>pos</dt><dd>N35.41.23.00E139.45.12.00</dd>", result.HtmlPage );
				Assert.Contains( "<dt>file</dt><dd>photo.jpg (9 バイト)</dd>", result.HtmlPage );
				Assert.Equal( bytes, File.ReadAllBytes( Path.Combine( folder, "photo.jpg" ) ) );

				result = plugin.PostLocation( StandIns.Latitude, StandIns.Longitude );
				Assert.True( result.Successed );
				Assert.Contains( "<dt>pos</dt><dd>N35.41.23.00E139.45.12.00</dd>", result.HtmlPage );
				// A location post carries no comment field.
				Assert.DoesNotContain( "comment", result.HtmlPage );
			}
			finally
			{
				StandIns.Stop( server );
			}
		}

		[Fact]
		public void PostToNoServerIsNotSuccessed()
		{
			PluginBase plugin = CreateManager().PluginInstances["HttpUploadPlugin"];
			// Nothing listens on a free port, so the post fails, but the result must still carry a
			// non-empty page.
			plugin.Setting = new PluginSettingEntry[] { new PluginSettingEntry( "Url", "http://127.0.0.1:" + StandIns.FreePort() + "/" ) };
			UploadResult result = plugin.PostLocation( StandIns.Latitude, StandIns.Longitude );
			Assert.False( result.Successed );
			Assert.NotEmpty( result.HtmlPage );
		}

		[Fact]
		public void SettingScreenCommitsThePluginPageAndTheValues()
		{
			PluginManager manager = CreateManager();
			using( SettingInputForm form = new SettingInputForm( manager ) )
			{
				form.Show();
				TextBox url = (TextBox)form.Controls.Find( "urlTextBox", true )[0];
				url.Text = "http://127.0.0.1:8080/upload";
				( (TextBox)form.Controls.Find( "defaultCommentTextBox", true )[0] ).Text = "いまここ";
				( (CheckBox)form.Controls.Find( "onlyLocationCheckBox", true )[0] ).Checked = true;
				( (TextBox)form.Controls.Find( "saveDirectoryTextBox", true )[0] ).Text = "/tmp/photos";
				// Closing the form is the only thing that commits here before the values are read
				// back.
				form.Close();
			}

			SettingData data = Setting.Instance.SettingData;
			// HttpUploadPlugin ends up active even though the test never selects it.
			Assert.Equal( "HttpUploadPlugin", data.ActivePlugin );
			Assert.Equal( "いまここ", data.DefaultComment );
			Assert.True( data.OnlyLocation );
			Assert.Equal( "/tmp/photos", data.SaveDirectory );
			// The plugin's page wrote exactly one entry, and it is the URL typed in.
			PluginSettingEntry entry = Assert.Single( manager.PluginInstances["HttpUploadPlugin"].Setting );
			Assert.Equal( "http://127.0.0.1:8080/upload", entry.Value );
		}
	}
}
