/* The native part of the Rebar plug-in that TimeManager imports (DllImport "Rebar"): the
   monotonic clock in milliseconds since the machine booted, counting time asleep, so that it
   keeps running across app restarts and starts again from zero only on a reboot. */
#include <time.h>

long long CSGetMonotonicTime(void)
{
	struct timespec ts;
#ifdef CLOCK_BOOTTIME
	clock_gettime(CLOCK_BOOTTIME, &ts);
#else
	clock_gettime(CLOCK_MONOTONIC, &ts);
#endif
	return (long long)ts.tv_sec * 1000 + ts.tv_nsec / 1000000;
}
