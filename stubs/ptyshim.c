/* LD_PRELOAD shim for the AC210 stand-in's serial link: Debian's Mono 6.8 cannot open a
 * pseudo-terminal as a serial port, since a pseudo-terminal refuses the modem-line ioctls that
 * SerialPort.Open uses for DTR/RTS with ENOTTY. This reports success for those four requests
 * (no modem lines set) and changes nothing else.
 * Build: gcc -shared -fPIC -o ptyshim.so ptyshim.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list ap;
    void *arg;
    int rv;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    rv = real_ioctl(fd, request, arg);
    if (rv == -1 && errno == ENOTTY &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
    {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        return 0;
    }
    return rv;
}
