/*
 * Defines the base every plugin derives from and the attribute that carries its metadata. The
 * constructor looks up the PluginAttribute on the concrete class, and Name, Version, Author,
 * Description and AdditionalNames read from it with fallbacks. Settings live in one string
 * dictionary. Setting converts it to and from PluginSettingEntry arrays for storage, while
 * SettingList hands out the live dictionary so edits take effect directly. CreateSettingControl
 * pairs a control made by the subclass with this plugin.
 */
using System;
using System.Collections.Generic;

namespace CyriNo.Imadoko.Plugins
{
	/// <summary>
	/// プラグインの基底クラスです。
	/// すべてのプラグインはこのクラスを継承するものとします。
	/// </summary>
	public abstract class PluginBase
	{
		private PluginAttribute m_attr;
		/// <summary>
		/// Keys are unique, so each setting name appears at most once, and the Setting getter
		/// returns entries in the dictionary's enumeration order.
		/// </summary>
		private Dictionary<string, string> m_settingList = new Dictionary<string,string>();

		/// <summary>
		/// プラグインの設定情報を取得・設定します。
		/// </summary>
		public PluginSettingEntry[] Setting
		{
			get
			{
				List<PluginSettingEntry> settings = new List<PluginSettingEntry>();

				foreach( string key in m_settingList.Keys )
				{
					settings.Add( new PluginSettingEntry( key, m_settingList[key] ) );
				}

				return settings.ToArray();
			}
			set
			{
				// The old contents are cleared first, so a null value leaves no settings. A
				// duplicate key in value throws ArgumentException after the dictionary has already
				// been cleared and partly refilled.
				m_settingList.Clear();
				if( value == null )
				{
					return;
				}

				foreach( PluginSettingEntry entry in value )
				{
					m_settingList.Add( entry.Key, entry.Value );
				}
			}
		}

		/// <summary>
		/// 設定をリストにして返します。
		/// 参照渡しでリストをやり取りしないと、内容に変更を反映できないため、
		/// 内部的なプロパティを新設しました。
		/// </summary>
		protected internal Dictionary<string, string> SettingList
		{
			get
			{
				return m_settingList;
			}
		}

		/// <summary>
		/// プラグインの名称を取得します。
		/// </summary>
		public string Name
		{
			get
			{
				if( m_attr != null )
				{
					return m_attr.Name;
				}
				else
				{
					// Without an attribute the short class name is used, for example "FooPlugin"
					// rather than its namespace-qualified name.
					return this.GetType().Name;
				}
			}
		}

		/// <summary>
		/// プラグインのバージョン情報を取得します。
		/// </summary>
		public string Version
		{
			get
			{
				if( m_attr != null )
				{
					return m_attr.Version;
				}
				else
				{
					return string.Empty;
				}
			}
		}

		/// <summary>
		/// プラグインの作者情報を取得します。
		/// </summary>
		public string Author
		{
			get
			{
				if( m_attr != null )
				{
					return m_attr.Author;
				}
				else
				{
					return string.Empty;
				}
			}
		}

		/// <summary>
		/// プラグインの説明情報を取得します。
		/// </summary>
		public string Description
		{
			get
			{
				if( m_attr != null )
				{
					return m_attr.Description;
				}
				else
				{
					return string.Empty;
				}
			}
		}

		/// <summary>
		/// プラグインの追加機能の名称リストを取得します。
		/// </summary>
		public string[] AdditionalNames
		{
			get
			{
				if( m_attr != null && m_attr.AdditionalNames != null )
				{
					// Returns the attribute's own array, not a copy, so changes to the result
					// affect every later read.
					return m_attr.AdditionalNames;
				}
				else
				{
					return new string[0];
				}
			}
		}

		/// <summary>
		/// クラスのインスタンスを作ります。
		/// </summary>
		public PluginBase()
		{
			// Only attributes declared on the concrete class count, since inherit is false. If
			// none exists, indexing element 0 of the empty array throws IndexOutOfRangeException
			// and the plugin cannot be constructed.
			m_attr = this.GetType().GetCustomAttributes( typeof( PluginAttribute ), false )[0] as PluginAttribute;
		}

		/// <summary>
		/// 設定を行うページを生成して返します。
		/// </summary>
		public PluginSettingControl CreateSettingControl()
		{
			PluginSettingControl psc = CreateSettingControlInstance();
			// Binding happens before the control is returned, so callers always get a control
			// already tied to this plugin.
			psc.SetPlugin( this );
			return psc;
		}

		/// <summary>
		/// ファイルデータと位置情報を送信します。
		/// </summary>
		/// <param name="filePath">ファイルパス</param>
		/// <param name="comment">コメント情報</param>
		/// <param name="latitude">緯度</param>
		/// <param name="longitude">経度</param>
		/// <param name="additionalSwitch">追加機能の指定ビットが格納された配列（対応する追加機能数分）</param>
		/// <returns>結果が格納される構造体</returns>
		public abstract UploadResult PostPicture( string filePath, string comment, string latitude, string longitude, bool[] additionalSwitch );

		/// <summary>
		/// 位置情報を送信します。
		/// </summary>
		/// <param name="latitude">緯度</param>
		/// <param name="longitude">経度</param>
		/// <returns>結果が格納される構造体</returns>
		public abstract UploadResult PostLocation( string latitude, string longitude );

		/// <summary>
		/// 設定のコントロールのインスタンスを生成して返します。
		/// </summary>
		protected abstract PluginSettingControl CreateSettingControlInstance();

		/// <summary>
		/// ターゲットURIを返します。
		/// </summary>
		public abstract Uri TargetUri { get; }
	}

	/// <summary>
	/// プラグインとして認識される属性を表します。
	/// </summary>
	public class PluginAttribute : Attribute
	{
		private string m_name;
		private string m_version;
		private string m_author = string.Empty;
		private string m_description = string.Empty;
		/// <summary>
		/// Defaults to an empty array, but the setter accepts null, which is why
		/// PluginBase.AdditionalNames checks for null as well.
		/// </summary>
		private string[] m_additional = new string[0];

		/// <summary>
		/// プラグインの名称を取得・設定します。
		/// </summary>
		public string Name
		{
			get{ return m_name; }
			set{ m_name = value; }
		}

		/// <summary>
		/// プラグインのバージョン情報を取得・設定します。
		/// </summary>
		public string Version
		{
			get{ return m_version; }
			set{ m_version = value; }
		}

		/// <summary>
		/// プラグインの作成者名を取得・設定します。
		/// </summary>
		public string Author
		{
			get{ return m_author; }
			set{ m_author = value; }
		}

		/// <summary>
		/// プラグインの説明を取得・設定します。
		/// </summary>
		public string Description
		{
			get{ return m_description; }
			set{ m_description = value; }
		}

		/// <summary>
		/// プラグインに追加機能チェックボタンを追加します。
		/// 通常は1画像アップロード
		/// 2付加情報のみアップロード
		/// の２つが設定とアップロードページに表示されるが、それに加えて
		/// いろいろ設定したいものを表示されたい場合は
		/// この属性に日本語名の配列を設定しておく。
		/// この配列の要素に応じて、追加機能チェックボタンが追加される。
		/// </summary>
		public string[] AdditionalNames
		{
			get{ return m_additional; }
			set{ m_additional = value; }
		}

		/// <summary>
		/// クラスのインスタンスを作ります。
		/// </summary>
		/// <param name="name">プラグインの名称</param>
		/// <param name="version">プラグインのバージョン</param>
		public PluginAttribute( string name, string version )
		{
			m_name = name;
			m_version = version;
		}
	}
}
