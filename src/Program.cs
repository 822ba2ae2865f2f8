/*
 * Prepares the embedded Internet Explorer browser control before the main window opens. Per-user
 * feature-control values keyed by this executable's name select IE11 emulation and GPU rendering.
 * It also turns off local machine lockdown for the process and applies a UI culture from an HKLM
 * Language value. MaxScriptStatements and ZoomDisabled are overridden with SaveRegistryDword while
 * MainForm runs and put back with RestoreRegistryDword afterwards. The pair keep the user's
 * previous value in a companion value named with a "_WD" suffix.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Diagnostics;
using Microsoft.Win32;
using System.Threading;
using System.Globalization;

namespace WallDesigner
{
    static class Program
    {
        /// <summary>
        /// Declared with PreserveSig so the HRESULT comes back as an int; the caller below ignores
        /// it.
        /// </summary>
        [DllImport("urlmon.dll")]
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.Error)]
        public static extern int CoInternetSetFeatureEnabled(
            UInt32 FeatureEntry,
            [MarshalAs(UnmanagedType.U4)] UInt32 dwFlags,
            bool fEnable);

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Set web browser emulation level, so that JavaScript is executed in IE11 mode
            string processName = Process.GetCurrentProcess().MainModule.ModuleName;

            // The value name is the executable's module name, so the setting applies only to this
            // program.
            RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Internet Explorer\\Main\\FeatureControl\\FEATURE_BROWSER_EMULATION");
            if (key != null)
            {
                key.SetValue(processName, 11000, RegistryValueKind.DWord);
            }

            key = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Internet Explorer\\Main\\FeatureControl\\FEATURE_GPU_RENDERING");
            if (key != null)
            {
                key.SetValue(processName, 1, RegistryValueKind.DWord);
            }

            SaveRegistryDword("Software\\Microsoft\\Internet Explorer\\Styles", "MaxScriptStatements", 0, 5000000);
            SaveRegistryDword("Software\\Microsoft\\Internet Explorer\\Zoom", "ZoomDisabled", 1, 0);

            CoInternetSetFeatureEnabled(8 /* FEATURE_LOCALMACHINE_LOCKDOWN */, 2 /* SET_FEATURE_ON_PROCESS */, false);

            // Language must parse as an integer culture identifier. A missing or non-numeric value
            // leaves the culture unchanged, and a number CultureInfo does not recognise throws
            // from its constructor.
            key = Registry.LocalMachine.OpenSubKey("Software\\" + Strings.WallDesigner);
            if (key != null)
            {
                string lang = key.GetValue("Language") as string;
                int langId;
                if (lang != null && int.TryParse(lang, out langId))
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(langId);
                }
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Blocks until the main form closes; only then do the restores below run.
            Application.Run(new MainForm(args));

            RestoreRegistryDword("Software\\Microsoft\\Internet Explorer\\Styles", "MaxScriptStatements", 0, 5000000);
            RestoreRegistryDword("Software\\Microsoft\\Internet Explorer\\Zoom", "ZoomDisabled", 1, 0);
        }

        /// <summary>
        /// Copies the current value (or defaultValue if absent) into valName_WD, then writes
        /// newValue. If the current value already equals newValue and a backup exists, the existing
        /// backup is kept rather than overwritten with newValue. For example, MaxScriptStatements
        /// still at 0 with a backup of 5000000 keeps 5000000 as the backup.
        /// </summary>
        static void SaveRegistryDword(string keyName, string valName, int newValue, int defaultValue)
        {
            RegistryKey key = Registry.CurrentUser.CreateSubKey(keyName);
            if (key != null)
            {
                object dataOld = key.GetValue(valName + "_WD", null);

                object dataCur = key.GetValue(valName, defaultValue);
                if (((int)dataCur == newValue) && (dataOld != null))
                    dataCur = dataOld;

                key.SetValue(valName + "_WD", dataCur, RegistryValueKind.DWord);
                key.SetValue(valName, newValue, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// Puts the backup back only if the value still equals expectedValue, so a change the user
        /// made meanwhile is kept. The backup is always deleted. If the result equals defaultValue,
        /// the value is removed rather than written. For example, a backup of 5000000 replacing 0
        /// deletes MaxScriptStatements, so it ends absent, as before the save. With no backup,
        /// defaultValue stands in for it.
        /// </summary>
        static void RestoreRegistryDword(string keyName, string valName, int expectedValue, int defaultValue)
        {
            RegistryKey key = Registry.CurrentUser.OpenSubKey(keyName, true);
            if (key != null)
            {
                object dataOld = key.GetValue(valName + "_WD", defaultValue);

                object dataCur = key.GetValue(valName, dataOld);
                if ((int)dataCur == expectedValue)
                    dataCur = dataOld; // restore previous value

                key.DeleteValue(valName + "_WD", false);
                if ((int)dataCur == defaultValue)
                    key.DeleteValue(valName, false);
                else
                    key.SetValue(valName, dataCur);
            }
        }
    }
}
