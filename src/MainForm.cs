/*
 * Hosts an embedded WebBrowser that runs the designer's HTML and JavaScript application from the
 * HTML folder beside the executable, and gives that page native file, print, keyboard and update
 * services. OnLoad binds a ScriptInterface as the page's scripting object and navigates to
 * index.html; the page later calls OnJavaScriptInitialised, after which layout files from the
 * command line, drag and drop or intercepted navigation are pushed into the page through the
 * nativeLoadLayout script function instead of being parked in autoLoadLayoutFile. The open and
 * save dialogs share LayoutDirectory, which is updated after each successful file operation.
 * Settings changed during the session are persisted only when the window closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Web.Script.Serialization;

namespace WallDesigner
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Windows message id for device arrival and removal notifications, matched in WndProc.
        /// </summary>
        private const int WM_DEVICECHANGE = 0x0219;

        /// <summary>
        /// Holds a layout path only while the page is not yet ready; OnJavaScriptInitialised
        /// replays it and sets it back to null.
        /// </summary>
        private string autoLoadLayoutFile = null;
        private string wallDesignerVersion;
        /// <summary>
        /// Stays false until the page calls OnJavaScriptInitialised; while false, LoadLayoutFile
        /// defers instead of calling into the page.
        /// </summary>
        private bool javaScriptInitialised = false;
        private ScriptInterface scriptInterface;
        /// <summary>
        /// Fixed at construction from the executable's folder; it is both the navigation start
        /// point and the prefix that webBrowser_Navigating allows.
        /// </summary>
        private string rootDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HTML");

        /// <summary>
        /// Class Constructor
        /// </summary>
        /// <param name="args"></param> - args[0] - optional: file path and name of layout to lad
        public MainForm(string[] args)
        {
            InitializeComponent();

            if (args.Length >= 1)
            {
                // At this point javaScriptInitialised is still false, so an existing file is only
                // remembered for later, while a missing file shows an error box before the window
                // appears.
                LoadLayoutFile(args[0]);
            }

            Text = Strings.WallDesigner;
            // Replaces the icon loaded from resources in InitializeComponent with the one
            // associated with the running executable.
            Icon = System.Drawing.Icon.ExtractAssociatedIcon(Application.ExecutablePath);
        }

        /// <summary>
        /// Property providing the Root directory for .HTML files
        /// </summary>
        public string RootDirectory
        {
            get { return rootDirectory; }
        }

        /// <summary>
        /// Property providing & setting Layout directory
        /// </summary>
        public string LayoutDirectory
        {
            get
            {
                // Falls back when the saved folder is empty or no longer exists: first
                // Documents\<Strings.WallDesigner>\Layouts, and if that is absent too, Documents
                // itself.
                string dir = Properties.Settings.Default.LayoutDirectory;
                if (dir == "" || Directory.Exists(dir) == false)
                {
                    string docDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    dir = Path.Combine(docDir, Strings.WallDesigner, "Layouts");
                    if (Directory.Exists(dir) == false)
                    {
                        dir = docDir;
                    }
                }
                return dir;
            }

            set
            {
                // Only changes the in-memory setting; it reaches disk when OnClosed calls Save.
                Properties.Settings.Default.LayoutDirectory = value;
            }
        }

        /// <summary>
        /// On Dialog Load
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Restore the last used maximised state
            if (Properties.Settings.Default.Maximised == true)
            {
                WindowState = FormWindowState.Maximized;
            }

            // The control's Version reports the installed browser engine; an engine older than
            // major version 10 produces an error box, but loading still continues.
            if (webBrowser.Version.Major < 10)
            {
                string message = string.Format(Strings.InternetExplorerVersionTooLow, webBrowser.Version);
                MessageBox.Show(message, Strings.WallDesigner, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // Create the local storage if it does not exist yet
            if (Properties.Settings.Default.LocalStorage == null)
            {
                // Ensures the stored dictionary exists before the ScriptInterface is created, so
                // later readers never find it null.
                Properties.Settings.Default.LocalStorage = new SerializableStringDictionary();
            }

            
            // Create the ScriptInterface
            //
            scriptInterface = new ScriptInterface(this);

            // Bind the scriptInterface object to the Window
            //
            webBrowser.ObjectForScripting = scriptInterface;

            // Suppress Script errors
            webBrowser.ScriptErrorsSuppressed = true;

            // Navigate to index.html
            webBrowser.Navigate(Path.Combine(rootDirectory, "index.html"));
        }

        /// <summary>
        /// Overriden to issue an app quit request to the web application
        /// </summary>
        /// <param name="e"></param> - Cancle the closing if requested
        protected override void OnClosing(CancelEventArgs e)
        {
            // The page decides whether closing is allowed via its canWinAppQuit function; if the
            // call throws because there is no document or no such function, quit stays null and
            // the close goes ahead.
            object quit = null;
            try
            {
                quit = webBrowser.Document.InvokeScript("canWinAppQuit");
            }
            catch (Exception)
            { }

            // Only an explicit boolean false cancels; any other return value, including null or a
            // non-boolean, lets the window close.
            if ((quit is bool) && (bool)quit == false)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// On WindowClose
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosed(EventArgs e)
        {
            
            base.OnClosed(e);

            // Detaches the scripting object from the page before disposing it, so the page no
            // longer points at a disposed object.
            webBrowser.ObjectForScripting = null;
            scriptInterface.Dispose();
            // Captures the maximised state at close; Save then writes this together with any
            // LayoutDirectory or LatestKnownVersion changes made during the session.
            Properties.Settings.Default.Maximised = (WindowState == FormWindowState.Maximized);
            Properties.Settings.Default.Save();

        }

        /// <summary>
        /// Show the print preview of preview.html
        /// </summary>
        /// <returns></returns>
        public bool PrintPreview()
        {
            //
            // Print preview document
            string filepath = Path.Combine(rootDirectory, "preview.html");
            // Print preview goes through the underlying ActiveX browser's ExecWB with the
            // preview.html path as its input argument; the method reports true whatever the
            // command does.
            SHDocVw.WebBrowser activeXInstance = webBrowser.ActiveXInstance as SHDocVw.WebBrowser;
            object inArg = filepath;
            object outArg = null;
            activeXInstance.ExecWB(SHDocVw.OLECMDID.OLECMDID_PRINTPREVIEW, SHDocVw.OLECMDEXECOPT.OLECMDEXECOPT_DODEFAULT, ref inArg, ref outArg);
            return true;
        }

        /// <summary>
        /// Reads a whole layout as text from the given stream and takes ownership of it: the stream
        /// is disposed on both paths.
        /// </summary>
        private void ReadLayoutContents(Stream stream, out string contents)
        {
            // The limit is 1,048,576 bytes; a larger stream yields an empty string rather than an
            // error, which callers must treat as "nothing loaded".
            if (stream.Length > (1024 * 1024))
            {
                // Drop any layout above 1Mb in size 
                stream.Dispose();
                contents = string.Empty;
                return;
            }

            // Disposing the reader also closes the underlying stream.
            StreamReader reader = new StreamReader(stream);
            using (reader)
            {
                contents = reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Invoked from the JavaScript OnLoad to notify that the JavaScript has been
        /// loaded and the call back object is available
        /// Works in conjunction with the File|Open menu item as JavaScript is loaded
        /// asynchronously.
        /// </summary>
        public void OnJavaScriptInitialised(string version)
        {
            // The flag must be set before replaying the deferred file, otherwise LoadLayoutFile
            // would simply park the path again.
            javaScriptInitialised = true;
            wallDesignerVersion = version;

            // Load the layout file specified in the Form constructor
            if (autoLoadLayoutFile != null)
            {
                LoadLayoutFile(autoLoadLayoutFile);
                autoLoadLayoutFile = null;
            }

            // The update check runs unless the page reports this literal tag string as its
            // version.
            if (wallDesignerVersion != "OEM_WALLDESIGNER_VER_TAG")
            {
                CheckForUpdates();
            }
        }

        /// <summary>
        /// Show an open file dialog for loading layouts
        /// </summary>
        /// <returns></returns>
        public bool LoadLayoutFile(out string name, out string contents)
        {
            // Returns the chosen file's bare name and its text, or null for both with false when
            // the dialog is cancelled or opening fails.
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = Strings.WallDesignerLayout + " (*.wdl)|*.wdl|" + Strings.AllFiles + " (*.*)|*.*";
            dlg.FilterIndex = 0;
            dlg.RestoreDirectory = true;
            dlg.InitialDirectory = LayoutDirectory;

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    name = dlg.SafeFileName;
                    // A file over the size limit still returns true, but with empty contents.
                    ReadLayoutContents(dlg.OpenFile(), out contents);

                    // Remember the directory so we can present it for the next file dialog
                    LayoutDirectory = Path.GetDirectoryName(dlg.FileName);

                    return true;
                }
                catch (Exception e)
                {
                    // Exceptions from OpenFile or the read are reported here, and execution falls
                    // through to the null/false result.
                    MessageBox.Show(Strings.FailedToOpenLayout + ": " + e.Message, Strings.WallDesigner, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            name = null;
            contents = null;
            return false;
        }

        /// <summary>
        /// Show a save file dialog a for saving document.
        /// </summary>
        /// <returns></returns>
        public string SaveLayoutFile(string filename, string layout)
        {
            // Stays null when the dialog is cancelled or the write fails, so the caller receives
            // null in both cases and the bare file name only on success.
            string savedName = null;

            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = Strings.WallDesignerLayout + " (*.wdl)|*.wdl|" + Strings.AllFiles + " (*.*)|*.*";
            dlg.FilterIndex = 0;
            dlg.RestoreDirectory = true;
            dlg.FileName = filename;
            dlg.InitialDirectory = LayoutDirectory;

            // Show the dialog and get result.
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    StreamWriter writer = new StreamWriter(dlg.OpenFile());

                    using (writer)
                    {
                        // WriteLine adds a line terminator after the layout text.
                        writer.WriteLine(layout);
                    }
                    savedName = Path.GetFileName(dlg.FileName);

                    // Remember the directory so we can present it for the next file dialog
                    LayoutDirectory = Path.GetDirectoryName(dlg.FileName);
                }
                catch (Exception e)
                {
                    MessageBox.Show(Strings.FailedToSaveLayout + ": " + e.Message, Strings.WallDesigner, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            return savedName;
        }

        #region PRIVATE

        /// <summary>
        /// Cater for Java Script 'Cut/Copy/Paste/Delete' functionality.
        /// Cater for Alt-F4 to close Window
        /// Cater for JavaScript Key downs
        /// On mouse down outside fo the Browser active window will be form and not web browser. This causes the webBrowser
        /// Hot keys to be ignore thus the reason why KeyDown doesn't work
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void webBrowser_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            string command = null;

            // Simulate a keydown event to notify JavaScript of the key press
            //
            if ((e.KeyCode == Keys.Delete) || e.Control || e.Alt)
            {
                // The page receives a synthetic onkeydown for Delete and for any Ctrl or Alt
                // combination, fired on the body element, because keys can arrive while the form
                // rather than the page has focus.
                mshtml.IHTMLDocument4 domDocument = (mshtml.IHTMLDocument4)webBrowser.Document.DomDocument;

                mshtml.IHTMLElement3 documentElement = (mshtml.IHTMLElement3)webBrowser.Document.Body.DomElement;

                // Create Event object (will only pass 'properties' that JavaScript has access to)
                // Event object created every time a key is pressed
                object eventObjectArg = System.Reflection.Missing.Value;
                mshtml.IHTMLEventObj keyboardEvent = domDocument.CreateEventObject(ref eventObjectArg);

                // Populate the event object from the event arguments provided
                keyboardEvent.keyCode = (int)e.KeyCode; 
                ((mshtml.IHTMLEventObj2)keyboardEvent).altKey = e.Alt;
                ((mshtml.IHTMLEventObj2)keyboardEvent).ctrlKey = e.Control;
                ((mshtml.IHTMLEventObj2)keyboardEvent).shiftKey = e.Shift;

                object keyboardEventArg = keyboardEvent;
                documentElement.FireEvent("onkeydown", ref keyboardEventArg);
            }

            // The modifiers are matched exactly: for example, Ctrl+Shift+C matches none of the
            // branches, so no command runs.
            if (!e.Control && !e.Alt && !e.Shift)
            {
                switch (e.KeyCode)
                {
                    case Keys.Delete: command = "delete"; break;
                    default: break;
                }
            }

            else if (e.Control && !e.Alt && !e.Shift)
            {
                switch (e.KeyCode)
                {
                    // Ctrl+B and Ctrl+W are matched deliberately so that they leave command null
                    // and the browser executes nothing for them.
                    case Keys.B: /* Bold */ break;
                    case Keys.W: /* Close window */ break;
                    case Keys.A: command = "selectAll"; break;
                    case Keys.X: command = "cut"; break;
                    case Keys.C: command = "copy"; break;
                    case Keys.V: command = "paste"; break;
                    case Keys.Insert: command = "copy"; break;
                    default: break;
                }
            }
            else if (e.Shift && !e.Control && !e.Alt)
            {
                switch (e.KeyCode)
                {
                    // These are the classic clipboard keys: Shift+Delete cuts and Shift+Insert
                    // pastes, just as Ctrl+Insert copies above.
                    case Keys.Delete: command = "cut"; break;
                    case Keys.Insert: command = "paste"; break;
                    default: break;
                }
            }

            if (command != null)
            {
                try
                {
                    // Failures of the editing command are swallowed so a key press never raises an
                    // error box.
                    webBrowser.Document.ExecCommand(command, false, null);
                }
                catch (Exception)
                {
                    ;
                }
            }
            else if (e.Alt && !e.Control && !e.Shift)
            {
                // Alt+F4 is handled here only when no editing command was chosen and Alt is the
                // sole modifier.
                if (e.KeyCode == Keys.F4)
                {
                    Close();
                }
            }
        }

        /// <summary>
        /// LoadLayoutFile accepts a direct file path
        /// </summary>
        /// <param name="filepath"></param> - Full file path
        private void LoadLayoutFile(string filepath)
        {
            // File.Exists is false for null or empty paths as well, so these also end in the
            // not-found message.
            if (File.Exists(filepath))
            {
                // Remember the directory so we can present it for the next file dialog
                LayoutDirectory = Path.GetDirectoryName(filepath);

                // The directory is remembered even when the load is deferred.
                if (javaScriptInitialised)
                {
                    string name = Path.GetFileName(filepath);
                    string contents = string.Empty;
                    FileStream stream = null;
                    try
                    {
                        stream = new FileStream(filepath, FileMode.Open, FileAccess.Read);

                        ReadLayoutContents(stream, out contents);
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(Strings.FailedToOpenLayout + ": " + e.Message, Strings.WallDesigner, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }

                    // Empty contents come from a failed read or a file over the size limit; in
                    // both cases nothing is sent to the page.
                    if (contents != string.Empty)
                    {
                        try
                        {
                            // The page's nativeLoadLayout receives the bare file name and the full
                            // text; any script failure is ignored.
                            webBrowser.Document.InvokeScript("nativeLoadLayout", new object[] { name, contents });
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                else
                {
                    // Defer load until the javascript object is available
                    autoLoadLayoutFile = filepath;
                }
            }
            else
            {
                MessageBox.Show(Strings.LayoutFileNotFound + ": " + filepath, Strings.WallDesigner, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Silently checks for a new version of WallDesigner. If there is a new version available an dialog prompt will be diplayed.
        /// To avoid ugly error messages and application exceptions if there is a problem with the internet connection etc, this check.
        /// does not query the user if it encounters any errors.
        /// </summary>
        private void CheckForUpdates()
        {
            // The download is started asynchronously and the result arrives in
            // webClient_DownloadStringCompleted.
            using (WebClient webClient = new WebClient())
            {
                webClient.DownloadStringCompleted += new DownloadStringCompletedEventHandler(webClient_DownloadStringCompleted);
                webClient.DownloadStringAsync(new Uri("http://versions.example/walldesignerversion"));
            }
        }

        /// <summary>
        /// Expects a JSON object with string values: "version" and an optional "urlpath"; a network
        /// error, an empty body or JSON that does not parse ends the check silently.
        /// </summary>
        private void webClient_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // Return silently if the version could not be retrieved
            if (e.Error != null)
            {
                return;
            }

            string result = e.Result;
            if (result != string.Empty)
            {
                Dictionary<string, string> keyAndValues =  null;
                try
                {
                    keyAndValues = scriptInterface.Serializer.Deserialize<Dictionary<string, string>>(result);
                }
                catch(Exception)
                {
                    return;
                }

                string latestVersion;
                if (keyAndValues != null && keyAndValues.TryGetValue("version", out latestVersion))
                {
                    string knownVersion = Properties.Settings.Default.LatestKnownVersion;

                    // sets to compare against the latest version. Either the KnownVersion version or the current WallDesigner version.
                    Version kVersion;

                    // The baseline is the last version already announced, or the page's own
                    // version if none has been recorded yet.
                    if (!string.IsNullOrWhiteSpace(knownVersion))
                    {
                        kVersion = new Version(knownVersion);
                    }
                    else
                    {
                        kVersion = new Version(wallDesignerVersion);
                    }

                    Version lVersion = new Version(latestVersion);
                    // For example, with no recorded version, a page version of "2.1.0" and a
                    // server version of "2.2", 2.2 compares greater than 2.1.0 on the minor
                    // number, so the prompt is shown.
                    if (lVersion > kVersion)
                    {
                        string message = string.Format(Strings.NewVersionAvailable, lVersion);
                        if (MessageBox.Show(message, Strings.WallDesigner, MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
                        {
                            string url = "http://www.vendor.example/";
                            string paths;
                            if (keyAndValues.TryGetValue("urlpath", out paths))
                            {
                                // The optional path is appended directly to the base address, with
                                // no separator added.
                                url += paths;
                            }
                            Process.Start(url);
                        }

                        // Do not alert again for this version
                        Properties.Settings.Default.LatestKnownVersion = lVersion.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Event handler for DragEnter event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainForm_DragEnter(object sender, DragEventArgs e)
        {
            // Only file drops get the Copy effect; any other data keeps the default effect, so the
            // drop is refused.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Copy;
            }
        }

        /// <summary>
        /// Event handler for DragDrop event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainForm_DragDrop(object sender, DragEventArgs e)
        {
            // When several files are dropped, only the first is loaded.
            string[] LoadFiles = (string[])e.Data.GetData(DataFormats.FileDrop);
            if (LoadFiles.Length > 0)
            {
                LoadLayoutFile(LoadFiles[0]);
            }
        }

        /// <summary>
        /// Restricts navigation to the application's HTML pages; any other file is loaded as a layout
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void webBrowser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            // Bug 532 - Cancel navigation to the error page shown for pages that do not exist,
            // so that the current page is maintained.
            if (e.Url.LocalPath == "/dnserrordiagoff.htm")
            {
                // Cancelling this navigation to the browser's error page for pages that do not
                // exist keeps the current page on screen.
                e.Cancel = true;
                return;
            }

            // Filter out navigation
            if (e.Url.LocalPath != "blank")
            {
                // The prefix check ignores case but the extension check does not: with root
                // C:\App\HTML, C:\App\HTML\preview.html passes, while C:\App\HTML\x.HTML or
                // C:\Layouts\a.wdl is cancelled.
                if (!e.Url.LocalPath.ToLower().StartsWith(rootDirectory.ToLower()) ||
                    Path.GetExtension(e.Url.LocalPath) != ".html")
                {
                    e.Cancel = true;
                    // Any rejected navigation target is treated as a layout path, so a file
                    // dropped onto the browser area is loaded as a layout, and a non-file target
                    // ends in the not-found message.
                    LoadLayoutFile(e.Url.LocalPath);
                }
            }
        }

        /// <summary>
        /// Handle window messages sent – particularly WM_DEVICECHANGE
        /// to notify JavaScript of changes
        /// </summary>
        /// <param name="m"></param>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_DEVICECHANGE)
            {
                // Every device-change message triggers a refresh, whatever its event type; the
                // message is still passed on to the base handler afterwards.
                scriptInterface.RefreshDeviceList();
            }
            base.WndProc(ref m);
        }

        #endregion
    }
}
