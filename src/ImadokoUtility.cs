/*
 * Holds application-wide paths and limits, computed once in the static constructor. That
 * constructor also creates the images folder when it is missing, so first use of any member
 * touches the file system. The class also loads settings and formats a position string.
 */
using System;
using System.IO;
using System.Reflection;

namespace CyriNo.Imadoko
{
	/// <summary>
	/// 共通のユーティリティ
	/// </summary>
	public class ImadokoUtility
	{
		/// <summary>
		/// アプリケーションパス
		/// </summary>
		public readonly static string ApplicationPath;
		/// <summary>
		/// 撮影した画像のテンポラリファイル
		/// </summary>
		public readonly static string TemporaryPhotoFile;
		/// <summary>
		/// 保存場所
		/// </summary>
		[Obsolete("代わりにSettingData.SaveDirectoryを使用してください。")]
		public readonly static string ImageDirectory;
		/// <summary>
		/// 最大再取得回数
		/// </summary>
		public readonly static int MaxLocationRetryCount;
		/// <summary>
		/// 位置情報取得のタイムアウト
		/// </summary>
		public readonly static int LocationTimeOut;

		/// <summary>
		/// ImadokoUtilityクラスの静的コンストラクタ
		/// </summary>
		static ImadokoUtility()
		{
			// Directory of the executing assembly's first module; every other path here is built
			// from it.
			ApplicationPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
			TemporaryPhotoFile = Path.Combine(ApplicationPath, "temp.jpg");
			ImageDirectory = Path.Combine(ApplicationPath, "images");
			MaxLocationRetryCount = 5;
			LocationTimeOut = 60;

			if (!Directory.Exists(ImageDirectory))
			{
				Directory.CreateDirectory(ImageDirectory); 
			}			
		}
		/// <summary>
		/// Settingをロードする
		/// </summary>
		public static void LoadSetting()
		{
			// Initialize with the XML path must run before Setting.Instance.Load.
			Setting.Initialize(Path.Combine(ApplicationPath, "ImadokoNavi.xml"));
			Setting.Instance.Load();
		}
		/// <summary>
		/// 緯度経度を作る
		/// </summary>
		public static string FormatPosString(string latitude, string longitude)
		{
			string buf = String.Empty;
			// 緯度
			buf += latitude.Replace(':', '.') + ".00";
			// 経度
			buf += longitude.Replace(':', '.') + ".00";
			return buf;
		}
	}
}
