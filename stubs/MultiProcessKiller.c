/* Stand-in for MultiProcessKiller.exe, the outside program that MultiProcess starts when it is
 * interrupted: `MultiProcessKiller.exe <pid>` ends the child processes of <pid>, and theirs.
 * MultiProcess exits right after starting it, and its children are then re-parented together with
 * this killer, so once the killer itself has a new parent it also takes the processes of its own
 * process group and session that share that new parent. */
#include <dirent.h>
#include <signal.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define MAX_PROCS 65536

static int pids[MAX_PROCS], ppids[MAX_PROCS], pgrps[MAX_PROCS], sids[MAX_PROCS], doomed[MAX_PROCS];

int main(int argc, char **argv)
{
    if (argc < 2)
        return 1;
    int target = atoi(argv[1]), count = 0;
    DIR *proc = opendir("/proc");
    struct dirent *entry;
    while (proc && (entry = readdir(proc)) && count < MAX_PROCS) {
        char path[300];
        snprintf(path, sizeof path, "/proc/%s/stat", entry->d_name);
        FILE *stat = fopen(path, "r");
        if (!stat)
            continue;
        /* pid (comm) state ppid pgrp session: comm may hold spaces, so skip to its last ')' */
        char line[1024];
        char *end = fgets(line, sizeof line, stat);
        fclose(stat);
        if (!end || !(end = strrchr(line, ')')))
            continue;
        if (sscanf(line, "%d", &pids[count]) == 1
            && sscanf(end + 2, "%*c %d %d %d", &ppids[count], &pgrps[count], &sids[count]) == 3)
            count++;
    }
    if (proc)
        closedir(proc);
    /* read after the scan: a worker seen after <pid> exited was re-parented before this read */
    int self = getpid(), parent = getppid(), group = getpgrp(), session = getsid(0);
    for (int i = 0; i < count; i++)
        doomed[i] = pids[i] != self && (ppids[i] == target
            || (parent != target && ppids[i] == parent && pgrps[i] == group && sids[i] == session));
    for (int changed = 1; changed;) {
        changed = 0;
        for (int i = 0; i < count; i++)
            for (int j = 0; j < count && !doomed[i]; j++)
                if (doomed[j] && ppids[i] == pids[j] && pids[i] != self)
                    doomed[i] = changed = 1;
    }
    for (int i = 0; i < count; i++)
        if (doomed[i])
            kill(pids[i], SIGKILL);
    return 0;
}
