/* Stands in for winspool.drv (the Windows print spooler API) under Mono on Linux, for the raw printing calls of
   RawPrinterHelper: a document (StartDocPrinterA .. EndDocPrinter) becomes one CUPS job on the printer named in
   OpenPrinterA, sent with `lp -d <printer> -t <document name>`; data type "RAW" adds `-o raw`, so the bytes reach the
   printer unchanged. Mono finds it by file name: libwinspool.Drv.so beside the assembly that imports "winspool.Drv". */
#include <fcntl.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/wait.h>
#include <unistd.h>

typedef struct { char *name; pid_t pid; int fd; } printer;
typedef struct { char *pDocName, *pOutputFile, *pDatatype; } DOC_INFO_1A;

int OpenPrinterA(const char *name, printer **handle, void *defaults)
{
    if (!name || !*name || !handle) return 0;
    printer *p = calloc(1, sizeof *p);
    p->name = strdup(name);
    p->pid = -1;
    p->fd = -1;
    *handle = p;
    return 1;
}

int StartDocPrinterA(printer *p, int level, DOC_INFO_1A *info)
{
    int fds[2];
    if (!p || level != 1 || p->fd >= 0 || pipe(fds)) return 0;
    const char *argv[] = { "lp", "-s", "-d", p->name, "-t", info && info->pDocName ? info->pDocName : "document", NULL, NULL, NULL };
    if (info && info->pDatatype && !strcasecmp(info->pDatatype, "RAW")) { argv[6] = "-o"; argv[7] = "raw"; }
    pid_t pid = fork();
    if (pid == 0) {
        dup2(fds[0], 0);
        close(fds[0]);
        close(fds[1]);
        execvp("lp", (char **)argv);
        _exit(127);
    }
    close(fds[0]);
    if (pid < 0) { close(fds[1]); return 0; }
    fcntl(fds[1], F_SETFD, FD_CLOEXEC);
    p->pid = pid;
    p->fd = fds[1];
    return 1;
}

int StartPagePrinter(printer *p) { return p && p->fd >= 0; }

int EndPagePrinter(printer *p) { return p && p->fd >= 0; }

int WritePrinter(printer *p, const char *bytes, int count, int *written)
{
    *written = 0;
    if (!p || p->fd < 0) return 0;
    while (*written < count) {
        ssize_t n = write(p->fd, bytes + *written, count - *written);
        if (n <= 0) return 0;
        *written += n;
    }
    return 1;
}

/* The job is queued once lp has read the whole document and exited with 0. */
int EndDocPrinter(printer *p)
{
    int status = -1;
    if (!p || p->fd < 0) return 0;
    close(p->fd);
    p->fd = -1;
    waitpid(p->pid, &status, 0);
    p->pid = -1;
    return WIFEXITED(status) && WEXITSTATUS(status) == 0;
}

int ClosePrinter(printer *p)
{
    if (!p) return 0;
    if (p->fd >= 0) EndDocPrinter(p);
    free(p->name);
    free(p);
    return 1;
}
