/*
 * The virtual readers' state, shared by the smart-card service stand-in (winscard.c) and the
 * virtual-reader library stand-in (../MyIDJalviNia/MyIDJalviNia.c): a text file beside the loaded
 * library, virtual-readers.txt, with one "reader name<TAB>device instance id" line per reader. Like
 * a device on the system, a reader made by one process is listed and removed by another.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>

#define MAX_READERS 16
#define NAME_LEN 64

typedef struct { char name[NAME_LEN]; char instance_id[NAME_LEN]; } reader;

static void state_path(char *path, size_t size)
{
    Dl_info info;
    const char *slash = NULL;
    if (dladdr((void *)state_path, &info) && info.dli_fname != NULL)
        slash = strrchr(info.dli_fname, '/');
    if (slash == NULL)
        snprintf(path, size, "virtual-readers.txt");
    else
        snprintf(path, size, "%.*s/virtual-readers.txt", (int)(slash - info.dli_fname), info.dli_fname);
}

static int load_readers(reader *readers)
{
    char path[4096], line[2 * NAME_LEN + 2];
    int count = 0;
    state_path(path, sizeof path);
    FILE *f = fopen(path, "r");
    if (f == NULL) return 0;
    while (count < MAX_READERS && fgets(line, sizeof line, f) != NULL) {
        char *tab = strchr(line, '\t');
        if (tab == NULL) continue;
        *tab = '\0';
        tab[1 + strcspn(tab + 1, "\n")] = '\0';
        snprintf(readers[count].name, NAME_LEN, "%s", line);
        snprintf(readers[count].instance_id, NAME_LEN, "%s", tab + 1);
        count++;
    }
    fclose(f);
    return count;
}

static int save_readers(const reader *readers, int count)
{
    char path[4096];
    state_path(path, sizeof path);
    FILE *f = fopen(path, "w");
    if (f == NULL) return 0;
    for (int i = 0; i < count; i++)
        fprintf(f, "%s\t%s\n", readers[i].name, readers[i].instance_id);
    return fclose(f) == 0;
}
