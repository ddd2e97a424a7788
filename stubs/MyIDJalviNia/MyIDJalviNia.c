/*
 * Stand-in for the virtual smart-card reader library (MyIDJalviNia.dll), built as
 * libMyIDJalviNia.so: creates and removes the virtual reader. A new reader gets the lowest free
 * number N, the name "Intercede Virtual Reader N" and the root-enumerated device instance id
 * ROOT\SMARTCARDREADER\000N, and is kept in the reader state shared with the smart-card service
 * stand-in (../winscard/readers.h), which lists it. No driver is installed, so no reboot is asked
 * for. The friendly name is not kept. Results are 0 or a Win32 error code.
 */
#include "../winscard/readers.h"

#define ERROR_INVALID_PARAMETER 87
#define ERROR_WRITE_FAULT 29
#define ERROR_NOT_FOUND 1168
#define ERROR_NO_SYSTEM_RESOURCES 1450
#define INSTANCE_ID_FORMAT "ROOT\\SMARTCARDREADER\\%04d"

/* reboot is a 4-byte BOOL; instance_id receives UTF-16 text and holds at least 26 characters. */
int MyID_Intel_Create(const uint16_t *friendly_name, int32_t *reboot, uint16_t *instance_id)
{
    reader list[MAX_READERS];
    char name[NAME_LEN], id[NAME_LEN];
    if (reboot == NULL || instance_id == NULL) return ERROR_INVALID_PARAMETER;
    int count = load_readers(list);
    if (count == MAX_READERS) return ERROR_NO_SYSTEM_RESOURCES;
    for (int n = 0;; n++) {
        int used = 0;
        snprintf(name, sizeof name, "Intercede Virtual Reader %d", n);
        snprintf(id, sizeof id, INSTANCE_ID_FORMAT, n);
        for (int i = 0; i < count; i++)
            used |= strcmp(list[i].name, name) == 0 || strcmp(list[i].instance_id, id) == 0;
        if (!used) break;
    }
    strcpy(list[count].name, name);
    strcpy(list[count].instance_id, id);
    if (!save_readers(list, count + 1)) return ERROR_WRITE_FAULT;
    size_t i = 0;
    for (; id[i] != '\0'; i++) instance_id[i] = (uint8_t)id[i];
    instance_id[i] = 0;
    *reboot = 0;
    return 0;
}

int MyID_Intel_Remove(const uint16_t *instance_id, int32_t *reboot)
{
    reader list[MAX_READERS];
    char id[NAME_LEN];
    size_t len = 0;
    if (instance_id == NULL || reboot == NULL) return ERROR_INVALID_PARAMETER;
    for (; instance_id[len] != 0 && len < NAME_LEN - 1; len++) id[len] = (char)instance_id[len];
    id[len] = '\0';
    int count = load_readers(list);
    for (int i = 0; i < count; i++) {
        if (strcmp(list[i].instance_id, id) != 0) continue;
        list[i] = list[--count];
        if (!save_readers(list, count)) return ERROR_WRITE_FAULT;
        *reboot = 0;
        return 0;
    }
    return ERROR_NOT_FOUND;
}
