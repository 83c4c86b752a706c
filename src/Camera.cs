/*
 * Wraps a native camera library for still capture. The constructor creates a hidden message window
 * and passes its handle to InitializeCamera, and the native side then posts WM_USER messages whose
 * LParam points to a DShowMessage. CameraMessageWindow.WndProc copies that structure and hands it
 * to ReceiveDShowEvent. When the message reports a captured file, ReceiveDShowEvent raises
 * SavedPicture on the owner form's thread through InvokeEvent. A capture is started with
 * CaptureImage, and its completion is observed through SavedPicture.
 */
using System;
using System.Runtime.InteropServices;

using Microsoft.WindowsCE.Forms;

namespace CyriNo.Imadoko
{
	/// <summary>
	/// 画像をキャプチャするクラスです。
	/// </summary>
	public class Camera : CyriNo.Library.AsyncObject, IDisposable
	{
		#region native code
		#region DLL Extern Method
		/// <summary>
		/// カメラを初期化します。
		/// </summary>
		/// <param name="hWnd">ウィンドウハンドル</param>
		/// <returns>カメラオブジェクト</returns>
		[DllImport( "ESCamera.dll" )]
		private static extern IntPtr InitializeCamera( IntPtr hWnd );

		/// <summary>
		/// 画像をキャプチャします。
		/// </summary>
		/// <param name="handle">カメラオブジェクトのインスタンスハンドル</param>
		/// <param name="fileName">保存先のファイルパス</param>
		/// <returns>正常に保存できた場合はゼロ。保存できなかった場合はゼロ以外。</returns>
		[DllImport( "ESCamera.dll" )]
		private static extern int CaptureStillImage( IntPtr handle, string fileName );

		/// <summary>
		/// カメラを解放します
		/// </summary>
		/// <param name="handle">カメラオブジェクトのインスタンスハンドル</param>
		[DllImport( "ESCamera.dll" )]
		private static extern int ReleaseCamera( IntPtr handle );
		#endregion
		private const int WM_USER = 0x400;

		/// <summary>
		/// Members take the values 0 to 3 in declaration order, and the marshalled integer is
		/// compared against them, so reordering changes which native message counts as a finished
		/// capture.
		/// </summary>
		enum DSHOW_MESSAGE { MESSAGE_INFO, MESSAGE_ERROR, MESSAGE_ENDRECORDING, MESSAGE_FILECAPTURED };

		/// <summary>
		/// Marshal.PtrToStructure fills the fields in declaration order, so the field order and
		/// types decide how the native memory is read.
		/// </summary>
		struct DShowMessage
		{
			public DSHOW_MESSAGE dwMessage;
			public IntPtr wzMessage;
		}
		#endregion

		/// <summary>
		/// メッセージウィンドウのクラス
		/// </summary>
		class CameraMessageWindow : MessageWindow
		{
			Camera m_owner;

			public CameraMessageWindow( Camera owner )
			{
				m_owner = owner;
			}

			protected override void WndProc( ref Message m )
			{
				switch( m.Msg )
				{
					case WM_USER:
						// PtrToStructure copies the structure out of the memory LParam points to,
						// so the handler works on a managed copy.
						DShowMessage message = (DShowMessage)Marshal.PtrToStructure( m.LParam, typeof( DShowMessage ) );
						m_owner.ReceiveDShowEvent( message );
						break;
					default:
						base.WndProc( ref m );
						break;
				}
			}
		}

		/// <summary>
		/// 撮影完了時に呼ばれるイベント
		/// </summary>
		public event EventHandler SavedPicture;

		/// <summary>
		/// カメラオブジェクトのインスタンスハンドル
		/// </summary>
		IntPtr m_cameraObj = IntPtr.Zero;
		CameraMessageWindow m_mesWindow;

		/// <summary>
		/// クラスのインスタンスを作ります。
		/// カメラの初期化も行います。
		/// </summary>
		/// <param name="owner">画像取得を要求したフォーム</param>
		public Camera( System.Windows.Forms.Form owner )
			: base( owner )
		{
			// The window is created first because its handle is what InitializeCamera receives as
			// the message target.
			m_mesWindow = new CameraMessageWindow( this );

			// メッセージウィンドウのハンドルを渡す
			m_cameraObj = InitializeCamera( m_mesWindow.Hwnd );
			if( m_cameraObj == IntPtr.Zero )
			{
				throw new Exception( "カメラの初期化に失敗しました。" );
			}
		}

		#region Dispose
		/// <summary>
		/// リソースをすべて破棄します。
		/// </summary>
		public void Dispose()
		{
			if( m_cameraObj != IntPtr.Zero )
			{
				ReleaseCamera( m_cameraObj );
			}
			if( m_mesWindow != null )
			{
				m_mesWindow.Dispose();
			}
		}
		#endregion

		/// <summary>
		/// 画像をキャプチャをします。
		/// </summary>
		/// <param name="fileName">保存先のファイルパス</param>
		public void CaptureImage( string fileName )
		{
			// The native return value is not inspected here; a saved file is reported later
			// through SavedPicture.
			if( m_cameraObj != IntPtr.Zero )
			{
				// native code
				CaptureStillImage( m_cameraObj, fileName );
			}
			else
			{
				throw new Exception( "カメラが初期化されていません。" );
			}
		}

		/// <summary>
		/// メッセージウィンドウから介された画像取得イベント
		/// </summary>
		/// <param name="message">メッセージを含んだ構造体</param>
		private void ReceiveDShowEvent( DShowMessage message )
		{
			if( message.dwMessage == DSHOW_MESSAGE.MESSAGE_FILECAPTURED )
			{
				InvokeEvent( SavedPicture, EventArgs.Empty );
			}
		}
	}
}
