/*
 * Opens and releases network connections through the Connection Manager API in cellcore.dll, and
 * hangs up dial-up RAS links through coredll.dll. A static dictionary maps each requested URL
 * string to the connection handle obtained for it. A second request for the same URL therefore
 * returns at once, and the release methods find their handle by URL. The static constructor blocks
 * until the API reports it is ready, so the first use of any member may wait. Connection fills a
 * ConnectionInfo and waits synchronously for a result; Release, ReleaseAll and Disconnect hand
 * stored handles back using the configured cache time.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Threading;

namespace CyriNo.Imadoko
{
	/// <summary>
	/// ConnectionManager クラスは自分のアプリケーションからネットワークに接続する
	/// ために使用されます。このクラスは ConnMgr を使います。
	/// 以下の 3 つの静的メソッドが公開されています:
	/// <list type="table">
	/// <item>
	/// <term>Connection</term>
	/// <description>ネットワークに接続する</description>
	/// </item>
	/// <item>
	/// <term>Disconnect</term>
	/// <description>ネットワークから切断する</description>
	/// </item>
	///	<item>
	/// <term>ReleaseAll</term>
	/// <description>接続したすべてのネットワークから切断する</description>
	/// </item>
	/// </list>
	/// なので、静的なメソッドを使用しているため、このクラスの
	/// インスタンスを作る必要はありません。
	/// 詳細はメソッドのドキュメントをご覧ください。
	///</summary>
	public class ConnectionManager
	{

		const int SUCCESS				 = 0;
		const int ERROR_NOT_ENOUGH_MEMORY = 8;
		const int RASBASE				 = 600;
		const int ERROR_BUFFER_TOO_SMALL  = 603;
		const int ERROR_INVALID_SIZE		 = 632;
		const int RAS_MaxEntryName = 20;
		const int S_OK = 0;
		const uint CONNMGR_PARAM_GUIDDESTNET = 0x00000001;
		const uint CONNMGR_FLAG_PROXY_HTTP	 = 0x00000001;
		const uint CONNMGR_PRIORITY_USERINTERACTIVE = 0x00008000;
		const uint INFINITE						   = 0xffffffff;
		const uint CONNMGR_STATUS_CONNECTED = 16;

		/// <summary>
		/// Passed as the bCache argument of ConnMgrReleaseConnection on every release; Disconnect
		/// sets it to 0 for its own release and then restores the previous value.
		/// </summary>
		static int m_cacheLength=0;
		/// <summary>
		/// Keys are the URL strings exactly as passed, so two spellings of the same host are
		/// separate entries with separate handles.
		/// </summary>
		static Dictionary<string, IntPtr> m_connections;

		/// <summary>
		/// dwSize must hold the marshaled size of this struct before RasEnumConnections is called;
		/// the name field holds RAS_MaxEntryName characters plus a terminator.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
			internal struct RASCONN
		{
			public int    dwSize;
			public IntPtr hrasconn;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=RAS_MaxEntryName+1)]
			public string szEntryName;
		}
		[DllImport("coredll.dll", CharSet=CharSet.Auto, SetLastError=true)]
		private static extern uint RasEnumConnections (
			[In,Out] RASCONN[] rasconn,
			[In,Out] ref int cb, out int connections);
		
		//hang-up
		[DllImport("coredll.dll")]
		private static extern uint RasHangUp(IntPtr pRasConn);
		
		//ConnectionInfo構造体
		internal struct ConnectionInfo
		{
			/// <summary>
			/// Marshaling lays the fields out in declaration order, so their order and types must
			/// stay as they are; cbSize is filled from Marshal.SizeOf in Connection.
			/// </summary>
			public uint cbSize;
			public uint dwParams;
			public uint dwFlags;
			public uint dwPriority;
			public int bExclusive;
			public int bDisabled;
			public Guid guidDestNet;
			public IntPtr hWnd;
			public uint  uMsg;
			public uint lParam;
			public uint ulMaxCost;
			public uint ulMinRcvBw;
			public uint ulMaxConnLatency;
		};

		/// <summary>
		/// Enumerates active RAS connections in up to two rounds. A one-element buffer is tried
		/// first; on ERROR_BUFFER_TOO_SMALL, buf holds the byte count needed, and dividing it by
		/// the struct size gives the element count for the retry. For example, with two connections
		/// buf comes back as twice the struct size and a two-element array is passed. Any other
		/// nonzero code throws, and zero connections yield an empty array.
		/// </summary>
		private static RASCONN[] GetAllConnections()
		{
			RASCONN[] rasconns = {new RASCONN()};
			RASCONN[] result = rasconns;
			rasconns[0].dwSize = Marshal.SizeOf(typeof(RASCONN));
			int buf = rasconns[0].dwSize;
			int count = 0;

			uint ret = RasEnumConnections(rasconns, ref buf, out count);
			if (ret == ERROR_INVALID_SIZE)
				throw new Exception("RAS: RASCONN data structure has invalid format");
			if (ret == ERROR_BUFFER_TOO_SMALL && buf!= 0)
			{
				result = new RASCONN[buf / Marshal.SizeOf(typeof(RASCONN))];
				// Copying the first element carries its already-set dwSize into the larger buffer.
				result[0] = rasconns[0];
				ret = RasEnumConnections(result, ref buf, out count);
			}
			if (ret != 0)
				throw new Exception("RAS returns error: " + ret);
			if (count > result.Length)
				throw new Exception("RAS: error retrieving correct connection count");
			if (count == 0)
				result = new RASCONN[0];

			return result;
		}
		/// <summary>
		/// Hangs up every RAS connection without touching m_connections, sleeping five seconds
		/// after each, so three connections take about fifteen seconds.
		/// </summary>
		public static void ForceDisconnect()
		{
			RASCONN[] rasconns = GetAllConnections();
			for (int i = 0; i < rasconns.Length; i++)
			{
				RasHangUp(rasconns[i].hrasconn);
				System.Threading.Thread.Sleep(5000); // Give it some time to terminate
			}
		}
		[DllImport("cellcore.dll")]
		private static extern int ConnMgrMapURL(string pwszURL,
			ref Guid pguid, IntPtr pdwIndex);
		[DllImport("cellcore.dll")]
		private static extern int ConnMgrEstablishConnectionSync(
			ref ConnectionInfo ci, ref IntPtr phConnection, uint dwTimeout, ref uint pdwStatus);
		[DllImport("cellcore.dll")]
		private static extern IntPtr ConnMgrApiReadyEvent();
		[DllImport("cellcore.dll")]
		private static extern int ConnMgrReleaseConnection(IntPtr hConnection, int bCache);
		[DllImport("coredll.dll")]
		private static extern int CloseHandle(IntPtr hObject);

		/// <summary>
		/// ConnectionCacheLength は Release を使用してネットワーク接続を切断
		/// した場合に指定できるキャッシュ時間で、デフォルトは 0 です。
		/// </summary>
		public static int ConnectionCacheLength 
		{
			get
			{
				return m_cacheLength;
			}
			set
			{
				m_cacheLength = value;
			}
		}

		/// <summary>
		/// Waits with no timeout on the event handle from ConnMgrApiReadyEvent, then closes that
		/// handle.
		/// </summary>
		static ConnectionManager()
		{
			m_connections = new Dictionary<string, IntPtr>();
			ManualResetEvent reset = new ManualResetEvent(false);
			reset.Handle = ConnMgrApiReadyEvent();
			reset.WaitOne();
			CloseHandle(reset.Handle);
		}
		/// <summary>
		/// ConnectionManager のデストラクタです。このクラスはインスタンスが
		/// 生成されることがありませんが、呼ばれることはあります。
		/// </summary>
		~ConnectionManager()
		{
			// The parameterless ReleaseAll releases every stored handle and then empties the
			// dictionary.
			ReleaseAll();
		}

		/// <summary>
		/// Connection メソッドは引数に指定したホストにネットワーク接続を試みます。
		/// この1つ目のオーバーロード Connection(Uri) は 
		/// ConnectionManager.Connection(url.ToString(), false) の糖衣構文です。
		/// 引数には接続するサーバの URI を指定します。 
		/// </summary>
		public static bool Connection(Uri url)
		{
			return Connection(url.ToString(), false);
		}
		/// <summary>
		/// 2つ目のオーバーロード Connection(string)  は 
		/// ConnectionManager.Connection(url, false) の糖衣構文です。
		/// 引数には接続するサーバの URL を指定します。 
		/// </summary>
		public static bool Connection(string url)
		{
			return Connection(url, false);
		}
		/// <summary>
		///  3 つ目のオーバーロード Connection(Uri, bool) は Connection(url.ToString(),disabled) の
		/// 糖衣構文です。
		/// </summary>
		public static bool Connection(Uri url, bool disabled)
		{
			return Connection(url.ToString(), disabled);
		}
		/// <summary>
		/// 4 つ目の Connection(string, bool) はメソッドの本体です。
		/// 引数には接続するサーバの URL を指定し、bool 型にはネットワークを有効にする
		/// 場合は false、無効にする場合は true を指定します。
		/// 既に同じ URL で接続している場合は何もせずに true を返します。
		/// 接続できた場合は true、それ以外は false を返します。
		/// </summary>
		public static bool Connection(string urlStr, bool disabled)
		{
			ConnectionInfo ci;
			IntPtr hConnection = IntPtr.Zero;
			uint status = 0;
			ci = new ConnectionInfo();
			// ネットワーク接続時既に処理している場合を考慮
			if (m_connections.ContainsKey(urlStr)) return true;
			// ConnMgrMapURL writes the destination network GUID straight into ci.guidDestNet; on
			// failure false is returned before anything is stored.
			if (ConnMgrMapURL(urlStr, ref ci.guidDestNet, IntPtr.Zero) != S_OK) return false;
			// Taken after construction, so cbSize is the marshaled size of the whole struct.
			ci.cbSize  = (uint)Marshal.SizeOf(ci);
			ci.dwParams = CONNMGR_PARAM_GUIDDESTNET;
			ci.dwFlags = CONNMGR_FLAG_PROXY_HTTP;
			ci.dwPriority = CONNMGR_PRIORITY_USERINTERACTIVE;
			ci.bExclusive = 0;
			ci.hWnd = IntPtr.Zero;
			ci.uMsg = 0;
			ci.lParam = 0;
			// Disconnect passes true here to request a connection that it then releases
			// immediately.
			if(disabled==true)
			{
				ci.bDisabled = 1;
			}
			else
			{
				ci.bDisabled = 0;
			}
			// Blocks with an INFINITE timeout until the manager answers; status receives the
			// resulting connection state.
			int ret = ConnMgrEstablishConnectionSync(ref ci, ref hConnection,
				INFINITE, ref status);
			if (ret == S_OK)
			{
				// The handle is stored before status is checked, because Release only acts on
				// stored URLs and must find it in the not-connected branch.
				m_connections[urlStr] = hConnection;
				if(status == CONNMGR_STATUS_CONNECTED)
                    return true;
				else
				{
					// つながっていない接続は残さず、次の呼び出しでもう一度つなぐ
					Release(urlStr, true);
                    return false;
				}
			}
			return false;
		}
		/// <summary>
		/// Release メソッドは引数に指定したネットワーク接続(アドレス)を解放します。
		/// removeNode が true の場合は接続情報も削除します。
		/// </summary>
		private static bool Release(string urlStr, bool removeNode)
		{
			bool result = true;
			// A URL that was never stored counts as a successful release.
			if (!m_connections.ContainsKey(urlStr)) return true;
			// A nonzero return only makes the result false; the handle is still closed and, when
			// removeNode is set, the entry is still removed.
			if (ConnMgrReleaseConnection(m_connections[urlStr], m_cacheLength) != 0) result = false;
			CloseHandle(m_connections[urlStr]);
			if (removeNode)
				m_connections.Remove(urlStr);
			return result;
		}
		/// <summary>
		/// ConnectionManager クラスの接続情報すべてを解放
		/// </summary>
		public static void ReleaseAll() { ReleaseAll(false); }
		/// <summary>
		/// ConnectionManager クラスの接続情報すべてを解放
		/// </summary>
		public static void ReleaseAll(bool removeNode)
		{
			// Keys are copied out first because Release with removeNode true removes entries, and
			// a Dictionary cannot be changed while its key collection is being enumerated.
			string[] urls = new string[m_connections.Keys.Count];
			m_connections.Keys.CopyTo(urls, 0);
			foreach (string url in urls)
				Release(url, removeNode);
			// Runs either way, so ReleaseAll() and ReleaseAll(true) both leave the dictionary
			// empty; the flag only decides whether Release removes each entry itself.
			m_connections.Clear();
		}
		
		
		/// <summary>
		/// Disconnect メソッドは引数に指定したネットワーク接続(URIで指定)を強制的に切断します。
		/// </summary>
		public static void Disconnect(Uri url)
		{
			Disconnect(url.ToString());
		}
		/// <summary>
		/// Disconnect メソッドは引数に指定したネットワーク接続(URLで指定)を切ります。
		/// キャッシュを行う設定でも、強制的に切断します。
		/// </summary>
		public static void Disconnect(string url)
		{
			// Forces a zero cache time for this single release. If the URL is already stored,
			// Connection returns at once, and the existing handle is the one released.
			int temp = m_cacheLength;
			m_cacheLength = 0;
			Connection(url, true);
			Release(url, true);
			m_cacheLength = temp;
		}
	}
}
