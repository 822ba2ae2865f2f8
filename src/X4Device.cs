/*
 * Wraps one opened X4 device handle behind properties and methods the script side can call,
 * turning native status codes into plain values and JSON text. Getters always query the device
 * through X4Interface. They fall back to a fixed default, or the text "null", when the handle is
 * invalid or the call fails. Setters first compare the value with a cache of the last value they
 * wrote successfully, and call the device only when it differs. On success they store the value
 * and raise hasUnsavedChanged, so UpdateFlash can commit the whole batch in one native call.
 * CloseDevice releases the handle and empties the cache.
 */
using System;


using System.Text;


using System.Runtime.InteropServices;

using System.Security.Permissions;

using System.Web.Script.Serialization;



namespace WallDesigner

{
    /// <summary>
    /// ComVisible exposes the class to COM callers. The FullTrust demand requires every caller in
    /// the stack to hold full trust before any member runs.
    /// </summary>
    [ComVisibleAttribute(true), PermissionSetAttribute(SecurityAction.Demand, Name = "FullTrust")]

    public class X4Device : BaseDevice

    {
        // Cache for X4-specific state
        private string cachedFriendlyName = null;
        private string cachedInputTimings = null;
        /// <summary>
        /// Nullable, so null means nothing has been written yet. Comparing null with any enum value
        /// is false, so the first set always reaches the device.
        /// </summary>
        private CommonInterface.EQUALISATION? cachedEqualisation = null;
        private X4Interface.SMOOTHNESS? cachedSmoothness = null;
        private X4Interface.MONITORSTATE? cachedNoSignalBehaviour = null;
        /// <summary>
        /// Each slot holds the last value written for the output with that index, so setter output
        /// ids must be 0 to 3. A larger id throws IndexOutOfRangeException before any device call
        /// is made.
        /// </summary>
        private string[] cachedOutputTimings = new string[4]; // X4 has 4 outputs
        private string cachedOutputSlicing = null;
        private X4Interface.IMAGESOURCE?[] cachedOutputSource = new X4Interface.IMAGESOURCE?[4];

        /// <summary>
        /// The default argument is IntPtr.Zero, the same value CloseDevice leaves behind, so a
        /// device built without a handle looks closed.
        /// </summary>
        public X4Device(IntPtr hDevice = new IntPtr()) {

            this.hDevice = hDevice;

        }



        public override DeviceType Type

        {

            get { return DeviceType.x4; }

        }



        public override string FriendlyName

        {

            get

            {
                if (CheckValid())
                {
                    // Gives the native call a 512-character buffer to write the name into.
                    StringBuilder name = new StringBuilder(512);
                    if (CheckResult(X4Interface.DeviceGetFriendlyName(hDevice, name)))
                    {
                        return name.ToString();
                    }
                }

                // Returned both for an invalid handle and for a failed read, so callers cannot
                // tell either case from a blank name.
                return String.Empty;
            }

            set
            {
                // Skips the device call when this exact name was already written successfully
                // since the last ClearCache. The comparison uses the cache and does not read the
                // device.
                if (cachedFriendlyName == value) return;
                
                if (CheckValid())
                {
                    if (CheckResult(X4Interface.DeviceSetFriendlyName(hDevice, value)))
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

                if (this.CheckValid())
                {
                    X4Interface.SYSTEMINFO systemInfo = new X4Interface.SYSTEMINFO();
                    if (CheckResult(X4Interface.DeviceGetSystemInfo(this.hDevice, out systemInfo)))
                    {
                        // Serialises the struct's public fields to JSON for the script side.
                        return ScriptInterface.Instance.Serializer.Serialize(systemInfo);
                    }
                }

                // The literal text "null" is the JSON for no value, so script callers parse
                // success and failure the same way.
                return "null";

            }

        }



        public override string PreferredInputTimings

        {

            get

            {

                CommonInterface.VDIF VDIF;

                CommonInterface.TIMINGMODE timing;



                // The timing mode returned alongside is discarded, and only the VDIF is
                // serialised.
                if (CheckValid() && CheckResult(X4Interface.InputGetPreferredTimings(hDevice, out VDIF, out timing)))
                {
                    return ScriptInterface.Instance.Serializer.Serialize(VDIF);
                }



                return "null";

            }

            set
            {
                if (cachedInputTimings == value) return;
                
                if (this.CheckValid())
                {
                    // Parses the JSON back into a VDIF and derives the timing mode from its Flags,
                    // so the JSON needs to carry only the VDIF fields.
                    CommonInterface.VDIF VDIF = ScriptInterface.Instance.Serializer.Deserialize<CommonInterface.VDIF>(value);
                    CommonInterface.TIMINGMODE mode = CommonInterface.GetTimingModeFromFlags(VDIF.Flags);

                    if (CheckResult(X4Interface.InputSetPreferredTimings(this.hDevice, ref VDIF, mode)))
                    {
                        cachedInputTimings = value;
                        hasUnsavedChanged = true;
                    }
                }
            }

        }

        public String CurrentInputTimings
        {
            get
            {
                CommonInterface.VDIF VDIF;
                CommonInterface.TIMINGMODE timing;

                if (CheckValid() && CheckResult(X4Interface.InputGetCurrentTimings(this.hDevice, out VDIF, out timing)))
                {
                    return ScriptInterface.Instance.Serializer.Serialize(VDIF);
                }

                return "null";
            }
        }



        public override CommonInterface.EQUALISATION InputEqualisation

        {

            get

            {

                CommonInterface.EQUALISATION equalisation;



                if (CheckValid() && CheckResult(X4Interface.InputGetEqualisation(this.hDevice, out equalisation)))
                {
                    return equalisation;
                }



                // A failed read also returns LEVEL0, so this value does not prove the device is at
                // that level.
                return CommonInterface.EQUALISATION.EQUALISATION_LEVEL0;

            }

            set
            {
                if (cachedEqualisation == value) return;

                if (this.CheckValid())
                {
                    if (CheckResult(X4Interface.InputSetEqualisation(this.hDevice, value)))
                    {
                        cachedEqualisation = value;
                        hasUnsavedChanged = true;
                    }
                }
            }

        }



        public X4Interface.SMOOTHNESS Smoothness

        {

            get

            {

                X4Interface.SMOOTHNESS smoothness;



                if (CheckValid() && CheckResult(X4Interface.DeviceGetSmoothness(this.hDevice, out smoothness)))
                {
                    return smoothness;
                }



                return X4Interface.SMOOTHNESS.SMOOTHNESS_LEVEL0;

            }

            set
            {
                // For example, setting LEVEL2 twice makes one device call: the second set returns
                // here because the cache already holds LEVEL2. UpdateFlash later commits that
                // change.
                if (cachedSmoothness == value) return;

                if (this.CheckValid())
                {
                    if (CheckResult(X4Interface.DeviceSetSmoothness(this.hDevice, value)))
                    {
                        cachedSmoothness = value;
                        hasUnsavedChanged = true;
                    }
                }
            }

        }



        public X4Interface.MONITORSTATE NoSignalBehaviour

        {

            get

            {

                X4Interface.MONITORSTATE behaviour;



                if (CheckValid() && CheckResult(X4Interface.OutputGetNoSignalBehaviour(this.hDevice, out behaviour)))
                {
                    return behaviour;
                }



                // A failed read also returns X4MonitorOn.
                return X4Interface.MONITORSTATE.X4MonitorOn;

            }

            set
            {
                if (cachedNoSignalBehaviour == value) return;

                if (this.CheckValid())
                {
                    if (CheckResult(X4Interface.OutputSetNoSignalBehaviour(this.hDevice, value)))
                    {
                        cachedNoSignalBehaviour = value;
                        hasUnsavedChanged = true;
                    }
                }
            }

        }



        public X4Interface.GENLOCK GenlockStatus

        {

            get

            {

                X4Interface.GENLOCK status;



                if (CheckValid() && CheckResult(X4Interface.DeviceGetGenlockStatus(this.hDevice, out status)))
                {
                    return status;
                }



                // UNKNOWN doubles as the failure value, so a failed read looks like a status that
                // is not yet known.
                return X4Interface.GENLOCK.GENLOCK_UNKNOWN;

            }

        }



        public override string GetPreferredOutputTimings(UInt32 outputId) {

            CommonInterface.VDIF VDIF;

            CommonInterface.TIMINGMODE timing;



            // This reads a single output and does not touch the cache arrays, so outputId is not
            // bounded by their size here.
            if (CheckValid() && CheckResult(X4Interface.OutputGetPreferredTimings(this.hDevice, outputId, out VDIF, out timing)))
            {
                return ScriptInterface.Instance.Serializer.Serialize(VDIF);
            }



            return "null";

        }



        public override void UpdateFlash() {
            // X4 uses hasUnsavedChanged flag to batch flash updates
            if (!hasUnsavedChanged) return;
            
            // The flag is cleared only after a successful flash write, so a failed write leaves
            // the changes pending for the next call.
            if (CheckValid())
            {
                if (CheckResult(X4Interface.DeviceUpdateFlash(this.hDevice)))
                {
                    hasUnsavedChanged = false;
                }
            }
        }



        public void SetOutputTimings(uint outputId, string jsonTimings)
        {
            // For example, passing "null" for output 2 when slot 2 already holds "null" returns at
            // once. After ClearCache, slot 2 is a null reference, which differs from the text
            // "null", so that first call reaches the device.
            if (cachedOutputTimings[outputId] == jsonTimings) return;

            if (CheckValid())
            {
                bool success = false;
                
                // JSON timings make the output use the stored default timings, while the text
                // "null" selects the monitor as the timing source. In both branches the output's
                // own id is passed as the reference output.
                if (jsonTimings != "null")
                {
                    CommonInterface.VDIF VDIF = ScriptInterface.Instance.Serializer.Deserialize<CommonInterface.VDIF>(jsonTimings);
                    CommonInterface.TIMINGMODE mode = CommonInterface.GetTimingModeFromFlags(VDIF.Flags);

                    success = CheckResult(X4Interface.OutputSetDefaultTimings(this.hDevice, outputId, ref VDIF, mode));
                    // The source is switched only once the defaults are taken, and the change is
                    // cached and marked unsaved only when both calls succeed.
                    success = success && CheckResult(X4Interface.OutputSetTimingSource(this.hDevice, outputId, X4Interface.TIMINGSOURCE.DEFAULT, outputId));
                } else
                {
                    success = CheckResult(X4Interface.OutputSetTimingSource(this.hDevice, outputId, X4Interface.TIMINGSOURCE.MONITOR, outputId));
                }
                
                if (success)
                {
                    cachedOutputTimings[outputId] = jsonTimings;
                    hasUnsavedChanged = true;
                }
            }

        }



        public void SetOutputImageSource(uint outputId, X4Interface.IMAGESOURCE source) {
            // An empty slot never equals a real source, so the first call for each output always
            // writes to the device.
            if (cachedOutputSource[outputId] == source) return;
            
            if (CheckValid())
            {
                if (CheckResult(X4Interface.OutputSetImageSource(this.hDevice, outputId, source)))
                {
                    cachedOutputSource[outputId] = source;
                    hasUnsavedChanged = true;
                }
            }

        }

        public void SetOutputSlicing(string jsonSlicing) {
            if (cachedOutputSlicing == jsonSlicing) return;
            
            if (CheckValid())
            {
                // The JSON array becomes OUTPUT structs sent in one native call. The cache keeps
                // the JSON text, so the same content written as different text still triggers a
                // write.
                X4Interface.OUTPUT[] slicing = ScriptInterface.Instance.Serializer.Deserialize<X4Interface.OUTPUT[]>(jsonSlicing);

                if (CheckResult(X4Interface.OutputSetSlicing(this.hDevice, slicing)))
                {
                    cachedOutputSlicing = jsonSlicing;
                    hasUnsavedChanged = true;
                }
            }

        }



        public override void CloseDevice() {

            // The DeviceClose status is not examined. The handle is zeroed and the cache emptied
            // regardless, so a second call finds IntPtr.Zero and does nothing.
            if (this.hDevice != IntPtr.Zero) {

                X4Interface.DeviceClose(hDevice);

                hDevice = IntPtr.Zero;
                ClearCache();
            }

        }
        
        // Override ClearCache to include X4-specific cached values
        public override void ClearCache()
        {
            // With every cache reset to null, the next set of each property reaches the device
            // whatever its value.
            cachedFriendlyName = null;
            cachedInputTimings = null;
            cachedEqualisation = null;
            cachedSmoothness = null;
            cachedNoSignalBehaviour = null;
            
            // The bound of 4 matches the size of both per-output arrays.
            for (int i = 0; i < 4; i++)
            {
                cachedOutputTimings[i] = null;
                cachedOutputSource[i] = null;
            }
            
            cachedOutputSlicing = null;
        }

    }

}
