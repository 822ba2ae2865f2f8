/*
 * Declares the native entry points of X4.dll, the enums and structs they marshal, and one managed
 * wrapper for reading output slicing. Every import returns a UInt32 status, and the wrapper treats
 * 0 as success. The signatures take two kinds of handle. Load yields the library handle that
 * DeviceGetCount, DeviceGetSerialNumber, DeviceOpen and Free take. DeviceOpen yields the device
 * handle that most of the other calls take until DeviceClose. Enum members have no explicit
 * values, so each passes to native code as its position counted from zero.
 */
using System;


using System.Text;

using System.Runtime.InteropServices;



namespace WallDesigner

{
    public static class X4Interface

    {

        /// <summary>
        /// Marshalled by position: cropping is 0 and the four test patterns follow as 1 to 4.
        /// Reordering the members changes the values the device receives.
        /// </summary>
        public enum IMAGESOURCE

        {

            IMGSRC_CROPPING,

            IMGSRC_TSTPAT_GREYS,

            IMGSRC_TSTPAT_COLOUR,

            IMGSRC_TSTPAT_GREYMOVE,

            IMGSRC_TSTPAT_COLOURMOVE

        }



        /// <summary>
        /// ROTATION_NONE is 0 and the values run in order up to FLIP_VERT at 5.
        /// </summary>
        public enum TRANSFORM

        {

            ROTATION_NONE,

            ROTATION_90,

            ROTATION_180,

            ROTATION_270,

            FLIP_HORZ,

            FLIP_VERT

        }



        public enum DVILINKOVERRIDE

        {

            FORCESINGLELINK,

            FORCEDUALLINK,

            DEFAULTLINK

        }



        /// <summary>
        /// MONITOR is 0 and DEFAULT is 1. These are the two sources X4Device.SetOutputTimings
        /// chooses between.
        /// </summary>
        public enum TIMINGSOURCE

        {

            MONITOR,

            DEFAULT

        }



        /// <summary>
        /// Without a StructLayout attribute a C# struct still gets sequential layout. The fields
        /// pass in this order as a 4-byte value, two single bytes and a 2-byte value, 8 bytes in
        /// all.
        /// </summary>
        public struct SYSTEMINFO

        {

            public UInt32 Size;

            public byte HardwareVersion;

            public byte FPGAVersion;

            public UInt16 FirmwareVersion;

        }

        /// <summary>
        /// Sequential layout: a 4-byte Size followed by six 16-bit readings, 16 bytes in all.
        /// </summary>
        public struct SYSTEMHEALTH {

            public UInt32 Size;

            public UInt16 Temperature;

            public UInt16 Volts50;

            public UInt16 Volts33;

            public UInt16 Volts25;

            public UInt16 Volts18;

            public UInt16 Volts12;

        }



        /// <summary>
        /// LEVEL0 to LEVEL4 pass as 0 to 4. LEVEL0 is also the value X4Device reports when a read
        /// fails.
        /// </summary>
        public enum SMOOTHNESS

        {

            SMOOTHNESS_LEVEL0,

            SMOOTHNESS_LEVEL1,

            SMOOTHNESS_LEVEL2,

            SMOOTHNESS_LEVEL3,

            SMOOTHNESS_LEVEL4

        }



        public enum GENLOCK {

            GENLOCK_NONE,                // None or Component Genlock.

            GENLOCK_MONITOR_MASTER,      // Monitor is Master.

            GENLOCK_INPUT_MASTER,        // Input is Master.

            GENLOCK_UNKNOWN              // Status not yet known.

        }



        /// <summary>
        /// X4MonitorOn passes as 0 and X4MonitorOff as 1.
        /// </summary>
        public enum MONITORSTATE {

            X4MonitorOn,

            X4MonitorOff

        }



        // x4dll.h

        [DllImport("X4.dll", EntryPoint = "X4Load")]

        public static extern UInt32 Load(out IntPtr phX4DLL);

        [DllImport("X4.dll", EntryPoint = "X4Free")]

        public static extern UInt32 Free(IntPtr hX4DLL);



        /// <summary>
        /// The count and the serial number take the library handle and an index, and DeviceOpen
        /// takes the same index, so devices can be listed before any is opened.
        /// </summary>
        [DllImport("X4.dll", EntryPoint = "X4DeviceGetCount")]

        public static extern UInt32 DeviceGetCount(IntPtr hX4DLL, out UInt32 count);

        /// <summary>
        /// CharSet.Auto marshals strings as Unicode on current Windows. The StringBuilder's
        /// capacity is the buffer the native side writes into.
        /// </summary>
        [DllImport("X4.dll", EntryPoint = "X4DeviceGetSerialNumber", CharSet = CharSet.Auto)]

        public static extern UInt32 DeviceGetSerialNumber(IntPtr hX4DLL, UInt32 index, StringBuilder serialNumber);

        [DllImport("X4.dll", EntryPoint = "X4DeviceGetFriendlyName", CharSet = CharSet.Auto)]

        public static extern UInt32 DeviceGetFriendlyName(IntPtr hDevice, StringBuilder name);

        [DllImport("X4.dll", EntryPoint = "X4DeviceSetFriendlyName", CharSet = CharSet.Auto)]

        public static extern UInt32 DeviceSetFriendlyName(IntPtr hDevice, String name);

        [DllImport("X4.dll", EntryPoint = "X4DeviceGetCapabilities")]

        public static extern UInt32 DeviceGetCapabilities(IntPtr hDevice, out UInt32 capabilities);

        [DllImport("X4.dll", EntryPoint = "X4DeviceSetNewSlicingMethod")]

        public static extern UInt32 DeviceSetNewSlicingMethod(IntPtr hDevice);



        [DllImport("X4.dll", EntryPoint = "X4DeviceOpen")]

        public static extern UInt32 DeviceOpen(IntPtr hX4DLL, UInt32 index, out IntPtr phDevice);

        [DllImport("X4.dll", EntryPoint = "X4DeviceClose")]

        public static extern UInt32 DeviceClose(IntPtr hDevice);



        [DllImport("X4.dll", EntryPoint = "X4DeviceGetSystemInfo")]

        public static extern UInt32 DeviceGetSystemInfo(IntPtr hDevice, out SYSTEMINFO systemInfo);

        [DllImport("X4.dll", EntryPoint = "X4DeviceGetSystemHealth")]

        public static extern UInt32 DeviceGetSystemHealth(IntPtr hDevice, out SYSTEMHEALTH systemHealth);



        [DllImport("X4.dll", EntryPoint = "X4DeviceUpdateFlash")]

        public static extern UInt32 DeviceUpdateFlash(IntPtr hDevice);

        [DllImport("X4.dll", EntryPoint = "X4DeviceGetGenlockStatus")]

        public static extern UInt32 DeviceGetGenlockStatus(IntPtr hDevice, out GENLOCK status);

        [DllImport("X4.dll", EntryPoint = "X4DeviceSetSmoothness")]

        public static extern UInt32 DeviceSetSmoothness(IntPtr hDevice, SMOOTHNESS smoothness);

        [DllImport("X4.dll", EntryPoint = "X4DeviceGetSmoothness")]

        public static extern UInt32 DeviceGetSmoothness(IntPtr hDevice, out SMOOTHNESS smoothness);



        /// <summary>
        /// The Get variants return the VDIF and its TIMINGMODE together through out. The Set
        /// variants take the VDIF by ref and the mode by value.
        /// </summary>
        [DllImport("X4.dll", EntryPoint = "X4InputGetPreferredTimings", CharSet = CharSet.Auto)]

        public static extern UInt32 InputGetPreferredTimings(IntPtr hDevice, out CommonInterface.VDIF VDIF, out CommonInterface.TIMINGMODE timing);

        [DllImport("X4.dll", EntryPoint = "X4InputSetPreferredTimings", CharSet = CharSet.Auto)]

        public static extern UInt32 InputSetPreferredTimings(IntPtr hDevice, ref CommonInterface.VDIF VDIF, CommonInterface.TIMINGMODE timing);



        [DllImport("X4.dll", EntryPoint = "X4InputIsEqualisationSupported")]

        public static extern UInt32 InputIsEqualisationSupported(IntPtr hDevice, out Int32 supported);

        [DllImport("X4.dll", EntryPoint = "X4InputSetDVILinkState")]

        public static extern UInt32 InputSetDVILinkState(IntPtr hDevice, DVILINKOVERRIDE linkoverride);

        [DllImport("X4.dll", EntryPoint = "X4InputGetEqualisation")]

        public static extern UInt32 InputGetEqualisation(IntPtr hDevice, out CommonInterface.EQUALISATION value);

        [DllImport("X4.dll", EntryPoint = "X4InputSetEqualisation")]

        public static extern UInt32 InputSetEqualisation(IntPtr hDevice, CommonInterface.EQUALISATION value);

        /// <summary>
        /// With no CharSet given, the EDID text marshals as ANSI, the DllImport default, unlike the
        /// CharSet.Auto name calls above.
        /// </summary>
        [DllImport("X4.dll", EntryPoint = "X4InputGetEdid")]

        public static extern UInt32 InputGetEdid(IntPtr hDevice, StringBuilder edid);

        [DllImport("X4.dll", EntryPoint = "X4InputSetEdid")]

        public static extern UInt32 InputSetEdid(IntPtr hDevice, String edid);

        [DllImport("X4.dll", EntryPoint = "X4InputGetCurrentTimings", CharSet = CharSet.Auto)]

        public static extern UInt32 InputGetCurrentTimings(IntPtr hDevice, out CommonInterface.VDIF VDIF, out CommonInterface.TIMINGMODE timing);



        [DllImport("X4.dll", EntryPoint = "X4InputGetDualLinkStatus")]

        public static extern UInt32 InputGetDualLinkStatus(IntPtr hDevice, out Int32 dualLink, out DVILINKOVERRIDE reason);



        [DllImport("X4.dll", EntryPoint = "X4OutputGetCount")]

        public static extern UInt32 OutputGetCount(IntPtr hDevice, out Int32 count);

        [DllImport("X4.dll", EntryPoint = "X4OutputGetPreferredTimings", CharSet = CharSet.Auto)]

        public static extern UInt32 OutputGetPreferredTimings(IntPtr hDevice, UInt32 output, out CommonInterface.VDIF VDIF, out CommonInterface.TIMINGMODE timing);

        [DllImport("X4.dll", EntryPoint = "X4OutputGetCurrentTimings", CharSet = CharSet.Auto)]

        public static extern UInt32 OutputGetCurrentTimings(IntPtr hDevice, UInt32 output, out CommonInterface.VDIF VDIF, out CommonInterface.TIMINGMODE timing);

        [DllImport("X4.dll", EntryPoint = "X4OutputGetDefaultTimings", CharSet = CharSet.Auto)]

        public static extern UInt32 OutputGetDefaultTimings(IntPtr hDevice, UInt32 output, out CommonInterface.VDIF VDIF, out CommonInterface.TIMINGMODE timing);

        [DllImport("X4.dll", EntryPoint = "X4OutputSetDefaultTimings", CharSet = CharSet.Auto)]

        public static extern UInt32 OutputSetDefaultTimings(IntPtr hDevice, UInt32 output, ref CommonInterface.VDIF VDIF, CommonInterface.TIMINGMODE timing);

        /// <summary>
        /// refOutput names the output whose timings are referenced. X4Device passes the output's
        /// own id.
        /// </summary>
        [DllImport("X4.dll", EntryPoint = "X4OutputSetTimingSource")]

        public static extern UInt32 OutputSetTimingSource(IntPtr hDevice, UInt32 output, TIMINGSOURCE source, UInt32 refOutput);

        [DllImport("X4.dll", EntryPoint = "X4OutputGetTimingSource")]

        public static extern UInt32 OutputGetTimingSource(IntPtr hDevice, UInt32 output, out TIMINGSOURCE source, out UInt32 refOutput);

        /// <summary>
        /// The argument order is top, left, right, bottom, the same order as the crop fields in
        /// OUTPUT.
        /// </summary>
        [DllImport("X4.dll", EntryPoint = "X4OutputSetCropping")]

        public static extern UInt32 OutputSetCropping(IntPtr hDevice, UInt32 output, UInt32 top, UInt32 left, UInt32 right, UInt32 bottom);

        [DllImport("X4.dll", EntryPoint = "X4OutputGetCropping")]

        public static extern UInt32 OutputGetCropping(IntPtr hDevice, UInt32 output, out UInt32 top, out UInt32 left, out UInt32 right, out UInt32 bottom);



        [DllImport("X4.dll", EntryPoint = "X4OutputSetTransformation")]

        public static extern UInt32 OutputSetTransformation(IntPtr hDevice, UInt32 output, TRANSFORM transform);

        [DllImport("X4.dll", EntryPoint = "X4OutputGetTransformation")]

        public static extern UInt32 OutputGetTransformation(IntPtr hDevice, UInt32 output, out TRANSFORM transform);



        /// <summary>
        /// The enable flag goes in, and the enabled state comes back, as raw UInt32 values.
        /// </summary>
        [DllImport("X4.dll", EntryPoint = "X4OutputEnable")]

        public static extern UInt32 OutputEnable(IntPtr hDevice, UInt32 output, UInt32 enable);

        [DllImport("X4.dll", EntryPoint = "X4OutputIsEnabled")]

        public static extern UInt32 OutputIsEnabled(IntPtr hDevice, UInt32 output, out UInt32 enabled);



        /// <summary>
        /// Takes no handle, so it needs no opened device. The VDIF passes by ref, so results can
        /// come back in the same struct.
        /// </summary>
        [DllImport("X4.dll", EntryPoint = "X4CalculateVideoTimings", CharSet = CharSet.Auto)]

        public static extern UInt32 CalculateVideoTimings(ref CommonInterface.VDIF VDIF, CommonInterface.TIMINGMODE timing);



        /// <summary>
        /// Sequential layout of six UInt32 fields, 24 bytes per element. Size comes first, then the
        /// crop edges in top, left, right, bottom order, then the transform as a raw UInt32.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]

        public struct OUTPUT

        {

            public UInt32 Size;

            public UInt32 top;  

            public UInt32 left; 

            public UInt32 right;  

            public UInt32 bottom;

            public UInt32 transform;

        }

        

        /// <summary>
        /// The array marshals as a pointer to its first element. X4Device fills it by deserialising
        /// JSON from the script side.
        /// </summary>
        [DllImport("X4.dll", EntryPoint = "X4OutputSetSlicing")]

        public static extern UInt32 OutputSetSlicing(IntPtr hDevice, [MarshalAs(UnmanagedType.LPArray)] OUTPUT[] output);

        /// <summary>
        /// Private raw-pointer form. Callers use the managed overload below, which supplies a
        /// pinned four-element buffer.
        /// </summary>
        [DllImport("X4.dll", EntryPoint = "X4OutputGetSlicing")]

        private static extern unsafe UInt32 OutputGetSlicing(IntPtr hDevice, OUTPUT* output);

        /// <summary>
        /// Both conversions reuse OUTPUT as the rectangle, once passed in by ref and once returned
        /// through out.
        /// </summary>
        [DllImport("X4.dll", EntryPoint = "X4CoordinateConvertMIToInput")]

        public static extern UInt32 CoordinateConvertMIToInput(IntPtr hDevice, ref OUTPUT mi, out OUTPUT input);

        [DllImport("X4.dll", EntryPoint = "X4CoordinateConvertInputToMI")]

        public static extern UInt32 CoordinateConvertInputToMI(IntPtr hDevice, ref OUTPUT input, out OUTPUT mi);





        /// <summary>
        /// screennumber is the output index, the same index X4Device uses for its per-output cache
        /// slots.
        /// </summary>
        [DllImport("X4.dll", EntryPoint = "X4OutputSetImageSource")]

        public static extern UInt32 OutputSetImageSource(IntPtr hDevice, UInt32 screennumber, IMAGESOURCE src);

        [DllImport("X4.dll", EntryPoint = "X4OutputGetImageSource")]

        public static extern UInt32 OutputGetImageSource(IntPtr hDevice, UInt32 screennumber, out IMAGESOURCE src);



        /// <summary>
        /// Unlike the other Output calls, these take no output index.
        /// </summary>
        [DllImport("X4.dll", EntryPoint = "X4OutputGetNoSignalBehaviour")]

        public static extern UInt32 OutputGetNoSignalBehaviour(IntPtr hDevice, out MONITORSTATE state);

        [DllImport("X4.dll", EntryPoint = "X4OutputSetNoSignalBehaviour")]

        public static extern UInt32 OutputSetNoSignalBehaviour(IntPtr hDevice, MONITORSTATE state);



        /// <summary>
        /// Allocates four OUTPUT elements, the same count X4Device keeps per-output state for. The
        /// array is pinned with fixed so the garbage collector cannot move it while native code
        /// writes into it. The array is returned when the status is 0; any other status returns
        /// null, so callers must check for null. The unsafe block requires the project to be
        /// compiled with unsafe code allowed.
        /// </summary>
        public static OUTPUT[] OutputGetSlicing(IntPtr hDevice) {

            var output = new OUTPUT[4];



            unsafe

            {

                fixed (OUTPUT* p_output = &output[0])

                {

                    if (OutputGetSlicing(hDevice, p_output) == 0) return output;

                }

            }



            return null;

        }

    }

}
