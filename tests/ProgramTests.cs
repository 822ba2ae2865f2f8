/*
 * Exercises private Program helpers and MainForm behaviour. It covers registry helpers that back
 * up and put back a browser DWORD under a throwaway key, the three ways a layout file sets the
 * remembered layout folder (command line, drag and drop, browser navigation), and the once-only
 * offer of a newer version fetched from a local stub server. CallProgram reaches private static
 * methods of Program by reflection, and Value and SetValue read and seed the registry directly. UI
 * tests run inside Ui.Run and reset Settings.Default fields first, because that static instance is
 * shared by every test in the process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using WallDesigner.Properties;
using Xunit;

namespace WallDesigner.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// A per-user key used only by these tests, so the real values under the program's own keys
        /// are never touched.
        /// </summary>
        const string KeyName = "Software\\WallDesigner.Tests\\Styles";

        /// <summary>
        /// GetMethod gives null for an unknown or public name, so a typo shows as a
        /// NullReferenceException. An exception thrown inside the method comes back wrapped in a
        /// TargetInvocationException.
        /// </summary>
        static void CallProgram(string method, params object[] args)
        {
            typeof(Program).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        /// <summary>
        /// Returns null for a value name that is absent. OpenSubKey gives null when the whole key
        /// is missing, so the key must exist before this is called.
        /// </summary>
        static object Value(string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyName))
            {
                return key.GetValue(name);
            }
        }

        /// <summary>
        /// CreateSubKey opens the key or makes it, so seeding works on a freshly deleted tree.
        /// </summary>
        static void SetValue(string name, int value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyName))
            {
                key.SetValue(name, value, RegistryValueKind.DWord);
            }
        }

        [Fact]
        public void BrowserValueIsKeptUnderWdNameAndPutBack()
        {
            // Passing false means no exception when the key is already absent, so every run starts
            // from an empty key.
            Registry.CurrentUser.DeleteSubKeyTree(KeyName, false);
            SetValue("MaxScriptStatements", 1234);
            // With 0 as the value to set, the user's 1234 must move to the name with the _WD
            // suffix while ours takes its place.
            CallProgram("SaveRegistryDword", KeyName, "MaxScriptStatements", 0, 5000000);
            Assert.Equal(0, Value("MaxScriptStatements"));
            Assert.Equal(1234, Value("MaxScriptStatements_WD"));

            // Restoring copies the backup over our value and removes the backup, so no _WD name is
            // left behind.
            CallProgram("RestoreRegistryDword", KeyName, "MaxScriptStatements", 0, 5000000);
            Assert.Equal(1234, Value("MaxScriptStatements"));
            Assert.Null(Value("MaxScriptStatements_WD"));

            // A value that was never set is deleted again rather than written as the default.
            CallProgram("SaveRegistryDword", KeyName, "ZoomDisabled", 1, 0);
            Assert.Equal(1, Value("ZoomDisabled"));
            CallProgram("RestoreRegistryDword", KeyName, "ZoomDisabled", 1, 0);
            Assert.Null(Value("ZoomDisabled"));
            Assert.Null(Value("ZoomDisabled_WD"));
        }

        [Fact]
        public void BrowserValueRulesForUnrestoredRunAndUserChange()
        {
            Registry.CurrentUser.DeleteSubKeyTree(KeyName, false);
            // An earlier run that did not restore left our value and the user's backup.
            SetValue("MaxScriptStatements", 0);
            SetValue("MaxScriptStatements_WD", 1234);
            // The backup already holds 1234. Saving again must not overwrite it with our own 0, or
            // the user's value would be lost for good.
            CallProgram("SaveRegistryDword", KeyName, "MaxScriptStatements", 0, 5000000);
            Assert.Equal(1234, Value("MaxScriptStatements_WD"));

            // A value the user changed during the session is kept.
            SetValue("MaxScriptStatements", 77);
            // 77 differs from the 0 we wrote, so the restore keeps it and only drops the stale
            // backup.
            CallProgram("RestoreRegistryDword", KeyName, "MaxScriptStatements", 0, 5000000);
            Assert.Equal(77, Value("MaxScriptStatements"));
            Assert.Null(Value("MaxScriptStatements_WD"));
        }

        /// <summary>
        /// Each call makes a new random folder, so the folder under test can never already equal a
        /// LayoutDirectory left from an earlier run. The "{}" contents are the smallest body the
        /// file is given.
        /// </summary>
        static string NewLayoutFile()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "wall.wdl");
            File.WriteAllText(file, "{}");
            return file;
        }

        [Fact]
        public void LayoutOnCommandLineSetsLayoutFolder()
        {
            string file = NewLayoutFile();
            string dir = Path.GetDirectoryName(file);
            Ui.Run(ui =>
            {
                // Clearing the setting first means the assertion can pass only if the constructor
                // set the folder from the argument.
                Settings.Default.LayoutDirectory = "";
                MainForm form = new MainForm(new[] { file });
                Assert.Equal(dir, form.LayoutDirectory);

                // A missing file must produce exactly one message naming the path. The first
                // form's folder must be left as it was.
                new MainForm(new[] { file + ".missing" });
                Assert.Equal(Strings.LayoutFileNotFound + ": " + file + ".missing", ui.Messages.Single());
                Assert.Equal(dir, form.LayoutDirectory);
            });
        }

        [Fact]
        public void LayoutDroppedOrNavigatedToSetsLayoutFolder()
        {
            string file = NewLayoutFile();
            string dir = Path.GetDirectoryName(file);
            Ui.Run(ui =>
            {
                ui.Start();
                MainForm window = ui.Window;
                ui.Messages.Clear();
                Settings.Default.LayoutDirectory = "";
                // The arguments give key state 0, position 0,0, all effects allowed and none
                // chosen yet, so any Copy seen afterwards was set by the form.
                DragEventArgs drop = new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { file }), 0, 0, 0, DragDropEffects.All, DragDropEffects.None);
                Ui.Deliver(window, "OnDragEnter", drop);
                // DragEnter has to accept the file list with Copy; otherwise a real drop would
                // never reach OnDragDrop.
                Assert.Equal(DragDropEffects.Copy, drop.Effect);
                Ui.Deliver(window, "OnDragDrop", drop);
                Assert.Equal(dir, window.LayoutDirectory);

                drop = new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { file + ".missing" }), 0, 0, 0, DragDropEffects.All, DragDropEffects.None);
                Ui.Deliver(window, "OnDragDrop", drop);
                Assert.Equal(Strings.LayoutFileNotFound + ": " + file + ".missing", ui.Messages.Single());
                Assert.Equal(dir, window.LayoutDirectory);

                // A navigation away from the program's pages loads the file as a layout instead.
                Settings.Default.LayoutDirectory = "";
                WebBrowser browser = window.Controls.OfType<WebBrowser>().Single();
                // The URI points at the layout file, which lies outside RootDirectory. The form
                // must cancel the browser's navigation and load the file as a layout instead.
                WebBrowserNavigatingEventArgs navigation = new WebBrowserNavigatingEventArgs(new Uri(file), "");
                Ui.Deliver(browser, "OnNavigating", navigation);
                Assert.True(navigation.Cancel);
                Assert.Equal(dir, window.LayoutDirectory);

                // A page inside RootDirectory must navigate normally, so Cancel stays false.
                navigation = new WebBrowserNavigatingEventArgs(new Uri(Path.Combine(window.RootDirectory, "index.html")), "");
                Ui.Deliver(browser, "OnNavigating", navigation);
                Assert.False(navigation.Cancel);
            });
        }

        [Fact]
        public void NewerVersionIsOfferedOnceAndRemembered()
        {
            // The stub script lives four folders above the test binaries, in stubs. Its first line
            // on standard output is read below as the port to use as the proxy.
            string server = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs", "version_server.py");
            ProcessStartInfo info = new ProcessStartInfo("python3", "\"" + server + "\" 0 2.1 downloads/")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (Process process = Process.Start(info))
            {
                try
                {
                    int requests = 0;
                    // Every stderr line mentioning walldesignerversion counts as one request to
                    // the stub. The handler is attached before BeginErrorReadLine so no early line
                    // is missed.
                    process.ErrorDataReceived += (sender, e) => { if (e.Data != null && e.Data.Contains("walldesignerversion")) requests++; };
                    // Points http_proxy at the stub's port on the loopback address, so the version
                    // request is answered locally rather than from the network.
                    Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + process.StandardOutput.ReadLine());
                    process.BeginErrorReadLine();
                    Ui.Run(ui =>
                    {
                        // Answering No to every dialog keeps the offer from opening anything
                        // further, so only the recorded message text is checked.
                        ui.Answer = form => DialogResult.No;
                        Settings.Default.LatestKnownVersion = "";
                        ScriptInterface script = ui.Start();
                        ui.Messages.Clear();

                        // The running version is the one compared against until a newer one is known.
                        script.OnJavaScriptInitialised("1.5");
                        // Reporting 1.5 against the stub's 2.1 must store 2.1 and show one offer
                        // naming 2.1.
                        Assert.True(ui.Pump(() => Settings.Default.LatestKnownVersion == "2.1"));
                        Assert.Equal(string.Format(Strings.NewVersionAvailable, "2.1"), ui.Messages.Single());

                        script.OnJavaScriptInitialised("1.5");
                        // A second start still asks the server, which makes the request count 2.
                        // Because 2.1 is already known, the extra second of pumping must add no
                        // second offer.
                        Assert.True(ui.Pump(() => requests == 2));
                        ui.Pump(() => false, 1000);
                        Assert.Single(ui.Messages);

                        // The version placeholder of an unstamped page asks no server.
                        script.OnJavaScriptInitialised("OEM_WALLDESIGNER_VER_TAG");
                        ui.Pump(() => false, 1000);
                        Assert.Equal(2, requests);
                    });
                }
                finally
                {
                    // Killing the stub in finally stops the server from outliving a failed
                    // assertion.
                    process.Kill();
                }
            }
        }
    }
}
