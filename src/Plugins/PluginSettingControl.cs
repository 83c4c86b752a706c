using System.Windows.Forms;

namespace CyriNo.Imadoko.Plugins
{
	/// <summary>
	/// プラグインの設定ページの基底クラスです。
	/// すべてのプラグインの設定ページはこのクラスを継承するものとします。
	/// </summary>
	public abstract class PluginSettingControl : UserControl
	{
		private PluginBase m_plugin;

		/// <summary>
		/// 設定の対象となるプラグインを取得します。
		/// </summary>
		public PluginBase Plugin
		{
			get{ return m_plugin; }
		}

		/// <summary>
		/// 設定の対象となるプラグインを設定します。
		/// </summary>
		/// <param name="plugin">プラグイン</param>
		public void SetPlugin( PluginBase plugin )
		{
			m_plugin = plugin;
		}

		/// <summary>
		/// ページの内容をプラグインの設定に書き込みます。
		/// </summary>
		public abstract void Commit();

		/// <summary>
		/// プラグインの設定をページに読み込みます。
		/// </summary>
		public abstract void Reload();

		/// <summary>
		/// プラグインの選択欄に表示する名称を返します。
		/// </summary>
		public override string ToString()
		{
			// SetPlugin must be called with a plugin before this control is listed. Otherwise
			// m_plugin is null and this throws.
			return m_plugin.Name;
		}
	}
}
