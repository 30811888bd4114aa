/*
 * Keeps a window pinned to the bottom-right corner of the primary screen. Once the window loads, a
 * message hook is added to its handle. On each display-change message, the window is moved so its
 * right edge meets the new screen width and its bottom sits just above the taskbar height taken
 * from the work area.
 */
using System.Windows;
using System.Windows.Interop;

namespace TelveRia.Setting
{
    // WM 窗体相关沟墙功能发封装
    internal class BottonRightWindowUtils
    {
        private Window _win;

        private bool _loaded;

        public BottonRightWindowUtils(Window win)
        {
            this._win = win;
            this._win.Loaded += new RoutedEventHandler(_win_Loaded);
        }

        private void _win_Loaded(object sender, RoutedEventArgs e)
        {
            // The flag stops the hook from being added twice if Loaded fires again.
            if (!_loaded)
            {
                Register();
            }
            _loaded = true;
        }

        private void Register()
        {
            var wi = new WindowInteropHelper(this._win);

            var h = wi.Handle;
            if (h != System.IntPtr.Zero)
            {
                var hs = HwndSource.FromHwnd(h);
                if (hs != null)
                {
                    hs.AddHook(HookProc);
                }
            }
        }

        private System.IntPtr HookProc(System.IntPtr hwnd, int msg, System.IntPtr wparam, System.IntPtr lparam,
            ref bool handled)
        {
            if (msg == 0x7e) /*WM_DISPLAYCHANGE*/
            {
                var lParamValue = lparam.ToInt32();
                var screenHeight = System.Windows.SystemParameters.PrimaryScreenHeight;
                var workAreaHeight = System.Windows.SystemParameters.WorkArea.Height;
                var taskbarheight = screenHeight - workAreaHeight;
                // The new resolution is packed into lparam, with the width in the low 16 bits and
                // the height in the high 16 bits. For example, 1920x1080 unpacks to width 1920 and
                // height 1080, and both are then scaled by 96 / Dpi before the window is placed.
                var newWidth = lParamValue & 0xffff;
                var newHeight = (lParamValue & 0xffff0000) >> 16;
                newWidth = newWidth * 96 / KTPenEngine.Extension.DP.Dpi;
                newHeight = newHeight * 96 / KTPenEngine.Extension.DP.Dpi;
                this._win.Left = newWidth - this._win.Width;
                this._win.Top = newHeight - this._win.Height - taskbarheight;
            }
            return System.IntPtr.Zero;
        }
    }
}
