/*
 * Stand-in for Windows' kernel32.dll: only GetTickCount64, the one function the library calls
 * (Utility/BootTime.cs through Interop/Kernel.cs). Stubs.csproj builds it with gcc into
 * libkernel32.so, which Mono loads for [DllImport("kernel32")].
 */
#include <stdint.h>
#include <time.h>

/* Milliseconds elapsed since the system was started, as GetTickCount64 returns them. */
uint64_t GetTickCount64(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_BOOTTIME, &ts);
    return (uint64_t)ts.tv_sec * 1000u + (uint64_t)ts.tv_nsec / 1000000u;
}
