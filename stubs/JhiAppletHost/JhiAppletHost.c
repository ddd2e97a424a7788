/* Stand-in for the platform's applet host (JHI.dll), which installs applets into the firmware and keeps their
   packages. Built into libJHI.so and mapped from JHI.dll in IA_Recovery.exe.config; IA_Recovery's
   AppletUninstaller calls it.
   The host's store is the folder named by the JHI_REPOSITORY environment variable: <APPLETID>.dalp is the
   package the host keeps for an applet, <APPLETID>.installed marks the applet installed, and <APPLETID>.sessions
   holds the number of sessions open to it (none when absent). Without that folder the host is not running. */

#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <sys/stat.h>

enum
{
    JHI_SUCCESS = 0,
    JHI_SERVICE_UNAVAILABLE = 1,
    JHI_APPLET_NOT_INSTALLED = 2,
    JHI_SESSIONS_OPEN = 3,
    JHI_PACKAGE_NOT_FOUND = 4,
    JHI_INTERNAL_ERROR = 5
};

static void store_path(char *path, size_t size, const char *store, const char *appletId, const char *extension)
{
    snprintf(path, size, "%s/%s%s", store, appletId, extension);
}

/* Connects to the host: the handle is the store folder. */
int JHI_Initialize(void **handle)
{
    const char *store = getenv("JHI_REPOSITORY");
    struct stat info;
    if (store == NULL || stat(store, &info) != 0 || !S_ISDIR(info.st_mode))
    {
        return JHI_SERVICE_UNAVAILABLE;
    }
    *handle = strdup(store);
    return *handle != NULL ? JHI_SUCCESS : JHI_INTERNAL_ERROR;
}

int JHI_Deinit(void *handle)
{
    free(handle);
    return JHI_SUCCESS;
}

/* Removes an installed applet; an open session keeps it in place. */
int JHI_Uninstall(void *handle, const char *appletId)
{
    char path[4096];
    unsigned int sessions = 0;
    FILE *file;
    store_path(path, sizeof path, handle, appletId, ".installed");
    if (access(path, F_OK) != 0)
    {
        return JHI_APPLET_NOT_INSTALLED;
    }
    store_path(path, sizeof path, handle, appletId, ".sessions");
    if ((file = fopen(path, "r")) != NULL)
    {
        if (fscanf(file, "%u", &sessions) != 1)
        {
            sessions = 0;
        }
        fclose(file);
    }
    if (sessions > 0)
    {
        return JHI_SESSIONS_OPEN;
    }
    store_path(path, sizeof path, handle, appletId, ".installed");
    return unlink(path) == 0 ? JHI_SUCCESS : JHI_INTERNAL_ERROR;
}

/* Installs an applet from the package the host keeps for it. */
int JHI_Install(void *handle, const char *appletId)
{
    char path[4096];
    FILE *file;
    store_path(path, sizeof path, handle, appletId, ".dalp");
    if (access(path, R_OK) != 0)
    {
        return JHI_PACKAGE_NOT_FOUND;
    }
    store_path(path, sizeof path, handle, appletId, ".installed");
    if ((file = fopen(path, "w")) == NULL)
    {
        return JHI_INTERNAL_ERROR;
    }
    fclose(file);
    return JHI_SUCCESS;
}
