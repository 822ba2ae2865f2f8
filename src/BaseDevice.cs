/*
 * Shared display-timing and equalisation types, plus an abstract base for objects that wrap one
 * native device handle. GetTimingModeFromFlags turns the timing bits in a VDIF's Flags into the
 * TIMINGMODE that native setters expect. BaseDevice keeps the handle in hDevice, where zero means
 * no open device. Subclass accessors are expected to call CheckValid before a native call and pass
 * its error code to CheckResult. Any nonzero code closes the device through the subclass's
 * CloseDevice, which is also run by SetDeviceHandle and by the finalizer.
 */
using System;

namespace WallDesigner
{
    public static class CommonInterface
    {
        public enum EQUALISATION
        {
            EQUALISATION_LEVEL0 = 0,
            EQUALISATION_LEVEL1 = 1,
            EQUALISATION_LEVEL2 = 2,
            EQUALISATION_LEVEL3 = 3,
            EQUALISATION_LEVEL4 = 4,
            EQUALISATION_LEVEL5 = 5,
            EQUALISATION_LEVEL6 = 6,
            EQUALISATION_LEVEL7 = 7
        };

        [Flags]
        public enum VDIFFLAGS : ushort
        {
            VDIF_FLAG_INTERLACED        = 1,
            VDIF_FLAG_HSYNC_POSITIVE    = 2,
            VDIF_FLAG_VSYNC_POSITIVE    = 4,
            VDIF_FLAG_READ_ONLY         = 8,
            VDIF_FLAG_NOSIGNAL          = 16,
            VDIF_FLAG_OUTOFRANGE        = 32,
            VDIF_FLAG_UNRECOGNISABLE    = 64,
            VDIF_FLAG_NONVESA           = 128,
            VDIF_FLAG_CVT_TIMING        = 256,
            VDIF_FLAG_DVI               = 512,
            VDIF_FLAG_CVTRB_TIMING      = 1024,
            VDIF_FLAG_GTF_TIMING        = 2048,
            VDIF_FLAG_VIDEO             = 4096,
            VDIF_FLAG_SMPTE_TIMING      = 8192,
            VDIF_FLAG_HD_MODE           = 16384,
            VDIF_FLAG_YPRPB_CANDIDATE   = 32768
        };

        public enum TIMINGMODE
        {
            CUSTOM_TIMING_MODE,
            CVT_TIMING_MODE,
            CVTRB_TIMING_MODE,
            GTF_TIMING_MODE,
            SMPTE_TIMING_MODE
        };

        /// <summary>
        /// The tests run in a fixed order and the first set bit wins. For example, flags 256|2048
        /// (CVT and GTF) give CVT_TIMING_MODE. Flags of 0, or with none of the four timing bits
        /// set, give CUSTOM_TIMING_MODE.
        /// </summary>
        public static TIMINGMODE GetTimingModeFromFlags(VDIFFLAGS flags)
        {
            if ((flags & VDIFFLAGS.VDIF_FLAG_CVT_TIMING) != 0)
                return TIMINGMODE.CVT_TIMING_MODE;

            if ((flags & VDIFFLAGS.VDIF_FLAG_CVTRB_TIMING) != 0)
                return TIMINGMODE.CVTRB_TIMING_MODE;

            if ((flags & VDIFFLAGS.VDIF_FLAG_GTF_TIMING) != 0)
                return TIMINGMODE.GTF_TIMING_MODE;

            if ((flags & VDIFFLAGS.VDIF_FLAG_SMPTE_TIMING) != 0)
                return TIMINGMODE.SMPTE_TIMING_MODE;

            return TIMINGMODE.CUSTOM_TIMING_MODE;
        }

        /// <summary>
        /// Sequential layout makes field order and types the native layout, so reordering or
        /// retyping fields changes what native code reads and writes.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public struct VDIF
        {
            public UInt32 HorFrequency;
            public UInt32 VerFrequency;
            public UInt32 PixelClock;
            public VDIFFLAGS Flags; //!< special modes

            public UInt32 HorAddrTime;
            public UInt32 HorRightBorder;
            public UInt32 HorFrontPorch;
            public UInt32 HorSyncTime;
            public UInt32 HorBackPorch;
            public UInt32 HorLeftBorder;

            public UInt32 VerAddrTime;
            public UInt32 VerBottomBorder;
            public UInt32 VerFrontPorch;
            public UInt32 VerSyncTime;
            public UInt32 VerBackPorch;
            public UInt32 VerTopBorder;

            /// <summary>
            /// Marshalled as an inline fixed buffer of 128 characters rather than a pointer, and
            /// the marshaller truncates longer strings.
            /// </summary>
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 128)]
            public string Description;
        };
    }

    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Security.Permissions.PermissionSetAttribute(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
    public abstract class BaseDevice
    {
        public abstract DeviceType Type
        {
            get;
        }

        public abstract string FriendlyName
        {
            get;
            set;
        }

        public abstract string SystemInfo
        {
            get;
        }

        public abstract string PreferredInputTimings
        {
            get;
            set;
        }

        public abstract CommonInterface.EQUALISATION InputEqualisation
        {
            get;
            set;
        }

        public abstract string GetPreferredOutputTimings(uint outputId);
        public abstract void UpdateFlash();
        public abstract void CloseDevice();
        public abstract void ClearCache();

        /// <summary>
        /// Zero means no open device. IsValid and CheckValid test only this value, and CloseDevice
        /// resets it to zero.
        /// </summary>
        protected IntPtr hDevice = IntPtr.Zero;
        /// <summary>
        /// Set by subclass setters after a successful native write, and cleared once the flash
        /// update succeeds.
        /// </summary>
        protected bool hasUnsavedChanged;

        /// <summary>
        /// Releases the native handle if the object is collected without being closed. This runs on
        /// the finalizer thread.
        /// </summary>
        ~BaseDevice()
        {
            CloseDevice();
        }

        protected BaseDevice()
        {
        }

        public bool IsValid
        {
            get
            {
                return hDevice != IntPtr.Zero;
            }
        }

        /// <summary>
        /// Closes the current handle first, which also clears the subclass caches. Passing
        /// IntPtr.Zero therefore just closes the device.
        /// </summary>
        public void SetDeviceHandle(IntPtr hDevice)
        {
            CloseDevice();
            this.hDevice = hDevice;
        }

        /// <summary>
        /// With no handle, this asks for a device-list refresh and then reads hDevice again. It
        /// returns true only if that refresh left this object with a handle.
        /// </summary>
        public bool CheckValid()
        {
            if (hDevice == IntPtr.Zero)
            {
                ScriptInterface.Instance.RefreshDeviceList();
                return hDevice != IntPtr.Zero;
            }
            return true;
        }

        /// <summary>
        /// Any nonzero code counts as failure and closes the device, so one failed call leaves the
        /// object invalid until a new handle arrives.
        /// </summary>
        public bool CheckResult(uint errorCode)
        {
            if (errorCode != 0)
            {
                CloseDevice();
                return false;
            }
            else
            {
                return true;
            }
        }
    }
}
