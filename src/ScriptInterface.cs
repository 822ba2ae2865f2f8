/*
 * Connects the main window and COM callers to the hardware and the local file system. The
 * constructor checks the USBXpress DLL version, and only if it passes does it load the X4 and DL8
 * native libraries; their handles control all later device enumeration. RefreshDeviceList rebuilds
 * the device dictionary, reusing and reopening known objects and closing vanished ones. It runs at
 * most once per second and is skipped while UpgradeDevice's dialog is open. Several methods return
 * JSON from one shared JavaScriptSerializer, and Dispose closes the stored devices before freeing
 * both libraries.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Forms;
using System.IO;
using System.Web;
using System.Web.Script.Serialization;
using WallDesigner;
using System.Globalization;

namespace WallDesigner
{
	/// <summary>
	/// ComVisible exposes the public members to COM callers, which get plain strings, bools and
	/// enums back.
	/// </summary>
	[ComVisible(true), PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public class ScriptInterface : IDisposable
    {
        /// <summary>
        /// Set by the constructor, so Instance is null until a ScriptInterface is built and then
        /// refers to the most recently built one.
        /// </summary>
        private static ScriptInterface instance;
		private MainForm mainWindow;

		public static ScriptInterface Instance
		{
			get {
				return instance;
			}
		}

		#region Serialisation objects

		/// <summary>
		/// One serializer instance is shared by every JSON-returning method and exposed through
		/// Serializer.
		/// </summary>
		private JavaScriptSerializer serializer = new JavaScriptSerializer();

		public JavaScriptSerializer Serializer
		{
			get {
				return serializer;
			}
		}

		/// <summary>
		/// One entry of the GetDeviceList JSON array; its public fields become the property names
		/// of each JSON object.
		/// </summary>
		private struct DeviceInfo
		{
			public string SerialNumber;
			public string Name;
			public DeviceType Type;

			public DeviceInfo(string serialNumber, string name, DeviceType type)
			{
				SerialNumber = serialNumber;
				Name = name;
				Type = type;
			}
		}

		/// <summary>
		/// The shape of the LoadLayoutFile result, serialized as an object with Name and Contents
		/// properties.
		/// </summary>
		private struct FileContainer
		{
			public string Name;
			public string Contents;

			public FileContainer(string name, string contents)
			{
				Name = name;
				Contents = contents;
			}
		}

		#endregion

		#region Device handling

		Dictionary<string, BaseDevice> devices = new Dictionary<string, BaseDevice>(); // indexed by serial number
        /// <summary>
        /// Native module handles for the two device libraries; zero means the library was not
        /// loaded, and every method then skips that device family.
        /// </summary>
        IntPtr hX4DLL = IntPtr.Zero;
        IntPtr hDL8DLL = IntPtr.Zero;

		public ScriptInterface(MainForm mainWindow)
		{
			this.mainWindow = mainWindow;
			ScriptInterface.instance = this;
			bool success = false;
			// Any exception from the version query, for example a missing DLL, leaves success
			// false, so neither device library is loaded.
			try
			{
				uint siVersionHi, siVersionLo;
				int result = USBXpressInterface.SI_GetDLLVersion(out siVersionHi, out siVersionLo);
				// (3 << 16) + 9 is 0x30009, so a high word of 0x30008 fails while 0x30009 or
				// 0x40000 passes; both words are shown in hex in the error text.
				if (result == 0 && siVersionHi >= (3 << 16) + 9)
				{
					success = true;
				}
				else
				{
					MessageBox.Show(string.Format(Strings.SiliconLabsDllTooOld, siVersionHi.ToString("X") + "." + siVersionLo.ToString("X")), Strings.WallDesigner, MessageBoxButtons.OK, MessageBoxIcon.Stop);
				}
			}
			catch (Exception)
			{
			}
			if (success)
			{
				// Each library loads in its own try, so one failing leaves only its own handle
				// zero.
				try
				{
					X4Interface.Load(out hX4DLL);
				}
				catch (Exception)
				{
				}
				try
				{
					DL8Interface.Load(out hDL8DLL);
				}
				catch (Exception)
				{
				}
			}
		}

		~ScriptInterface()
		{
			Dispose();
		}

		public void Dispose()
		{
			ClearDeviceList();
			// Each handle is zeroed after it is freed, so a second Dispose call does not free it
			// again.
			if (hX4DLL != IntPtr.Zero)
			{
				X4Interface.Free(hX4DLL);
				hX4DLL = IntPtr.Zero;
			}
			if (hDL8DLL != IntPtr.Zero)
			{
				DL8Interface.Free(hDL8DLL);
				hDL8DLL = IntPtr.Zero;
			}
			GC.SuppressFinalize(this);
		}

		private void ClearDeviceList()
		{
			foreach (KeyValuePair<string, BaseDevice> kvp in devices)
			{
				kvp.Value.CloseDevice();
			}
			devices.Clear();
		}

        DateTime lastRefreshTime;

		public void RefreshDeviceList()
		{
            TimeSpan sinceLastRefresh = DateTime.Now - lastRefreshTime;
            // lastRefreshTime starts at DateTime.MinValue, so the first call always runs. Duration
            // makes the gap absolute, so calls at 10.0 s and 10.4 s, in either order, skip the
            // second refresh and keep the old dictionary.
            if ((sinceLastRefresh.Duration().TotalSeconds < 1) || flashUpgrading)
            {
                return;
            }
			// Built fresh so that, afterwards, serials missing from it can be found by comparing
			// it with the old dictionary.
			Dictionary<string, BaseDevice> newDevices = new Dictionary<string, BaseDevice>();

            uint numDevices, ret, i;

            // Search for X4 devices
			if (hX4DLL != IntPtr.Zero)
			{
				ret = X4Interface.DeviceGetCount(hX4DLL, out numDevices);
				if (ret == 0)
				{
					for (i = 0; i < numDevices; i++)
					{
						StringBuilder serialNumber = new StringBuilder(512);
						ret = X4Interface.DeviceGetSerialNumber(hX4DLL, i, serialNumber);
						if (ret == 0)
						{
							BaseDevice device = null;
                            // A known, valid device is reused without reopening; an unknown
                            // serial, or a known device that is no longer valid, is opened by its
                            // index.
                            if (!devices.TryGetValue(serialNumber.ToString(), out device) || !device.IsValid)
                            {
                                IntPtr deviceHandle = IntPtr.Zero;
                                ret = X4Interface.DeviceOpen(hX4DLL, i, out deviceHandle);
                                // An open failure shows a message on every refresh. A known device
                                // still carries over because TryGetValue filled device, but a new
                                // serial is dropped.
                                if (ret != 0 || deviceHandle == IntPtr.Zero)
                                {
                                    MessageBox.Show(string.Format(Strings.UnableToOpenDevice, Strings.X4, serialNumber.ToString()), Strings.WallDesigner, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                }
                                else if (device == null)
                                {
                                    device = new X4Device(deviceHandle);
                                }
                                else
                                {
                                    device.SetDeviceHandle(deviceHandle);
                                }
                            }
							if (device != null)
							{
								newDevices[serialNumber.ToString()] = device;
							}
						}
					}
				}
			}

            // Search for DL8 devices
			if (hDL8DLL != IntPtr.Zero)
			{
				ret = DL8Interface.DeviceGetCount(hDL8DLL, out numDevices);
				if (ret == 0)
				{
					for (i = 0; i < numDevices; i++)
					{
						StringBuilder serialNumber = new StringBuilder(512);
						ret = DL8Interface.DeviceGetSerialNumber(hDL8DLL, i, serialNumber);
						if (ret == 0)
						{
							BaseDevice device = null;
							// Same reuse and reopen rules as the X4 loop, using the DL8 library.
							if (!devices.TryGetValue(serialNumber.ToString(), out device) || !device.IsValid)
                            {
                                IntPtr deviceHandle = IntPtr.Zero;
                                ret = DL8Interface.DeviceOpen(hDL8DLL, i, out deviceHandle);
                                if (ret != 0 || deviceHandle == IntPtr.Zero)
                                {
                                    MessageBox.Show(string.Format(Strings.UnableToOpenDevice, Strings.DL8, serialNumber.ToString()), Strings.WallDesigner, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                }
                                else if (device == null)
                                {
                                    device = new DL8Device(deviceHandle);
                                }
                                else
                                {
                                    device.SetDeviceHandle(deviceHandle);
                                }
                            }
                            if (device != null)
                            {
                                newDevices[serialNumber.ToString()] = device;
                            }
						}
					}
				}
			}

			// Devices in the old list that are not in the new list are kept in the new list
			// but closed so they show as not connected
			foreach (KeyValuePair<string, BaseDevice> item in devices)
			{
				if (!newDevices.ContainsKey(item.Key))
				{
					item.Value.CloseDevice();
					newDevices[item.Key] = item.Value;
				}
			}
			// The timestamp is set only after a refresh completes, so skipped calls do not extend
			// the one-second window.
			devices = newDevices;
            lastRefreshTime = DateTime.Now;
		}

		#endregion

		public bool IsWinAppHost()
		{
			return true;
		}

        public bool HasAccessToHardware()
        {
            return hX4DLL != IntPtr.Zero || hDL8DLL != IntPtr.Zero;
        }

		public string ReadFile(string filename)
		{
			// Start in the application directory
			string dir = mainWindow.RootDirectory;
			// If filename is rooted, Path.Combine returns it unchanged, and the containment check
			// below then decides.
			string fullPath = Path.Combine(dir, filename);
			try
			{
				fullPath = Path.GetFullPath(fullPath);
				// Example: with root C:\App, the name ..\x.txt resolves to C:\x.txt, which does
				// not start with C:\App\, so null is returned.
				if (!IsInsideDirectory(fullPath, dir))
				{
					return null;
				}
				return File.ReadAllText(fullPath);
			}
			catch
            {
            }

            // Any path or I/O error also gives null, the same result as a path outside the root.
            return null;
		}

		private static bool IsInsideDirectory(string fullPath, string dir)
		{
			// The trailing separator stops a sibling such as C:\AppData from matching the root
			// C:\App. The comparison ignores case, and an empty dir means the current directory.
			string root = Path.GetFullPath(string.IsNullOrEmpty(dir) ? "." : dir);
			if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				root += Path.DirectorySeparatorChar;
			}
			return fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase);
		}

		public string GetDeviceList()
		{
			RefreshDeviceList();
			List<DeviceInfo> devList = new List<DeviceInfo>();
			foreach (KeyValuePair<string, BaseDevice> kvp in devices)
			{
				// Closed devices kept for reuse stay in the dictionary but are left out of the
				// list.
				if (kvp.Value.IsValid)
				{
					devList.Add(new DeviceInfo(kvp.Key, kvp.Value.FriendlyName, kvp.Value.Type));
				}
			}
			return serializer.Serialize(devList);
		}

		public BaseDevice GetDeviceObject(string serialNumber, DeviceType type)
		{
			RefreshDeviceList();
			BaseDevice device = null;
			// An unknown serial gets a placeholder with a zero handle. It is stored so that later
			// calls and refreshes return, and reopen, that same object. A type other than x4 or
			// dL8 yields null, and nothing is stored.
			if (!devices.TryGetValue(serialNumber, out device))
			{
				// Need to create new object to return one that is not connected
				switch (type)
				{
					case DeviceType.x4:
						device = new X4Device(IntPtr.Zero);
						break;
					case DeviceType.dL8:
						device = new DL8Device(IntPtr.Zero);
						break;
				}
				if (device != null)
				{
					// Storing the placeholder means the next refresh treats it as a known but
					// invalid device and reopens it if that serial appears.
					devices[serialNumber] = device;
				}
			}
			return device;
		}

        public void SetLocalSetting(string key, string value)
        {
            Properties.Settings.Default.LocalStorage[key] = value;
        }

        public string GetLocalSetting(string key)
        {
            string value = null;
            // A missing key leaves value null, so callers get null rather than an exception.
            Properties.Settings.Default.LocalStorage.TryGetValue(key, out value);
            return value;
        }

        public bool PrintPreview()
        {
            return mainWindow.PrintPreview();
        }

        public string ShowMessageBox(string text, string buttonsStr, string iconStr)
        {
            // An unrecognised button string falls back to OK, and an unrecognised icon string
            // falls back to None.
            MessageBoxButtons buttons = MessageBoxButtons.OK;
            switch (buttonsStr)
            {
                case "OK":
                    buttons = MessageBoxButtons.OK;
                    break;
                case "OKCancel":
                    buttons = MessageBoxButtons.OKCancel;
                    break;
                case "YesNo":
                    buttons = MessageBoxButtons.YesNo;
                    break;
                case "YesNoCancel":
                    buttons = MessageBoxButtons.YesNoCancel;
                    break;
            }
            MessageBoxIcon icon = MessageBoxIcon.None;
            switch (iconStr)
            {
                case "Information":
                    icon = MessageBoxIcon.Information;
                    break;
                case "Question":
                    icon = MessageBoxIcon.Question;
                    break;
                case "Exclamation":
                    icon = MessageBoxIcon.Exclamation;
                    break;
                case "Error":
                    icon = MessageBoxIcon.Error;
                    break;
            }
            DialogResult ret = MessageBox.Show(text, Strings.WallDesigner, buttons, icon);
            switch (ret)
            {
                case DialogResult.OK:
                    return "OK";
                case DialogResult.Cancel:
                    return "Cancel";
                case DialogResult.Yes:
                    return "Yes";
                case DialogResult.No:
                    return "No";
            }
            // Any other dialog result is reported as "Failed".
            return "Failed";
        }

        public void OnJavaScriptInitialised(string version)
        {
            mainWindow.OnJavaScriptInitialised(version);
        }

        public string LoadLayoutFile()
        {
            // The literal "null" is valid JSON, so the caller can parse the result even when no
            // file was loaded.
            string result = "null";
            string filename, contents;
            if (mainWindow.LoadLayoutFile(out filename, out contents))
            {
                try
                {
                    result = serializer.Serialize(new FileContainer(filename, contents));
                }
                catch
                {
                    // If serializing fails, for example because the contents exceed the
                    // serializer's MaxJsonLength, the file name is still returned with empty
                    // contents.
                    result = serializer.Serialize(new FileContainer(filename, ""));
                }
            }
            return result;
        }

        public string SaveLayoutFile(string filename, string layout)
        {
            return mainWindow.SaveLayoutFile(filename, layout);
        }

		public string GetMediaList()
		{
			List<string> fileList = new List<string>();
			// Each of the four sources has its own try, so a missing folder skips only that
			// source. Only top-level full paths are added, and duplicates are kept.
			try
			{
				// Root dir Media folder
				string dir = Path.Combine(mainWindow.RootDirectory, "Media");
				fileList.AddRange(Directory.GetFiles(dir));
			}
			catch (Exception)
            {
            }

            // My Documents, Media folder
            string docs, mediaDir;
            try
            {
                docs = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                mediaDir = Path.Combine(docs, Strings.WallDesigner, "Media");
                fileList.AddRange(Directory.GetFiles(mediaDir));
            }
            catch (Exception) {
            }

            // My Videos folders
            try
            {
                fileList.AddRange(Directory.GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.MyVideos)));
            }
            catch (Exception) { }

            // Common Videos folder
            try
            {
                fileList.AddRange(Directory.GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.CommonVideos)));
            }
            catch (Exception) { }

			return serializer.Serialize(fileList);
		}

		#region Measurement functions

		public enum UNITS
		{
			UNITS_MILLIMETRES = 0,
			UNITS_INCHES
		}

		public UNITS GetMeasurementUnits()
		{
			// Based on the current region setting rather than on the UI culture used by
			// GetLanguage.
			if (RegionInfo.CurrentRegion.IsMetric)
			{
				return UNITS.UNITS_MILLIMETRES;
			}
			return UNITS.UNITS_INCHES;
		}

		#endregion

        public string GetLanguage()
        {
            return CultureInfo.CurrentUICulture.Name;
        }

        bool flashUpgrading;

		public void UpgradeDevice(string serialNumber, DeviceType deviceType, UpgradeType upgradeType)
		{
			UpgradeFlashForm upgradeForm = new UpgradeFlashForm(serialNumber, deviceType, upgradeType);
            // While this is true, RefreshDeviceList returns at once, so refreshes requested during
            // the modal dialog neither open nor close devices.
            flashUpgrading = true;
			upgradeForm.ShowDialog(mainWindow);
            flashUpgrading = false;
			upgradeForm.Dispose();
		}

		public void CommitUnsavedDeviceSettings()
		{
			// Makes all devices commit their settings into flash
			foreach (KeyValuePair<string, BaseDevice> kvp in devices)
			{
				// Covers every stored device, including closed ones kept for reuse.
				kvp.Value.UpdateFlash();
			}
		}
    }
}
