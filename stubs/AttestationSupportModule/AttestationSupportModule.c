/*
 * Stand-in for the platform's native attestation module (AttestationSupportModuleDll.dll),
 * which this machine does not have. It keeps the module's three calls and their two-call size
 * protocol (a call without a big enough buffer gets INSUFFICIENT_BUFFER_SIZE and the size), and
 * computes every output from its input. No EPID cryptography is done: the stand-in reads the
 * attestation data as a flat TLV list (2-byte tag, 2-byte length, both big-endian) holding
 * Version (31983), Nonce (31746), EpidGroupId (31748, 4 bytes), PubKeyHash (31750),
 * AppletId (31751), PolicyHash (31752), PolicyVersion (31759, 4 bytes) and SVN (31761, 4 bytes),
 * and checks them against the verification JSON it is passed.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <stdint.h>

enum {
    STATUS_OK = 0, INPUT_IS_NULL = 1, UNSUPPORTED_VERSION = 2, INSUFFICIENT_BUFFER_SIZE = 3,
    NONCE_TOO_SMALL = 4, NONCE_TOO_BIG = 5, INVALID_FORMAT = 6, INVALID_ENVIRONMENT = 7,
    INVALID_DATA = 8, MISSING_GROUP_CERTIFICATE = 13
};

enum {
    TAG_NONCE = 31746, TAG_GROUP_ID = 31748, TAG_PUBKEY_HASH = 31750, TAG_APPLET_ID = 31751,
    TAG_POLICY_HASH = 31752, TAG_POLICY_VERSION = 31759, TAG_SVN = 31761, TAG_VERSION = 31983
};

#define NONCE_MIN 16
#define NONCE_MAX 64
#define MAX_ITEMS 64

typedef struct { int tag; int len; const uint8_t *value; } tlv;

static int parse_tlv(const uint8_t *data, uint32_t size, tlv *items, int *count)
{
    uint32_t pos = 0;
    *count = 0;
    while (pos < size) {
        if (size - pos < 4 || *count == MAX_ITEMS) return 0;
        int tag = (data[pos] << 8) | data[pos + 1];
        int len = (data[pos + 2] << 8) | data[pos + 3];
        pos += 4;
        if (len > (int)(size - pos)) return 0;
        items[*count].tag = tag;
        items[*count].len = len;
        items[*count].value = data + pos;
        (*count)++;
        pos += len;
    }
    return *count > 0;
}

static const tlv *find_tag(const tlv *items, int count, int tag)
{
    for (int i = 0; i < count; i++)
        if (items[i].tag == tag) return &items[i];
    return NULL;
}

static uint32_t be32(const tlv *t)
{
    uint32_t v = 0;
    for (int i = 0; i < t->len && i < 4; i++) v = (v << 8) | t->value[i];
    return v;
}

static int copy_out(const uint8_t *src, uint32_t len, uint8_t *out, uint32_t *outSize)
{
    if (outSize == NULL) return INPUT_IS_NULL;
    if (out == NULL || *outSize < len) {
        *outSize = len;
        return INSUFFICIENT_BUFFER_SIZE;
    }
    memcpy(out, src, len);
    *outSize = len;
    return STATUS_OK;
}

static uint32_t put_tlv(uint8_t *buf, uint32_t pos, int tag, const uint8_t *value, int len)
{
    buf[pos] = (uint8_t)(tag >> 8); buf[pos + 1] = (uint8_t)tag;
    buf[pos + 2] = (uint8_t)(len >> 8); buf[pos + 3] = (uint8_t)len;
    memcpy(buf + pos + 4, value, len);
    return pos + 4 + len;
}

static const uint8_t APPLET_ID[16] = { 0xFA, 0xA5, 0xDB, 0x69, 0xEB, 0x05, 0x45, 0xF0,
                                       0xAD, 0x48, 0x07, 0x9B, 0x45, 0x69, 0x86, 0xEA };

/* The request carries the caller's version and nonce, and the applet the platform must answer for. */
int BuildAttestationRequest(const uint8_t *in, uint32_t inSize, uint8_t *out, uint32_t *outSize)
{
    tlv items[MAX_ITEMS];
    int count;
    if (in == NULL || inSize == 0) return INPUT_IS_NULL;
    if (!parse_tlv(in, inSize, items, &count)) return INVALID_FORMAT;
    const tlv *version = find_tag(items, count, TAG_VERSION);
    const tlv *nonce = find_tag(items, count, TAG_NONCE);
    if (version == NULL || nonce == NULL) return INVALID_FORMAT;
    if (be32(version) != 1) return UNSUPPORTED_VERSION;
    if (nonce->len < NONCE_MIN) return NONCE_TOO_SMALL;
    if (nonce->len > NONCE_MAX) return NONCE_TOO_BIG;

    uint8_t request[3 * 4 + 4 + NONCE_MAX + sizeof(APPLET_ID)];
    uint32_t len = put_tlv(request, 0, TAG_VERSION, version->value, version->len);
    len = put_tlv(request, len, TAG_NONCE, nonce->value, nonce->len);
    len = put_tlv(request, len, TAG_APPLET_ID, APPLET_ID, sizeof(APPLET_ID));
    return copy_out(request, len, out, outSize);
}

int ExtractGroupIDFromAttestationData(const uint8_t *data, uint32_t size, uint32_t *groupId)
{
    tlv items[MAX_ITEMS];
    int count;
    if (data == NULL || size == 0 || groupId == NULL) return INPUT_IS_NULL;
    if (!parse_tlv(data, size, items, &count)) return INVALID_FORMAT;
    const tlv *group = find_tag(items, count, TAG_GROUP_ID);
    if (group == NULL || group->len != 4) return INVALID_FORMAT;
    *groupId = be32(group);
    return STATUS_OK;
}

/* Finds "key": in the JSON text and returns a pointer to its value, or NULL. */
static const char *json_value(const char *json, const char *key)
{
    char pattern[64];
    snprintf(pattern, sizeof pattern, "\"%s\":", key);
    const char *p = strstr(json, pattern);
    return p ? p + strlen(pattern) : NULL;
}

/* Reads a JSON array of byte values; returns the count, or -1 when the key is absent. */
static int json_bytes(const char *json, const char *key, uint8_t *out, int max)
{
    const char *p = json_value(json, key);
    int n = 0;
    if (p == NULL || *p != '[') return -1;
    p++;
    while (*p && *p != ']') {
        char *end;
        long v = strtol(p, &end, 10);
        if (end == p) return -1;
        if (n < max) out[n] = (uint8_t)v;
        n++;
        p = end;
        if (*p == ',') p++;
    }
    return n;
}

static int json_number(const char *json, const char *key, uint32_t *out)
{
    const char *p = json_value(json, key);
    if (p == NULL) return 0;
    *out = (uint32_t)strtoul(p, NULL, 10);
    return 1;
}

/* Reads a JSON string, undoing the \\, \/ and \" escapes. */
static int json_string(const char *json, const char *key, char *out, int max)
{
    const char *p = json_value(json, key);
    int n = 0;
    if (p == NULL || *p != '"') return 0;
    for (p++; *p && *p != '"' && n < max - 1; p++) {
        if (*p == '\\' && p[1]) p++;
        out[n++] = *p;
    }
    out[n] = 0;
    return 1;
}

/* Compares one expected value with the attestation data; "not requested" when the JSON omits it. */
static const char *check_bytes(const char *json, const char *key, const tlv *actual, int *failed)
{
    uint8_t expected[256];
    int n = json_bytes(json, key, expected, sizeof expected);
    if (n < 0) return "not requested";
    if (actual == NULL || actual->len != n || n > (int)sizeof expected || memcmp(expected, actual->value, n) != 0) {
        *failed = 1;
        return "mismatch";
    }
    return "match";
}

int VerifyAttestationResponseTextBased(const uint8_t *data, uint32_t size, const char *json,
                                       uint8_t *results, uint32_t *resultsSize)
{
    tlv items[MAX_ITEMS];
    int count, dataFailed = 0;
    if (data == NULL || size == 0 || json == NULL || resultsSize == NULL) return INPUT_IS_NULL;
    if (!parse_tlv(data, size, items, &count)) return INVALID_FORMAT;
    const tlv *group = find_tag(items, count, TAG_GROUP_ID);
    const tlv *version = find_tag(items, count, TAG_VERSION);
    if (group == NULL || version == NULL) return INVALID_FORMAT;

    int status = STATUS_OK;
    uint32_t expectedVersion = 1;
    json_number(json, "version", &expectedVersion);
    if (be32(version) != expectedVersion) status = UNSUPPORTED_VERSION;

    char epidPath[1024], certPath[1100], appletText[64], appletActual[64] = "";
    if (!json_string(json, "epidFilesPath", epidPath, sizeof epidPath)) strcpy(epidPath, "EpidFiles");
    snprintf(certPath, sizeof certPath, "%s/ClientEpidGroupCert_%08X.cer", epidPath, be32(group));
    FILE *cert = fopen(certPath, "rb");
    long certLength = 0;
    if (cert != NULL) {
        fseek(cert, 0, SEEK_END);
        certLength = ftell(cert);
        fclose(cert);
    }
    const char *certState = certLength > 0 ? "found" : "missing";

    const tlv *applet = find_tag(items, count, TAG_APPLET_ID);
    for (int i = 0; applet != NULL && i < applet->len && i < 31; i++)
        sprintf(appletActual + 2 * i, "%02X", applet->value[i]);
    const char *appletState = "not requested";
    if (json_string(json, "appletId", appletText, sizeof appletText)) {
        appletState = strcasecmp(appletText, appletActual) == 0 ? "match" : "mismatch";
    }

    const char *nonceState = check_bytes(json, "nonce", find_tag(items, count, TAG_NONCE), &dataFailed);
    const char *pubkeyState = check_bytes(json, "pubkeyHash", find_tag(items, count, TAG_PUBKEY_HASH), &dataFailed);
    const char *policyState = check_bytes(json, "policyHash", find_tag(items, count, TAG_POLICY_HASH), &dataFailed);

    uint32_t expected;
    const char *policyVersionState = "not requested", *svnState = "not requested";
    const tlv *policyVersion = find_tag(items, count, TAG_POLICY_VERSION);
    if (json_number(json, "policyVersion", &expected)) {
        int ok = policyVersion != NULL && be32(policyVersion) == expected;
        policyVersionState = ok ? "match" : "mismatch";
        dataFailed |= !ok;
    }
    const tlv *svn = find_tag(items, count, TAG_SVN);
    if (json_number(json, "svn", &expected)) {
        int ok = svn != NULL && be32(svn) >= expected;
        svnState = ok ? "match" : "too low";
        dataFailed |= !ok;
    }

    if (status == STATUS_OK && certLength == 0) status = MISSING_GROUP_CERTIFICATE;
    else if (status == STATUS_OK && strcmp(appletState, "mismatch") == 0) status = INVALID_ENVIRONMENT;
    else if (status == STATUS_OK && dataFailed) status = INVALID_DATA;

    char text[2048];
    int len = snprintf(text, sizeof text,
        "{\"result\":\"%s\",\"groupId\":\"%08X\",\"groupCertificate\":\"%s\",\"appletId\":\"%s\","
        "\"nonce\":\"%s\",\"pubkeyHash\":\"%s\",\"policyHash\":\"%s\",\"policyVersion\":\"%s\",\"svn\":\"%s\"}",
        status == STATUS_OK ? "verified" : "not verified", be32(group), certState, appletState,
        nonceState, pubkeyState, policyState, policyVersionState, svnState);
    /* A buffer sized by an earlier, longer answer is padded with JSON whitespace. */
    if (results != NULL && *resultsSize > (uint32_t)len) memset(results + len, ' ', *resultsSize - len);
    int copied = copy_out((const uint8_t *)text, (uint32_t)len, results, resultsSize);
    return copied == STATUS_OK ? status : copied;
}
