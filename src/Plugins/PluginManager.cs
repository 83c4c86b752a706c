/*
 * Discovers plugins among the DLLs in the application folder and keeps one instance of each, keyed
 * by short type name. The constructor runs type discovery before instance creation, because
 * creation iterates over the discovered types. Saved settings from Setting.Instance are applied
 * when each plugin is created. CommitSettings copies each plugin's current settings back into that
 * shared dictionary, and GetActivePluginInstance picks the plugin named by ActivePlugin.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace CyriNo.Imadoko.Plugins
{
	/// <summary>
	/// プラグインの管理を行うクラスです。
	/// </summary>
	public class PluginManager
	{
		private Dictionary<string, Type> m_pluginTypes;
		private Dictionary<string, PluginBase> m_pluginInstances;

		/// <summary>
		/// ロードしているプラグインの種類を得ます。
		/// </summary>
		public Dictionary<string, Type> PluginTypes
		{
			get{ return m_pluginTypes; }
		}

		/// <summary>
		/// ロードしているプラグインのインスタンスを得ます。
		/// </summary>
		public Dictionary<string, PluginBase> PluginInstances
		{
			get
			{
				return m_pluginInstances;
			}
		}

		/// <summary>
		/// クラスのインスタンスを作ります。
		/// </summary>
		public PluginManager()
		{
			this.ListupPluginTypes();
			this.CreateInstances();
		}

		/// <summary>
		/// アプリケーションフォルダ配下のプラグインを走査して、型情報を取得します。
		/// </summary>
		private void ListupPluginTypes()
		{
			m_pluginTypes = new Dictionary<string, Type>();

			// Only the top level of the folder is searched; subfolders are not.
			string[] assemblies = System.IO.Directory.GetFiles( ImadokoUtility.ApplicationPath, "*.dll" );
			foreach( string asmFile in assemblies )
			{
				// Any failure while loading an assembly or listing its types skips the rest of
				// that assembly, and types already added from it are kept.
				try
				{
					Assembly asm = Assembly.LoadFrom( asmFile );
					foreach( Type t in asm.GetTypes() )
					{
						// プラグインの基底クラスからのサブクラスで、公開クラスで、
						// 抽象クラスではないものを対象とする
						if( t.IsSubclassOf( typeof( PluginBase ) ) &&
							t.IsPublic &&
							!t.IsAbstract )
						{
							// Types are keyed by short name, so two plugins with the same class
							// name in different namespaces collide. Add then throws, which ends
							// the scan of that assembly.
							m_pluginTypes.Add( t.Name, t );

							t.GetCustomAttributes( typeof( PluginAttribute ), false );
						}
					}
				}
				catch( Exception )
				{
				}
			}
		}

		/// <summary>
		/// プラグインの種類情報をもとに、プラグインのインスタンスを作ります。
		/// </summary>
		private void CreateInstances()
		{
			m_pluginInstances = new Dictionary<string, PluginBase>();

			foreach( string pluginType in this.PluginTypes.Keys ) 
			{
				// typeに宣言型がある、コンストラクタがあるのでそれを使って実体を作る
				try
				{
					// The PluginBase constructor runs here, so a plugin class without its own
					// PluginAttribute throws and the catch leaves it out.
					PluginBase pluginEntity = this.PluginTypes[pluginType].Assembly.CreateInstance( this.PluginTypes[pluginType].FullName ) as PluginBase;

					// A plugin with no saved entry keeps an empty settings dictionary.
					if( Setting.Instance.SettingData.PluginSettingDictionary.ContainsKey( pluginType ) )
					{
						if( Setting.Instance.SettingData.PluginSettingDictionary[pluginType].Entries != null )
						{
							pluginEntity.Setting = Setting.Instance.SettingData.PluginSettingDictionary[pluginType].Entries;
						}
						else
						{
							pluginEntity.Setting = new PluginSettingEntry[0];
						}
					}

					m_pluginInstances.Add( pluginType, pluginEntity );
				}
				catch( Exception )
				{
				}
			}
		}

		/// <summary>
		/// プラグインの各設定を取得して、保存します。
		/// </summary>
		public void CommitSettings()
		{
			List<PluginSetting> readySettings = new List<PluginSetting>();

			foreach( PluginBase plugin in m_pluginInstances.Values )
			{
				PluginSetting setting = new PluginSetting();
				setting.PluginType = plugin.GetType().Name;
				setting.Entries = plugin.Setting;

				// Existing entries are replaced and new ones added, while entries for plugins that
				// are not loaded stay as they were.
				if( Setting.Instance.SettingData.PluginSettingDictionary.ContainsKey( setting.PluginType ) )
				{
					Setting.Instance.SettingData.PluginSettingDictionary[setting.PluginType] = setting;
				}
				else
				{
					Setting.Instance.SettingData.PluginSettingDictionary.Add( setting.PluginType, setting );
				}
			}
		}

		/// <summary>
		/// ユーザーが指定したプラグインインスタンスを返します
		/// </summary>
		public PluginBase GetActivePluginInstance()
		{
			if( this.PluginInstances.ContainsKey( Setting.Instance.SettingData.ActivePlugin ) )
			{
				return this.PluginInstances[Setting.Instance.SettingData.ActivePlugin];
			}
			else
			{
				return null;
			}
		}
	}
}
