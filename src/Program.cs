/*
 * Loads the settings and starts trace output before the main form is built, because its
 * constructor reads Setting.Instance; connections are released after the form closes.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

using CyriNo.Imadoko.Plugins;

namespace CyriNo.Imadoko
{
	/// <summary>
	/// アプリケーションの開始点です。
	/// </summary>
	public class Program
	{
		/// <summary>
		/// アプリケーションのメイン エントリ ポイントです。
		/// </summary>
		[STAThread]
		static void Main()
		{
			ImadokoUtility.LoadSetting();
			Trace.Listeners.Add( new ImadokoTraceListener() );
			Trace.AutoFlush = true;

			Application.Run( new MainForm( new PluginManager() ) );
			ConnectionManager.ReleaseAll();
		}
	}
}
