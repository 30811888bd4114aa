using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
namespace TelveRia
{
    /// <summary>
    ///     Provides some P/Invoke functions.
    /// </summary>
    public class PInvoke
    {
        public const uint FLASHW_STOP = 0; //Stop flashing. The system restores the window to its original state.
        public const uint FLASHW_CAPTION = 1; //Flash the window caption.
        public const uint FLASHW_TRAY = 2; //Flash the taskbar button.
        public const uint FLASHW_ALL = 3; //Flash both the window caption and taskbar button.
        public const uint FLASHW_TIMER = 4; //Flash continuously, until the FLASHW_STOP flag is set.
        public const uint FLASHW_TIMERNOFG = 12; //Flash continuously until the window comes to the foreground.

        [DllImport("user32.dll")]
        public static extern Int16 FlashWindowEx(ref FLASHWINFO pwfi);

        public const int NOTIFY_FOR_THIS_SESSION = 0; //Session change messages (0x02B1: lock, unlock) of this session only.

        [DllImport("wtsapi32.dll")]
        public static extern bool WTSRegisterSessionNotification(IntPtr hWnd, int dwFlags);

        [DllImport("wtsapi32.dll")]
        public static extern bool WTSUnRegisterSessionNotification(IntPtr hWnd);
    }
}
