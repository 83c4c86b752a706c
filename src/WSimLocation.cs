using System;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using System.IO.Ports;

namespace CyriNo.Imadoko
{
	/// <summary>
	/// 通信ポート経由で位置情報を取得するクラスです。
	/// </summary>
	public class WSimLocation : CyriNo.Library.AsyncObject, IDisposable
	{
		/// <summary>
		/// 使用するポート名
		/// </summary>
		protected readonly string ComPort = "COM1";

		/// <summary>
		/// 位置情報取得モードにするためのコマンド
		/// </summary>
		protected readonly string[] ComCommands = { "at@lbc1", "at@lbc?", "at@lbc2" };

		/// <summary>
		/// 位置情報を示すコマンドの位置
		/// </summary>
		protected readonly int LocationCommandPos = 1;

		/// <summary>
		/// 次送信すべきコマンドの位置
		/// </summary>
		int m_commandPos;

		/// <summary>
		/// 通信に使用するポート
		/// </summary>
		SerialPort m_com;

		/// <summary>
		/// 通信スレッドのオーナー
		/// </summary>
		Form m_owner;

		/// <summary>
		/// 通信スレッド
		/// </summary>
		Thread m_thread;

		/// <summary>
		/// 位置情報を受信した際に呼ばれるイベント
		/// </summary>
		public event EventHandler<LocationReceiveEventArgs> LocationReceived;

		/// <summary>
		/// 通信エラーを検出した際に呼ばれるイベント
		/// </summary>
		public event EventHandler ErrorReceived;

		/// <summary>
		/// 位置を取得するクラスのインスタンスを生成します。
		/// </summary>
		/// <param name="owner">通信スレッドのオーナー</param>
		public WSimLocation( Form owner )
			: base( owner )
		{
			m_owner = owner;
			// The port name is always COM1.
			m_com = new SerialPort( ComPort );
		}

		/// <summary>
		/// 位置情報の取得のために通信ポートをセッティングします。
		/// </summary>
		protected void SetupPort()
		{
			// The port settings are not changed while the port is open.
			if( m_com.IsOpen )
			{
				throw new Exception( "通信中です。" );
			}

			m_com.PortName = ComPort;
			// The port runs at 9600 baud with 8 data bits, no parity and 1 stop bit.
			m_com.BaudRate = 9600;
			m_com.Parity = Parity.None;
			m_com.DataBits = 8;
			m_com.StopBits = StopBits.One;
			m_com.ReadBufferSize = 1024;
			m_com.WriteBufferSize = 512;
			// ParityReplace (63) と DiscardNull (false) は既定値のまま (Mono では設定すると NotImplementedException)
			m_com.RtsEnable = true;
			m_com.DtrEnable = true;
			// CRLF ends each command sent with WriteLine. ThreadAction reads replies line by line.
			m_com.NewLine = "\r\n";
		}

		/// <summary>
		/// 位置情報の取得を開始します。
		/// </summary>
		public void BeginLocationSearch()
		{
			try
			{
				this.SetupPort();

				// 別スレッドを作る
				m_thread = new Thread( ThreadAction );
				// A background thread does not keep the process alive after the main form closes.
				m_thread.IsBackground = true;
				
				// ポートを開いてコマンド送信
				m_com.Open();
				// Spins while CtsHolding is true, and DoEvents keeps the form responsive
				// meanwhile.
				while( m_com.CtsHolding )
				{
					Application.DoEvents();
				}
				m_commandPos = 0;
				// Command 0 is sent here. ThreadAction sends each later command after the previous
				// reply is read.
				m_com.WriteLine( ComCommands[m_commandPos] );

				// 別スレッドを稼働させる
				m_thread.Start();
			}
			catch( Exception )
			{
				// エラーを投げて終了する。
				throw;
			}
		}

		/// <summary>
		/// 位置情報を取得しているのを止めます。
		/// </summary>
		public void AbortLocationSearch()
		{
			// 受信中に止めたい場合
			// 通信しているスレッドを破棄
			if( m_thread != null ) m_thread.Abort();
			m_com.Close();
		}

		/// <summary>
		/// 別スレッドの動作です。
		/// </summary>
		private void ThreadAction()
		{
			try
			{
				StreamReader reader = new StreamReader( m_com.BaseStream );
				// Each reply is read as a first line and one skipped line. For the location
				// command, postal code, latitude and longitude follow. One more line closes every
				// reply.
				while( m_com.IsOpen )
				{
					// assuming "\r\n"
					string responseTop = reader.ReadLine();
					// At end of stream ReadLine gives null and StartsWith throws, which the
					// general catch turns into ErrorReceived.
					reader.ReadLine();
					// 取得の動作開始時に決められた動きなので位置認識できる
					if( m_commandPos < ComCommands.Length &&	// 配列カウント内
						responseTop.StartsWith( ComCommands[LocationCommandPos] ) )	// 場所情報
					{
						// 場所情報を受信したのでイベントを呼び出す
						// 取得している情報順に読む
						string postalCode = reader.ReadLine();
						string latitude = reader.ReadLine();
						string longitude = reader.ReadLine();

						// The event arguments are ordered latitude, longitude, postal code, unlike
						// the read order.
						InvokeEvent( LocationReceived, new LocationReceiveEventArgs( latitude, longitude, postalCode ) );
					}

					// assuming "\r\n"
					reader.ReadLine();
					
					// 送信が完了するまで待つ
					do
					{
					} while( m_com.CtsHolding );

					// The index advances only after a whole reply is read, so the commands go out
					// strictly one after another.
					m_commandPos++;
					// コマンド送信は終了したのでループ終了
					if( m_commandPos >= ComCommands.Length )
					{
						break;
					}
					m_com.WriteLine( ComCommands[m_commandPos] );
				}
			}
			catch( ThreadAbortException )
			{
				// 強制終了による例外、何もしない
			}
			catch
			{
				// Any failure other than an abort is raised as ErrorReceived and does not leave
				// the thread.
				InvokeEvent( ErrorReceived, EventArgs.Empty );
			}

			// 通信ポートが開いていたら閉じる
			if( m_com.IsOpen )
			{
				// The port is closed on both the normal end and a failure, so PortIsOpen becomes
				// false once the search is over.
				m_com.Close();
			}
		}
		
		/// <summary>
		/// ポートが開いているかどうかを得ます。
		/// </summary>
		public bool PortIsOpen
		{
			get{ return m_com.IsOpen; }
		}


		#region Dispose
		/// <summary>
		/// すべてのリソースを破棄する
		/// </summary>
		public void Dispose()
		{
			// Only the port is disposed here. A running thread is not stopped.
			m_com.Dispose();
		}
		#endregion
	}
}
