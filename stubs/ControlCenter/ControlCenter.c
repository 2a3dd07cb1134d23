/*
 * Stand-in for Control Center: it only keeps running until it is killed. It is built as a native
 * program named ControlCenter.exe, since Mono names a process after the file it runs (mono-sgen
 * for any managed program) and strips ".exe", so a look-up of ControlCenter finds this one.
 */
#include <unistd.h>

int main(void)
{
    for (;;)
        pause();
}
