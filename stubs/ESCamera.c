/*
 * W-ZERO3 のカメラドライバ ESCamera.dll の代わり (スタンドイン) です。
 * カメラに写る絵として、環境変数 IMADOKO_CAMERA_PICTURE が指す JPEG ファイルを保存先に書き、
 * メッセージウィンドウ (Microsoft.WindowsCE.Forms スタンドインの Hwnd) に撮影完了を送ります。
 */
#include <stdio.h>
#include <stdlib.h>

#define WM_USER 0x400
#define MESSAGE_FILECAPTURED 3

typedef void ( *WindowProcedure )( int msg, void *lParam );

typedef struct
{
	int dwMessage;
	const void *wzMessage;
} DShowMessage;

typedef struct
{
	WindowProcedure hwnd;
} CameraObject;

void *InitializeCamera( WindowProcedure hwnd )
{
	CameraObject *camera = malloc( sizeof( CameraObject ) );
	camera->hwnd = hwnd;
	return camera;
}

/* 絵のファイルを保存先に写します。写せた場合はゼロを返します。 */
static int copyPicture( const char *picture, const char *fileName )
{
	char buffer[8192];
	size_t length;
	int result = 0;
	FILE *in = fopen( picture, "rb" );
	FILE *out;
	if( in == NULL )
	{
		return 1;
	}
	out = fopen( fileName, "wb" );
	if( out == NULL )
	{
		fclose( in );
		return 1;
	}
	while( ( length = fread( buffer, 1, sizeof( buffer ), in ) ) > 0 )
	{
		if( fwrite( buffer, 1, length, out ) != length )
		{
			result = 1;
			break;
		}
	}
	if( ferror( in ) )
	{
		result = 1;
	}
	fclose( in );
	if( fclose( out ) != 0 )
	{
		result = 1;
	}
	return result;
}

int CaptureStillImage( CameraObject *camera, const char *fileName )
{
	const char *picture = getenv( "IMADOKO_CAMERA_PICTURE" );
	DShowMessage message = { MESSAGE_FILECAPTURED, NULL };
	if( picture == NULL || copyPicture( picture, fileName ) != 0 )
	{
		return 1;
	}
	camera->hwnd( WM_USER, &message );
	return 0;
}

int ReleaseCamera( CameraObject *camera )
{
	free( camera );
	return 0;
}
