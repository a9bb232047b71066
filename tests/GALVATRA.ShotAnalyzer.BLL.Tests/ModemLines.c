/*
 * Test stand-in for the modem-control lines of a real serial port. The tests reach the MTrigger's
 * port through a socat pty, and a pty has no such lines: Mono's SerialPort.Open reads and sets
 * DTR/RTS (ioctl TIOCMGET/TIOCMSET), which a pty refuses with ENOTTY, so Open would fail. Loaded
 * into the test host with LD_PRELOAD (see the test project), it answers these two calls as a port
 * with all lines low; every other call goes to the C library unchanged.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*next_ioctl)(int, unsigned long, ...);
    va_list args;
    va_start(args, request);
    void *arg = va_arg(args, void *);
    va_end(args);
    if (!next_ioctl)
        next_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    int result = next_ioctl(fd, request, arg);
    if (result == -1 && errno == ENOTTY && (request == TIOCMGET || request == TIOCMSET)) {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        return 0;
    }
    return result;
}
