/*
 * W-SIM スタンドインのための LD_PRELOAD ライブラリです。
 * pty にはモデムの信号線 (DTR, RTS, CTS) がないため、Mono の SerialPort.Open は ioctl で失敗します。
 * 信号線の ioctl (TIOCMGET, TIOCMSET, TIOCMBIS, TIOCMBIC) をデバイスが断ったときだけ、
 * すべての線が low であるとして成功を返します。ほかの呼び出しはそのまま渡します。
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <stddef.h>
#include <sys/ioctl.h>

int ioctl( int fd, unsigned long request, ... )
{
	static int ( *realIoctl )( int, unsigned long, ... );
	va_list args;
	void *arg;
	int result;

	va_start( args, request );
	arg = va_arg( args, void * );
	va_end( args );

	if( realIoctl == NULL )
	{
		realIoctl = dlsym( RTLD_NEXT, "ioctl" );
	}
	result = realIoctl( fd, request, arg );
	if( result == -1 && ( errno == ENOTTY || errno == EINVAL ) &&
		( request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC ) )
	{
		if( request == TIOCMGET )
		{
			*(int *)arg = 0;
		}
		return 0;
	}
	return result;
}
