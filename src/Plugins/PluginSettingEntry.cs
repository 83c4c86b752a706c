using System;

namespace CyriNo.Imadoko.Plugins
{
	/// <summary>
	/// プラグインで使うための設定
	/// </summary>
	public class PluginSettingEntry
	{
		/// <summary>
		/// Key and Value are written as XML attributes, so renaming either property renames the
		/// attribute in saved settings.
		/// </summary>
		private string m_key;
		private string m_value;

		/// <summary>
		/// キー
		/// </summary>
		[System.Xml.Serialization.XmlAttribute()]
		public string Key
		{
			get { return m_key; }
			set { m_key = value; }
		}

		/// <summary>
		/// 値
		/// </summary>
		[System.Xml.Serialization.XmlAttribute()]
		public string Value
		{
			get { return m_value; }
			set { m_value = value; }
		}

		/// <summary>
		/// PluginSettingEntry クラスのコンストラクタ
		/// <param name="key">設定のキー</param>
		/// <param name="value">設定の値</param>
		/// </summary>
		public PluginSettingEntry(string key, string value)
		{
			m_key = key;
			m_value = value;
		}

		/// <summary>
		/// PluginSettingEntry クラスのコンストラクタ
		/// </summary>
		public PluginSettingEntry()
		{
			// Parameterless constructor used for XML deserialization; new entries default to
			// "NewKey" with an empty value.
			m_key = "NewKey";
			m_value = String.Empty;
		}
	}
}
