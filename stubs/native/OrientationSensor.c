/*
 * Stand-in for OrientationSensor.dll!CreateDumpFileA (004 EvritraCrashUtil.CreateDump, 002 Program):
 * instead of a Windows minidump it writes a small text dump at the given path (process id, time,
 * exception-pointers address and command line). Returns 1 when the file was written, else 0.
 */
#include <stdio.h>
#include <time.h>
#include <unistd.h>

int CreateDumpFileA(const char *path, void *exceptionPointers)
{
    FILE *dump;
    FILE *cmdline;
    char now[32];
    time_t t = time(NULL);
    int c;

    if (path == NULL || (dump = fopen(path, "w")) == NULL)
    {
        return 0;
    }
    strftime(now, sizeof(now), "%Y-%m-%d %H:%M:%S", localtime(&t));
    fprintf(dump, "LeNote dump\npid: %d\ntime: %s\nexception pointers: %p\ncommand line:", (int)getpid(), now, exceptionPointers);
    cmdline = fopen("/proc/self/cmdline", "r");
    if (cmdline != NULL)
    {
        while ((c = fgetc(cmdline)) != EOF)
        {
            fputc(c == 0 ? ' ' : c, dump);
        }
        fclose(cmdline);
    }
    fputc('\n', dump);
    return fclose(dump) == 0 ? 1 : 0;
}
