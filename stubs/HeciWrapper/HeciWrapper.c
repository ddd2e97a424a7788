/*
 * Stand-in for HeciWrapper.dll, the user-mode interface to the management engine's HECI driver
 * that DiscoveryTool's HeciWrapperGen calls. There is no device here: the stand-in answers the
 * MKHI, FWU and ICLS requests the tool sends from a firmware description, a text file named by
 * the HECI_FIRMWARE environment variable, one key=value a line:
 *   version=11.8.50.3425   firmware version, major.minor.hotfix.build
 *   svn=3                  security version number
 *   sku=corporate          corporate, lp (an SPT-LP platform) or sps (server platform services)
 *   rekey=needed           none, needed or done: the EPID re-key state the ICLS client reports
 *   driver=absent          the HECI driver is not installed
 * Without a description, or with driver=absent, HECI_Init reports no driver (0x10).
 * One client is connected at a time (the last one named); a request's reply waits for the next
 * HECI_ReceiveMessage. AMTHI and other clients are not offered.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>

#define NO_DRIVER 0x10
#define IOCTL_DRIVER_VERSION 0x8000E000u
#define IOCTL_CONNECT_CLIENT 0x8000E004u
#define MAX_MESSAGE 2048

/* The first field of each client GUID. */
#define CLIENT_MKHI 0x8E6A6715u
#define CLIENT_FWU 0x309DCDE8u
#define CLIENT_ICLS 0xF908627Du

static struct {
    unsigned major, minor, hotfix, build, svn;
    char sku[32], rekey[32], driver[32];
} fw;
static uint32_t client;
static uint8_t reply[MAX_MESSAGE];
static int reply_length;

static int read_description(void)
{
    const char *path = getenv("HECI_FIRMWARE");
    FILE *file = path ? fopen(path, "r") : NULL;
    char line[256];
    if (!file) return 0;
    memset(&fw, 0, sizeof fw);
    while (fgets(line, sizeof line, file)) {
        sscanf(line, "version=%u.%u.%u.%u", &fw.major, &fw.minor, &fw.hotfix, &fw.build);
        sscanf(line, "svn=%u", &fw.svn);
        sscanf(line, "sku=%31[^ \r\n]", fw.sku);
        sscanf(line, "rekey=%31[^ \r\n]", fw.rekey);
        sscanf(line, "driver=%31[^ \r\n]", fw.driver);
    }
    fclose(file);
    return strcmp(fw.driver, "absent") != 0;
}

static void put16(int offset, unsigned value) { memcpy(reply + offset, &(uint16_t){ (uint16_t)value }, 2); }
static void put32(int offset, uint32_t value) { memcpy(reply + offset, &value, 4); }

/* A version block: minor (2 bytes), major high byte, major low byte (set for SPS), build, hotfix. */
static void put_version(int offset)
{
    put16(offset, fw.minor);
    reply[offset + 2] = (uint8_t)fw.major;
    reply[offset + 3] = strcmp(fw.sku, "sps") == 0;
    put16(offset + 4, fw.build);
    put16(offset + 6, fw.hotfix);
}

/* MKHI: a 4-byte header (group ID in the low byte, command above it) that the reply repeats. */
static void answer_mkhi(const uint8_t *request, int length)
{
    uint32_t header;
    if (length < 4) return;
    memcpy(&header, request, 4);
    put32(0, header);
    if (header == 0x2FF) {                      /* firmware version */
        put_version(4);                         /* operational */
        put_version(12);                        /* recovery */
        reply_length = strcmp(fw.sku, "sps") == 0 ? 20 : 28;
    } else if (header == 0x20C) {               /* anti-rollback status: SVNs per usage, 4 + 1072 bytes */
        put32(4 + 16 + 3 * 4, fw.svn);
        reply_length = 4 + 1072;
    } else if (header == 0x203 && length >= 8) {  /* capability rule; rule 29 is the platform type */
        unsigned rule = request[4] | request[5] << 8;
        memcpy(reply + 4, request + 4, 4);
        reply[8] = 4;
        put32(9, rule == 29 ? (strcmp(fw.sku, "lp") == 0 ? 1u : 2u) << 20 : 0);
        reply_length = 13;
    }
}

/* FWU: message type 1 asks for the SVN; the reply is the type and the SVN. */
static void answer_fwu(const uint8_t *request, int length)
{
    uint32_t type;
    if (length < 4) return;
    memcpy(&type, request, 4);
    if (type != 1) return;
    put32(0, type);
    put32(4, fw.svn);
    reply_length = 8;
}

/* ICLS: command 0x14000000 (at offset 4) asks for the EPID provisioning status; bit 0x40 of the
 * status word (offset 32 of the 40-byte reply) means a re-key is needed. */
static void answer_icls(const uint8_t *request, int length)
{
    uint32_t command;
    if (length < 8) return;
    memcpy(&command, request + 4, 4);
    if (command != 0x14000000u) return;
    put16(0, 0x0300);
    put32(4, command);
    put32(8, 28);
    put32(16, 0x00030000);
    put32(28, 8);
    put32(32, strcmp(fw.rekey, "needed") == 0 ? 0x40 : 0);
    put32(36, 0xAB);
    reply_length = 40;
}

int HECI_Init(const uint8_t *device_guid)
{
    (void)device_guid;
    client = 0;
    reply_length = 0;
    return read_description() ? 0 : NO_DRIVER;
}

void HECI_Deinit(void)
{
    client = 0;
    reply_length = 0;
}

int HECI_doIoctl(uint32_t code, const uint8_t *in, int in_length, uint8_t *out, int out_length)
{
    uint32_t id;
    if (out_length < 5) return -1;
    if (code == IOCTL_DRIVER_VERSION) {
        uint8_t version[5] = { 2, 1, 0, 100, 0 };  /* driver 2.1.0, build 100 */
        memcpy(out, version, 5);
        return 5;
    }
    if (code != IOCTL_CONNECT_CLIENT || in_length < 16) return -1;
    memcpy(&id, in, 4);
    if (id != CLIENT_MKHI && id != CLIENT_FWU && id != CLIENT_ICLS) return -1;
    client = id;
    uint32_t max = MAX_MESSAGE;
    memcpy(out, &max, 4);
    out[4] = 1;                                 /* protocol version */
    return 5;
}

int HECI_SendMessage(const uint8_t *buffer, int length, int timeout)
{
    (void)timeout;
    reply_length = 0;
    memset(reply, 0, sizeof reply);
    if (client == CLIENT_MKHI) answer_mkhi(buffer, length);
    else if (client == CLIENT_FWU) answer_fwu(buffer, length);
    else if (client == CLIENT_ICLS) answer_icls(buffer, length);
    else return -1;
    return length;
}

int HECI_ReceiveMessage(uint8_t *buffer, int length, int timeout)
{
    (void)timeout;
    int n = reply_length < length ? reply_length : length;
    memcpy(buffer, reply, n);
    reply_length = 0;
    return n;
}
