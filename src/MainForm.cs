/*
 * Runs one send per click of 送信: it takes the active plugin, may have the camera save a photo to a
 * temporary file, then starts a location search whose result or failure arrives later as a
 * WSimLocation event. Failed searches are retried once the port has closed, and one timeout covers
 * the first attempt and every retry. The plugin, photo mode and retry count are kept in fields so
 * that they reach these later handlers.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using CyriNo.Imadoko.Plugins;

namespace CyriNo.Imadoko
{
	/// <summary>
	/// いまどこナビのメインフォームです。
	/// </summary>
	public class MainForm : Form
	{
		private MainMenu mainMenu1;
		private MenuItem sendMenuItem;
		private MenuItem settingMenuItem;
		private Label label1;
		private TextBox commentTextBox;
		private CheckBox onlyLocationCheckBox;
		private Panel additionalPanel;
		private TextBox statusTextBox;
		private Timer timeoutTimer;
		private Timer retryTimer;

		private PluginManager m_manager;
		/// <summary>
		/// m_plugin and m_withPhoto are set at each click and read in location_LocationReceived, so
		/// that handler posts with the plugin and mode chosen when the send began.
		/// </summary>
		private PluginBase m_plugin;
		private Camera m_camera;
		private WSimLocation m_location;
		private bool m_withPhoto;
		/// <summary>
		/// Reset to 0 at each click; a count of 0 is what makes beginLocationSearch start the
		/// timeout.
		/// </summary>
		private int m_retryCount;

		#region WindowsFormsDesigner
		/// <summary>
		/// デザイナサポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.sendMenuItem = new System.Windows.Forms.MenuItem();
			this.settingMenuItem = new System.Windows.Forms.MenuItem();
			this.label1 = new System.Windows.Forms.Label();
			this.commentTextBox = new System.Windows.Forms.TextBox();
			this.onlyLocationCheckBox = new System.Windows.Forms.CheckBox();
			this.additionalPanel = new System.Windows.Forms.Panel();
			this.statusTextBox = new System.Windows.Forms.TextBox();
			this.timeoutTimer = new System.Windows.Forms.Timer();
			this.retryTimer = new System.Windows.Forms.Timer();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add( this.sendMenuItem );
			this.mainMenu1.MenuItems.Add( this.settingMenuItem );
			// 
			// sendMenuItem
			// 
			this.sendMenuItem.Text = "送信";
			this.sendMenuItem.Click += new System.EventHandler( this.sendMenuItem_Click );
			// 
			// settingMenuItem
			// 
			this.settingMenuItem.Text = "設定";
			this.settingMenuItem.Click += new System.EventHandler( this.settingMenuItem_Click );
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point( 7, 4 );
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size( 466, 30 );
			this.label1.Text = "コメント";
			// 
			// commentTextBox
			// 
			this.commentTextBox.Location = new System.Drawing.Point( 7, 37 );
			this.commentTextBox.Name = "commentTextBox";
			this.commentTextBox.Size = new System.Drawing.Size( 466, 41 );
			this.commentTextBox.TabIndex = 0;
			// 
			// onlyLocationCheckBox
			// 
			this.onlyLocationCheckBox.Location = new System.Drawing.Point( 7, 84 );
			this.onlyLocationCheckBox.Name = "onlyLocationCheckBox";
			this.onlyLocationCheckBox.Size = new System.Drawing.Size( 466, 40 );
			this.onlyLocationCheckBox.TabIndex = 1;
			this.onlyLocationCheckBox.Text = "位置情報のみ更新";
			// 
			// additionalPanel
			// 
			this.additionalPanel.Location = new System.Drawing.Point( 7, 130 );
			this.additionalPanel.Name = "additionalPanel";
			this.additionalPanel.Size = new System.Drawing.Size( 466, 80 );
			this.additionalPanel.AutoScroll = true;
			// 
			// statusTextBox
			// 
			this.statusTextBox.Location = new System.Drawing.Point( 7, 216 );
			this.statusTextBox.Multiline = true;
			this.statusTextBox.Name = "statusTextBox";
			this.statusTextBox.ReadOnly = true;
			this.statusTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.statusTextBox.Size = new System.Drawing.Size( 466, 310 );
			this.statusTextBox.TabIndex = 2;
			// 
			// timeoutTimer
			// 
			this.timeoutTimer.Interval = ImadokoUtility.LocationTimeOut * 1000;
			this.timeoutTimer.Tick += new System.EventHandler( this.timeoutTimer_Tick );
			// 
			// retryTimer
			// 
			this.retryTimer.Interval = 100;
			this.retryTimer.Tick += new System.EventHandler( this.retryTimer_Tick );
			// 
			// MainForm
			// 
			this.ClientSize = new System.Drawing.Size( 480, 536 );
			this.Controls.Add( this.statusTextBox );
			this.Controls.Add( this.additionalPanel );
			this.Controls.Add( this.onlyLocationCheckBox );
			this.Controls.Add( this.commentTextBox );
			this.Controls.Add( this.label1 );
			this.Menu = this.mainMenu1;
			this.MinimizeBox = false;
			this.Name = "MainForm";
			this.Text = "いまどこナビ";
			this.Closed += new System.EventHandler( this.MainForm_Closed );
			this.ResumeLayout( false );
		}
		#endregion

		/// <summary>
		/// クラスのインスタンスを作ります。
		/// </summary>
		/// <param name="manager">プラグインの管理</param>
		public MainForm( PluginManager manager )
		{
			// Windows フォーム デザイナ サポートに必要です。
			InitializeComponent();
			// The handlers are attached once here, so a single WSimLocation serves every send for
			// the life of the form.
			m_manager = manager;
			m_location = new WSimLocation( this );
			m_location.LocationReceived += new EventHandler<LocationReceiveEventArgs>( this.location_LocationReceived );
			m_location.ErrorReceived += new EventHandler( this.location_ErrorReceived );
			applySetting();
		}

		/// <summary>
		/// 設定をフォームに反映します。
		/// </summary>
		private void applySetting()
		{
			commentTextBox.Text = Setting.Instance.SettingData.DefaultComment;
			onlyLocationCheckBox.Checked = Setting.Instance.SettingData.OnlyLocation;

			// Clearing first leaves exactly one unchecked box per name of the current plugin, in
			// name order, which getAdditionalSwitch relies on. With no active plugin the panel
			// stays empty.
			additionalPanel.Controls.Clear();
			PluginBase plugin = m_manager.GetActivePluginInstance();
			if( plugin == null )
			{
				return;
			}
			// 追加機能の名称ごとにチェックボタンを追加する
			foreach( string name in plugin.AdditionalNames )
			{
				CheckBox check = new CheckBox();
				check.Text = name;
				// Each box sits 40 pixels below the one before it: the third name goes at y = 80,
				// because two controls are already present.
				check.Location = new Point( 0, 40 * additionalPanel.Controls.Count );
				check.Size = new Size( 440, 40 );
				additionalPanel.Controls.Add( check );
			}
		}

		/// <summary>
		/// 追加機能のチェックボタンの状態を返します。
		/// </summary>
		private bool[] getAdditionalSwitch()
		{
			// Index i is the i-th entry of AdditionalNames, since the boxes were added in that
			// order; an empty panel gives an empty array.
			bool[] additionalSwitch = new bool[additionalPanel.Controls.Count];
			for( int i=0; i<additionalSwitch.Length; i++ )
			{
				additionalSwitch[i] = ( additionalPanel.Controls[i] as CheckBox ).Checked;
			}
			return additionalSwitch;
		}

		/// <summary>
		/// 状態表示に一行書き足します。
		/// </summary>
		private void showStatus( string message )
		{
			statusTextBox.AppendText( message + "\r\n" );
		}

		/// <summary>
		/// 例外を状態表示とトレースに書きます。
		/// </summary>
		private void showError( Exception ex )
		{
			// Both timers are stopped first, so a pending timeout or retry does nothing after the
			// failure.
			timeoutTimer.Enabled = false;
			retryTimer.Enabled = false;
			showStatus( "エラー: " + ex.Message );
			Trace.WriteLine( ex.ToString() );
		}

		private void sendMenuItem_Click( object sender, EventArgs e )
		{
			statusTextBox.Text = string.Empty;
			m_plugin = m_manager.GetActivePluginInstance();
			if( m_plugin == null )
			{
				showStatus( "プラグインが選ばれていません。設定で選んでください。" );
				return;
			}

			m_retryCount = 0;
			// The mode comes from the check box at click time; the saved setting only sets the
			// box's initial state.
			m_withPhoto = !onlyLocationCheckBox.Checked;
			if( !m_withPhoto )
			{
				beginLocationSearch();
				return;
			}
			try
			{
				// The camera is created on the first photo send and then kept, so its handler is
				// attached only once.
				if( m_camera == null )
				{
					m_camera = new Camera( this );
					m_camera.SavedPicture += new EventHandler( this.camera_SavedPicture );
				}
				showStatus( "撮影します。" );
				// The location search starts from camera_SavedPicture rather than here, so it
				// begins only after the picture has been saved.
				m_camera.CaptureImage( ImadokoUtility.TemporaryPhotoFile );
			}
			catch( Exception ex )
			{
				showError( ex );
			}
		}

		private void camera_SavedPicture( object sender, EventArgs e )
		{
			beginLocationSearch();
		}

		/// <summary>
		/// 位置情報の取得を開始します。
		/// </summary>
		private void beginLocationSearch()
		{
			try
			{
				showStatus( "位置情報を取得しています。" );
				// Only the first attempt starts the timeout, so retries run inside that same
				// deadline and do not extend it.
				if( m_retryCount == 0 )
				{
					timeoutTimer.Enabled = true;
				}
				m_location.BeginLocationSearch();
			}
			catch( Exception ex )
			{
				showError( ex );
			}
		}

		private void location_ErrorReceived( object sender, EventArgs e )
		{
			// With a maximum of 3, failures of the first attempt and of retries 1 and 2 each lead
			// to a retry, and the failure of retry 3 ends the send.
			if( m_retryCount >= ImadokoUtility.MaxLocationRetryCount )
			{
				timeoutTimer.Enabled = false;
				showStatus( "位置情報を取得できませんでした。" );
				return;
			}
			m_retryCount++;
			showStatus( "位置情報の取得に失敗しました。もう一度取得します。(" + m_retryCount + "回目)" );
			// ポートが閉じてから再取得する
			retryTimer.Enabled = true;
		}

		private void retryTimer_Tick( object sender, EventArgs e )
		{
			// The timer polls every 100 ms and starts the next search only once the previous port
			// has closed.
			if( !m_location.PortIsOpen )
			{
				retryTimer.Enabled = false;
				beginLocationSearch();
			}
		}

		private void timeoutTimer_Tick( object sender, EventArgs e )
		{
			timeoutTimer.Enabled = false;
			retryTimer.Enabled = false;
			m_location.AbortLocationSearch();
			showStatus( "位置情報を取得できませんでした。(タイムアウト)" );
		}

		private void location_LocationReceived( object sender, LocationReceiveEventArgs e )
		{
			timeoutTimer.Enabled = false;
			try
			{
				showStatus( "現在地: " + e.Latitude + " " + e.Longitude + " (〒" + e.PostalCode + ")" );
				if( !ConnectionManager.Connection( m_plugin.TargetUri ) )
				{
					showStatus( "ネットワークに接続できませんでした。" );
					return;
				}

				UploadResult result;
				if( m_withPhoto )
				{
					// The posted file is a new copy named with the local time to the second (14
					// digits plus .jpg), built from the temporary photo with the coordinates
					// added.
					string photoFile = Path.Combine( Setting.Instance.SettingData.SaveDirectory, DateTime.Now.ToString( "yyyyMMddHHmmss" ) + ".jpg" );
					new ExifWriter().CreateExifImage( ImadokoUtility.TemporaryPhotoFile, photoFile, e.Latitude, e.Longitude );
					result = m_plugin.PostPicture( photoFile, commentTextBox.Text, e.Latitude, e.Longitude, getAdditionalSwitch() );
				}
				else
				{
					result = m_plugin.PostLocation( e.Latitude, e.Longitude );
				}
				showStatus( result.Successed ? "送信しました。" : "送信できませんでした。" );
				showStatus( result.HtmlPage );
			}
			catch( Exception ex )
			{
				showError( ex );
			}
		}

		private void settingMenuItem_Click( object sender, EventArgs e )
		{
			try
			{
				using( SettingInputForm form = new SettingInputForm( m_manager ) )
				{
					// The dialog result is not checked, so the commit, the save and the refresh
					// run however the dialog was closed.
					form.ShowDialog();
				}
				m_manager.CommitSettings();
				Setting.Instance.Save();
				applySetting();
			}
			catch( Exception ex )
			{
				showError( ex );
			}
		}

		private void MainForm_Closed( object sender, EventArgs e )
		{
			if( m_camera != null )
			{
				m_camera.Dispose();
			}
			m_location.Dispose();
		}
	}
}
