using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;

namespace CyriNo.Imadoko.Tests
{
	/// <summary>
	/// テストが使うスタンドインの起動と、フォームのイベントを待つ処理です。
	/// </summary>
	public static class StandIns
	{
		public const string PostalCode = "100-0001";
		public const string Latitude = "N35:41:23";
		public const string Longitude = "E139:45:12";

		/// <summary>
		/// 作業フォルダに COM1 を作る socat を起動し、COM1 ができるまで待ちます。
		/// </summary>
		public static Process StartCom1( string fileName, string arguments )
		{
			Process process = Process.Start( new ProcessStartInfo( fileName, arguments ) { UseShellExecute = false } );
			WaitFor( () => File.Exists( "COM1" ) );
			return process;
		}

		/// <summary>
		/// W-SIM スタンドインを、与えた緯度で起動します。
		/// </summary>
		public static Process StartWSim( string latitude )
		{
			return StartCom1( "bash", string.Join( " ", "wsim.sh", "COM1", PostalCode, latitude, Longitude ) );
		}

		/// <summary>
		/// 空いているポートでサーバーのスタンドインを起動し、接続できるまで待ちます。
		/// </summary>
		public static Process StartUploadServer( string folder, out string url )
		{
			int port = FreePort();
			url = "http://127.0.0.1:" + port + "/upload";
			Process process = Process.Start( new ProcessStartInfo( "mono", "UploadServer.exe 127.0.0.1 " + port + " " + folder ) { UseShellExecute = false } );
			WaitFor( () => Accepts( port ) );
			return process;
		}

		/// <summary>
		/// いま空いているポートを返します。
		/// </summary>
		public static int FreePort()
		{
			TcpListener listener = new TcpListener( IPAddress.Loopback, 0 );
			listener.Start();
			// Binding port 0 lets the system choose an unused port. The listener is then stopped
			// so the server can bind that port itself.
			int port = ( (IPEndPoint)listener.LocalEndpoint ).Port;
			listener.Stop();
			return port;
		}

		private static bool Accepts( int port )
		{
			try
			{
				new TcpClient( "127.0.0.1", port ).Close();
				return true;
			}
			catch( SocketException )
			{
				return false;
			}
		}

		/// <summary>
		/// 条件が満たされるまで、フォームのメッセージを処理しながら待ちます。
		/// </summary>
		public static void WaitFor( Func<bool> condition )
		{
			DateTime limit = DateTime.Now.AddSeconds( 20 );
			while( !condition() )
			{
				if( DateTime.Now > limit )
				{
					throw new TimeoutException();
				}
				// Pumping messages lets events delivered through the form's message loop fire
				// while the test thread waits.
				Application.DoEvents();
				Thread.Sleep( 20 );
			}
		}

		/// <summary>
		/// プロセスを止めて、終わるまで待ちます。
		/// </summary>
		public static void Stop( Process process )
		{
			if( !process.HasExited )
			{
				process.Kill();
			}
			process.WaitForExit();
			File.Delete( "COM1" );
		}
	}
}
