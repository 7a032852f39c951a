/* Stand-in for the PC's Bluetooth radio and the Windows functions that reach it (Bthprops.cpl: BluetoothFindFirstRadio,
   BluetoothFindRadioClose; kernel32.dll: DeviceIoControl, CloseHandle). Built into both libraries by the stubs project.
   It hands out one radio, whose local info reports LMP version 10 (Bluetooth 5.1). */
#include <string.h>

#define IOCTL_BTH_GET_LOCAL_INFO 0x410000
#define BTH_MAX_NAME_SIZE 248

#pragma pack(push, 1)
typedef struct
{
    unsigned long long lmpSupportedFeatures;
    unsigned short mfg;
    unsigned short lmpSubversion;
    unsigned char lmpVersion;
} BTH_RADIO_INFO;
#pragma pack(pop)

typedef struct
{
    unsigned int flags;
    unsigned long long address;
    unsigned int classOfDevice;
    char name[BTH_MAX_NAME_SIZE];
} BTH_DEVICE_INFO;

#pragma pack(push, 1)
typedef struct
{
    BTH_DEVICE_INFO localInfo;
    unsigned int flags;
    unsigned short hciRevision;
    unsigned char hciVersion;
    BTH_RADIO_INFO radioInfo;
} BTH_LOCAL_RADIO_INFO;
#pragma pack(pop)

static int radio;

void *BluetoothFindFirstRadio(void *findRadioParams, void **radioHandle)
{
    *radioHandle = &radio;
    return &radio;
}

int BluetoothFindRadioClose(void *find)
{
    return 1;
}

int DeviceIoControl(void *device, int ioControlCode, void *inBuffer, int inBufferSize,
                    void *outBuffer, int outBufferSize, int *bytesReturned, void *overlapped)
{
    if (ioControlCode != IOCTL_BTH_GET_LOCAL_INFO || outBufferSize < (int)sizeof(BTH_LOCAL_RADIO_INFO))
    {
        return 0;
    }

    BTH_LOCAL_RADIO_INFO *info = outBuffer;
    memset(info, 0, sizeof(*info));
    strcpy(info->localInfo.name, "Stand-in radio");
    info->hciVersion = 10;
    info->radioInfo.lmpVersion = 10;
    *bytesReturned = sizeof(*info);
    return 1;
}

int CloseHandle(void *handle)
{
    return 1;
}
