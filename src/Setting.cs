/*
 * Holds one setting object for the whole process. Initialize must run first: it replaces any
 * earlier instance with default data tied to a path. After that, Load and Save move the
 * SettingData to and from that file as XML.
 */
using System.IO;
using System.Xml.Serialization;

namespace CyriNo.Imadoko
{
	/// <summary>
	/// 設定をファイルに読み書きするクラスです。
	/// </summary>
	public class Setting
	{
		private static Setting m_instance;
		private string m_path;
		private SettingData m_settingData = new SettingData();

		/// <summary>
		/// 現在の設定を取得します。
		/// </summary>
		public static Setting Instance
		{
			get{ return m_instance; }
		}

		/// <summary>
		/// 設定の内容を取得します。
		/// </summary>
		public SettingData SettingData
		{
			get{ return m_settingData; }
		}

		/// <summary>
		/// 設定ファイルを指定して、現在の設定を作ります。
		/// </summary>
		/// <param name="path">設定ファイルのパス</param>
		public static void Initialize( string path )
		{
			m_instance = new Setting();
			m_instance.m_path = path;
		}

		/// <summary>
		/// 設定ファイルを読み込みます。ファイルがない場合は既定値のままにします。
		/// </summary>
		public void Load()
		{
			if( !File.Exists( m_path ) )
			{
				return;
			}

			using( FileStream fs = new FileStream( m_path, FileMode.Open, FileAccess.Read ) )
			{
				// A successful read replaces the whole data object, so a SettingData reference
				// taken before Load keeps the old values.
				m_settingData = new XmlSerializer( typeof( SettingData ) ).Deserialize( fs ) as SettingData;
			}
		}

		/// <summary>
		/// 設定ファイルに書き込みます。
		/// </summary>
		public void Save()
		{
			// FileMode.Create truncates an existing file, so the file holds only the latest data.
			using( FileStream fs = new FileStream( m_path, FileMode.Create ) )
			{
				new XmlSerializer( typeof( SettingData ) ).Serialize( fs, m_settingData );
			}
		}
	}
}
