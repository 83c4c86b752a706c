using System;
using System.Diagnostics;
using System.IO;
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
		/// W-SIM スタンドインを起動します。
		/// </summary>
		public static Process StartWSim()
		{
			return StartCom1( "bash", string.Join( " ", "wsim.sh", "COM1", PostalCode, Latitude, Longitude ) );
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
