/*
 * Implements BaseDevice on top of DL8Interface native calls. Each accessor runs CheckValid, makes
 * the native call, and passes its code through CheckResult. On failure, getters fall back to an
 * empty string, the text "null", or equalisation level 0. Structured results such as system info
 * and timings go through the ScriptInterface serializer, so they cross this class as strings.
 * Setters skip the native call when the value equals the last one they wrote successfully; on
 * success they store it and mark unsaved changes. UpdateFlash persists those changes, and
 * CloseDevice drops the caches so the next set always reaches the device.
 */
using System;
using System.Text;

namespace WallDesigner
{
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Security.Permissions.PermissionSetAttribute(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
    public class DL8Device: BaseDevice
    {
        /// <summary>
        /// The handle is stored directly without closing anything, unlike SetDeviceHandle. The
        /// default of zero gives an invalid device.
        /// </summary>
        public DL8Device(IntPtr hDevice = default(IntPtr))
            : base()
        {
            this.hDevice = hDevice;
        }

        public override DeviceType Type
        {
            get
            {
                return DeviceType.dL8;
            }
        }

        public override string FriendlyName
        {
            get
            {
                if (CheckValid())
                {
                    // Buffer capacity of 512 characters handed to the native call to fill with the
                    // name.
                    StringBuilder deviceName = new StringBuilder(512);
                    if (CheckResult(DL8Interface.DeviceGetFriendlyName(hDevice, deviceName)))
                    {
                        return deviceName.ToString();
                    }
                }
                return string.Empty;
            }
            set
            {
                // Compares against the last value this object wrote, not the device's current
                // name, because the getter never fills the cache. A repeated set is skipped even
                // if the device changed by other means, until ClearCache runs.
                if (cachedFriendlyName == value)
                    return;

                if (CheckValid())
                {
                    if (CheckResult(DL8Interface.DeviceSetFriendlyName(hDevice, value)))
                    {
                        cachedFriendlyName = value;
                        hasUnsavedChanged = true;
                    }
                }
            }
        }

        public override string SystemInfo
        {
            get
            {
                if (CheckValid())
                {
                    DL8Interface.SYSTEMINFO vcSystemInfo = new DL8Interface.SYSTEMINFO();
                    if (CheckResult(DL8Interface.DeviceGetSystemInfo(hDevice, out vcSystemInfo)))
                    {
                        return ScriptInterface.Instance.Serializer.Serialize(vcSystemInfo);
                    }
                }
                // On failure this returns the text "null" rather than a null reference.
                return "null";
            }
        }

        public override string PreferredInputTimings
        {
            get
            {
                CommonInterface.VDIF timings;
                CommonInterface.TIMINGMODE mode;
                // The native call also reports a timing mode, but only the timings are serialized
                // and the mode is dropped.
                if (CheckValid() && CheckResult(DL8Interface.InputGetPreferredTimings(hDevice, out timings, out mode)))
                {
                    return ScriptInterface.Instance.Serializer.Serialize(timings);
                }

                return "null";
            }
            set
            {
                if (cachedInputTimings == value)
                    return;

                if (CheckValid())
                {
                    // The mode is not supplied by the caller; it is derived from Flags. For
                    // example, Flags containing 1024 yields CVTRB_TIMING_MODE.
                    CommonInterface.VDIF timings = ScriptInterface.Instance.Serializer.Deserialize<CommonInterface.VDIF>(value);
                    CommonInterface.TIMINGMODE mode = CommonInterface.GetTimingModeFromFlags(timings.Flags);
                    if (CheckResult(DL8Interface.InputSetPreferredTimings(hDevice, ref timings, mode)))
                    {
                        cachedInputTimings = value;
                        hasUnsavedChanged = true;
                    }
                }
            }
        }

        public override CommonInterface.EQUALISATION InputEqualisation
        {
            get
            {
                CommonInterface.EQUALISATION equalisation;
                if (CheckValid() && CheckResult(DL8Interface.InputGetEqualisation(hDevice, out equalisation)))
                {
                    return equalisation;
                }

                // A failure returns LEVEL0, which callers cannot tell apart from a device that
                // really reports level 0.
                return CommonInterface.EQUALISATION.EQUALISATION_LEVEL0;
            }
            set
            {
                // The cache is nullable, so after ClearCache it is null and never equals a level.
                // The first set therefore always reaches the device.
                if (cachedEqualisation == value)
                    return;

                if (CheckValid())
                {
                    if (CheckResult(DL8Interface.InputSetEqualisation(hDevice, value)))
                    {
                        cachedEqualisation = value;
                        hasUnsavedChanged = true;
                    }
                }
            }
        }

        public override string GetPreferredOutputTimings(uint outputId)
        {
            CommonInterface.VDIF timings;
            CommonInterface.TIMINGMODE mode;
            if (CheckValid() && CheckResult(DL8Interface.OutputGetPreferredTimings(hDevice, outputId, out timings, out mode)))
            {
                return ScriptInterface.Instance.Serializer.Serialize(timings);
            }

            return "null";
        }

        /// <summary>
        /// Does nothing when no change is pending. A failed write leaves the flag set, so a later
        /// call tries again.
        /// </summary>
        public override void UpdateFlash()
        {
            if (!hasUnsavedChanged)
                return;

            if (CheckValid())
            {
                if (CheckResult(DL8Interface.DeviceUpdateFlash(hDevice)))
                {
                    hasUnsavedChanged = false;
                }
            }
        }

        /// <summary>
        /// The guard makes repeated calls, such as an explicit close followed by the finalizer, do
        /// nothing after the first one. The result of DeviceClose is ignored.
        /// </summary>
        public override void CloseDevice()
        {
            if (hDevice != IntPtr.Zero)
            {
                DL8Interface.DeviceClose(hDevice);
                hDevice = IntPtr.Zero;
                ClearCache();
            }
        }

        public override void ClearCache()
        {
            cachedFriendlyName = null;
            cachedInputTimings = null;
            cachedEqualisation = null;
        }

        private string cachedFriendlyName;
        private string cachedInputTimings;
        private CommonInterface.EQUALISATION? cachedEqualisation;
    }
}
