/*
 * Sends form fields, and optionally a file, to the configured URL as one multipart/form-data POST,
 * then reports the outcome as an UploadResult. PostPicture and PostLocation each build a flat
 * array of names and values and pass it to Post. Post writes one part per pair, then the file part
 * when a path is given, then the closing boundary. The destination is read from the "Url" setting
 * through TargetUri.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace CyriNo.Imadoko.Plugins
{
	/// <summary>
	/// 写真と位置情報を HTTP で指定の URL に送信するプラグインです。
	/// </summary>
	[Plugin( "HTTPアップロード", "1.0", Description = "写真と位置情報を、設定した URL に HTTP で送信します。" )]
	public class HttpUploadPlugin : PluginBase
	{
		private const string UrlKey = "Url";

		/// <summary>
		/// 送信先の URL を取得・設定します。
		/// </summary>
		internal string Url
		{
			get
			{
				// When no URL has been saved, an empty string is returned instead of throwing.
				if( this.SettingList.ContainsKey( UrlKey ) )
				{
					return this.SettingList[UrlKey];
				}
				return string.Empty;
			}
			set
			{
				this.SettingList[UrlKey] = value;
			}
		}

		/// <summary>
		/// ターゲットURIを返します。
		/// </summary>
		public override Uri TargetUri
		{
			// A new Uri is parsed from the current setting on every read.
			get{ return new Uri( this.Url ); }
		}

		/// <summary>
		/// ファイルデータと位置情報を送信します。
		/// </summary>
		public override UploadResult PostPicture( string filePath, string comment, string latitude, string longitude, bool[] additionalSwitch )
		{
			// Names and values alternate, so the even indexes 0, 2, 4 and 6 hold part names and
			// the next index holds each value.
			string[] fields = { "comment", comment, "latitude", latitude, "longitude", longitude, "pos", ImadokoUtility.FormatPosString( latitude, longitude ) };
			return this.Post( fields, filePath );
		}

		/// <summary>
		/// 位置情報を送信します。
		/// </summary>
		public override UploadResult PostLocation( string latitude, string longitude )
		{
			string[] fields = { "latitude", latitude, "longitude", longitude, "pos", ImadokoUtility.FormatPosString( latitude, longitude ) };
			// A null path makes Post leave out the file part.
			return this.Post( fields, null );
		}

		/// <summary>
		/// 設定のコントロールのインスタンスを生成して返します。
		/// </summary>
		protected override PluginSettingControl CreateSettingControlInstance()
		{
			return new HttpUploadSettingControl();
		}

		/// <summary>
		/// 項目とファイルを multipart/form-data で送信します。
		/// </summary>
		/// <param name="fields">項目名と値を交互に並べた配列</param>
		/// <param name="filePath">送信するファイルのパス。送信しない場合は null</param>
		/// <returns>結果が格納される構造体</returns>
		private UploadResult Post( string[] fields, string filePath )
		{
			// The current tick count in hex gives a boundary that is unlikely to appear inside
			// field text.
			string boundary = "ImadokoNavi" + DateTime.Now.Ticks.ToString( "x" );
			try
			{
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create( this.TargetUri );
				request.Method = "POST";
				request.ContentType = "multipart/form-data; boundary=" + boundary;
				// The body stream is closed before GetResponse is called.
				using( Stream body = request.GetRequestStream() )
				{
					// The loop steps by two over the pairs, so an odd-length array would read past
					// its end.
					for( int i=0; i<fields.Length; i+=2 )
					{
						Write( body, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + fields[i] + "\"\r\n\r\n" + fields[i + 1] + "\r\n" );
					}
					if( filePath != null )
					{
						// Only the last path segment is sent as the filename, and the part is
						// always labelled image/jpeg.
						Write( body, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"" + Path.GetFileName( filePath ) + "\"\r\nContent-Type: image/jpeg\r\n\r\n" );
						byte[] file = File.ReadAllBytes( filePath );
						body.Write( file, 0, file.Length );
						Write( body, "\r\n" );
					}
					// The trailing "--" ends the multipart body.
					Write( body, "--" + boundary + "--\r\n" );
				}
				using( WebResponse response = request.GetResponse() )
				using( StreamReader reader = new StreamReader( response.GetResponseStream(), Encoding.UTF8 ) )
				{
					return new UploadResult( true, reader.ReadToEnd() );
				}
			}
			catch( WebException e )
			{
				// Connection failures and HTTP error statuses both come back as a failed result
				// carrying the exception message.
				return new UploadResult( false, e.Message );
			}
		}

		private static void Write( Stream stream, string text )
		{
			// Every text part is sent as UTF-8.
			byte[] bytes = Encoding.UTF8.GetBytes( text );
			stream.Write( bytes, 0, bytes.Length );
		}
	}
}
