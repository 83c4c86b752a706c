namespace CyriNo.Imadoko.Plugins
{
	/// <summary>
	/// アップロードの結果
	/// </summary>
	public class UploadResult
	{
		private string m_HtmlPage;
		private bool   m_successed;
		/// <summary>
		/// サーバーから受け取った html 文字列またはメッセージ
		/// </summary>
		public string HtmlPage
		{
			get { return m_HtmlPage; }
		}

		/// <summary>
		/// アップロードが成功したかどうか
		/// </summary>
		public bool Successed
		{
			get { return m_successed; }
		}

		/// <summary>
		/// UploadResult クラスのコンストラクタ
		/// <param name="successed">サーバーへのファイルアップロードが成功したかどうか</param>
		/// <param name="html">サーバーから受け取った html 文字列 or メッセージ</param>
		/// </summary>
		public UploadResult(bool successed, string html)
		{
			// Fixed at construction. HtmlPage may hold server HTML or a plain message.
			m_successed = successed;
			m_HtmlPage = html;
		}
	}
}
