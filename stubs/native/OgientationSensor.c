/*
 * Stand-in for the native orientation-sensor library OgientationSensor.dll (LeNoteViewModelsHelpers OgientationSensor):
 * there is no device sensor here. Start keeps the caller's callback behind a handle and reports the
 * current status once (0, the unrotated screen); Stop releases the handle.
 */
#include <stdlib.h>

typedef void (*OnOgientation)(int status);

typedef struct
{
    OnOgientation callback;
} Watcher;

void *Start(OnOgientation callback)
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

void Stop(void *handle)
{
    free(handle);
}
