/* Stand-in for the two Kernel32 calls dx/Timer.cs makes (QueryPerformanceCounter and
   QueryPerformanceFrequency), over the monotonic clock in nanoseconds. Mapped to
   "Kernel32.dll" by the dllmap in EvreRa.exe.config. */
#include <stdint.h>
#include <time.h>

int QueryPerformanceCounter(int64_t *count)
{
	struct timespec now;
	clock_gettime(CLOCK_MONOTONIC, &now);
	*count = (int64_t)now.tv_sec * 1000000000 + now.tv_nsec;
	return 1;
}

int QueryPerformanceFrequency(int64_t *frequency)
{
	*frequency = 1000000000;
	return 1;
}
