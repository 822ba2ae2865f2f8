/*
 * Runs an external flashing tool against one device from a modal dialog. Start disables both
 * buttons and launches the tool with the device's serial number and a firmware file chosen from
 * the device and upgrade type. If the launch fails, the dialog closes at once. Otherwise the
 * process's Exited event is marshalled onto the UI thread to close the dialog. While the tool
 * runs, each activation of this dialog brings the tool's top-level windows to the front.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace WallDesigner
{
    public partial class UpgradeFlashForm : Form
    {
        /// <summary>
        /// These user32 imports let OnActivated walk top-level windows and raise those owned by the
        /// tool.
        /// </summary>
        [DllImport("USER32.DLL")]
        private static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string strClassName, string strWindowName);

        [DllImport("USER32.DLL")]
        private static extern int GetWindowThreadProcessId(IntPtr hWnd, out int ProcessId);

        [DllImport("USER32.DLL")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Stays null until Start succeeds, which keeps OnActivated from searching for windows
        /// before a launch.
        /// </summary>
        private System.Diagnostics.Process flashProcess;
        private string serialNumber;
        private DeviceType deviceType;
        private UpgradeType upgradeType;

        public UpgradeFlashForm(string serialNumber, DeviceType deviceType, UpgradeType upgradeType)
        {
            InitializeComponent();
            this.serialNumber = serialNumber;
            this.deviceType = deviceType;
            this.upgradeType = upgradeType;
            if (upgradeType == UpgradeType.Flash)
            {
                Text = Strings.UpgradeFlash;
            }
            else
            {
                Text = Strings.UpgradeFirmware;
            }
            upgradeLabel.Text = Strings.UpgradeLabel;
            startButton.Text = Strings.Start;
            cancelButton.Text = Strings.Cancel;
        }

        private void LaunchUpgradeTool()
        {
            System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo();
            string fwFile;
            // x4 chooses its file by upgrade type; any other device type uses Flash156 with one
            // file whatever the upgrade type.
            if (deviceType == DeviceType.x4)
            {
                info.FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Flash", "Flash147.exe");
                if (upgradeType == UpgradeType.Flash)
                {
                    fwFile = "Flash\\dgc147.flash";
                }
                else
                {
                    fwFile = "Flash\\dgc147.fware";
                }
            }
            else
            {
                info.FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Flash", "Flash156.exe");
                fwFile = "Flash\\dgc156.usbfw";
            }
            // Quotes and backslashes are removed so the serial cannot end its quoted argument
            // early, so ab"c becomes abc, and null becomes empty.
            string safeSerialNumber = (serialNumber ?? string.Empty).Replace("\"", string.Empty).Replace("\\", string.Empty);
            // Example: serial ABC, x4, Flash gives autostart serialnumber="ABC"
            // flashfile="Flash\dgc147.flash". The relative file path resolves against the working
            // directory set next.
            info.Arguments = string.Format("autostart serialnumber=\"{0}\" flashfile=\"{1}\"", safeSerialNumber, fwFile);
            info.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            info.UseShellExecute = false;

            System.Diagnostics.Process p = new System.Diagnostics.Process();
            // Exited is raised only when EnableRaisingEvents is true, and it is the only route
            // that closes the dialog after a successful launch.
            p.EnableRaisingEvents = true;
            p.Exited += new EventHandler(flashProcess_Exited);
            p.StartInfo = info;
            try
            {
                p.Start();
            }
            catch (Exception e)
            {
                MessageBox.Show(Strings.FailedToUpgrade + ": " + e.Message, Strings.WallDesigner, MessageBoxButtons.OK, MessageBoxIcon.Error);
                Close();
                return;
            }
            flashProcess = p;
        }

        private void flashProcess_Exited(object sender, EventArgs e)
        {
            // Exited is raised on a thread-pool thread, so Close must be invoked on the form's UI
            // thread.
            this.Invoke(new Action(() =>
                {
                    OnFlashExited();
                }
            ));
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);


			// When the dialog box is displayed it keeps change focus away to another program
			// Therefore when WallDesigner is active get all the windows and see if any belong to the
			// Flash program. If they do, get it to the front. 
			if (flashProcess != null && !flashProcess.HasExited)
            {
                IntPtr hWnd = IntPtr.Zero;
                // FindWindowEx with a zero parent steps through top-level windows one after
                // another until it returns zero.
                do
                {
                    int processId = 0;
                    hWnd = FindWindowEx(IntPtr.Zero, hWnd, null, null);
                    GetWindowThreadProcessId(hWnd, out processId);
                    if (processId == flashProcess.Id)
                    {
                        SetForegroundWindow(hWnd);
                    }
                } while (hWnd != IntPtr.Zero);
            }
        }

        private void OnFlashExited()
        {
            Close();
        }

        private void startButton_Click(object sender, EventArgs e)
        {
            // With both buttons disabled and no control box, the dialog closes only through a
            // failed launch or the tool's exit.
            startButton.Enabled = false;
            cancelButton.Enabled = false;
            LaunchUpgradeTool();
        }
    }
}
