/*
 * Tests Camera and ConnectionManager through environment variables: one names a picture file for
 * the camera to copy, and the other makes connecting fail.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

using CyriNo.Imadoko;

namespace CyriNo.Imadoko.Tests
{
	public class CameraTests
	{
		[Fact]
		public void CaptureImageWritesThePictureAndRaisesSavedPictureOnTheFormThread()
		{
			// IMADOKO_CAMERA_PICTURE points the camera at this seven-byte file, and the output
			// must match it byte for byte.
			string picture = Path.GetTempFileName();
			byte[] bytes = { 0xff, 0xd8, 1, 2, 3, 0xff, 0xd9 };
			File.WriteAllBytes( picture, bytes );
			Environment.SetEnvironmentVariable( "IMADOKO_CAMERA_PICTURE", picture );
			string fileName = Path.Combine( Path.GetTempPath(), Path.GetRandomFileName() );

			using( Form form = new Form() )
			{
				// The form is shown so that it has a handle, which lets InvokeRequired tell which
				// thread raised the event.
				form.Show();
				bool onFormThread = false;
				using( Camera camera = new Camera( form ) )
				{
					camera.SavedPicture += delegate { onFormThread = !form.InvokeRequired; };
					camera.CaptureImage( fileName );
				}
				// This is checked after the camera is disposed, so by then the event must already
				// have been raised on the form's thread.
				Assert.True( onFormThread );
			}
			Assert.Equal( bytes, File.ReadAllBytes( fileName ) );
		}
	}

	public class ConnectionManagerTests
	{
		[Fact]
		public void ConnectionIsGrantedAndReleased()
		{
			Uri uri = new Uri( "http://127.0.0.1:8080/upload" );
			Assert.True( ConnectionManager.Connection( uri ) );
			Assert.True( ConnectionManager.Connection( uri ) );
			ConnectionManager.Disconnect( uri );
			Assert.True( ConnectionManager.Connection( uri ) );
			ConnectionManager.ReleaseAll();

			// 圏外でつながらなかった接続は残さず、次の呼び出しでもう一度つなぐ
			Uri other = new Uri( "http://127.0.0.1:8080/other" );
			Environment.SetEnvironmentVariable( "IMADOKO_NO_NETWORK", "1" );
			try
			{
				Assert.False( ConnectionManager.Connection( other ) );
				Assert.False( ConnectionManager.Connection( other ) );
			}
			finally
			{
				// The variable is cleared in finally, so a failed assertion does not leave later
				// tests without a network.
				Environment.SetEnvironmentVariable( "IMADOKO_NO_NETWORK", null );
			}
			Assert.True( ConnectionManager.Connection( other ) );
			ConnectionManager.ReleaseAll();
		}
	}
}
