/*
 * Tests ScriptInterface, the object the page's script calls into. It is driven against stub USB
 * controllers chosen through environment variables: X4_SERIALS and DL8_SERIALS decide what is
 * plugged in, STUB_FLASH_DIR receives one .flash file per device whose settings get flashed, and
 * SIUSBXP_VERSION sets the reported USB library version. Each test gets a fresh instance, so the
 * constructor resets these variables, plugs in X4A, X4B and D1, and makes an empty flash folder.
 * The tests check device discovery and reconnection, reading back and flashing settings, file and
 * settings access for the page, dialogs, and launching the upgrade tools.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using WallDesigner.Properties;
using Xunit;

namespace WallDesigner.Tests
{
    public class ScriptInterfaceTests
    {
        /// <summary>
        /// Four 960x540 regions that tile a 1920x1080 canvas, one per X4 output, each with Size 24.
        /// The third region also carries a transform value. Tests reuse this string so that a
        /// second identical write can be recognised as no change.
        /// </summary>
        const string Slicing = "[{\"Size\":24,\"right\":960,\"bottom\":540},{\"Size\":24,\"left\":960,\"right\":1920,\"bottom\":540},"
            + "{\"Size\":24,\"top\":540,\"right\":960,\"bottom\":1080,\"transform\":4},{\"Size\":24,\"top\":540,\"left\":960,\"right\":1920,\"bottom\":1080}]";

        /// <summary>
        /// Random name, so flash files from another test can never satisfy this test's File.Exists
        /// checks.
        /// </summary>
        readonly string flashDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public ScriptInterfaceTests()
        {
            Directory.CreateDirectory(flashDirectory);
            Environment.SetEnvironmentVariable("STUB_FLASH_DIR", flashDirectory);
            // Null removes the variable, so only OldUsbLibraryGivesNoHardwareAccess sees an old
            // library version.
            Environment.SetEnvironmentVariable("SIUSBXP_VERSION", null);
            Plug("X4A,X4B", "D1");
        }

        /// <summary>
        /// Both lists are comma separated serials. The stub reads them at the next device refresh,
        /// so a change takes effect only once the list is read again.
        /// </summary>
        static void Plug(string x4Serials, string dl8Serials)
        {
            Environment.SetEnvironmentVariable("X4_SERIALS", x4Serials);
            Environment.SetEnvironmentVariable("DL8_SERIALS", dl8Serials);
        }

        /// <summary>
        /// A file at this path exists only after the device's settings were flashed, which the
        /// tests use as proof that UpdateFlash or a commit wrote them.
        /// </summary>
        string Flashed(string serial)
        {
            return Path.Combine(flashDirectory, serial + ".flash");
        }

        /// <summary>
        /// Flattens each entry to serial/name/type for easy comparison. The type shows as 0 for X4
        /// controllers and 1 for DL8 controllers in the expected lists.
        /// </summary>
        static string[] Devices(ScriptInterface script)
        {
            // The device list is read again only a second after the last refresh.
            Thread.Sleep(1100);
            return new JavaScriptSerializer().Deserialize<List<Dictionary<string, object>>>(script.GetDeviceList())
                .Select(d => d["SerialNumber"] + "/" + d["Name"] + "/" + d["Type"]).ToArray();
        }

        [Fact]
        public void OldUsbLibraryGivesNoHardwareAccess()
        {
            // The library version 3.8 appears in the message as 30008.0. Both must stay in step
            // with the check in the program.
            Environment.SetEnvironmentVariable("SIUSBXP_VERSION", "3.8");
            Ui.Run(ui =>
            {
                ScriptInterface script = ui.Start();
                Assert.False(script.HasAccessToHardware());
                // Last is used because other messages may come before the version warning during
                // start-up.
                Assert.Equal(string.Format(Strings.SiliconLabsDllTooOld, "30008.0"), ui.Messages.Last());
                Assert.Equal("[]", script.GetDeviceList());
            });
        }

        [Fact]
        public void ReadFileReadsOnlyInsideHtmlFolder()
        {
            Ui.Run(ui =>
            {
                ScriptInterface script = ui.Start();
                // A relative name is read from the HTML folder, and index.html still holds its
                // unstamped version placeholder.
                Assert.Contains("OEM_WALLDESIGNER_VER_TAG", script.ReadFile("index.html"));
                // A path that climbs out with "..", an absolute path, and a missing file must all
                // give null even though the config file exists. Only files inside the HTML folder
                // may be read.
                Assert.Null(script.ReadFile(Path.Combine("..", "WallDesigner.exe.config")));
                Assert.Null(script.ReadFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WallDesigner.exe.config")));
                Assert.Null(script.ReadFile("missing.html"));
            });
        }

        [Fact]
        public void LocalSettingIsKeptAcrossSaveAndReload()
        {
            Ui.Run(ui =>
            {
                ScriptInterface script = ui.Start();
                script.SetLocalSetting("zoom", "150%");
                ui.Close();
                // Clearing the in-memory dictionary before Reload means the later read can only
                // pass if closing saved the value to the user settings store.
                Settings.Default.LocalStorage.Clear();
                Settings.Default.Reload();

                script = ui.Start();
                Assert.Equal("150%", script.GetLocalSetting("zoom"));
                // A key never set gives null rather than an empty string.
                Assert.Null(script.GetLocalSetting("never set"));
            });
        }

        [Fact]
        public void DeviceListHasConnectedControllersOnly()
        {
            Ui.Run(ui =>
            {
                ScriptInterface script = ui.Start();
                Assert.True(script.HasAccessToHardware());
                Assert.Equal(new[] { "X4A/X4 X4A/0", "X4B/X4 X4B/0", "D1/DL8 D1/1" }, Devices(script));
                // The object is kept so the test can check that unplugging invalidates this very
                // instance.
                BaseDevice x4b = script.GetDeviceObject("X4B", DeviceType.x4);

                Plug("X4A", "D1");
                Assert.Equal(new[] { "X4A/X4 X4A/0", "D1/DL8 D1/1" }, Devices(script));
                Assert.False(x4b.IsValid);

                // A controller plugged in again reconnects the object the page already holds.
                Plug("X4A,X4B", "D1");
                Devices(script);
                Assert.True(x4b.IsValid);
                // Assert.Same proves the object the page already held is reconnected, rather than
                // a new one being handed out.
                Assert.Same(x4b, script.GetDeviceObject("X4B", DeviceType.x4));

                // An unknown serial still yields an object of the requested type, but it is
                // invalid and its SystemInfo is the JSON text null.
                BaseDevice unknown = script.GetDeviceObject("NONE", DeviceType.dL8);
                Assert.IsType<DL8Device>(unknown);
                Assert.False(unknown.IsValid);
                Assert.Equal("null", unknown.SystemInfo);

                // A type that is neither controller gives no object, and the list still reads.
                Assert.Null(script.GetDeviceObject("OTHER", (DeviceType)2));
                // Reading the list after the bad request still shows all three controllers, so the
                // null result left no broken entry behind.
                Assert.Equal(new[] { "X4A/X4 X4A/0", "X4B/X4 X4B/0", "D1/DL8 D1/1" }, Devices(script));
            });
        }

        [Fact]
        public void DeviceChangeMessageRefreshesDeviceList()
        {
            Ui.Run(ui =>
            {
                ScriptInterface script = ui.Start();
                BaseDevice x4b = script.GetDeviceObject("X4B", DeviceType.x4);
                Plug("X4A", "D1");
                // Waiting past the one-second refresh interval ensures the refresh triggered by
                // the window message below is not skipped.
                Thread.Sleep(1100);
                // A window message of type 0x0219 with zero parameters, sent straight to the
                // window procedure. The test expects it alone to refresh the list, with no call to
                // GetDeviceList first.
                Ui.Deliver(ui.Window, "WndProc", Message.Create(ui.Window.Handle, 0x0219, IntPtr.Zero, IntPtr.Zero));
                Assert.False(x4b.IsValid);
                Assert.DoesNotContain("X4B", script.GetDeviceList());
            });
        }

        [Fact]
        public void X4SettingsAreWrittenReadBackAndNotRewritten()
        {
            Ui.Run(ui =>
            {
                ScriptInterface script = ui.Start();
                X4Device x4 = (X4Device)script.GetDeviceObject("X4A", DeviceType.x4);
                // Changing only the horizontal width from 1920 to 1280 gives timings that surely
                // differ from what the stub holds.
                string timings = x4.PreferredInputTimings.Replace("\"HorAddrTime\":1920", "\"HorAddrTime\":1280");
                x4.FriendlyName = "Left wall";
                x4.PreferredInputTimings = timings;
                x4.InputEqualisation = CommonInterface.EQUALISATION.EQUALISATION_LEVEL5;
                x4.Smoothness = X4Interface.SMOOTHNESS.SMOOTHNESS_LEVEL2;
                x4.NoSignalBehaviour = X4Interface.MONITORSTATE.X4MonitorOff;
                // Passes the JSON text null for output 0. Output 1 is given its own preferred
                // timings, so the two outputs take different paths.
                x4.SetOutputTimings(0, "null");
                x4.SetOutputTimings(1, x4.GetPreferredOutputTimings(1));
                x4.SetOutputImageSource(2, X4Interface.IMAGESOURCE.IMGSRC_TSTPAT_GREYS);
                x4.SetOutputSlicing(Slicing);
                Assert.True(x4.IsValid);

                Assert.Equal("Left wall", x4.FriendlyName);
                Assert.Equal(timings, x4.PreferredInputTimings);
                // The current input timings must follow the preferred ones just written.
                Assert.Equal(timings, x4.CurrentInputTimings);
                Assert.Equal(CommonInterface.EQUALISATION.EQUALISATION_LEVEL5, x4.InputEqualisation);
                Assert.Equal(X4Interface.SMOOTHNESS.SMOOTHNESS_LEVEL2, x4.Smoothness);
                Assert.Equal(X4Interface.MONITORSTATE.X4MonitorOff, x4.NoSignalBehaviour);
                Assert.Equal(X4Interface.GENLOCK.GENLOCK_NONE, x4.GenlockStatus);
                Assert.Contains("\"Description\":\"1920x1080@60Hz\"", x4.GetPreferredOutputTimings(3));
                // The expected SystemInfo is fixed by the stub controller's reported sizes and
                // versions.
                Assert.Equal("{\"Size\":8,\"HardwareVersion\":1,\"FPGAVersion\":3,\"FirmwareVersion\":327}", x4.SystemInfo);

                x4.UpdateFlash();
                Assert.True(File.Exists(Flashed("X4A")));
                // The file is deleted so the next UpdateFlash can only recreate it by flashing
                // again.
                File.Delete(Flashed("X4A"));
                // Writing the same values again leaves nothing to flash.
                x4.FriendlyName = "Left wall";
                x4.PreferredInputTimings = timings;
                x4.SetOutputTimings(0, "null");
                x4.SetOutputSlicing(Slicing);
                x4.UpdateFlash();
                // No file means the device remembered what was already flashed and skipped
                // identical writes.
                Assert.False(File.Exists(Flashed("X4A")));
            });
        }

        [Fact]
        public void X4WriteRejectedByControllerClosesDevice()
        {
            Ui.Run(ui =>
            {
                ScriptInterface script = ui.Start();
                X4Device x4 = (X4Device)script.GetDeviceObject("X4A", DeviceType.x4);
                // The controller takes one OUTPUT for each of its four outputs.
                x4.SetOutputSlicing(Slicing.Replace("\"Size\":24,\"top\":540,\"left\":960", "\"Size\":20,\"top\":540,\"left\":960"));
                Assert.False(x4.IsValid);
                // Output indices run 0 to 3, and index 4 is rejected even while the device is
                // closed.
                Assert.Throws<IndexOutOfRangeException>(() => x4.SetOutputTimings(4, "null"));

                // After the one-second interval, reading a property reopens the device. It comes
                // back with the stub's default name, because the rejected write was never applied.
                Thread.Sleep(1100);
                Assert.Equal("X4 X4A", x4.FriendlyName);
                Assert.True(x4.IsValid);
            });
        }

        [Fact]
        public void Dl8SettingsAreWrittenReadBackAndNotRewritten()
        {
            Ui.Run(ui =>
            {
                ScriptInterface script = ui.Start();
                BaseDevice dl8 = script.GetDeviceObject("D1", DeviceType.dL8);
                // Only the vertical size changes, from 1080 to 720, which is enough to make a
                // write that differs from the stub's values.
                string timings = dl8.PreferredInputTimings.Replace("\"VerAddrTime\":1080", "\"VerAddrTime\":720");
                dl8.FriendlyName = "Lobby";
                dl8.PreferredInputTimings = timings;
                dl8.InputEqualisation = CommonInterface.EQUALISATION.EQUALISATION_LEVEL7;

                Assert.Equal("Lobby", dl8.FriendlyName);
                Assert.Equal(timings, dl8.PreferredInputTimings);
                Assert.Equal(CommonInterface.EQUALISATION.EQUALISATION_LEVEL7, dl8.InputEqualisation);
                Assert.Equal("{\"Size\":7,\"HardwareVersion\":2,\"FirmwareVersion\":342}", dl8.SystemInfo);
                // Output 7 exists on the DL8 and reports 1920-wide preferred timings.
                Assert.Contains("\"HorAddrTime\":1920", dl8.GetPreferredOutputTimings(7));

                dl8.UpdateFlash();
                // The flash file from the first UpdateFlash is removed so the repeated, unchanged
                // write can be shown to flash nothing.
                File.Delete(Flashed("D1"));
                dl8.FriendlyName = "Lobby";
                dl8.InputEqualisation = CommonInterface.EQUALISATION.EQUALISATION_LEVEL7;
                dl8.UpdateFlash();
                Assert.False(File.Exists(Flashed("D1")));

                // An output the controller lacks fails and closes the device.
                Assert.Equal("null", dl8.GetPreferredOutputTimings(8));
                Assert.False(dl8.IsValid);
            });
        }

        [Fact]
        public void OnlyChangedDevicesAreFlashedAndFlashedSettingsOutliveRestart()
        {
            Ui.Run(ui =>
            {
                ScriptInterface script = ui.Start();
                script.GetDeviceObject("X4B", DeviceType.x4).FriendlyName = "Flashed wall";
                // Committing flashes only the device that changed, so X4A and D1 get no file.
                script.CommitUnsavedDeviceSettings();
                Assert.True(File.Exists(Flashed("X4B")));
                Assert.False(File.Exists(Flashed("X4A")));
                Assert.False(File.Exists(Flashed("D1")));

                script.GetDeviceObject("X4B", DeviceType.x4).FriendlyName = "Not flashed";
                script.GetDeviceObject("D1", DeviceType.dL8).FriendlyName = "Not flashed";
                // These two names are changed but never committed before closing, so after restart
                // they must be gone.
                ui.Close();

                script = ui.Start();
                Assert.Equal(new[] { "X4A/X4 X4A/0", "X4B/Flashed wall/0", "D1/DL8 D1/1" }, Devices(script));
            });
        }

        // Types a name into the next file dialog and presses its Open or Save button; what opens after it is cancelled.
        static Func<Form, DialogResult> TypeFileName(string name)
        {
            // Shared by every call of the returned function, so only the first dialog gets the
            // name and any later dialog is cancelled.
            bool typed = false;
            return form =>
            {
                if (typed)
                {
                    return DialogResult.Cancel;
                }
                typed = true;
                // The dialog's active control is taken to be the file name box. Pressing
                // AcceptButton makes the dialog close itself, hence the None result.
                form.ActiveControl.Text = name;
                ((Button)form.AcceptButton).PerformClick();
                return DialogResult.None;
            };
        }

        [Fact]
        public void LayoutIsSavedAndOpenedThroughDialogsInLastFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            Ui.Run(ui =>
            {
                Settings.Default.LayoutDirectory = "";
                ScriptInterface script = ui.Start();
                ui.Answer = TypeFileName(Path.Combine(dir, "saved.wdl"));
                // The dialog's name replaces the suggested wall.wdl, and only the short file name
                // comes back to the page.
                Assert.Equal("saved.wdl", script.SaveLayoutFile("wall.wdl", "{\"walls\":4}"));
                // TrimEnd lets a trailing line end in the written file pass.
                Assert.Equal("{\"walls\":4}", File.ReadAllText(Path.Combine(dir, "saved.wdl")).TrimEnd());

                // The open dialog starts in the folder saved to, where the short name is found.
                ui.Answer = TypeFileName("saved.wdl");
                // LoadLayoutFile returns JSON with Name and Contents. The short name resolves only
                // because the dialog starts in the folder last saved to.
                Dictionary<string, string> opened = new JavaScriptSerializer().Deserialize<Dictionary<string, string>>(script.LoadLayoutFile());
                Assert.Equal("saved.wdl", opened["Name"]);
                Assert.Equal("{\"walls\":4}", opened["Contents"].TrimEnd());

                ui.Answer = form => DialogResult.Cancel;
                // Cancelling gives the JSON text null, not an empty object.
                Assert.Equal("null", script.LoadLayoutFile());
            });
        }

        [Fact]
        public void MediaListHasHtmlMediaFilesAndPassesOverMissingFolders()
        {
            // The clip is created inside the application's HTML\Media folder and removed in
            // finally, so later runs do not see it.
            string media = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HTML", "Media");
            string clip = Path.Combine(media, "clip.mp4");
            Directory.CreateDirectory(media);
            File.WriteAllText(clip, "");
            try
            {
                Ui.Run(ui =>
                {
                    ScriptInterface script = ui.Start();
                    // Entries are full paths, so the created clip's own path must appear.
                    Assert.Contains(clip, new JavaScriptSerializer().Deserialize<List<string>>(script.GetMediaList()));
                });
            }
            finally
            {
                Directory.Delete(media, true);
            }
        }

        [Fact]
        public void MessageBoxShowsTextAndReturnsButtonPressed()
        {
            Ui.Run(ui =>
            {
                ScriptInterface script = ui.Start();
                ui.Messages.Clear();
                // Presses the box's last button: No on a YesNo box.
                ui.Answer = form =>
                {
                    form.Controls.OfType<Button>().Last().PerformClick();
                    return DialogResult.None;
                };
                // YesNo and Question are parsed from text. Pressing the last button gives No.
                Assert.Equal("No", script.ShowMessageBox("Save the wall?", "YesNo", "Question"));
                // An unknown button set falls back to a box whose last button gives OK, and no
                // exception is thrown.
                Assert.Equal("OK", script.ShowMessageBox("Unknown buttons", "Maybe", "Question"));
                // Both texts are recorded in order, showing each call displayed a box.
                Assert.Equal(new[] { "Save the wall?", "Unknown buttons" }, ui.Messages);
            });
        }

        // Presses Start on the upgrade dialog, which then stays open until the tool exits; OK on a box.
        static DialogResult PressStart(Form form)
        {
            // Only an enabled Start button is clicked. Other forms have none, so the
            // null-conditional call does nothing for them.
            form.Controls.OfType<Button>().FirstOrDefault(b => b.Text == Strings.Start && b.Enabled)?.PerformClick();
            // The upgrade form returns None so it stays open until the tool exits; any other box
            // is answered OK.
            return form is UpgradeFlashForm ? DialogResult.None : DialogResult.OK;
        }

        [Fact]
        public void UpgradeRunsToolForDeviceAndClosesWhenItExits()
        {
            string flash = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Flash");
            // Removing the log first means every line read below comes from this test's three tool
            // runs.
            File.Delete(Path.Combine(flash, "flash.log"));
            Ui.Run(ui =>
            {
                ScriptInterface script = ui.Start();
                ui.Messages.Clear();
                ui.Answer = PressStart;
                script.UpgradeDevice("X4A", DeviceType.x4, UpgradeType.Flash);
                script.UpgradeDevice("X4A", DeviceType.x4, UpgradeType.Firmware);
                // The quote and backslash in the serial do not reach the command line, which shows
                // D1. The expected log ties X4 to Flash147 and DL8 to Flash156, and ties each
                // upgrade type to its file extension.
                script.UpgradeDevice("D\"1\\", DeviceType.dL8, UpgradeType.Firmware);

                Assert.Empty(ui.Messages);
                Assert.Equal(new[]
                {
                    "Flash147.exe serialnumber=X4A flashfile=Flash\\dgc147.flash",
                    "Flash147.exe serialnumber=X4A flashfile=Flash\\dgc147.fware",
                    "Flash156.exe serialnumber=D1 flashfile=Flash\\dgc156.usbfw"
                }, File.ReadAllLines(Path.Combine(flash, "flash.log")));
            });
        }

        [Fact]
        public void UpgradeToolThatCannotStartGivesFailure()
        {
            string tool = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Flash", "Flash156.exe");
            // Moving the tool away makes its start fail. The finally block puts it back, even when
            // the assertion fails, so the other tests still find it.
            File.Move(tool, tool + ".away");
            try
            {
                Ui.Run(ui =>
                {
                    ScriptInterface script = ui.Start();
                    ui.Messages.Clear();
                    ui.Answer = PressStart;
                    script.UpgradeDevice("D1", DeviceType.dL8, UpgradeType.Flash);
                    // A failed start must produce exactly one message that begins with the failure
                    // text.
                    Assert.StartsWith(Strings.FailedToUpgrade + ": ", ui.Messages.Single());
                });
            }
            finally
            {
                File.Move(tool + ".away", tool);
            }
        }
    }
}
