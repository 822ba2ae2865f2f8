/*
 * Stand-in for SiUSBXp.dll, the USB library under the controller libraries: libSiUSBXp.so.
 * SI_GetDLLVersion reports 3.9, or the "major.minor" version in SIUSBXP_VERSION.
 */
#include <stdlib.h>

int SI_GetDLLVersion(unsigned int *high, unsigned int *low)
{
    const char *version = getenv("SIUSBXP_VERSION");
    unsigned int major = 3, minor = 9;
    if (version) {
        char *rest;
        major = strtoul(version, &rest, 10);
        minor = *rest == '.' ? strtoul(rest + 1, NULL, 10) : 0;
    }
    *high = (major << 16) | minor;
    *low = 0;
    return 0; /* SI_SUCCESS */
}
