/*
 * Keeps one running copy per Windows user, and on a second launch wakes the first copy by posting
 * a custom message to its hidden window, then exits. The first copy clears leftover update files
 * and builds the WPF App. If a window titled for a finished update exists, it notifies that window
 * and shows the Updateok notice. It then records whether it was started with the "show" argument,
 * makes sure the picture folder exists and runs the message loop.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using KTCore;
using KTPenEngine;
using LeNoteSetting.Views;

namespace LeNoteSetting
{
    class Program
    {
        /// <summary>
        /// Custom window messages that Hidewin's hook handles: one shows the settings window, the
        /// other cleans up and shuts down.
        /// </summary>
        internal const int WM_SHOW_WIN = 0x4567;
        internal const int WM_CLOSE_WIN = 0x4568;
        [DllImport("user32.dll", EntryPoint = "ChangeWindowMessageFilter")]
        private static extern int ChangeWindowMessageFilter(uint msg, uint flag);
        public static bool Show { get; private set; }
        private static Mutex _mutex;

        [STAThread]
        static void Main(string[] args)
        {
            // Lets these two messages pass this process's window message filter, so another
            // process, including one at a lower integrity level, can post them here.
            ChangeWindowMessageFilter(WM_SHOW_WIN, 1);
            ChangeWindowMessageFilter(WM_CLOSE_WIN, 1);
            string sid = WindowsIdentity.GetCurrent().User.ToString();
            bool ret;
            // The mutex name ends with the current user's SID, so each user gets their own
            // instance, and ret is false when that user's copy already holds it. The static field
            // keeps the mutex referenced for the life of the process.
            _mutex = new Mutex(true, "LeNoteSetting_Mutex" + sid, out ret);
            IntPtr handle;
            if (!ret)
            {
                handle = MessageHelper.FindWindow(null, "LeNoteHidewin");
                // The loop body runs at most once, so it acts as an if: the show message is posted
                // only when the hidden window was found.
                while (handle != IntPtr.Zero)
                {
                    MessageHelper.PostMessage(handle, WM_SHOW_WIN, IntPtr.Zero, IntPtr.Zero);
                    break;
                }
                return;
            }

            Hidewin.DeleteLenoteUpdate();
            Show = false;
            var app = new App();
            app.InitializeComponent();
            app.DispatcherUnhandledException += App_DispatcherUnhandledException;
            App.g_LangName = app.LoadLang();

            handle = MessageHelper.FindWindow(null, "LeNoteUpdateOk");
            if (handle != IntPtr.Zero)
            {
                while (handle != IntPtr.Zero)
                {
                    MessageHelper.PostMessage(handle, 0x4589, new IntPtr(0x24C), IntPtr.Zero);
                    break;
                }
                var updateok = new Updateok();
                updateok.Show();
            }
            // The do/while(false) lets each failed check break out early; Show becomes true only
            // when the first argument is exactly "show".
            do
            {
                if (args == null || args.Length <= 0) break;
                string arg = args[0];
                if (arg != "show") break;
                Show = true;
            } while (false);

            string folder = Consts.PictureFolder;
            if (!Directory.Exists(folder))
            {
                try
                {
                    Directory.CreateDirectory(folder);
                }
                catch { }
            }
            app.Run();
        }

        private static void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            Log.Error(e.Exception);
            // Marking the exception handled logs it and keeps the application running instead of
            // letting WPF terminate it.
            e.Handled = true;
        }
    }
}
