/* Stand-in for Kernel32's SetConsoleCtrlHandler on Linux, built with MultiProcess into its output
 * folder as libKernel32.so. It keeps the handler it is given and calls it with CTRL_C_EVENT on
 * SIGINT and CTRL_CLOSE_EVENT on SIGTERM, from a relay thread that the signal handler feeds through
 * a pipe, so the handler never runs inside the signal handler itself. */
#define _GNU_SOURCE
#include <fcntl.h>
#include <pthread.h>
#include <signal.h>
#include <unistd.h>

enum { CTRL_C_EVENT = 0, CTRL_CLOSE_EVENT = 2 };

typedef int (*HandlerRoutine)(int ctrl_type);

static HandlerRoutine handler;
static int relay_pipe[2];

static void on_signal(int sig)
{
    char ctrl_type = sig == SIGINT ? CTRL_C_EVENT : CTRL_CLOSE_EVENT;
    (void)!write(relay_pipe[1], &ctrl_type, 1);
}

static void *relay(void *unused)
{
    char ctrl_type;
    while (read(relay_pipe[0], &ctrl_type, 1) == 1)
        if (handler)
            handler(ctrl_type);
    return unused;
}

int SetConsoleCtrlHandler(HandlerRoutine routine, int add)
{
    handler = add ? routine : 0;
    if (!relay_pipe[1]) {
        pthread_t thread;
        struct sigaction action = { .sa_handler = on_signal, .sa_flags = SA_RESTART };
        pipe2(relay_pipe, O_CLOEXEC);
        pthread_create(&thread, 0, relay, 0);
        sigaction(SIGINT, &action, 0);
        sigaction(SIGTERM, &action, 0);
    }
    return 1;
}
