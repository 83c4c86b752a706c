using System.IO;

namespace CyriNo.Imadoko
{
	/// <summary>
	/// debug.txt にトレースを書き込むリスナー
	/// </summary>
	public class ImadokoTraceListener : System.Diagnostics.TraceListener
	{
		private TextWriter m_writer;
		/// <summary>
		/// ImadokoTraceListener クラスのコンストラクタ
		/// </summary>
		public ImadokoTraceListener() 
		{
			// FileMode.Append creates debug.txt when absent and keeps output from earlier runs;
			// the path relies on ImadokoUtility's static constructor.
			Stream s = new FileStream(Path.Combine(ImadokoUtility.ApplicationPath, "debug.txt"),FileMode.Append);
			this.m_writer = new StreamWriter(s);
		}
		/// <summary>
		/// 書き込みバッファをストリームにフラッシュします。
		/// </summary>
		public override void Flush() 
		{
			// StreamWriter buffers, so text not flushed or closed may never reach debug.txt.
			m_writer.Flush();
		}
		/// <summary>
		/// Streamを閉じます。
		/// </summary>
		public override void Close() 
		{
			this.m_writer.Close();
		}
		/// <summary>
		/// 出力をストリームに書き込みます。
		/// </summary>
		/// <param name="message">出力する内容</param>
		public override void Write(string message) 
		{
			this.m_writer.Write(message);
		}
		/// <summary>
		/// 出力をストリームに書き込みます。
		/// </summary>
		/// <param name="message">出力する内容</param>
		public override void WriteLine(string message)
		{
			this.m_writer.WriteLine(message);
		}

	}
}
