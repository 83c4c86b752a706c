/*
 * Holds one plugin's settings for XML serialization, where PluginType becomes an attribute and
 * each entry becomes a repeated SettingEntry element with no wrapping element.
 */
using System.Xml.Serialization;

namespace CyriNo.Imadoko.Plugins
{
	/// <summary>
	/// プラグインの設定内容を保持するクラスです。
	/// </summary>
	public class PluginSetting
	{
		private string m_pluginType;
		private PluginSettingEntry[] m_entries;

		/// <summary>
		/// このクラスの名称を取得・設定します。
		/// </summary>
		[XmlAttribute]
		public string PluginType
		{
			get{ return m_pluginType; }
			set{ m_pluginType = value; }
		}

		/// <summary>
		/// プラグイン独自の設定を取得・設定します。
		/// </summary>
		[XmlElement( ElementName = "SettingEntry" )]
		public PluginSettingEntry[] Entries
		{
			get{ return m_entries; }
			set{ m_entries = value; }
		}


	}
}
