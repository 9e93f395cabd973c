using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OCR_RENAMER.Tests
{
    /// <summary>
    /// Builds and drives the real window as Program.Main does: on one STA thread, with visual styles
    /// enabled before the first form, in the program's output folder (images/, ayuda.txt and
    /// tessdata/ are there). Every form lives on that one thread, because Mono posts the
    /// continuation of OCR.Run's await to the first thread that made a form. Without Main's start,
    /// Mono's System.Drawing opens the display before the windowing driver, and on a busy machine
    /// the driver then at times can't open it.
    /// </summary>
    internal static class Ui
    {
        private static readonly BlockingCollection<Action> Work = new BlockingCollection<Action>();

        static Ui()
        {
            var thread = new Thread(() =>
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                foreach (Action work in Work.GetConsumingEnumerable())
                {
                    work();
                }
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public static void OnFormThread(Action<Form1> body)
        {
            ExceptionDispatchInfo error = null;
            using (var finished = new ManualResetEventSlim())
            {
                Work.Add(() =>
                {
                    try
                    {
                        Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
                        using (var form = new Form1())
                        {
                            form.Show();
                            Application.DoEvents();
                            body(form);
                        }
                    }
                    catch (Exception e)
                    {
                        error = ExceptionDispatchInfo.Capture(e);
                    }
                    finally
                    {
                        finished.Set();
                    }
                });
                finished.Wait();
            }
            error?.Throw();
        }

        public static T Get<T>(this Form1 form, string name) where T : Control => (T)form.Controls[name];

        public static object Private(object owner, string field) =>
            owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);

        /// <summary>
        /// Types a folder into a path box and saves it with the Guardar beside it.
        /// </summary>
        public static void TypeAndSave(this Form1 form, string box, string button, string folder)
        {
            form.Get<TextBox>(box).Text = folder;
            form.Get<Button>(button).PerformClick();
        }

        /// <summary>
        /// Does act, then pumps the form's messages until done, answering each message box (its
        /// text is returned) and each folder dialog (with pick) as it comes.
        /// </summary>
        public static List<string> Answer(Action act, Func<List<string>, bool> done, Action<Form> pick = null)
        {
            var messages = new List<string>();
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form open in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (open.GetType().Name == "MessageBoxForm")
                    {
                        messages.Add((string)Private(open, "msgbox_text"));
                        open.Close();
                    }
                    else if (open.GetType().Name == "DialogForm")
                    {
                        pick?.Invoke(open);
                        if (open.DialogResult == DialogResult.None)
                        {
                            open.Close();
                        }
                    }
                }
            };
            timer.Start();
            act();
            DateTime end = DateTime.Now.AddMinutes(1);
            while (!done(messages) && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            timer.Dispose();
            Assert.True(done(messages), "Not done in time; messages: " + string.Join(" | ", messages));
            return messages;
        }

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "ocr-renamer-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
