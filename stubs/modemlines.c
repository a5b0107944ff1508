/*
 * Stand-in for a COM port's modem-control lines on the board's pty, preloaded (LD_PRELOAD) into
 * the tests and `start.sh -s`: a pty has no DTR or RTS, and Mono's SerialPort.Open sets them.
 * Where the kernel answers ENOTTY to TIOCMGET, TIOCMSET, TIOCMBIS or TIOCMBIC, the lines are
 * kept here instead.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

static int lines = TIOCM_DSR | TIOCM_CTS | TIOCM_CAR;

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real)(int, unsigned long, void *);
    va_list ap;
    va_start(ap, request);
    int *arg = va_arg(ap, int *);
    va_end(ap);
    if (!real) real = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    int result = real(fd, request, arg);
    if (result == 0 || errno != ENOTTY) return result;
    if (request == TIOCMGET) *arg = lines;
    else if (request == TIOCMSET) lines = *arg;
    else if (request == TIOCMBIS) lines |= *arg;
    else if (request == TIOCMBIC) lines &= ~*arg;
    else return result;
    return 0;
}
