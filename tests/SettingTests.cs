/*
 * Tests that settings survive a save followed by a fresh load, and that a missing file gives the
 * defaults.
 */
using System.IO;
using Xunit;

using CyriNo.Imadoko;
using CyriNo.Imadoko.Plugins;

namespace CyriNo.Imadoko.Tests
{
	public class SettingTests
	{
		[Fact]
		public void SavedSettingIsLoadedBackByFreshSetting()
		{
			string path = Path.GetTempFileName();
			Setting.Initialize( path );
			SettingData data = Setting.Instance.SettingData;
			data.ActivePlugin = "SomePlugin";
			data.DefaultComment = "いまここ";
			data.OnlyLocation = true;
			data.SaveDirectory = "/tmp/photos";
			PluginSetting ps = new PluginSetting();
			ps.PluginType = "SomePlugin";
			ps.Entries = new PluginSettingEntry[] { new PluginSettingEntry( "Url", "http://localhost/" ) };
			data.PluginSettingDictionary.Add( ps.PluginType, ps );
			Setting.Instance.Save();

			// Initialize makes a new instance with default data, so the values below can only have
			// come from the file.
			Setting.Initialize( path );
			Setting.Instance.Load();
			SettingData loaded = Setting.Instance.SettingData;
			Assert.Equal( "SomePlugin", loaded.ActivePlugin );
			Assert.Equal( "いまここ", loaded.DefaultComment );
			Assert.True( loaded.OnlyLocation );
			Assert.Equal( "/tmp/photos", loaded.SaveDirectory );
			// The plugin setting comes back under its PluginType key, rebuilt from the serialized
			// array.
			PluginSettingEntry entry = Assert.Single( loaded.PluginSettingDictionary["SomePlugin"].Entries );
			Assert.Equal( "Url", entry.Key );
			Assert.Equal( "http://localhost/", entry.Value );
		}

		[Fact]
		public void MissingFileGivesDefaults()
		{
			// A random name in the temp folder does not exist, so Load keeps the defaults.
			string path = Path.Combine( Path.GetTempPath(), Path.GetRandomFileName() );
			Setting.Initialize( path );
			Setting.Instance.Load();
			SettingData data = Setting.Instance.SettingData;
			Assert.Equal( string.Empty, data.ActivePlugin );
			Assert.Equal( string.Empty, data.DefaultComment );
			Assert.False( data.OnlyLocation );
			// The default save folder is the images folder under the application path.
			Assert.Equal( Path.Combine( ImadokoUtility.ApplicationPath, "images" ), data.SaveDirectory );
			Assert.Empty( data.PluginSettingDictionary );
		}
	}
}
