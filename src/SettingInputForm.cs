/*
 * Edits the application settings in a tabbed form bound to the shared Setting.Instance.SettingData
 * object. On load it fills the combo box with one settings control per loaded plugin and selects
 * the active one. Each selection change commits the control being shown and swaps in the chosen
 * one. On closing it commits the visible control, writes the form values straight into the shared
 * settings object and disposes every plugin control, so a later Load builds fresh controls.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using CyriNo.Imadoko.Plugins;

namespace CyriNo.Imadoko
{
	/// <summary>
	/// 設定の入力フォームです。
	/// </summary>
	public class SettingInputForm : Form
	{
		private IContainer components;

		private MainMenu mainMenu1;
		private TabControl tabControl1;
		private TabPage tabPage1;
		private TabPage tabPage3;
		private CheckBox onlyLocationCheckBox;
		private TextBox defaultCommentTextBox;
		private Label label3;
		private Panel pluginSettingHostPanel;
		private ComboBox pluginSelectorComboBox;
		private TabPage tabPage2;
		private Button folderBrowseButton;
		private TextBox saveDirectoryTextBox;
		private Label label1;

		private SettingData m_setting;
		private PluginManager m_manager;

		/// <summary>
		/// 使用されているリソースをすべてクリーンアップします。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
				components.Dispose();

			base.Dispose( disposing );
		}

		#region WindowsFormsDesigner
		/// <summary>
		/// デザイナサポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.pluginSettingHostPanel = new System.Windows.Forms.Panel();
			this.pluginSelectorComboBox = new System.Windows.Forms.ComboBox();
			this.tabPage3 = new System.Windows.Forms.TabPage();
			this.onlyLocationCheckBox = new System.Windows.Forms.CheckBox();
			this.defaultCommentTextBox = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.tabPage2 = new System.Windows.Forms.TabPage();
			this.folderBrowseButton = new System.Windows.Forms.Button();
			this.saveDirectoryTextBox = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.tabControl1.SuspendLayout();
			this.tabPage1.SuspendLayout();
			this.tabPage3.SuspendLayout();
			this.tabPage2.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.tabPage1);
			this.tabControl1.Controls.Add(this.tabPage3);
			this.tabControl1.Controls.Add(this.tabPage2);
			this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl1.Location = new System.Drawing.Point( 0, 0 );
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size( 480, 536 );
			this.tabControl1.TabIndex = 0;
			// 
			// tabPage1
			// 
			this.tabPage1.Controls.Add( this.pluginSettingHostPanel );
			this.tabPage1.Controls.Add( this.pluginSelectorComboBox );
			this.tabPage1.Location = new System.Drawing.Point( 0, 0 );
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.Size = new System.Drawing.Size( 480, 492 );
			this.tabPage1.Text = "プラグイン";
			// 
			// pluginSettingHostPanel
			// 
			this.pluginSettingHostPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pluginSettingHostPanel.Location = new System.Drawing.Point( 0, 41 );
			this.pluginSettingHostPanel.Name = "pluginSettingHostPanel";
			this.pluginSettingHostPanel.Size = new System.Drawing.Size( 480, 451 );
			// 
			// pluginSelectorComboBox
			// 
			this.pluginSelectorComboBox.Dock = System.Windows.Forms.DockStyle.Top;
			this.pluginSelectorComboBox.Location = new System.Drawing.Point( 0, 0 );
			this.pluginSelectorComboBox.Name = "pluginSelectorComboBox";
			this.pluginSelectorComboBox.Size = new System.Drawing.Size( 480, 41 );
			this.pluginSelectorComboBox.TabIndex = 0;
			this.pluginSelectorComboBox.SelectedIndexChanged += new System.EventHandler(this.pluginSelectorComboBox_SelectedIndexChanged);
			// 
			// tabPage3
			// 
			this.tabPage3.Controls.Add( this.onlyLocationCheckBox );
			this.tabPage3.Controls.Add( this.defaultCommentTextBox );
			this.tabPage3.Controls.Add( this.label3 );
			this.tabPage3.Location = new System.Drawing.Point( 0, 0 );
			this.tabPage3.Name = "tabPage3";
			this.tabPage3.Size = new System.Drawing.Size( 472, 498 );
			this.tabPage3.Text = "ナビ";
			// 
			// onlyLocationCheckBox
			// 
			this.onlyLocationCheckBox.Location = new System.Drawing.Point( 7, 94 );
			this.onlyLocationCheckBox.Name = "onlyLocationCheckBox";
			this.onlyLocationCheckBox.Size = new System.Drawing.Size( 284, 40 );
			this.onlyLocationCheckBox.TabIndex = 12;
			this.onlyLocationCheckBox.Text = "位置情報のみ更新";
			// 
			// defaultCommentTextBox
			// 
			this.defaultCommentTextBox.Location = new System.Drawing.Point( 7, 47 );
			this.defaultCommentTextBox.Name = "defaultCommentTextBox";
			this.defaultCommentTextBox.Size = new System.Drawing.Size( 434, 41 );
			this.defaultCommentTextBox.TabIndex = 11;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point( 7, 4 );
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size( 326, 40 );
			this.label3.Text = "いまどこナビデフォルトコメント";
			// 
			// tabPage2
			// 
			this.tabPage2.Controls.Add( this.folderBrowseButton );
			this.tabPage2.Controls.Add( this.saveDirectoryTextBox );
			this.tabPage2.Controls.Add( this.label1 );
			this.tabPage2.Location = new System.Drawing.Point( 0, 0 );
			this.tabPage2.Name = "tabPage2";
			this.tabPage2.Size = new System.Drawing.Size( 480, 492 );
			this.tabPage2.Text = "カメラ";
			// 
			// folderBrowseButton
			// 
			this.folderBrowseButton.Location = new System.Drawing.Point( 329, 94 );
			this.folderBrowseButton.Name = "folderBrowseButton";
			this.folderBrowseButton.Size = new System.Drawing.Size( 144, 40 );
			this.folderBrowseButton.TabIndex = 2;
			this.folderBrowseButton.Text = "参照";
			this.folderBrowseButton.Click += new System.EventHandler(this.folderBrowseButton_Click);
			// 
			// saveDirectoryTextBox
			// 
			this.saveDirectoryTextBox.Location = new System.Drawing.Point( 7, 47 );
			this.saveDirectoryTextBox.Name = "saveDirectoryTextBox";
			this.saveDirectoryTextBox.Size = new System.Drawing.Size( 466, 41 );
			this.saveDirectoryTextBox.TabIndex = 1;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point( 7, 4 );
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size( 466, 40 );
			this.label1.Text = "画像の保存先";
			// 
			// SettingInputForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 192F, 192F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size( 480, 536 );
			this.Controls.Add( this.tabControl1 );
			this.Location = new System.Drawing.Point( 0, 52 );
			this.Menu = this.mainMenu1;
			this.MinimizeBox = false;
			this.Name = "SettingInputForm";
			this.Text = "設定";
			this.Closing += new System.ComponentModel.CancelEventHandler( this.SettingInputForm_Closing );
			this.Load += new System.EventHandler( this.SettingInputForm_Load );
			this.tabControl1.ResumeLayout( false );
			this.tabPage1.ResumeLayout( false );
			this.tabPage3.ResumeLayout( false );
			this.tabPage2.ResumeLayout( false );
			this.ResumeLayout( false );
		}
		#endregion

		/// <summary>
		/// クラスのインスタンスを作ります。
		/// </summary>
		public SettingInputForm( PluginManager manager )
		{
			// Windows フォーム デザイナ サポートに必要です。
			InitializeComponent();
			m_manager = manager;
		}

		/// <summary>
		/// フォームのロードイベントです。
		/// </summary>
		private void SettingInputForm_Load( object sender, EventArgs e )
		{
			// This is a reference, not a copy, so the assignments in Closing change the shared
			// settings directly.
			m_setting = Setting.Instance.SettingData;

			this.pluginSelectorComboBox.Items.Clear();
			foreach( PluginBase plugin in m_manager.PluginInstances.Values )
			{
				this.pluginSelectorComboBox.Items.Add( plugin.CreateSettingControl() );
			}

			// Selecting index 0 already fires SelectedIndexChanged and shows the first plugin's
			// page; with no plugins loaded, this line throws instead.
			this.pluginSelectorComboBox.SelectedIndex = 0;
			for( int i=0; i<this.pluginSelectorComboBox.Items.Count; i++ )
			{
				// Plugins are matched by short type name, the same key PluginManager uses, so an
				// unknown ActivePlugin leaves the first plugin selected.
				if( ( this.pluginSelectorComboBox.Items[i] as PluginSettingControl ).Plugin.GetType().Name == m_setting.ActivePlugin )
				{
					this.pluginSelectorComboBox.SelectedIndex = i;
					break;
				}
			}

			defaultCommentTextBox.Text = m_setting.DefaultComment;
			onlyLocationCheckBox.Checked = m_setting.OnlyLocation;
			saveDirectoryTextBox.Text = m_setting.SaveDirectory;
		}

		/// <summary>
		/// フォームを閉じる際の実行です。
		/// </summary>
		private void SettingInputForm_Closing( object sender, CancelEventArgs e )
		{
			if( this.pluginSettingHostPanel.Controls[0] is PluginSettingControl )
			{
				( this.pluginSettingHostPanel.Controls[0] as PluginSettingControl ).Commit();
			}
			
			// The selected plugin's short type name becomes the active plugin, which matches the
			// lookup in GetActivePluginInstance.
			m_setting.ActivePlugin = ( this.pluginSelectorComboBox.SelectedItem as PluginSettingControl ).Plugin.GetType().Name;
			m_setting.DefaultComment = defaultCommentTextBox.Text;
			m_setting.OnlyLocation = onlyLocationCheckBox.Checked;
			m_setting.SaveDirectory = saveDirectoryTextBox.Text;

			// Disposes every control, including the one still hosted in the panel.
			for( int i=0; i<pluginSelectorComboBox.Items.Count; i++ )
			{
				( pluginSelectorComboBox.Items[i] as PluginSettingControl ).Dispose();
			}

			this.pluginSelectorComboBox.Items.Clear();
		}

		private void pluginSelectorComboBox_SelectedIndexChanged( object sender, EventArgs e )
		{
			setPluginSettingPage();
		}

		private void setPluginSettingPage()
		{
			if( pluginSelectorComboBox.SelectedIndex == -1 )
			{
				return;
			}

			// Each outgoing control is committed before removal so its edits reach the plugin. Its
			// Dock is reset to None here and set back to Fill only when it is added again.
			while( this.pluginSettingHostPanel.Controls.Count > 0 )
			{
				if( this.pluginSettingHostPanel.Controls[0] is PluginSettingControl )
				{
					( this.pluginSettingHostPanel.Controls[0] as PluginSettingControl ).Commit();
				}
				this.pluginSettingHostPanel.Controls[0].Dock = DockStyle.None;
				this.pluginSettingHostPanel.Controls.RemoveAt( 0 );
			}

			( pluginSelectorComboBox.SelectedItem as PluginSettingControl ).Reload();
			this.pluginSettingHostPanel.Controls.Add( pluginSelectorComboBox.SelectedItem as PluginSettingControl );
			// The panel was emptied above, so index 0 is the control just added.
			this.pluginSettingHostPanel.Controls[0].Dock = DockStyle.Fill;
		}

		private void folderBrowseButton_Click( object sender, EventArgs e )
		{
			using( CyriNo.Library.FolderSelectDialog fsd = new CyriNo.Library.FolderSelectDialog() )
			{
				// The dialog starts at the current path, and the text box changes only when the
				// user confirms with OK.
				fsd.SelectedDirectory = this.saveDirectoryTextBox.Text;
				if( fsd.ShowDialog() == DialogResult.OK )
				{
					this.saveDirectoryTextBox.Text = fsd.SelectedDirectory;
				}
			}
		}
	}
}
