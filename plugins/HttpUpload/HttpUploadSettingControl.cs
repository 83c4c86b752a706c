/*
 * A settings page with one text box for the HTTP upload plugin's URL: Reload copies the stored URL
 * into the box, and Commit writes the box text back to the plugin.
 */
using System.Windows.Forms;

namespace CyriNo.Imadoko.Plugins
{
	/// <summary>
	/// HTTPアップロードプラグインの設定ページです。
	/// </summary>
	public class HttpUploadSettingControl : PluginSettingControl
	{
		private Label label1;
		private TextBox urlTextBox;

		#region WindowsFormsDesigner
		/// <summary>
		/// デザイナサポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.urlTextBox = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point( 7, 4 );
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size( 466, 40 );
			this.label1.Text = "送信先の URL";
			// 
			// urlTextBox
			// 
			this.urlTextBox.Location = new System.Drawing.Point( 7, 47 );
			this.urlTextBox.Name = "urlTextBox";
			this.urlTextBox.Size = new System.Drawing.Size( 466, 41 );
			this.urlTextBox.TabIndex = 0;
			// 
			// HttpUploadSettingControl
			// 
			this.Controls.Add( this.urlTextBox );
			this.Controls.Add( this.label1 );
			this.Name = "HttpUploadSettingControl";
			this.Size = new System.Drawing.Size( 480, 451 );
			this.ResumeLayout( false );
		}
		#endregion

		/// <summary>
		/// クラスのインスタンスを作ります。
		/// </summary>
		public HttpUploadSettingControl()
		{
			// The text box must exist before Reload or Commit touches it.
			InitializeComponent();
		}

		/// <summary>
		/// ページの内容をプラグインの設定に書き込みます。
		/// </summary>
		public override void Commit()
		{
			( this.Plugin as HttpUploadPlugin ).Url = this.urlTextBox.Text;
		}

		/// <summary>
		/// プラグインの設定をページに読み込みます。
		/// </summary>
		public override void Reload()
		{
			// When no URL has been saved yet, the box is left empty.
			this.urlTextBox.Text = ( this.Plugin as HttpUploadPlugin ).Url;
		}
	}
}
