/*
 * Stand-in for X4.dll, the library of the X4 video-wall controller: libX4.so, with the entry
 * points that X4Interface calls. Connected X4 controllers come from X4_SERIALS.
 */
#include "controller.c"

#define X4_OUTPUTS 4

typedef struct {
    uint32_t Size;
    uint8_t HardwareVersion, FPGAVersion;
    uint16_t FirmwareVersion;
} SYSTEMINFO;

uint32_t X4Load(void **library) { *library = LIBRARY_HANDLE; return OK; }
uint32_t X4Free(void *library) { return library == LIBRARY_HANDLE ? OK : BAD_HANDLE; }

uint32_t X4DeviceGetCount(void *library, uint32_t *count) { return get_count("X4_SERIALS", library, count); }
uint32_t X4DeviceGetSerialNumber(void *library, uint32_t index, char *serial) { return get_serial_number("X4_SERIALS", library, index, serial); }
uint32_t X4DeviceOpen(void *library, uint32_t index, void **handle) { return open_controller("X4_SERIALS", "X4", library, index, handle); }
uint32_t X4DeviceClose(void *handle) { return close_controller(handle); }
uint32_t X4DeviceUpdateFlash(void *handle) { return update_flash(handle); }
uint32_t X4DeviceGetFriendlyName(void *handle, char *name) { return get_name(handle, name); }
uint32_t X4DeviceSetFriendlyName(void *handle, const char *name) { return set_name(handle, name); }

uint32_t X4DeviceGetSystemInfo(void *handle, SYSTEMINFO *info)
{
    if (!controller(handle))
        return BAD_HANDLE;
    info->Size = sizeof *info;
    info->HardwareVersion = 1;
    info->FPGAVersion = 3;
    info->FirmwareVersion = 0x0147;
    return OK;
}

uint32_t X4DeviceGetGenlockStatus(void *handle, int *status)
{
    if (!controller(handle))
        return BAD_HANDLE;
    *status = 0; /* GENLOCK_NONE */
    return OK;
}

uint32_t X4DeviceGetSmoothness(void *handle, int *smoothness) { return get_level(handle, offsetof(SETTINGS, smoothness), smoothness); }
uint32_t X4DeviceSetSmoothness(void *handle, int smoothness) { return set_level(handle, offsetof(SETTINGS, smoothness), smoothness, 4); }

uint32_t X4InputGetPreferredTimings(void *handle, VDIF *timings, int *mode) { return get_input_timings(handle, timings, mode); }
uint32_t X4InputSetPreferredTimings(void *handle, const VDIF *timings, int mode) { return set_input_timings(handle, timings, mode); }
/* The input runs at its preferred timings. */
uint32_t X4InputGetCurrentTimings(void *handle, VDIF *timings, int *mode) { return get_input_timings(handle, timings, mode); }
uint32_t X4InputGetEqualisation(void *handle, int *value) { return get_level(handle, offsetof(SETTINGS, equalisation), value); }
uint32_t X4InputSetEqualisation(void *handle, int value) { return set_level(handle, offsetof(SETTINGS, equalisation), value, 7); }

uint32_t X4OutputGetPreferredTimings(void *handle, uint32_t output, VDIF *timings, int *mode)
{
    return get_preferred_output_timings(handle, output, X4_OUTPUTS, timings, mode);
}

uint32_t X4OutputSetDefaultTimings(void *handle, uint32_t output, const VDIF *timings, int mode)
{
    CONTROLLER *c = controller(handle);
    if (!c)
        return BAD_HANDLE;
    if (output >= X4_OUTPUTS || mode < 0 || mode > 4)
        return BAD_ARGUMENT;
    c->settings.outputTimings[output] = *timings;
    c->settings.outputModes[output] = mode;
    return OK;
}

uint32_t X4OutputSetTimingSource(void *handle, uint32_t output, int source, uint32_t refOutput)
{
    CONTROLLER *c = controller(handle);
    if (!c)
        return BAD_HANDLE;
    if (output >= X4_OUTPUTS || refOutput >= X4_OUTPUTS || source < 0 || source > 1)
        return BAD_ARGUMENT;
    c->settings.timingSource[output] = source;
    c->settings.refOutput[output] = refOutput;
    return OK;
}

uint32_t X4OutputSetImageSource(void *handle, uint32_t output, int source)
{
    CONTROLLER *c = controller(handle);
    if (!c)
        return BAD_HANDLE;
    if (output >= X4_OUTPUTS || source < 0 || source > 4)
        return BAD_ARGUMENT;
    c->settings.imageSource[output] = source;
    return OK;
}

/* Takes one OUTPUT for each of the four outputs; each must give its own size and a known transform. */
uint32_t X4OutputSetSlicing(void *handle, const OUTPUT *slicing)
{
    CONTROLLER *c = controller(handle);
    if (!c)
        return BAD_HANDLE;
    if (!slicing)
        return BAD_ARGUMENT;
    for (int i = 0; i < X4_OUTPUTS; i++)
        if (slicing[i].Size != sizeof(OUTPUT) || slicing[i].transform > 5)
            return BAD_ARGUMENT;
    memcpy(c->settings.slicing, slicing, X4_OUTPUTS * sizeof(OUTPUT));
    return OK;
}

uint32_t X4OutputGetNoSignalBehaviour(void *handle, int *state) { return get_level(handle, offsetof(SETTINGS, noSignalBehaviour), state); }
uint32_t X4OutputSetNoSignalBehaviour(void *handle, int state) { return set_level(handle, offsetof(SETTINGS, noSignalBehaviour), state, 1); }
