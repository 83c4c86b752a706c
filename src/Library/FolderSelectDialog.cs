using System;
using System.Windows.Forms;

namespace CyriNo.Library
{
	/// <summary>
	/// フォルダを選択するダイアログです。
	/// </summary>
	public class FolderSelectDialog : IDisposable
	{
		private FolderBrowserDialog m_dialog = new FolderBrowserDialog();

		/// <summary>
		/// 選択されたフォルダを取得・設定します。
		/// </summary>
		public string SelectedDirectory
		{
			get{ return m_dialog.SelectedPath; }
			// Passed straight to the wrapped dialog, so a path set before ShowDialog becomes its
			// starting folder.
			set{ m_dialog.SelectedPath = value; }
		}

		/// <summary>
		/// ダイアログを表示します。
		/// </summary>
		/// <returns>ダイアログの結果</returns>
		public DialogResult ShowDialog()
		{
			return m_dialog.ShowDialog();
		}

		/// <summary>
		/// リソースをすべて破棄します。
		/// </summary>
		public void Dispose()
		{
			m_dialog.Dispose();
		}
	}
}
