/* Stand-in for the Unity player's native side: it calls a behaviour's OnGUI from native code, on a thread
   of its own, so that the managed stack starts at OnGUI as it does under the engine. */
#include <pthread.h>

static void *run(void *fn)
{
	((void (*)(void))fn)();
	return 0;
}

void stub_run_on_thread(void (*fn)(void))
{
	pthread_t thread;
	pthread_create(&thread, 0, run, (void *)fn);
	pthread_join(thread, 0);
}
