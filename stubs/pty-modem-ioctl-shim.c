/* Part of the serial-line stand-in: LD_PRELOAD library that lets the modem-control ioctls succeed on a pty, so Mono's SerialPort opens the socat end linked as /dev/ttyUSB0. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <errno.h>
#include <sys/ioctl.h>
#include <termios.h>
int ioctl(int fd, unsigned long req, ...) {
    static int (*real)(int, unsigned long, ...);
    va_list ap; va_start(ap, req); void *arg = va_arg(ap, void *); va_end(ap);
    if (!real) real = dlsym(RTLD_NEXT, "ioctl");
    int r = real(fd, req, arg);
    if (r < 0 && (req == TIOCMGET || req == TIOCMSET || req == TIOCMBIS || req == TIOCMBIC) && (errno == ENOTTY || errno == EINVAL)) {
        if (req == TIOCMGET && arg) *(int *)arg = 0;
        return 0;
    }
    return r;
}
