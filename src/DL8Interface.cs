/*
 * Declares P/Invoke entry points into DL8.dll, all stdcall and all returning a uint status code
 * instead of throwing. Load writes a library handle that DeviceGetCount, DeviceGetSerialNumber and
 * DeviceOpen take. DeviceOpen turns a device index into the device handle that the device, input
 * and output calls take. DeviceClose and Free release the two handles. The timing calls share the
 * VDIF and TIMINGMODE types from CommonInterface.
 */
namespace WallDesigner
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    public static class DL8Interface
    {
        /// <summary>
        /// Pack = 1 lays the fields out with no padding, so this struct is 7 bytes (4 + 1 + 2) and
        /// has to match the DLL's layout byte for byte.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
	    public struct SYSTEMINFO
	    {
            public uint Size;
            public byte HardwareVersion;
            public ushort FirmwareVersion;
	    };

        /// <summary>
        /// Every field is 4 bytes, so this struct is 16 bytes with or without packing.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
	    public struct SYSTEMHEALTH
	    {
            public uint Size;
            public float Temperature;
            public float Volts50;
            public float Volts33;
	    };

        /// <summary>
        /// The handle written to phDL8DLL is the one DeviceGetCount, DeviceGetSerialNumber and
        /// DeviceOpen take as hDL8DLL.
        /// </summary>
        [DllImport("DL8.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "DL8Load")]
        public static extern uint Load(out IntPtr phDL8DLL);
        
        [DllImport("DL8.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "DL8Free")]
        public static extern uint Free(IntPtr hDL8DLL);

        [DllImport("DL8.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "DL8DeviceGetCount")]
        public static extern uint DeviceGetCount(IntPtr hDL8DLL, out uint count);

        /// <summary>
        /// The DLL writes the serial number into the StringBuilder, and no length is passed, so its
        /// capacity sets the buffer size; CharSet.Auto marshals the text as UTF-16 on Windows.
        /// </summary>
        [DllImport("DL8.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "DL8DeviceGetSerialNumber", CharSet = CharSet.Auto)]
        public static extern uint DeviceGetSerialNumber(IntPtr hDL8DLL, uint index, StringBuilder serialNumber);

        [DllImport("DL8.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "DL8DeviceGetFriendlyName", CharSet = CharSet.Auto)]
        public static extern uint DeviceGetFriendlyName(IntPtr hDevice, StringBuilder name);

        [DllImport("DL8.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "DL8DeviceSetFriendlyName", CharSet = CharSet.Auto)]
        public static extern uint DeviceSetFriendlyName(IntPtr hDevice, string name);

        /// <summary>
        /// The handle written to phDevice is the hDevice that the device, input and output calls
        /// take.
        /// </summary>
        [DllImport("DL8.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "DL8DeviceOpen")]
        public static extern uint DeviceOpen(IntPtr hDL8DLL, uint index, out IntPtr phDevice);

        [DllImport("DL8.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "DL8DeviceClose")]
        public static extern uint DeviceClose(IntPtr hDevice);

        [DllImport("DL8.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "DL8DeviceGetSystemInfo")]
        public static extern uint DeviceGetSystemInfo(IntPtr hDevice, out SYSTEMINFO systemInfo);

        [DllImport("DL8.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "DL8DeviceGetSystemHealth")]
        public static extern uint DeviceGetSystemHealth(IntPtr hDevice, out SYSTEMHEALTH systemHealth);

        [DllImport("DL8.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "DL8DeviceUpdateFlash")]
        public static extern uint DeviceUpdateFlash(IntPtr hDevice);

        /// <summary>
        /// VDIF and timing are both out, so the DLL fills them; InputSetPreferredTimings instead
        /// passes VDIF by ref and timing by value.
        /// </summary>
        [DllImport("DL8.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall, EntryPoint = "DL8InputGetPreferredTimings")]
        public static extern uint InputGetPreferredTimings(IntPtr hDevice, out CommonInterface.VDIF VDIF, out CommonInterface.TIMINGMODE timing);

        [DllImport("DL8.dll", CharSet=CharSet.Auto, CallingConvention = CallingConvention.StdCall, EntryPoint = "DL8InputSetPreferredTimings")]
        public static extern uint InputSetPreferredTimings(IntPtr hDevice, ref CommonInterface.VDIF VDIF, CommonInterface.TIMINGMODE timing);

        /// <summary>
        /// The answer comes back as an int flag, not a bool.
        /// </summary>
        [DllImport("DL8.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "DL8InputIsEqualisationSupported")]
        public static extern uint InputIsEqualisationSupported(IntPtr hDevice, out int supported);

        [DllImport("DL8.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "DL8InputGetEqualisation")]
        public static extern uint InputGetEqualisation(IntPtr hDevice, out CommonInterface.EQUALISATION value);

        [DllImport("DL8.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "DL8InputSetEqualisation")]
        public static extern uint InputSetEqualisation(IntPtr hDevice, CommonInterface.EQUALISATION value);

        /// <summary>
        /// The EDID calls set no CharSet, so unlike the name calls they marshal their strings as
        /// ANSI, the P/Invoke default.
        /// </summary>
        [DllImport("DL8.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "DL8InputGetEdid")]
        public static extern uint InputGetEdid(IntPtr hDevice, StringBuilder edid);

        [DllImport("DL8.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "DL8InputSetEdid")]
        public static extern uint InputSetEdid(IntPtr hDevice, string edid);
        
        /// <summary>
        /// Three separate int flags come back from one call.
        /// </summary>
        [DllImport("DL8.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "DL8InputGetDualLinkStatus")]
        public static extern uint InputGetDualLinkStatus(IntPtr hDevice, out int hotplugDetect, out int signalPresent, out int dualLink);
        
        [DllImport("DL8.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "DL8OutputGetCount")]
        public static extern uint OutputGetCount(IntPtr hDevice, out int count);

        /// <summary>
        /// Same out pattern as InputGetPreferredTimings, with output choosing which output is read.
        /// </summary>
        [DllImport("DL8.dll", CharSet = CharSet.Auto, CallingConvention=CallingConvention.StdCall, EntryPoint="DL8OutputGetPreferredTimings")]
        public static extern uint OutputGetPreferredTimings(IntPtr hDevice, uint output, out CommonInterface.VDIF VDIF, out CommonInterface.TIMINGMODE timing);

        /// <summary>
        /// Takes no device handle; VDIF is passed by ref, so values the DLL writes into it come
        /// back in the caller's struct.
        /// </summary>
        [DllImport("DL8.dll", CharSet = CharSet.Auto, CallingConvention=CallingConvention.StdCall, EntryPoint = "DL8CalculateVideoTimings")]
        public static extern uint CalculateVideoTimings(ref CommonInterface.VDIF VDIF, CommonInterface.TIMINGMODE timing);

        [DllImport("DL8.dll", CallingConvention=CallingConvention.StdCall, EntryPoint="DL8GetConnectedOutputs")]
        public static extern uint GetConnectedOutputs(IntPtr hDevice, out uint connectedOutputs);

        /// <summary>
        /// Reads one output's EDID as ANSI text into a StringBuilder sized by the caller.
        /// </summary>
        [DllImport("DL8.dll", CallingConvention=CallingConvention.StdCall, EntryPoint="DL8GetOutputEdid")]
        public static extern uint GetOutputEdid(IntPtr hDevice, uint output, StringBuilder edid);
    }
}
