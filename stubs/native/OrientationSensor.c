/*
 * Stand-in for the native orientation-sensor library OrientationSensor.dll. There is no device sensor
 * here: Start (LeNoteViewModelsHelpers OrientationSensor) keeps the caller's callback behind a handle
 * and reports the current status once (0, the unrotated screen); Stop releases the handle.
 * CreateDumpFileA (LeNoteApi EvritraCrashUtil.CreateDump, TelveRia Program):
 * instead of a Windows minidump it writes a small text dump at the given path (process id, time,
 * exception-pointers address and command line). Returns 1 when the file was written, else 0.
 * Windows (x64): cl /LD /Fe:stubs\native\bin\OrientationSensor.dll stubs\native\OrientationSensor.c
 */
#include <stdio.h>
#include <stdlib.h>
#include <time.h>
#ifdef _WIN32
#include <windows.h>
#define EXPORT __declspec(dllexport)
#define getpid() ((int)GetCurrentProcessId())
#else
#include <unistd.h>
#define EXPORT
#endif

EXPORT int CreateDumpFileA(const char *path, void *exceptionPointers)
{
    FILE *dump;
#ifndef _WIN32
    FILE *cmdline;
    int c;
#endif
    char now[32];
    time_t t = time(NULL);

    if (path == NULL || (dump = fopen(path, "w")) == NULL)
    {
        return 0;
    }
    strftime(now, sizeof(now), "%Y-%m-%d %H:%M:%S", localtime(&t));
    fprintf(dump, "LeNote dump\npid: %d\ntime: %s\nexception pointers: %p\ncommand line:", (int)getpid(), now, exceptionPointers);
#ifdef _WIN32
    fprintf(dump, " %s", GetCommandLineA());
#else
    cmdline = fopen("/proc/self/cmdline", "r");
    if (cmdline != NULL)
    {
        while ((c = fgetc(cmdline)) != EOF)
        {
            fputc(c == 0 ? ' ' : c, dump);
        }
        fclose(cmdline);
    }
#endif
    fputc('\n', dump);
    return fclose(dump) == 0 ? 1 : 0;
}

typedef void (*OnOrientation)(int status);

typedef struct
{
    OnOrientation callback;
} Watcher;

EXPORT void *Start(OnOrientation callback)
{
    Watcher *watcher = malloc(sizeof(Watcher));
    if (watcher == NULL)
    {
        return NULL;
    }
    watcher->callback = callback;
    if (callback != NULL)
    {
        callback(0);
    }
    return watcher;
}

EXPORT void Stop(void *handle)
{
    free(handle);
}
