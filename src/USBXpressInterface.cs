/*
 * Imports the SiUSBXp.dll version query, which returns an int status and the version in two out
 * parameters.
 */
namespace WallDesigner
{
    using System.Runtime.InteropServices;

    public static class USBXpressInterface
    {
        [DllImport("SiUSBXp.dll", CallingConvention = CallingConvention.Winapi, EntryPoint = "SI_GetDLLVersion")]
        public static extern int SI_GetDLLVersion(out uint HighVersion, out uint LowVersion);
    }
}
