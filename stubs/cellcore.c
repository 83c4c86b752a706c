/*
 * Windows CE の cellcore.dll (接続マネージャ ConnMgr) の代わり (スタンドイン) です。
 * ここではネットワークはすでにつながっているので、接続の要求にはすぐに応じます。
 * 環境変数 IMADOKO_NO_NETWORK があるときは圏外として、接続の要求に「宛先への経路がない」状態を返します。
 * ConnMgrApiReadyEvent は、Mono の埋め込み API で作ったシグナル状態の ManualResetEvent のハンドルを返します。
 * (Mono では WaitHandle.Handle に Mono のハンドル以外を入れて待つとランタイムが落ちるためです。)
 */
#include <stdlib.h>
#include <string.h>

#define S_OK 0
#define CONNMGR_STATUS_CONNECTED 16
#define CONNMGR_STATUS_NOPATHTODESTINATION 0x21

extern void *mono_get_corlib( void );
extern void *mono_domain_get( void );
extern void *mono_class_from_name( void *image, const char *nameSpace, const char *name );
extern void *mono_object_new( void *domain, void *klass );
extern void *mono_class_get_method_from_name( void *klass, const char *name, int paramCount );
extern void *mono_runtime_invoke( void *method, void *obj, void **params, void **exc );
extern void *mono_object_unbox( void *obj );
extern unsigned int mono_gchandle_new( void *obj, int pinned );

/* IID_DestNetInternet {436EF144-B4FB-4863-A041-8F905A62C572} */
static const unsigned char DestNetInternet[16] =
{
	0x44, 0xf1, 0x6e, 0x43, 0xfb, 0xb4, 0x63, 0x48, 0xa0, 0x41, 0x8f, 0x90, 0x5a, 0x62, 0xc5, 0x72
};

static long m_lastConnection = 0;

int ConnMgrMapURL( const char *url, void *guid, void *index )
{
	memcpy( guid, DestNetInternet, sizeof( DestNetInternet ) );
	return S_OK;
}

int ConnMgrEstablishConnectionSync( void *connectionInfo, void **connection, unsigned int timeout, unsigned int *status )
{
	*connection = (void *)++m_lastConnection;
	*status = getenv( "IMADOKO_NO_NETWORK" ) ? CONNMGR_STATUS_NOPATHTODESTINATION : CONNMGR_STATUS_CONNECTED;
	return S_OK;
}

int ConnMgrReleaseConnection( void *connection, int cache )
{
	return S_OK;
}

void *ConnMgrApiReadyEvent( void )
{
	void *corlib = mono_get_corlib();
	void *eventClass = mono_class_from_name( corlib, "System.Threading", "ManualResetEvent" );
	void *waitHandleClass = mono_class_from_name( corlib, "System.Threading", "WaitHandle" );
	void *readyEvent = mono_object_new( mono_domain_get(), eventClass );
	unsigned char signaled = 1;
	void *args[] = { &signaled };
	mono_runtime_invoke( mono_class_get_method_from_name( eventClass, ".ctor", 1 ), readyEvent, args, NULL );
	mono_gchandle_new( readyEvent, 0 );
	return *(void **)mono_object_unbox(
		mono_runtime_invoke( mono_class_get_method_from_name( waitHandleClass, "get_Handle", 0 ), readyEvent, NULL, NULL ) );
}
