// .NET Compact Framework の Microsoft.WindowsCE.Forms の代わり (スタンドイン) です。
// Camera が使う MessageWindow と Message だけを持ちます。
// Hwnd はネイティブコードから呼べる関数ポインタで、(メッセージ, LParam) を渡して呼ぶと WndProc に届きます。
using System;
using System.Runtime.InteropServices;

namespace Microsoft.WindowsCE.Forms
{
	/// <summary>
	/// ウィンドウメッセージを表します。
	/// </summary>
	public struct Message
	{
		private int m_msg;
		private IntPtr m_lParam;

		/// <summary>
		/// メッセージの番号を取得・設定します。
		/// </summary>
		public int Msg
		{
			get{ return m_msg; }
			set{ m_msg = value; }
		}

		/// <summary>
		/// メッセージの LParam を取得・設定します。
		/// </summary>
		public IntPtr LParam
		{
			get{ return m_lParam; }
			set{ m_lParam = value; }
		}
	}

	/// <summary>
	/// ネイティブコードからメッセージを受け取るウィンドウです。
	/// </summary>
	public class MessageWindow : IDisposable
	{
		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		private delegate void WindowProcedure( int msg, IntPtr lParam );

		private WindowProcedure m_procedure;
		private IntPtr m_hwnd;

		/// <summary>
		/// ネイティブコードに渡すハンドルを取得します。
		/// </summary>
		public IntPtr Hwnd
		{
			get{ return m_hwnd; }
		}

		/// <summary>
		/// クラスのインスタンスを作ります。
		/// </summary>
		public MessageWindow()
		{
			m_procedure = new WindowProcedure( this.Receive );
			m_hwnd = Marshal.GetFunctionPointerForDelegate( m_procedure );
		}

		private void Receive( int msg, IntPtr lParam )
		{
			Message m = new Message();
			m.Msg = msg;
			m.LParam = lParam;
			this.WndProc( ref m );
		}

		/// <summary>
		/// メッセージを処理します。
		/// </summary>
		/// <param name="m">メッセージ</param>
		protected virtual void WndProc( ref Message m )
		{
		}

		/// <summary>
		/// リソースをすべて破棄します。
		/// </summary>
		public void Dispose()
		{
			m_hwnd = IntPtr.Zero;
			m_procedure = null;
		}
	}
}
