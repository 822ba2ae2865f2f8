/*
 * Stand-in for the video-wall controllers behind X4.dll and DL8.dll: the shared part of
 * libX4.so and libDL8.so. The connected controllers are the comma-separated serial numbers in
 * an environment variable (X4_SERIALS, DL8_SERIALS). Each open controller keeps the settings
 * written to it; UpdateFlash writes them to <STUB_FLASH_DIR>/<serial>.flash and Open starts
 * from that file when it exists, so a setting outlives a restart only once flashed.
 */
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define OK 0
#define BAD_HANDLE 1
#define BAD_ARGUMENT 2
#define NO_DEVICE 3
#define IO_ERROR 4

#define MAX_OUTPUTS 8
#define MAX_OPEN 32
#define LIBRARY_HANDLE ((void *)0x1)
#define FIRST_DEVICE_HANDLE 0x100

typedef struct {
    uint32_t HorFrequency, VerFrequency, PixelClock;
    uint16_t Flags;
    uint32_t HorAddrTime, HorRightBorder, HorFrontPorch, HorSyncTime, HorBackPorch, HorLeftBorder;
    uint32_t VerAddrTime, VerBottomBorder, VerFrontPorch, VerSyncTime, VerBackPorch, VerTopBorder;
    char Description[128];
} VDIF;

typedef struct {
    uint32_t Size, top, left, right, bottom, transform;
} OUTPUT;

typedef struct {
    char name[256];
    VDIF inputTimings;
    int inputMode, equalisation, smoothness, noSignalBehaviour;
    VDIF outputTimings[MAX_OUTPUTS];
    int outputModes[MAX_OUTPUTS], timingSource[MAX_OUTPUTS], imageSource[MAX_OUTPUTS];
    uint32_t refOutput[MAX_OUTPUTS];
    OUTPUT slicing[MAX_OUTPUTS];
} SETTINGS;

typedef struct {
    int open;
    char serial[128];
    SETTINGS settings;
} CONTROLLER;

static CONTROLLER controllers[MAX_OPEN];

/* The one mode that every attached monitor prefers: 1920x1080 at 60 Hz. */
static const VDIF monitorMode = {
    67500, 60, 148500, 2 | 4,
    1920, 0, 88, 44, 148, 0,
    1080, 0, 4, 5, 36, 0,
    "1920x1080@60Hz"
};

/* Copies the index'th serial in the environment variable into serial; nonzero when there is none. */
static int serial_at(const char *variable, uint32_t index, char *serial, size_t size)
{
    const char *list = getenv(variable);
    uint32_t i = 0;
    while (list && *list) {
        size_t length = strcspn(list, ",");
        if (length > 0 && i++ == index) {
            snprintf(serial, size, "%.*s", (int)length, list);
            return 0;
        }
        list += length + (list[length] == ',');
    }
    return 1;
}

static uint32_t serial_count(const char *variable)
{
    char serial[128];
    uint32_t count = 0;
    while (serial_at(variable, count, serial, sizeof serial) == 0)
        count++;
    return count;
}

static uint32_t get_count(const char *variable, void *library, uint32_t *count)
{
    if (library != LIBRARY_HANDLE)
        return BAD_HANDLE;
    *count = serial_count(variable);
    return OK;
}

/* The serial number goes into the caller's 512-character buffer. */
static uint32_t get_serial_number(const char *variable, void *library, uint32_t index, char *serial)
{
    if (library != LIBRARY_HANDLE)
        return BAD_HANDLE;
    return serial_at(variable, index, serial, 512) ? NO_DEVICE : OK;
}

static CONTROLLER *controller(void *handle)
{
    intptr_t slot = (intptr_t)handle - FIRST_DEVICE_HANDLE;
    if (slot < 0 || slot >= MAX_OPEN || !controllers[slot].open)
        return NULL;
    return &controllers[slot];
}

static void flash_path(const CONTROLLER *c, char *path, size_t size)
{
    const char *dir = getenv("STUB_FLASH_DIR");
    snprintf(path, size, "%s/%s.flash", dir && *dir ? dir : ".", c->serial);
}

static uint32_t open_controller(const char *variable, const char *type, void *library, uint32_t index, void **handle)
{
    char path[4096];
    FILE *file;
    int slot;
    if (library != LIBRARY_HANDLE || handle == NULL)
        return BAD_HANDLE;
    for (slot = 0; slot < MAX_OPEN && controllers[slot].open; slot++)
        ;
    if (slot == MAX_OPEN)
        return NO_DEVICE;
    CONTROLLER *c = &controllers[slot];
    char serial[sizeof c->serial];
    if (serial_at(variable, index, serial, sizeof serial) != 0)
        return NO_DEVICE;
    memset(c, 0, sizeof *c);
    strcpy(c->serial, serial);
    snprintf(c->settings.name, sizeof c->settings.name, "%s %s", type, serial);
    c->settings.inputTimings = monitorMode;
    for (int i = 0; i < MAX_OUTPUTS; i++)
        c->settings.outputTimings[i] = monitorMode;
    flash_path(c, path, sizeof path);
    file = fopen(path, "rb");
    if (file) {
        SETTINGS flashed;
        if (fread(&flashed, sizeof flashed, 1, file) == 1)
            c->settings = flashed;
        fclose(file);
    }
    c->open = 1;
    *handle = (void *)(intptr_t)(FIRST_DEVICE_HANDLE + slot);
    return OK;
}

static uint32_t close_controller(void *handle)
{
    CONTROLLER *c = controller(handle);
    if (!c)
        return BAD_HANDLE;
    c->open = 0;
    return OK;
}

static uint32_t update_flash(void *handle)
{
    char path[4096];
    CONTROLLER *c = controller(handle);
    FILE *file;
    if (!c)
        return BAD_HANDLE;
    flash_path(c, path, sizeof path);
    file = fopen(path, "wb");
    if (!file)
        return IO_ERROR;
    size_t written = fwrite(&c->settings, sizeof c->settings, 1, file);
    return (fclose(file) == 0 && written == 1) ? OK : IO_ERROR;
}

static uint32_t get_name(void *handle, char *name)
{
    CONTROLLER *c = controller(handle);
    if (!c || !name)
        return BAD_HANDLE;
    strcpy(name, c->settings.name);
    return OK;
}

static uint32_t set_name(void *handle, const char *name)
{
    CONTROLLER *c = controller(handle);
    if (!c || !name)
        return BAD_HANDLE;
    snprintf(c->settings.name, sizeof c->settings.name, "%s", name);
    return OK;
}

static uint32_t get_input_timings(void *handle, VDIF *timings, int *mode)
{
    CONTROLLER *c = controller(handle);
    if (!c)
        return BAD_HANDLE;
    *timings = c->settings.inputTimings;
    *mode = c->settings.inputMode;
    return OK;
}

static uint32_t set_input_timings(void *handle, const VDIF *timings, int mode)
{
    CONTROLLER *c = controller(handle);
    if (!c)
        return BAD_HANDLE;
    if (mode < 0 || mode > 4)
        return BAD_ARGUMENT;
    c->settings.inputTimings = *timings;
    c->settings.inputMode = mode;
    return OK;
}

/* Reads one of the controller's numbered settings, given by its offset in SETTINGS. */
static uint32_t get_level(void *handle, size_t setting, int *value)
{
    CONTROLLER *c = controller(handle);
    if (!c)
        return BAD_HANDLE;
    *value = *(int *)((char *)&c->settings + setting);
    return OK;
}

/* Writes one of the controller's numbered settings, which takes the levels 0 to highest. */
static uint32_t set_level(void *handle, size_t setting, int value, int highest)
{
    CONTROLLER *c = controller(handle);
    if (!c)
        return BAD_HANDLE;
    if (value < 0 || value > highest)
        return BAD_ARGUMENT;
    *(int *)((char *)&c->settings + setting) = value;
    return OK;
}

static uint32_t get_preferred_output_timings(void *handle, uint32_t output, uint32_t outputs, VDIF *timings, int *mode)
{
    if (!controller(handle))
        return BAD_HANDLE;
    if (output >= outputs)
        return BAD_ARGUMENT;
    *timings = monitorMode;
    *mode = 0;
    return OK;
}
