/*
 * Stand-in for the Windows smart-card service's client library (winscard.dll), built as
 * libwinscard.so: a resource-manager context, the reader list and a reader's device instance id,
 * the calls SmartCardTasks makes. The readers are the virtual readers that the virtual-reader
 * library stand-in creates, read from their shared state (readers.h). Reader groups are not kept:
 * every reader is listed. No card is ever present.
 */
#include "readers.h"

#define SCARD_S_SUCCESS 0
#define SCARD_E_INVALID_HANDLE 0x80100003u
#define SCARD_E_INVALID_PARAMETER 0x80100004u
#define SCARD_E_NO_MEMORY 0x80100006u
#define SCARD_E_INSUFFICIENT_BUFFER 0x80100008u
#define SCARD_E_UNKNOWN_READER 0x80100009u
#define SCARD_E_NO_READERS_AVAILABLE 0x8010002Eu
#define MAX_CONTEXTS 64

static intptr_t contexts[MAX_CONTEXTS];
static intptr_t last_context = 0x1000;

static intptr_t *find_context(intptr_t context)
{
    for (int i = 0; context != 0 && i < MAX_CONTEXTS; i++)
        if (contexts[i] == context) return &contexts[i];
    return NULL;
}

uint32_t SCardEstablishContext(uint32_t scope, const void *reserved1, const void *reserved2, intptr_t *context)
{
    if (context == NULL) return SCARD_E_INVALID_PARAMETER;
    for (int i = 0; i < MAX_CONTEXTS; i++)
        if (contexts[i] == 0) {
            *context = contexts[i] = ++last_context;
            return SCARD_S_SUCCESS;
        }
    return SCARD_E_NO_MEMORY;
}

uint32_t SCardReleaseContext(intptr_t context)
{
    intptr_t *slot = find_context(context);
    if (slot == NULL) return SCARD_E_INVALID_HANDLE;
    *slot = 0;
    return SCARD_S_SUCCESS;
}

/* Copies len bytes out, or with out NULL only gives the length, as the two-call protocol asks. */
static uint32_t copy_out(const char *src, uint32_t len, char *out, uint32_t *out_len)
{
    uint32_t room = *out_len;
    *out_len = len;
    if (out == NULL) return SCARD_S_SUCCESS;
    if (room < len) return SCARD_E_INSUFFICIENT_BUFFER;
    memcpy(out, src, len);
    return SCARD_S_SUCCESS;
}

/* The names as a multi-string: each ended by a NUL, the list by one more. */
uint32_t SCardListReadersA(intptr_t context, const char *groups, char *readers, uint32_t *readers_len)
{
    reader list[MAX_READERS];
    char names[MAX_READERS * NAME_LEN + 1];
    uint32_t len = 0;
    if (find_context(context) == NULL) return SCARD_E_INVALID_HANDLE;
    if (readers_len == NULL) return SCARD_E_INVALID_PARAMETER;
    int count = load_readers(list);
    if (count == 0) return SCARD_E_NO_READERS_AVAILABLE;
    for (int i = 0; i < count; i++) {
        strcpy(names + len, list[i].name);
        len += strlen(list[i].name) + 1;
    }
    names[len++] = '\0';
    return copy_out(names, len, readers, readers_len);
}

uint32_t SCardGetReaderDeviceInstanceIdA(intptr_t context, const char *reader_name, char *instance_id, uint32_t *instance_id_len)
{
    reader list[MAX_READERS];
    if (find_context(context) == NULL) return SCARD_E_INVALID_HANDLE;
    if (reader_name == NULL || instance_id_len == NULL) return SCARD_E_INVALID_PARAMETER;
    int count = load_readers(list);
    for (int i = 0; i < count; i++)
        if (strcmp(list[i].name, reader_name) == 0)
            return copy_out(list[i].instance_id, strlen(list[i].instance_id) + 1, instance_id, instance_id_len);
    return SCARD_E_UNKNOWN_READER;
}
