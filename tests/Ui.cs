using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WallDesigner.Tests
{
    /// <summary>
    /// Runs a test on a UI thread of its own, as the program runs, and answers each dialog the
    /// program opens there, keeping the text of every message box.
    /// </summary>
    class Ui
    {
        public readonly List<string> Messages = new List<string>();
        public Func<Form, DialogResult> Answer = form => DialogResult.OK;

        // One UI thread for all tests, as the program has one for its whole run.
        static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

        static Ui()
        {
            Thread thread = new Thread(() =>
            {
                foreach (Action action in work.GetConsumingEnumerable())
                {
                    action();
                }
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public static void Run(Action<Ui> test)
        {
            Exception failure = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            work.Add(() =>
            {
                Ui ui = new Ui();
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (sender, e) => ui.AnswerDialogs();
                timer.Start();
                try
                {
                    test(ui);
                }
                catch (Exception e)
                {
                    failure = e;
                }
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    form.Close();
                }
                timer.Dispose();
                done.Set();
            });
            done.Wait();
            if (failure != null)
            {
                throw new TargetInvocationException(failure);
            }
        }

        /// <summary>Opens the main window as Program.Main does and returns its ScriptInterface.</summary>
        public ScriptInterface Start(params string[] args)
        {
            new MainForm(args).Show();
            return ScriptInterface.Instance;
        }

        public MainForm Window
        {
            get { return Application.OpenForms.OfType<MainForm>().Single(); }
        }

        public void Close()
        {
            Window.Close();
        }

        /// <summary>Calls a control's protected method, as Windows Forms does when an event or message arrives.</summary>
        public static void Deliver(Control control, string method, object argument)
        {
            control.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new[] { argument });
        }

        /// <summary>Handles the window's messages until the condition holds or the time is up.</summary>
        public bool Pump(Func<bool> condition, int milliseconds = 10000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return condition();
        }

        void AnswerDialogs()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
            {
                FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                if (text != null)
                {
                    Messages.Add((string)text.GetValue(form));
                }
                // Answered after this tick, so that a dialog opened by the answer is answered too.
                form.BeginInvoke(new Action(() =>
                {
                    DialogResult answer = Answer(form);
                    if (answer != DialogResult.None)
                    {
                        form.DialogResult = answer;
                    }
                }));
            }
        }
    }
}
