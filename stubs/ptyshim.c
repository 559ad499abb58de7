/*
 * Stand-in for a serial cable's modem lines, loaded with LD_PRELOAD.
 *
 * Mono's SerialPort sets DTR and RTS when it opens a port, and Linux answers
 * those ioctls on a pseudo-terminal with ENOTTY.  This shim lets TIOCMGET,
 * TIOCMSET, TIOCMBIS and TIOCMBIC succeed on a pty (TIOCMGET reports the lines
 * of a connected device) and passes every other call on unchanged.
 *
 *     gcc -shared -fPIC -o stubs/ptyshim.so stubs/ptyshim.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real_ioctl)(int, unsigned long, ...);
	va_list ap;
	void *arg;
	int rc;

	va_start(ap, request);
	arg = va_arg(ap, void *);
	va_end(ap);
	if (!real_ioctl)
		real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
	rc = real_ioctl(fd, request, arg);
	if (rc < 0 && errno == ENOTTY &&
	    (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
		if (request == TIOCMGET)
			*(int *)arg = TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_DSR | TIOCM_CD;
		return 0;
	}
	return rc;
}
