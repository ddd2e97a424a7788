/* Stand-in for the MFA engine service and its protected PIN-pad display (a device), which the
   engine adapter (008, GALDEZO.MFA.Adapter) reaches through the engine's client library
   MfaEngine.dll. Built into libMfaEngine.so and mapped by a dllmap in
   GALDEZO.MFA.Adapter.dll.config.

   It answers from the state it holds:
   - the policy, read afresh on each call from the file named by MFA_POLICY_FILE (default
     mfa-policy.txt in the current directory); no file means no policy installed. One entry a
     line, '#' lines and blank lines ignored:
       version <n>
       factor <declaration name> <definition name> <supported|unsupported>
       action <factor>[+<factor>...] <action name: rest of the line>   (one factor set)
       property <key> <value> <action name: rest of the line>
       parameter <factor> <key> <value>                                (enrollment parameter)
       iphone <factor> <NOT_ALLOWED|NOT_RECOMMENDED|ALLOWED>            (Bluetooth factors: the
                                            EnrollmentValidity of an Apple phone; any other is ALLOWED)
   - the enrollments and unenrollments, kept in memory as they happen (per user SID and factor);
   - the Bluetooth devices in range, read afresh from the file named by BLUETOOTH_DEVICES_FILE
     (default bluetooth-devices.txt), shared with the Bluetooth pairing stand-ins: one device a
     line, <address: 12 hex digits> <classic|ble> <paired|unpaired> <apple|nonapple|unknown> <name>;
   - the PIN pad: ten digit keys in two rows of five over the area the adapter creates it in,
     the digits shuffled on each creation (the host never learns which digit a key carries).
   Not modelled: the engine's own proof prompts (an unenroll or an external enrollment is done at
   once) and the phone confirming the code a secure Bluetooth enrollment shows (the device is
   enrolled at once).

   The adapter sends one request per call: a verb and its arguments, separated by tabs. The
   engine returns its result code and writes a reply of lines of tab-separated fields. */

#include <pthread.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>

/* Result codes, as the adapter's SuccessCode and ErrorCode name them. */
#define OK 0
#define APPLET_ERR_PIN_POLICY_FAILURE 0x15
#define INVALID_PARAMETER_ERROR (int)0xA0000035
#define NOT_IMPLEMENTED_ERROR (int)0xA0000034
#define ENROLLMENT_ERROR (int)0xA0000038
#define ENROLLMENT_LIMIT_REACHED_ERROR (int)0xA0000040
#define NOT_ENROLLED_ERROR (int)0xA0000041
#define POLICY_NOT_SET_ERROR (int)0xA0000050
#define UNSUPPORTED_FACTOR (int)0xA0000052
#define FACTOR_NOT_PRE_ENROLLED (int)0xA0000053

/* Native enrollment status values (the adapter maps them to FactorEnrollmentStatus). */
#define STATUS_ENROLLED 2
#define STATUS_UNSUPPORTED 4

#define MAX 64
#define TEXT 128

typedef struct { char decl[TEXT], def[TEXT]; int supported; } Factor;
typedef struct { char action[TEXT], factors[TEXT * 2]; } FactorSet;
typedef struct { char owner[TEXT], key[TEXT], value[TEXT]; } Setting;

static struct
{
    int version, factors, sets, properties, parameters, iphones;
    Factor factor[MAX];
    FactorSet set[MAX];
    Setting property[MAX], parameter[MAX], iphone[MAX];
} policy;

typedef struct { char sid[TEXT], factor[TEXT], properties[TEXT * 4]; } Enrollment;
static Enrollment enrollment[MAX];
static int enrollments;

static struct { int x, y, width, height, button_x, button_y, digit[10], key_down, length, error; char entry[MAX]; } pad;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static char *out;
static int out_size, out_length;

static void reply(const char *format, ...)
{
    va_list args;
    va_start(args, format);
    int n = vsnprintf(out + out_length, out_size - out_length, format, args);
    va_end(args);
    if (n > 0)
        out_length = out_length + n < out_size ? out_length + n : out_size - 1;
}

static const char *path(const char *variable, const char *fallback)
{
    const char *value = getenv(variable);
    return value && *value ? value : fallback;
}

static char *trim(char *line)
{
    line[strcspn(line, "\r\n")] = 0;
    while (*line == ' ' || *line == '\t')
        line++;
    return line;
}

/* Reads the policy file; 0 when there is none. */
static int load_policy(void)
{
    FILE *file = fopen(path("MFA_POLICY_FILE", "mfa-policy.txt"), "r");
    char buffer[1024];
    if (!file)
        return 0;
    memset(&policy, 0, sizeof policy);
    while (fgets(buffer, sizeof buffer, file))
    {
        char *line = trim(buffer), word[16], supported[16];
        Factor *f = &policy.factor[policy.factors];
        FactorSet *s = &policy.set[policy.sets];
        Setting *p = &policy.property[policy.properties], *q = &policy.parameter[policy.parameters], *i = &policy.iphone[policy.iphones];
        if (*line == '#' || sscanf(line, "%15s", word) != 1)
            continue;
        if (!strcmp(word, "version"))
            sscanf(line, "version %d", &policy.version);
        else if (!strcmp(word, "factor") && policy.factors < MAX && sscanf(line, "factor %127s %127s %15s", f->decl, f->def, supported) == 3)
            f->supported = !strcmp(supported, "supported"), policy.factors++;
        else if (!strcmp(word, "action") && policy.sets < MAX && sscanf(line, "action %255s %127[^\n]", s->factors, s->action) == 2)
            policy.sets++;
        else if (!strcmp(word, "property") && policy.properties < MAX && sscanf(line, "property %127s %127s %127[^\n]", p->key, p->value, p->owner) == 3)
            policy.properties++;
        else if (!strcmp(word, "parameter") && policy.parameters < MAX && sscanf(line, "parameter %127s %127s %127s", q->owner, q->key, q->value) == 3)
            policy.parameters++;
        else if (!strcmp(word, "iphone") && policy.iphones < MAX && sscanf(line, "iphone %127s %127s", i->owner, i->value) == 2)
            policy.iphones++;
    }
    fclose(file);
    return 1;
}

static Factor *find_factor(const char *name)
{
    for (int i = 0; i < policy.factors; i++)
        if (!strcmp(policy.factor[i].decl, name))
            return &policy.factor[i];
    return NULL;
}

static const char *find_setting(Setting *settings, int count, const char *owner, const char *key)
{
    for (int i = 0; i < count; i++)
        if (!strcmp(settings[i].owner, owner) && (!key || !strcmp(settings[i].key, key)))
            return settings[i].value;
    return NULL;
}

/* Whether the factor set (names joined by '+') names the factor. */
static int in_set(const FactorSet *set, const char *factor)
{
    size_t n = strlen(factor);
    for (const char *p = set->factors; *p; p += strcspn(p, "+"), p += *p == '+')
        if (strcspn(p, "+") == n && !strncmp(p, factor, n))
            return 1;
    return 0;
}

static Enrollment *find_enrollment(const char *sid, const char *factor)
{
    for (int i = 0; i < enrollments; i++)
        if (!strcmp(enrollment[i].sid, sid) && !strcmp(enrollment[i].factor, factor))
            return &enrollment[i];
    return NULL;
}

/* Records (or renews) an enrollment with its "property\t<key>\t<value>\n" lines. */
static int enroll(const char *sid, const char *factor, const char *properties)
{
    Enrollment *e = find_enrollment(sid, factor);
    if (!e && enrollments == MAX)
        return ENROLLMENT_LIMIT_REACHED_ERROR;
    if (!e)
        e = &enrollment[enrollments++];
    snprintf(e->sid, TEXT, "%s", sid);
    snprintf(e->factor, TEXT, "%s", factor);
    snprintf(e->properties, sizeof e->properties, "%s", properties);
    return OK;
}

/* A factor of the policy that this machine supports, else the error to give. */
static int check_factor(const char *name)
{
    Factor *f = find_factor(name);
    return f && f->supported ? OK : UNSUPPORTED_FACTOR;
}

/* factor <declaration> <definition> <supported> <enrolled> <each action whose sets name it> */
static void reply_factor(const Factor *f, const char *sid)
{
    reply("factor\t%s\t%s\t%d\t%d", f->decl, f->def, f->supported, find_enrollment(sid, f->decl) != NULL);
    for (int i = 0; i < policy.sets; i++)
    {
        int earlier = 0;
        for (int j = 0; j < i; j++)
            earlier |= !strcmp(policy.set[j].action, policy.set[i].action) && in_set(&policy.set[j], f->decl);
        if (!earlier && in_set(&policy.set[i], f->decl))
            reply("\t%s", policy.set[i].action);
    }
    reply("\n");
}

static int action_factors(const char *action, const char *sid)
{
    int found = 0;
    reply("version\t%d\n", policy.version);
    for (int i = 0; i < policy.sets; i++)
        if (!strcmp(policy.set[i].action, action))
        {
            char factors[TEXT * 2];
            snprintf(factors, sizeof factors, "%s", policy.set[i].factors);
            for (char *p = factors; (p = strchr(p, '+')); )
                *p = '\t';
            reply("set\t%s\n", factors);
            found = 1;
        }
    for (int i = 0; i < policy.factors; i++)
        for (int j = 0; j < policy.sets; j++)
            if (!strcmp(policy.set[j].action, action) && in_set(&policy.set[j], policy.factor[i].decl))
            {
                reply_factor(&policy.factor[i], sid);
                break;
            }
    for (int i = 0; i < policy.properties; i++)
        if (!strcmp(policy.property[i].owner, action))
            reply("property\t%s\t%s\n", policy.property[i].key, policy.property[i].value), found = 1;
    return found ? OK : INVALID_PARAMETER_ERROR;
}

static int iphone_state(const char *factor)
{
    const char *state = find_setting(policy.iphone, policy.iphones, factor, NULL);
    return !state ? 0 : !strcmp(state, "ALLOWED") ? 2 : !strcmp(state, "NOT_RECOMMENDED") ? 1 : 0;
}

/* Calls back for each device in range: address, type (1 classic, 2 ble, 0 other), paired,
   vendor (1 apple, 2 nonapple, 0 unknown), name. */
static int for_each_device(int (*visit)(const char *, int, int, int, const char *, void *), void *context)
{
    FILE *file = fopen(path("BLUETOOTH_DEVICES_FILE", "bluetooth-devices.txt"), "r");
    char buffer[512], address[16], type[16], paired[16], vendor[16], name[256];
    int result = 0;
    while (file && !result && fgets(buffer, sizeof buffer, file))
    {
        char *line = trim(buffer);
        if (*line == '#' || sscanf(line, "%15s %15s %15s %15s %255[^\n]", address, type, paired, vendor, name) != 5)
            continue;
        result = visit(address, !strcmp(type, "classic") ? 1 : !strcmp(type, "ble") ? 2 : 0, !strcmp(paired, "paired"),
                       !strcmp(vendor, "apple") ? 1 : !strcmp(vendor, "nonapple") ? 2 : 0, name, context);
    }
    if (file)
        fclose(file);
    return result;
}

static int list_device(const char *address, int type, int paired, int vendor, const char *name, void *context)
{
    reply("device\t%s\t%d\t%d\t%d\t%s\n", address, type, paired, vendor, name);
    return 0;
}

typedef struct { const char *address; int type, found, paired, vendor; } Wanted;

static int match_device(const char *address, int type, int paired, int vendor, const char *name, void *context)
{
    Wanted *w = context;
    if (strcasecmp(address, w->address) || type != w->type)
        return 0;
    w->found = 1, w->paired = paired, w->vendor = vendor;
    return 1;
}

/* Enrolls the device in range with that address and type, once it is paired. */
static int enroll_bluetooth(const char *sid, const char *factor, const char *address, int type)
{
    static const char *validity[] = { "NOT_ALLOWED", "NOT_RECOMMENDED", "ALLOWED" };
    Wanted w = { address, type };
    char properties[TEXT * 2], colons[18] = "";
    int hr = check_factor(factor);
    if (hr != OK)
        return hr;
    for_each_device(match_device, &w);
    if (!w.found || strlen(address) != 12)
        return ENROLLMENT_ERROR;
    if (!w.paired)
        return FACTOR_NOT_PRE_ENROLLED;
    for (int i = 0; i < 6; i++)
        snprintf(colons + 3 * i, 4, i < 5 ? "%.2s:" : "%.2s", address + 2 * i);
    snprintf(properties, sizeof properties, "property\tBDAddress\t%s\nproperty\tPhone\t%s\nproperty\tEnrollmentValidity\t%s\n",
             colons, w.vendor == 1 ? "iPhone" : "Other", w.vendor == 1 ? validity[iphone_state(factor)] : "ALLOWED");
    return enroll(sid, factor, properties);
}

/* The pad key under a point, or -1. */
static int key_at(int x, int y)
{
    int cell_x = pad.width / 5, cell_y = pad.height / 2;
    if (cell_x <= 0 || cell_y <= 0 || x < pad.x || y < pad.y || x >= pad.x + 5 * cell_x || y >= pad.y + 2 * cell_y)
        return -1;
    int column = (x - pad.x) / cell_x, row = (y - pad.y) / cell_y;
    int dx = abs(x - pad.x - column * cell_x - cell_x / 2), dy = abs(y - pad.y - row * cell_y - cell_y / 2);
    if ((pad.button_x && 2 * dx > pad.button_x) || (pad.button_y && 2 * dy > pad.button_y))
        return -1;
    return row * 5 + column;
}

static void pad_create(int x, int y, int width, int height, int button_x, int button_y)
{
    static int seeded;
    if (!seeded)
        srand((unsigned) time(NULL)), seeded = 1;
    pad.x = x, pad.y = y, pad.width = width, pad.height = height, pad.button_x = button_x, pad.button_y = button_y;
    for (int i = 0; i < 10; i++)
        pad.digit[i] = i;
    for (int i = 9; i > 0; i--)
    {
        int j = rand() % (i + 1), t = pad.digit[i];
        pad.digit[i] = pad.digit[j], pad.digit[j] = t;
    }
    pad.key_down = -1, pad.length = 0;
}

/* A click ends on the key it began on: 0 a digit new to the entry, 1 a repeated one, 2 none. */
static int pad_mouse_up(int x, int y)
{
    int key = key_at(x, y), target = 2;
    if (key >= 0 && key == pad.key_down && pad.length < MAX - 1)
    {
        char digit = (char) ('0' + pad.digit[key]);
        target = memchr(pad.entry, digit, pad.length) ? 1 : 0;
        pad.entry[pad.length++] = digit;
    }
    pad.key_down = -1;
    return target;
}

/* The entry becomes the user's PIN if it is as long as the policy's pinMinLength. */
static int pad_submit(const char *sid, const char *factor)
{
    const char *minimum = find_setting(policy.parameter, policy.parameters, factor, "pinMinLength");
    int hr = check_factor(factor), length = pad.length;
    pad.length = 0;
    if (hr != OK)
        return hr;
    if (length == 0 || (minimum && length < atoi(minimum)))
        return pad.error = APPLET_ERR_PIN_POLICY_FAILURE;
    return enroll(sid, factor, "");
}

static int handle(int argc, char **argv)
{
    const char *verb = argv[0];
    Enrollment *e;
    int hr;
    if (!strcmp(verb, "policy"))
    {
        reply("installation\t%d\n", load_policy() ? 1 : 2);
        return OK;
    }
    if (!strncmp(verb, "ptd-", 4) && strcmp(verb, "ptd-open") && strcmp(verb, "ptd-submit"))
    {
        if (!strcmp(verb, "ptd-create") && argc == 7)
            pad_create(atoi(argv[1]), atoi(argv[2]), atoi(argv[3]), atoi(argv[4]), atoi(argv[5]), atoi(argv[6]));
        else if (!strcmp(verb, "ptd-down") && argc == 3)
            pad.key_down = key_at(atoi(argv[1]), atoi(argv[2]));
        else if (!strcmp(verb, "ptd-up") && argc == 3)
            reply("target\t%d\n", pad_mouse_up(atoi(argv[1]), atoi(argv[2])));
        else if (!strcmp(verb, "ptd-reset"))
            pad.length = 0;
        else if (!strcmp(verb, "ptd-status"))
            reply("status\t%d\n", pad.error);
        else if (!strcmp(verb, "ptd-dismiss"))
            pad.error = 0, pad.length = 0;
        else if (strcmp(verb, "ptd-paint"))   /* the stand-in pad has no screen to paint */
            return INVALID_PARAMETER_ERROR;
        return OK;
    }
    if (!load_policy())
        return POLICY_NOT_SET_ERROR;
    if (!strcmp(verb, "factors") && argc == 2)
    {
        reply("version\t%d\n", policy.version);
        for (int i = 0; i < policy.factors; i++)
            reply_factor(&policy.factor[i], argv[1]);
        return OK;
    }
    if (!strcmp(verb, "action") && argc == 3)
        return action_factors(argv[1], argv[2]);
    if (!strcmp(verb, "btstate") && argc == 2)
    {
        reply("supported\t%d\niphone\t%d\n", check_factor(argv[1]) == OK, iphone_state(argv[1]));
        return OK;
    }
    if (!strcmp(verb, "parameters") && argc == 2)
    {
        if (!find_factor(argv[1]))
            return UNSUPPORTED_FACTOR;
        for (int i = 0; i < policy.parameters; i++)
            if (!strcmp(policy.parameter[i].owner, argv[1]))
                reply("parameter\t%s\t%s\n", policy.parameter[i].key, policy.parameter[i].value);
        return OK;
    }
    if (argc < 3)
        return INVALID_PARAMETER_ERROR;
    /* The rest take a user SID and a factor. */
    if (!strcmp(verb, "enrollment"))
    {
        if (!find_factor(argv[2]))
            return UNSUPPORTED_FACTOR;
        e = find_enrollment(argv[1], argv[2]);
        reply("enrolled\t%d\n%s", e != NULL, e ? e->properties : "");
        return OK;
    }
    if (!strcmp(verb, "devices"))
        return (hr = check_factor(argv[2])) != OK ? hr : for_each_device(list_device, NULL);
    if (!strcmp(verb, "enroll"))
    {
        hr = check_factor(argv[2]);
        if (hr == OK)
            hr = enroll(argv[1], argv[2], "");
        reply("status\t%d\n", hr == OK ? STATUS_ENROLLED : STATUS_UNSUPPORTED);
        return hr;
    }
    if (!strcmp(verb, "enroll-bt") && argc == 5)
        return enroll_bluetooth(argv[1], argv[2], argv[3], atoi(argv[4]));
    if (!strcmp(verb, "unenroll"))
    {
        if (!(e = find_enrollment(argv[1], argv[2])))
            return NOT_ENROLLED_ERROR;
        *e = enrollment[--enrollments];
        return OK;
    }
    if (!strcmp(verb, "ptd-open"))
    {
        pad.length = 0, pad.error = 0;
        return check_factor(argv[2]);
    }
    if (!strcmp(verb, "ptd-submit"))
    {
        hr = pad_submit(argv[1], argv[2]);
        if (hr == APPLET_ERR_PIN_POLICY_FAILURE)
            reply("message\tThe PIN is shorter than the policy allows.\n");
        return hr;
    }
    return NOT_IMPLEMENTED_ERROR;
}

int MfaEngineCall(const char *request, char *reply_buffer, int reply_size)
{
    char copy[2048], *argv[16];
    int argc = 0, hr;
    snprintf(copy, sizeof copy, "%s", request);
    for (char *p = copy; argc < 16 && p; p = strchr(p, '\t') ? strchr(p, '\t') + 1 : NULL)
        argv[argc++] = p;
    for (int i = 0; i < argc; i++)
        argv[i][strcspn(argv[i], "\t")] = 0;
    pthread_mutex_lock(&lock);
    out = reply_buffer, out_size = reply_size, out_length = 0;
    *out = 0;
    hr = handle(argc, argv);
    pthread_mutex_unlock(&lock);
    return hr;
}
