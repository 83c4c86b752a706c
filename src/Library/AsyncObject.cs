using System;
using System.Windows.Forms;

namespace CyriNo.Library
{
	/// <summary>
	/// 非同期処理を行うクラスの基底クラスです。
	/// </summary>
	public abstract class AsyncObject
	{
		protected readonly Form Owner;

		/// <summary>
		/// クラスのインスタンスを作ります。
		/// </summary>
		/// <param name="owner">所有者のフォーム</param>
		public AsyncObject( Form owner )
		{
			this.Owner = owner;
		}

		/// <summary>
		/// イベントを呼び出します。
		/// </summary>
		/// <param name="d">呼び出すイベントハンドラ</param>
		/// <param name="e">イベント引数</param>
		protected void InvokeEvent( Delegate d, EventArgs e )
		{
			// Nothing is raised when there are no subscribers or no owner form. Invoke runs the
			// handler on the form's UI thread and blocks until it returns.
			if( d != null && Owner != null )
			{
				Owner.Invoke( d, new object[]{ this, e } );
			}
		}
	}
}
