/* Stand-in for the modem lines of a serial port on a pseudo-terminal (LD_PRELOAD shim).
 * Mono's SerialPort.Open sets DTR/RTS with TIOCMGET/TIOCMSET, which a pty refuses ("Inappropriate ioctl for device").
 * Here those modem-line ioctls succeed on any terminal that refuses them (no line is up); every other call is libc's.
 * Built by Servicio_EnvioSMS/Servicio_EnvioSMS.csproj into libSerieShim.so; run: LD_PRELOAD=/path/libSerieShim.so mono ... */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <unistd.h>

int ioctl(int fd, unsigned long pedido, ...)
{
    static int (*real)(int, unsigned long, void *);
    va_list ap;
    va_start(ap, pedido);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real)
        real = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    int r = real(fd, pedido, arg);
    if (r < 0 && (pedido == TIOCMGET || pedido == TIOCMSET || pedido == TIOCMBIS || pedido == TIOCMBIC) && isatty(fd))
    {
        if (pedido == TIOCMGET)
            *(int *)arg = 0;
        return 0;
    }
    return r;
}
