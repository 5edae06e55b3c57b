/*
 * Stand-in for the part of the Windows API (kernel32, advapi32) that the plug-in calls, for Mono
 * on Linux; Evritra.HardwareScanPlugin.dll.config maps those libraries here. It does the work with
 * POSIX calls: CreateProcessAsUser starts the command line as a child process (a .exe through
 * mono), WaitForSingleObject, GetExitCodeProcess and TerminateProcess wait for, read and end it,
 * and GenerateConsoleCtrlEvent(CTRL_C_EVENT) sends SIGINT to the process attached with
 * AttachConsole. Sessions and tokens have no meaning here: those calls hand back handles that the
 * later calls accept.
 */
#include <errno.h>
#include <pthread.h>
#include <signal.h>
#include <spawn.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/wait.h>
#include <time.h>
#include <unistd.h>

extern char **environ;

typedef int BOOL;
typedef uint32_t DWORD;
typedef void *HANDLE;

#define WAIT_OBJECT_0 0u
#define WAIT_TIMEOUT 0x102u
#define WAIT_FAILED 0xFFFFFFFFu
#define INFINITE 0xFFFFFFFFu
#define STILL_ACTIVE 259u
#define CTRL_C_EVENT 0u
#define ERROR_INVALID_HANDLE 6
#define MAX_HANDLES 256

enum kind { FREE, PROCESS, THREAD, TOKEN };

struct handle {
    enum kind kind;
    pid_t pid;
    int exited;
    DWORD exit_code;
};

typedef struct {
    HANDLE hProcess;
    HANDLE hThread;
    DWORD dwProcessId;
    DWORD dwThreadId;
} PROCESS_INFORMATION;

static struct handle handles[MAX_HANDLES];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pid_t attached_console;

/* A handle is its table index plus one, times four, as Windows handles are multiples of four. */
static HANDLE new_handle(enum kind kind, pid_t pid)
{
    HANDLE result = NULL;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < MAX_HANDLES; i++) {
        if (handles[i].kind == FREE) {
            handles[i] = (struct handle){ kind, pid, 0, STILL_ACTIVE };
            result = (HANDLE)(intptr_t)((i + 1) * 4);
            break;
        }
    }
    pthread_mutex_unlock(&lock);
    return result;
}

static struct handle *find(HANDLE h, enum kind kind)
{
    intptr_t i = (intptr_t)h / 4 - 1;
    if ((intptr_t)h % 4 != 0 || i < 0 || i >= MAX_HANDLES || handles[i].kind != kind) {
        errno = ERROR_INVALID_HANDLE;
        return NULL;
    }
    return &handles[i];
}

/* Reaps the child of a process handle once it has ended; returns whether it has. */
static int reap(struct handle *p)
{
    int status;
    if (!p->exited && waitpid(p->pid, &status, WNOHANG) == p->pid) {
        p->exited = 1;
        p->exit_code = WIFEXITED(status) ? (DWORD)WEXITSTATUS(status) : 128u + (DWORD)WTERMSIG(status);
    }
    return p->exited;
}

DWORD WTSGetActiveConsoleSessionId(void)
{
    return 1;
}

HANDLE OpenProcess(DWORD access, BOOL inherit, DWORD pid)
{
    return kill((pid_t)pid, 0) == 0 ? new_handle(PROCESS, (pid_t)pid) : NULL;
}

BOOL OpenProcessToken(HANDLE process, DWORD access, HANDLE *token)
{
    if (find(process, PROCESS) == NULL)
        return 0;
    *token = new_handle(TOKEN, 0);
    return *token != NULL;
}

BOOL DuplicateTokenEx(HANDLE token, DWORD access, void *attributes, int level, int type, HANDLE *duplicate)
{
    if (find(token, TOKEN) == NULL)
        return 0;
    *duplicate = new_handle(TOKEN, 0);
    return *duplicate != NULL;
}

BOOL SetTokenInformation(HANDLE token, int information_class, void *information, DWORD length)
{
    return find(token, TOKEN) != NULL;
}

/* Splits a command line by the Windows rules: blanks separate arguments, quotes group them, and
 * backslashes escape a quote. */
static char **split_command_line(const char *line)
{
    size_t size = strlen(line) + 1;
    char **argv = calloc(size + 2, sizeof(char *));
    char *out = malloc(size);
    int argc = 0;
    const char *p = line;
    while (*p) {
        while (*p == ' ' || *p == '\t')
            p++;
        if (!*p)
            break;
        argv[argc++] = out;
        int quoted = 0;
        while (*p && (quoted || (*p != ' ' && *p != '\t'))) {
            int slashes = 0;
            while (*p == '\\') {
                slashes++;
                p++;
            }
            if (*p == '"') {
                for (int i = 0; i < slashes / 2; i++)
                    *out++ = '\\';
                if (slashes % 2)
                    *out++ = '"';
                else
                    quoted = !quoted;
                p++;
            } else {
                for (int i = 0; i < slashes; i++)
                    *out++ = '\\';
                if (*p)
                    *out++ = *p++;
            }
        }
        *out++ = '\0';
    }
    return argv;
}

BOOL CreateProcessAsUser(HANDLE token, const char *application, const char *command_line, void *process_attributes,
                         void *thread_attributes, BOOL inherit, DWORD flags, void *environment, const char *directory,
                         void *startup_info, PROCESS_INFORMATION *information)
{
    if (find(token, TOKEN) == NULL)
        return 0;
    char **argv = split_command_line(command_line);
    if (argv[0] == NULL) {
        errno = EINVAL;
        return 0;
    }
    size_t length = strlen(argv[0]), argc = 0;
    while (argv[argc])
        argc++;
    int managed = length > 4 && strcasecmp(argv[0] + length - 4, ".exe") == 0;
    if (managed) {
        memmove(argv + 1, argv, (argc + 1) * sizeof(char *));
        argv[0] = "mono";
    }
    pid_t pid;
    int error = posix_spawnp(&pid, argv[0], NULL, NULL, argv, environ);
    free(managed ? argv[1] : argv[0]);
    free(argv);
    if (error) {
        errno = error;
        return 0;
    }
    information->hProcess = new_handle(PROCESS, pid);
    information->hThread = new_handle(THREAD, pid);
    information->dwProcessId = (DWORD)pid;
    information->dwThreadId = (DWORD)pid;
    return 1;
}

DWORD WaitForSingleObject(HANDLE process, DWORD milliseconds)
{
    struct timespec start, now;
    clock_gettime(CLOCK_MONOTONIC, &start);
    for (;;) {
        pthread_mutex_lock(&lock);
        struct handle *p = find(process, PROCESS);
        int ended = p != NULL && reap(p);
        pthread_mutex_unlock(&lock);
        if (p == NULL)
            return WAIT_FAILED;
        if (ended)
            return WAIT_OBJECT_0;
        clock_gettime(CLOCK_MONOTONIC, &now);
        long elapsed = (now.tv_sec - start.tv_sec) * 1000 + (now.tv_nsec - start.tv_nsec) / 1000000;
        if (milliseconds != INFINITE && elapsed >= (long)milliseconds)
            return WAIT_TIMEOUT;
        usleep(10000);
    }
}

BOOL GetExitCodeProcess(HANDLE process, DWORD *exit_code)
{
    pthread_mutex_lock(&lock);
    struct handle *p = find(process, PROCESS);
    if (p != NULL)
        *exit_code = reap(p) ? p->exit_code : STILL_ACTIVE;
    pthread_mutex_unlock(&lock);
    return p != NULL;
}

BOOL TerminateProcess(HANDLE process, DWORD exit_code)
{
    pthread_mutex_lock(&lock);
    struct handle *p = find(process, PROCESS);
    int done = p != NULL && (reap(p) || kill(p->pid, SIGKILL) == 0);
    if (done && !p->exited) {
        waitpid(p->pid, NULL, 0);
        p->exited = 1;
        p->exit_code = exit_code;
    }
    pthread_mutex_unlock(&lock);
    return done;
}

BOOL CloseHandle(HANDLE h)
{
    intptr_t i = (intptr_t)h / 4 - 1;
    if ((intptr_t)h % 4 != 0 || i < 0 || i >= MAX_HANDLES || handles[i].kind == FREE) {
        errno = ERROR_INVALID_HANDLE;
        return 0;
    }
    pthread_mutex_lock(&lock);
    handles[i].kind = FREE;
    pthread_mutex_unlock(&lock);
    return 1;
}

BOOL AttachConsole(DWORD pid)
{
    if (kill((pid_t)pid, 0) != 0)
        return 0;
    attached_console = (pid_t)pid;
    return 1;
}

BOOL SetConsoleCtrlHandler(void *handler, BOOL add)
{
    return 1;
}

BOOL GenerateConsoleCtrlEvent(DWORD event, DWORD process_group)
{
    return event == CTRL_C_EVENT && attached_console != 0 && kill(attached_console, SIGINT) == 0;
}

BOOL FreeConsole(void)
{
    attached_console = 0;
    return 1;
}
