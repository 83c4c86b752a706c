// 写真の送信先のサーバーの代わり (スタンドイン) です。
// 使い方: mono UploadServer.exe アドレス ポート 保存フォルダ   (例: mono UploadServer.exe 127.0.0.1 8080 uploads)
// multipart/form-data で送られた項目とファイルを受け取り、ファイルを保存フォルダに保存して、
// 受け取った内容 (項目と、保存したファイルの名前と大きさ) から作った HTML のページを返します。
using System;
using System.IO;
using System.Net;
using System.Security;
using System.Text;

namespace CyriNo.Imadoko
{
	/// <summary>
	/// 送信を受け取る HTTP サーバーです。
	/// </summary>
	public class UploadServer
	{
		static void Main( string[] args )
		{
			string folder = args[2];
			Directory.CreateDirectory( folder );
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add( "http://" + args[0] + ":" + args[1] + "/" );
			listener.Start();
			while( true )
			{
				HttpListenerContext context = listener.GetContext();
				byte[] page = Encoding.UTF8.GetBytes( Receive( context.Request, folder ) );
				context.Response.ContentType = "text/html; charset=utf-8";
				context.Response.OutputStream.Write( page, 0, page.Length );
				context.Response.Close();
			}
		}

		/// <summary>
		/// 送られた内容を受け取り、返すページを作ります。
		/// </summary>
		private static string Receive( HttpListenerRequest request, string folder )
		{
			MemoryStream body = new MemoryStream();
			request.InputStream.CopyTo( body );
			byte[] data = body.ToArray();

			StringBuilder page = new StringBuilder( "<html><head><meta charset=\"utf-8\"><title>受信しました</title></head><body><h1>受信しました</h1><dl>\r\n" );
			int boundaryAt = request.ContentType == null ? -1 : request.ContentType.IndexOf( "boundary=" );
			if( boundaryAt >= 0 )
			{
				byte[] boundary = Encoding.ASCII.GetBytes( "--" + request.ContentType.Substring( boundaryAt + 9 ) );
				byte[] headerEnd = Encoding.ASCII.GetBytes( "\r\n\r\n" );
				int start = IndexOf( data, boundary, 0 );
				int next;
				while( start >= 0 && ( next = IndexOf( data, boundary, start + boundary.Length ) ) >= 0 )
				{
					int contentStart = IndexOf( data, headerEnd, start ) + headerEnd.Length;
					string headers = Encoding.UTF8.GetString( data, start, contentStart - start );
					string name = Parameter( headers, "name" );
					string fileName = Parameter( headers, "filename" );
					int length = next - 2 - contentStart;
					if( fileName == null )
					{
						page.Append( "<dt>" + SecurityElement.Escape( name ) + "</dt><dd>" + SecurityElement.Escape( Encoding.UTF8.GetString( data, contentStart, length ) ) + "</dd>\r\n" );
					}
					else
					{
						string path = Path.Combine( folder, Path.GetFileName( fileName ) );
						using( FileStream file = new FileStream( path, FileMode.Create ) )
						{
							file.Write( data, contentStart, length );
						}
						page.Append( "<dt>" + SecurityElement.Escape( name ) + "</dt><dd>" + SecurityElement.Escape( Path.GetFileName( path ) ) + " (" + length + " バイト)</dd>\r\n" );
					}
					start = next;
				}
			}
			page.Append( "</dl></body></html>" );
			return page.ToString();
		}

		/// <summary>
		/// Content-Disposition の引数の値を返します。ない場合は null です。
		/// </summary>
		private static string Parameter( string headers, string name )
		{
			string key = " " + name + "=\"";
			int at = headers.IndexOf( key );
			if( at < 0 )
			{
				return null;
			}
			at += key.Length;
			return headers.Substring( at, headers.IndexOf( '"', at ) - at );
		}

		/// <summary>
		/// バイト列の中でパターンが現れる位置を返します。ない場合は -1 です。
		/// </summary>
		private static int IndexOf( byte[] data, byte[] pattern, int start )
		{
			for( int i=start; i<=data.Length - pattern.Length; i++ )
			{
				int j = 0;
				while( j < pattern.Length && data[i + j] == pattern[j] )
				{
					j++;
				}
				if( j == pattern.Length )
				{
					return i;
				}
			}
			return -1;
		}
	}
}
