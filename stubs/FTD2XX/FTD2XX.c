/*
 * Stand-in for FTDI's D2XX driver (ftd2xx.dll) together with one USB-serial adapter, which no
 * registry serves and which is not here. It is built as libftd2xx.so, which Mono loads for
 * [DllImport("ftd2xx.dll")]. It exports only the FT_ functions that SyteLix.Communication.FTDIDriver
 * imports. The adapter has a serial number and a description, and its line is looped back: what is
 * written can be read. The line settings it is given are kept and checked as the driver would.
 *
 * Build: gcc -shared -fPIC -o libftd2xx.so FTD2XX.c
 */
#include <stdint.h>
#include <string.h>

enum { FT_OK, FT_INVALID_HANDLE, FT_DEVICE_NOT_FOUND, FT_DEVICE_NOT_OPENED, FT_IO_ERROR,
       FT_INSUFFICIENT_RESOURCES, FT_INVALID_PARAMETER, FT_INVALID_BAUD_RATE };

#define OPEN_BY_SERIAL_NUMBER 1
#define OPEN_BY_DESCRIPTION 2
#define HANDLE 1
#define LINE_SIZE 65536

typedef struct {
    uint32_t Flags, Type, ID, LocId;
    char SerialNumber[16];
    char Description[64];
    uint32_t FtHandle;
} FT_DEVICE_LIST_INFO_NODE;

static const char serial_number[] = "FT4A2B3C";
static const char description[] = "US232R";

static int is_open;
static unsigned char line[LINE_SIZE];
static int line_count;
static uint32_t baud_rate = 9600, read_timeout, write_timeout;
static unsigned char word_length = 8, stop_bits, parity, latency = 16;
static uint16_t flow_control;

int FT_CreateDeviceInfoList(int *count)
{
    *count = 1;
    return FT_OK;
}

int FT_GetDeviceInfoList(FT_DEVICE_LIST_INFO_NODE *list, int *count)
{
    memset(list, 0, sizeof(*list));
    list->Flags = is_open ? 1 : 0;
    list->Type = 5; /* FT232R */
    list->ID = 0x04036001;
    list->LocId = 0x0111;
    strcpy(list->SerialNumber, serial_number);
    strcpy(list->Description, description);
    list->FtHandle = is_open ? HANDLE : 0;
    *count = 1;
    return FT_OK;
}

int FT_OpenEx(const char *arg, uint32_t flags, uint32_t *handle)
{
    const char *name = (flags & OPEN_BY_DESCRIPTION) ? description : serial_number;
    if (!(flags & (OPEN_BY_SERIAL_NUMBER | OPEN_BY_DESCRIPTION)) || strcmp(arg, name) != 0) {
        return FT_DEVICE_NOT_FOUND;
    }
    is_open = 1;
    line_count = 0;
    *handle = HANDLE;
    return FT_OK;
}

#define CHECK_HANDLE(h) if ((h) != HANDLE || !is_open) return FT_INVALID_HANDLE

int FT_Close(uint32_t handle)
{
    CHECK_HANDLE(handle);
    is_open = 0;
    return FT_OK;
}

int FT_SetTimeouts(uint32_t handle, uint32_t read, uint32_t write)
{
    CHECK_HANDLE(handle);
    read_timeout = read;
    write_timeout = write;
    return FT_OK;
}

int FT_SetBaudRate(uint32_t handle, uint32_t rate)
{
    CHECK_HANDLE(handle);
    if (rate < 183 || rate > 3000000) return FT_INVALID_BAUD_RATE;
    baud_rate = rate;
    return FT_OK;
}

int FT_SetDataCharacteristics(uint32_t handle, unsigned char length, unsigned char stop, unsigned char par)
{
    CHECK_HANDLE(handle);
    if ((length != 7 && length != 8) || (stop != 0 && stop != 2) || par > 4) return FT_INVALID_PARAMETER;
    word_length = length;
    stop_bits = stop;
    parity = par;
    return FT_OK;
}

int FT_SetFlowControl(uint32_t handle, uint16_t flow, unsigned char xon, unsigned char xoff)
{
    CHECK_HANDLE(handle);
    if (flow != 0 && flow != 0x100 && flow != 0x200 && flow != 0x400) return FT_INVALID_PARAMETER;
    flow_control = flow;
    return FT_OK;
}

int FT_SetLatencyTimer(uint32_t handle, unsigned char timer)
{
    CHECK_HANDLE(handle);
    if (timer < 2) return FT_INVALID_PARAMETER;
    latency = timer;
    return FT_OK;
}

int FT_Write(uint32_t handle, const unsigned char *data, int count, int *written)
{
    CHECK_HANDLE(handle);
    int room = LINE_SIZE - line_count;
    int n = count < room ? count : room;
    memcpy(line + line_count, data, n);
    line_count += n;
    *written = n;
    return n == count ? FT_OK : FT_IO_ERROR;
}

int FT_Read(uint32_t handle, unsigned char *data, int count, int *returned)
{
    CHECK_HANDLE(handle);
    int n = count < line_count ? count : line_count;
    memcpy(data, line, n);
    memmove(line, line + n, line_count - n);
    line_count -= n;
    *returned = n;
    return FT_OK;
}

int FT_GetStatus(uint32_t handle, int *rx, int *tx, int *event)
{
    CHECK_HANDLE(handle);
    *rx = line_count;
    *tx = 0;
    *event = 0;
    return FT_OK;
}

int FT_Purge(uint32_t handle, uint32_t mask)
{
    CHECK_HANDLE(handle);
    if (mask & 1) line_count = 0;
    return FT_OK;
}

/* Cycling the port drops what is on the line and the settings go back to the driver's defaults. */
int FT_CyclePort(uint32_t handle)
{
    CHECK_HANDLE(handle);
    line_count = 0;
    baud_rate = 9600;
    word_length = 8;
    stop_bits = parity = 0;
    flow_control = 0;
    return FT_OK;
}

int FT_GetDriverVersion(uint32_t handle, int *version)
{
    CHECK_HANDLE(handle);
    *version = 0x00021208; /* 2.12.08 */
    return FT_OK;
}

int FT_GetLibraryVersion(int *version)
{
    *version = 0x00030115; /* 3.01.15 */
    return FT_OK;
}
