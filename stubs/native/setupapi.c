/* Stand-in for setupapi.dll and newdev.dll (Windows' device installer), built twice by the build as
 * libsetupapi.so and libnewdev.so. The present devices of the sound, video and game controller class
 * are the lines of $STANDIN_STATE/devices.txt (one description a line; a line starting with '!' is a
 * device whose reinstall fails). Each reinstall is recorded in $STANDIN_STATE/driver.log. Errors are
 * left in errno, which Mono hands on as the last Win32 error. */
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define ERROR_INVALID_PARAMETER 87
#define ERROR_NO_MORE_ITEMS 259
#define ERROR_INSUFFICIENT_BUFFER 0x7A
#define ERROR_NO_SUCH_DEVINST 0xE000020B

typedef struct { unsigned int cbSize; unsigned char ClassGuid[16]; unsigned int DevInst; void *Reserved; } SP_DEVINFO_DATA;
typedef struct { int count; char names[64][256]; } DEVICE_SET;

static const unsigned char AudioClass[16] = { 0x6c, 0xe9, 0x36, 0x4d, 0x25, 0xe3, 0xce, 0x11, 0xbf, 0xc1, 0x08, 0x00, 0x2b, 0xe1, 0x03, 0x18 };

static FILE *state_file(const char *name, const char *mode)
{
    char path[4096];
    const char *folder = getenv("STANDIN_STATE");
    snprintf(path, sizeof path, "%s/%s", folder ? folder : ".", name);
    return fopen(path, mode);
}

void *SetupDiGetClassDevsA(const unsigned char *classGuid, void *enumerator, void *parent, unsigned int flags)
{
    DEVICE_SET *set = calloc(1, sizeof(DEVICE_SET));
    FILE *devices = memcmp(classGuid, AudioClass, 16) == 0 ? state_file("devices.txt", "r") : NULL;
    while (devices && set->count < 64 && fgets(set->names[set->count], 256, devices))
    {
        set->names[set->count][strcspn(set->names[set->count], "\r\n")] = 0;
        if (set->names[set->count][0]) { set->count++; }
    }
    if (devices) { fclose(devices); }
    return set;
}

void *SetupDiGetClassDevs(const unsigned char *classGuid, void *enumerator, void *parent, unsigned int flags)
{
    return SetupDiGetClassDevsA(classGuid, enumerator, parent, flags);
}

int SetupDiDestroyDeviceInfoList(DEVICE_SET *set) { free(set); return 1; }

int SetupDiEnumDeviceInfo(DEVICE_SET *set, unsigned int index, SP_DEVINFO_DATA *data)
{
    if (data->cbSize != sizeof(SP_DEVINFO_DATA)) { errno = ERROR_INVALID_PARAMETER; return 0; }
    if (index >= (unsigned int)set->count) { errno = ERROR_NO_MORE_ITEMS; return 0; }
    memcpy(data->ClassGuid, AudioClass, 16);
    data->DevInst = index;
    return 1;
}

static const char *description(DEVICE_SET *set, SP_DEVINFO_DATA *data)
{
    const char *name = set->names[data->DevInst];
    return name[0] == '!' ? name + 1 : name;
}

int SetupDiGetDeviceRegistryPropertyA(DEVICE_SET *set, SP_DEVINFO_DATA *data, unsigned int property, unsigned int *type,
                                      char *buffer, int size, int *required)
{
    if (data->DevInst >= (unsigned int)set->count) { errno = ERROR_NO_SUCH_DEVINST; return 0; }
    const char *text = description(set, data);
    *type = 1; /* REG_SZ */
    *required = (int)strlen(text) + 1;
    if (size < *required) { errno = ERROR_INSUFFICIENT_BUFFER; return 0; }
    memcpy(buffer, text, *required);
    return 1;
}

int SetupDiGetDeviceRegistryProperty(DEVICE_SET *set, SP_DEVINFO_DATA *data, unsigned int property, unsigned int *type,
                                     char *buffer, int size, int *required)
{
    return SetupDiGetDeviceRegistryPropertyA(set, data, property, type, buffer, size, required);
}

int DiInstallDevice(void *parent, DEVICE_SET *set, SP_DEVINFO_DATA *data, void *driverInfo, unsigned int flags, int *needReboot)
{
    if (data->DevInst >= (unsigned int)set->count) { errno = ERROR_NO_SUCH_DEVINST; return 0; }
    int fails = set->names[data->DevInst][0] == '!';
    FILE *log = state_file("driver.log", "a");
    if (log) { fprintf(log, "%s: %s\n", fails ? "failed" : "reinstalled", description(set, data)); fclose(log); }
    if (fails) { errno = ERROR_NO_SUCH_DEVINST; return 0; }
    *needReboot = 0;
    return 1;
}
