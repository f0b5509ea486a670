/*
 * Stand-in for the device's system library coredll.dll, built as libcoredll.so on this host.
 * It holds only the functions the editor calls. Processes are real: CreateProcess starts the
 * named program, and a process handle is its pid. Hot keys register without effect (no device
 * keyboard presses them here), and a device reset cannot happen: it is printed to stderr.
 */
#include <spawn.h>
#include <stdio.h>
#include <string.h>
#include <sys/wait.h>
#include <time.h>

#define WAIT_OBJECT_0 0
#define WAIT_TIMEOUT 258
#define WAIT_FAILED 0xFFFFFFFFu
#define STILL_ACTIVE 259
#define INFINITE 0xFFFFFFFFu

extern char **environ;

typedef struct {
    int hProcess;
    int hThread;
    int processID;
    int threadID;
} ProcessInfo;

int RegisterHotKey(void *hWnd, int id, int modifiers, int key) { return 1; }
int UnregisterHotKey(void *hWnd, int id) { return 1; }

/* Exit codes of the processes already reaped, looked up by pid. */
#define MAX_ENDED 64
static struct { int pid; int code; } ended[MAX_ENDED];
static int ended_next;

static int find_ended(int pid)
{
    for (int i = 0; i < MAX_ENDED; i++)
        if (ended[i].pid == pid)
            return i;
    return -1;
}

/* Reaps the process if it has ended. Returns 1 when ended, 0 while running, -1 if unknown. */
static int poll_process(int pid)
{
    int status;
    if (find_ended(pid) >= 0)
        return 1;
    pid_t r = waitpid(pid, &status, WNOHANG);
    if (r == 0)
        return 0;
    if (r < 0)
        return -1;
    ended[ended_next].pid = pid;
    ended[ended_next].code = WIFEXITED(status) ? WEXITSTATUS(status) : 128 + WTERMSIG(status);
    ended_next = (ended_next + 1) % MAX_ENDED;
    return 1;
}

/* Splits a command line at blanks; double quotes group words and are dropped. */
static int split_args(char *line, char **argv, int max)
{
    int argc = 0;
    char *out = line;
    while (*line && argc < max) {
        while (*line == ' ' || *line == '\t')
            line++;
        if (!*line)
            break;
        argv[argc++] = out;
        int quoted = 0;
        while (*line && (quoted || (*line != ' ' && *line != '\t'))) {
            if (*line == '"')
                quoted = !quoted;
            else
                *out++ = *line;
            line++;
        }
        if (*line)
            line++;
        *out++ = '\0';
    }
    return argc;
}

int CreateProcess(const char *image, const char *cmdLine, void *processAttributes,
                  void *threadAttributes, int inheritHandles, int creationFlags,
                  void *environment, void *currentDir, unsigned char *startupInfo,
                  ProcessInfo *pi)
{
    char path[4096];
    char line[4096];
    char *argv[64];
    pid_t pid;

    if (image == NULL)
        return 0;
    /* A device path's backslashes are read as slashes. */
    snprintf(path, sizeof path, "%s", image);
    for (char *p = path; *p; p++)
        if (*p == '\\')
            *p = '/';
    snprintf(line, sizeof line, "%s", cmdLine ? cmdLine : "");
    argv[0] = path;
    int argc = 1 + split_args(line, argv + 1, 62);
    argv[argc] = NULL;

    if (posix_spawn(&pid, path, NULL, NULL, argv, environ) != 0)
        return 0;
    if (pi != NULL) {
        pi->hProcess = pid;
        pi->hThread = pid;
        pi->processID = pid;
        pi->threadID = pid;
    }
    return 1;
}

int CloseHandle(int handle) { return 1; }

unsigned int WaitForSingleObject(int handle, unsigned int timeout)
{
    struct timespec step = {0, 10 * 1000 * 1000};
    unsigned int waited = 0;
    for (;;) {
        int state = poll_process(handle);
        if (state > 0)
            return WAIT_OBJECT_0;
        if (state < 0)
            return WAIT_FAILED;
        if (timeout != INFINITE && waited >= timeout)
            return WAIT_TIMEOUT;
        nanosleep(&step, NULL);
        waited += 10;
    }
}

int GetExitCodeProcess(int handle, unsigned int *code)
{
    int state = poll_process(handle);
    if (state < 0)
        return 0;
    *code = state == 0 ? STILL_ACTIVE : (unsigned int)ended[find_ended(handle)].code;
    return 1;
}

int KernelIoControl(unsigned int ioControlCode, void *inBuf, int inBufSize, void *outBuf,
                    int outBufSize, int *bytesReturned)
{
    fprintf(stderr, "coredll stand-in: KernelIoControl(0x%08X): a device reset cannot happen on this host\n",
            ioControlCode);
    if (bytesReturned != NULL)
        *bytesReturned = 0;
    return 1;
}

void SetCleanRebootFlag(void)
{
    fprintf(stderr, "coredll stand-in: SetCleanRebootFlag: a device reset cannot happen on this host\n");
}
