using System;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using KTCore;

namespace TelveRia
{
    /// <summary>
    /// Keeps one running copy per Windows user. A second launch hands its argument (a notebook id
    /// from the .Lnk shortcuts) to the first copy's hidden window Window1 through WM_SHOW_WIN and
    /// exits; the first copy starts Window1 (StartupUri), which holds the tray icon.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>wParam carries the low, lParam the high 32 bits of the value; a zero wParam with a non-zero lParam opens the shelf.</summary>
        public const int WM_SHOW_WIN = 0x4567;
        private static Mutex _mutex;

        protected override void OnStartup(StartupEventArgs e)
        {
            string sid = WindowsIdentity.GetCurrent().User.ToString();
            _mutex = new Mutex(true, "LeNote_Mutex" + sid, out bool first);
            if (!first)
            {
                long value = 1L << 32;
                if (e.Args.Length > 0 && !long.TryParse(e.Args[0], out value)) { value = 1L << 32; }
                IntPtr handle = MessageHelper.FindWindow(null, "LeNote");
                if (handle != IntPtr.Zero)
                {
                    MessageHelper.PostMessage(handle, WM_SHOW_WIN, new IntPtr((int)(value & 0xFFFFFFFF)), new IntPtr((int)(value >> 32)));
                }
                StartupUri = null;
                Shutdown();
                return;
            }
            base.OnStartup(e);
        }
    }
}
