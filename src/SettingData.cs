/*
 * Data that XmlSerializer writes and reads through its public properties. Plugin settings are kept
 * in a dictionary keyed by plugin type and are shown to the serializer as an array.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

using CyriNo.Imadoko.Plugins;

namespace CyriNo.Imadoko
{
	/// <summary>
	/// 設定の内容を保持するクラスです。
	/// </summary>
	public class SettingData
	{
		private string m_activePlugin = string.Empty;
		private string m_defaultComment = string.Empty;
		private bool m_onlyLocation = false;
#pragma warning disable 618
		private string m_saveDirectory = ImadokoUtility.ImageDirectory;
#pragma warning restore 618
		private Dictionary<string, PluginSetting> m_pluginSettingDictionary = new Dictionary<string, PluginSetting>();

		/// <summary>
		/// 使用するプラグインの型名を取得・設定します。
		/// </summary>
		public string ActivePlugin
		{
			get{ return m_activePlugin; }
			set{ m_activePlugin = value; }
		}

		/// <summary>
		/// デフォルトコメントを取得・設定します。
		/// </summary>
		public string DefaultComment
		{
			get{ return m_defaultComment; }
			set{ m_defaultComment = value; }
		}

		/// <summary>
		/// 位置情報のみ更新するかどうかを取得・設定します。
		/// </summary>
		public bool OnlyLocation
		{
			get{ return m_onlyLocation; }
			set{ m_onlyLocation = value; }
		}

		/// <summary>
		/// 画像の保存先を取得・設定します。
		/// </summary>
		public string SaveDirectory
		{
			get{ return m_saveDirectory; }
			set{ m_saveDirectory = value; }
		}

		/// <summary>
		/// プラグインの型名ごとの設定を取得します。
		/// </summary>
		[XmlIgnore]
		public Dictionary<string, PluginSetting> PluginSettingDictionary
		{
			get{ return m_pluginSettingDictionary; }
		}

		/// <summary>
		/// プラグインの設定をファイルに保存するための配列として取得・設定します。
		/// </summary>
		[XmlElement( ElementName = "PluginSetting" )]
		public PluginSetting[] PluginSettings
		{
			get
			{
				// Each read builds a new array in the dictionary's order, so changing that array
				// does not change the dictionary.
				return new List<PluginSetting>( m_pluginSettingDictionary.Values ).ToArray();
			}
			set
			{
				// Assigning the array replaces every entry. A null array leaves the dictionary
				// empty, and when two entries share a PluginType the later one wins.
				m_pluginSettingDictionary.Clear();
				if( value == null )
				{
					return;
				}

				foreach( PluginSetting setting in value )
				{
					m_pluginSettingDictionary[setting.PluginType] = setting;
				}
			}
		}
	}
}
