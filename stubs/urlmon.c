/* Stand-in for urlmon.dll: liburlmon.so. There is no browser feature to set, so every call succeeds. */
int CoInternetSetFeatureEnabled(unsigned int feature, unsigned int flags, int enable)
{
    return 0; /* S_OK */
}
