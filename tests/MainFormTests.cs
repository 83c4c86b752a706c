/*
 * Runs the main form end to end, as Main does. Each test writes settings for HttpUploadPlugin,
 * starts an upload server and a location process, and clicks 送信. It then checks the final status
 * text, the save folder and the files the server received.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Xunit;

using CyriNo.Imadoko;
using CyriNo.Imadoko.Plugins;

namespace CyriNo.Imadoko.Tests
{
	public class MainFormTests
	{
		private static readonly string DebugFile = Path.Combine( ImadokoUtility.ApplicationPath, "debug.txt" );

		static MainFormTests()
		{
			// Main と同じく debug.txt にトレースを書く
			Trace.Listeners.Add( new ImadokoTraceListener() );
			Trace.AutoFlush = true;
		}

		/// <summary>
		/// Each test instance gets its own random folders, so photos and received files from
		/// different tests do not mix.
		/// </summary>
		private string m_saveDirectory = Path.Combine( Path.GetTempPath(), Path.GetRandomFileName() );
		private string m_serverDirectory = Path.Combine( Path.GetTempPath(), Path.GetRandomFileName() );

		/// <summary>
		/// 設定を作り、Main と同じようにメインフォームを作って 送信 を押し、終わったときの状態表示を返します。
		/// </summary>
		private string Send( bool onlyLocation, string picture, string latitude )
		{
			Directory.CreateDirectory( m_saveDirectory );
			Environment.SetEnvironmentVariable( "IMADOKO_CAMERA_PICTURE", picture );
			// The temporary photo is deleted first, so the location-only test can show that no
			// photo was taken.
			File.Delete( ImadokoUtility.TemporaryPhotoFile );
			string url;
			Process server = StandIns.StartUploadServer( m_serverDirectory, out url );
			Process wsim = StandIns.StartWSim( latitude );
			try
			{
				// The settings file is never loaded, so every value comes from the assignments
				// below.
				Setting.Initialize( Path.Combine( m_saveDirectory, "ImadokoNavi.xml" ) );
				SettingData data = Setting.Instance.SettingData;
				data.ActivePlugin = "HttpUploadPlugin";
				data.DefaultComment = "東京駅なう";
				data.OnlyLocation = onlyLocation;
				data.SaveDirectory = m_saveDirectory;
				PluginSetting plugin = new PluginSetting();
				plugin.PluginType = "HttpUploadPlugin";
				plugin.Entries = new PluginSettingEntry[] { new PluginSettingEntry( "Url", url ) };
				data.PluginSettingDictionary.Add( plugin.PluginType, plugin );

				using( MainForm form = new MainForm( new PluginManager() ) )
				{
					form.Show();
					TextBox status = (TextBox)form.Controls.Find( "statusTextBox", true )[0];
					// The first menu item is 送信, because it was the first one added to the menu.
					form.Menu.MenuItems[0].PerformClick();
					// Waiting stops on success or on an error line, so both outcomes return the
					// status text for the asserts.
					StandIns.WaitFor( () => status.Text.Contains( "送信しました" ) || status.Text.Contains( "エラー" ) );
					return status.Text;
				}
			}
			finally
			{
				StandIns.Stop( wsim );
				StandIns.Stop( server );
			}
		}

		private static double[] ReadRationals( PropertyItem item )
		{
			double[] values = new double[3];
			for( int i=0; i<3; i++ )
			{
				// Each of the three rationals takes 8 bytes, a numerator then a denominator, read
				// in machine byte order; 23 over 1 gives 23.
				values[i] = (double)BitConverter.ToUInt32( item.Value, i * 8 ) / BitConverter.ToUInt32( item.Value, i * 8 + 4 );
			}
			return values;
		}

		[Fact]
		public void SendWithPhotoSavesTheExifPhotoAndPostsIt()
		{
			string status = Send( false, Path.Combine( ImadokoUtility.ApplicationPath, "camera.jpg" ), StandIns.Latitude );

			Assert.Contains( "<dt>comment</dt><dd>東京駅なう</dd>", status );
			string photo = Assert.Single( Directory.GetFiles( m_saveDirectory, "*.jpg" ) );
			Assert.Equal( File.ReadAllBytes( photo ), File.ReadAllBytes( Path.Combine( m_serverDirectory, Path.GetFileName( photo ) ) ) );
			using( Image image = Image.FromFile( photo ) )
			{
				// Items 1 to 4 must hold the hemisphere letters and the degree, minute and second
				// triples written for the test coordinates.
				Assert.Equal( (byte)'N', image.GetPropertyItem( 1 ).Value[0] );
				Assert.Equal( new double[] { 35, 41, 23 }, ReadRationals( image.GetPropertyItem( 2 ) ) );
				Assert.Equal( (byte)'E', image.GetPropertyItem( 3 ).Value[0] );
				Assert.Equal( new double[] { 139, 45, 12 }, ReadRationals( image.GetPropertyItem( 4 ) ) );
			}
			// IFD0 と、その 6 番目 (GPS IFD) と 7 番目 (Exif IFD) のエントリーが指す IFD は、エントリーの後に次の IFD の位置 0 を持つ
			byte[] bytes = File.ReadAllBytes( photo );
			const int tiff = 12;
			// Offsets count from tiff, and IFD0 is at 8. The value of entry 5 is read at 12 + 8 +
			// 2 + 5 × 12 + 8 = 90, and that of entry 6 at 102.
			foreach( int ifd in new int[] { 8, BitConverter.ToInt32( bytes, tiff + 8 + 2 + 5 * 12 + 8 ), BitConverter.ToInt32( bytes, tiff + 8 + 2 + 6 * 12 + 8 ) } )
			{
				// The next-IFD field follows the 2-byte count and 12 bytes per entry, so an IFD
				// with 7 entries has it 86 bytes after its start.
				Assert.Equal( 0, BitConverter.ToInt32( bytes, tiff + ifd + 2 + BitConverter.ToUInt16( bytes, tiff + ifd ) * 12 ) );
			}
		}

		[Fact]
		public void SendWithOnlyLocationPostsThePositionWithoutPhoto()
		{
			string status = Send( true, Path.Combine( ImadokoUtility.ApplicationPath, "camera.jpg" ), StandIns.Latitude );

			Assert.Contains( "<dt>pos</dt><dd>N35.41.23.00E139.45.12.00</dd>", status );
			Assert.DoesNotContain( "<dt>file</dt>", status );
			// No temporary photo and no saved JPEG show that the camera did not run.
			Assert.False( File.Exists( ImadokoUtility.TemporaryPhotoFile ) );
			Assert.Empty( Directory.GetFiles( m_saveDirectory, "*.jpg" ) );
		}

		[Theory]
		[InlineData( "not-a-jpeg.txt", "N35:41:23", "正しいJPEGファイルじゃないです。" )]
		[InlineData( "camera.jpg", "N35.41.23", "位置情報取得に失敗しました" )]
		public void ExifErrorIsShownAndWrittenToDebugFile( string picture, string latitude, string message )
		{
			// The text file is written for the theory row that uses it as the camera picture.
			File.WriteAllText( Path.Combine( ImadokoUtility.ApplicationPath, "not-a-jpeg.txt" ), "not a picture" );

			string status = Send( false, Path.Combine( ImadokoUtility.ApplicationPath, picture ), latitude );

			Assert.Contains( "エラー: " + message, status );
			// FileShare.ReadWrite allows the read even if the file is still open for writing
			// elsewhere.
			using( StreamReader reader = new StreamReader( new FileStream( DebugFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite ) ) )
			{
				Assert.Contains( message, reader.ReadToEnd() );
			}
		}
	}
}
