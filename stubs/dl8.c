/*
 * Stand-in for DL8.dll, the library of the DL8 video-wall controller: libDL8.so, with the entry
 * points that DL8Interface calls. Connected DL8 controllers come from DL8_SERIALS.
 */
#include "controller.c"

#define DL8_OUTPUTS 8

typedef struct __attribute__((packed)) {
    uint32_t Size;
    uint8_t HardwareVersion;
    uint16_t FirmwareVersion;
} SYSTEMINFO;

uint32_t DL8Load(void **library) { *library = LIBRARY_HANDLE; return OK; }
uint32_t DL8Free(void *library) { return library == LIBRARY_HANDLE ? OK : BAD_HANDLE; }

uint32_t DL8DeviceGetCount(void *library, uint32_t *count) { return get_count("DL8_SERIALS", library, count); }
uint32_t DL8DeviceGetSerialNumber(void *library, uint32_t index, char *serial) { return get_serial_number("DL8_SERIALS", library, index, serial); }
uint32_t DL8DeviceOpen(void *library, uint32_t index, void **handle) { return open_controller("DL8_SERIALS", "DL8", library, index, handle); }
uint32_t DL8DeviceClose(void *handle) { return close_controller(handle); }
uint32_t DL8DeviceUpdateFlash(void *handle) { return update_flash(handle); }
uint32_t DL8DeviceGetFriendlyName(void *handle, char *name) { return get_name(handle, name); }
uint32_t DL8DeviceSetFriendlyName(void *handle, const char *name) { return set_name(handle, name); }

uint32_t DL8DeviceGetSystemInfo(void *handle, SYSTEMINFO *info)
{
    if (!controller(handle))
        return BAD_HANDLE;
    info->Size = sizeof *info;
    info->HardwareVersion = 2;
    info->FirmwareVersion = 0x0156;
    return OK;
}

uint32_t DL8InputGetPreferredTimings(void *handle, VDIF *timings, int *mode) { return get_input_timings(handle, timings, mode); }
uint32_t DL8InputSetPreferredTimings(void *handle, const VDIF *timings, int mode) { return set_input_timings(handle, timings, mode); }
uint32_t DL8InputGetEqualisation(void *handle, int *value) { return get_level(handle, offsetof(SETTINGS, equalisation), value); }
uint32_t DL8InputSetEqualisation(void *handle, int value) { return set_level(handle, offsetof(SETTINGS, equalisation), value, 7); }

uint32_t DL8OutputGetPreferredTimings(void *handle, uint32_t output, VDIF *timings, int *mode)
{
    return get_preferred_output_timings(handle, output, DL8_OUTPUTS, timings, mode);
}
