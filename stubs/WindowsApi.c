/* Stand-in for user32's display API, dxva2 and FormatMessage, which Linux can't host: the displays of the table below,
   in memory. It sets error codes through errno, which Marshal.GetLastWin32Error reads on Linux. */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>

#define ERROR_INVALID_PARAMETER 87
#define MONITOR_CLASS "{4d36e96e-e325-11ce-bfc1-08002be10318}\\"
#define ERROR_GRAPHICS_DDCCI_VCP_NOT_SUPPORTED 0xC0262584

typedef struct { int32_t left, top, right, bottom; } RECT;
/* DEVMODEA up to dmDisplayFrequency, the fields that the stand-in writes */
typedef struct { char head[104]; int32_t dmBitsPerPel, dmPelsWidth, dmPelsHeight, dmDisplayFlags, dmDisplayFrequency; } DEVMODEA;
typedef struct { int32_t cb; char DeviceName[32], DeviceString[128]; int32_t StateFlags; char DeviceID[128], DeviceKey[128]; } DISPLAY_DEVICEA;
typedef struct { int32_t cbSize; RECT rcMonitor, rcWork; uint32_t dwFlags; char szDevice[32]; } MONITORINFOEXA;
typedef struct { intptr_t hPhysicalMonitor; uint16_t szPhysicalMonitorDescription[128]; } PHYSICAL_MONITOR;

typedef struct { int32_t width, height, frequency; } Mode;
typedef struct
{
    const char *name, *monitorId;
    int left, current, modesCount;
    Mode modes[4];
    uint32_t vcp[3][2];
} Display;

/* HMONITOR of displays[i]: 0x1000 + i; its physical monitor: 0x2000 + i */
static Display displays[] =
{
    { "\\\\.\\DISPLAY1", "MONITOR\\ABC1234\\" MONITOR_CLASS "0000", 0, 0, 4,
      { { 1920, 1080, 60 }, { 1920, 1080, 75 }, { 1280, 720, 60 }, { 1024, 768, 60 } }, { { 0x85, 1920 }, { 0x8D, 1234 }, { 0x9C, 102 } } },
    { "\\\\.\\DISPLAY2", "MONITOR\\DEF5678\\" MONITOR_CLASS "0001", 1920, 0, 3,
      { { 2560, 1440, 60 }, { 2560, 1440, 144 }, { 1920, 1080, 60 } }, { { 0x85, 2560 }, { 0x8D, 5678 }, { 0x9C, 205 } } },
    { "\\\\.\\DISPLAY3", NULL, 0, 0, 1, { { 1024, 768, 60 } }, { { 0 } } }
};

static int fail(int code)
{
    errno = code;
    return 0;
}

static Display *find_display(const char *name)
{
    int i = 0;
    while (name && i < 3 && strcmp(displays[i].name, name) != 0)
    {
        i++;
    }
    return name && i < 3 ? &displays[i] : NULL;
}

static Display *find_monitor(intptr_t handle, intptr_t base)
{
    return handle >= base && handle < base + 2 ? &displays[handle - base] : NULL;
}

static RECT monitor_rect(const Display *display)
{
    const Mode *mode = &display->modes[display->current];
    return (RECT) { display->left, 0, display->left + mode->width, mode->height };
}

int EnumDisplayDevices(const char *device, uint32_t index, DISPLAY_DEVICEA *out, uint32_t flags)
{
    Display *display = device ? find_display(device) : index < 3 ? &displays[index] : NULL;
    if (!display || (device && (index > 0 || !display->monitorId)))
    {
        return fail(ERROR_INVALID_PARAMETER);
    }
    memset(out->DeviceName, 0, sizeof(*out) - sizeof(out->cb));
    snprintf(out->DeviceName, 32, "%s", display->name);
    snprintf(out->DeviceID, 128, "%s", device ? display->monitorId : "");
    out->StateFlags = device || display->monitorId ? 1 : 0;
    return 1;
}

int EnumDisplaySettings(const char *device, int32_t modeNum, DEVMODEA *devMode)
{
    Display *display = find_display(device);
    if (!display || modeNum < -1 || modeNum >= display->modesCount)
    {
        return fail(ERROR_INVALID_PARAMETER);
    }
    const Mode *mode = &display->modes[modeNum == -1 ? display->current : modeNum];
    devMode->dmBitsPerPel = 32;
    devMode->dmPelsWidth = mode->width;
    devMode->dmPelsHeight = mode->height;
    devMode->dmDisplayFrequency = mode->frequency;
    return 1;
}

/* Makes the first mode of the asked size current; DISP_CHANGE_BADMODE (-2) when the display has none */
int32_t ChangeDisplaySettingsEx(const char *device, DEVMODEA *devMode, void *hwnd, uint32_t flags, void *lParam)
{
    Display *display = find_display(device);
    for (int i = 0; display && i < display->modesCount; i++)
    {
        if (display->modes[i].width == devMode->dmPelsWidth && display->modes[i].height == devMode->dmPelsHeight)
        {
            display->current = i;
            return 0;
        }
    }
    return -2;
}

int EnumDisplayMonitors(void *hdc, const RECT *clip, int (*callback)(intptr_t, void *, RECT *, intptr_t), intptr_t data)
{
    for (int i = 0; i < 2; i++)
    {
        RECT rect = monitor_rect(&displays[i]);
        if (!callback(0x1000 + i, NULL, &rect, data))
        {
            break;
        }
    }
    return 1;
}

int GetMonitorInfo(intptr_t hMonitor, MONITORINFOEXA *info)
{
    Display *display = find_monitor(hMonitor, 0x1000);
    if (!display)
    {
        return fail(ERROR_INVALID_PARAMETER);
    }
    info->rcMonitor = info->rcWork = monitor_rect(display);
    snprintf(info->szDevice, 32, "%s", display->name);
    return 1;
}

/* One physical monitor for each monitor */
int GetNumberOfPhysicalMonitorsFromHMONITOR(intptr_t hMonitor, uint32_t *count)
{
    *count = find_monitor(hMonitor, 0x1000) != NULL;
    return *count ? 1 : fail(ERROR_INVALID_PARAMETER);
}

int GetPhysicalMonitorsFromHMONITOR(intptr_t hMonitor, uint32_t size, PHYSICAL_MONITOR *monitors)
{
    if (size < 1 || !find_monitor(hMonitor, 0x1000))
    {
        return fail(ERROR_INVALID_PARAMETER);
    }
    memset(monitors, 0, sizeof(*monitors));
    monitors->hPhysicalMonitor = hMonitor + 0x1000;
    return 1;
}

int DestroyPhysicalMonitors(uint32_t size, PHYSICAL_MONITOR *monitors)
{
    return 1;
}

int GetVCPFeatureAndVCPFeatureReply(intptr_t hMonitor, uint8_t code, int32_t *codeType, uint32_t *current, uint32_t *maximum)
{
    Display *display = find_monitor(hMonitor, 0x2000);
    for (int i = 0; display && i < 3; i++)
    {
        if (display->vcp[i][0] == code)
        {
            *codeType = 1;
            *current = display->vcp[i][1];
            *maximum = 0xFFFF;
            return 1;
        }
    }
    return fail(display ? (int)ERROR_GRAPHICS_DDCCI_VCP_NOT_SUPPORTED : ERROR_INVALID_PARAMETER);
}

uint32_t FormatMessage(uint32_t flags, const void *source, uint32_t id, uint32_t language, char *buffer, int32_t size, void *arguments)
{
    const char *text = id == ERROR_INVALID_PARAMETER ? "The parameter is incorrect."
        : id == ERROR_GRAPHICS_DDCCI_VCP_NOT_SUPPORTED ? "The monitor does not support the VCP code." : NULL;
    return text ? (uint32_t)snprintf(buffer, size, "%s", text) : 0;
}
