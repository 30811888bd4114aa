/*
 * Extension methods that make a WPF window transparent and borderless, rotate it about its centre
 * to follow the display rotation reported by SNoteAPI, and re-centre it on the primary screen.
 * Registered windows live in one shared static list. RegisterRotation adds a window and hooks
 * Loaded, Closed and the process-wide DisplaySettingsChanged event, whose handlers walk the list
 * and call DetectRotation and then ShowCenter for each window. The class can also focus windows
 * after a delay and shake a window from a background thread, guarded by a shared flag.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Win32;
using TelveRia.Helpers;

namespace TelveRia.Setting
{
    public static class WindowEx
    {
        [DllImport("User32.dll", SetLastError = true)]
        public static extern IntPtr FindWindow(IntPtr lpClassName, IntPtr lpWindowName);

        #region 窗体旋转处理

        /// <summary>
        /// Shared by all registered windows; each window leaves the list when its Closed event
        /// fires.
        /// </summary>
        private static readonly List<Window> Windows = new List<Window>();
        /// <summary>
        /// Volatile because the shake thread clears it while the calling thread reads it.
        /// </summary>
        private static volatile bool s_flickering = false;

        /// <summary>
        /// Call this before the window is first shown, since WPF rejects changes to
        /// AllowsTransparency after that; a second call for the same window returns early.
        /// </summary>
        public static void RegisterRotation(this Window window)
        {
            //判断窗口是否存在
            if (_WindowExist(window)) return;

            Windows.Add(window);

            window.AllowsTransparency = true;
            window.Background = Brushes.Transparent;
            window.WindowStyle = WindowStyle.None;
            window.RenderTransformOrigin = new Point(0.5, 0.5);
            // Rotates about the window centre; DetectRotation and the handlers later cast this
            // RotateTransform back out of RenderTransform.
            window.RenderTransform = new RotateTransform();

            //第一次判断窗体的角度
            DetectRotation(window, (RotateTransform)window.RenderTransform);

            // Removing before adding keeps the static handler subscribed once, however many
            // windows register.
            SystemEvents.DisplaySettingsChanged -= _displaySettingsChanged;
            SystemEvents.DisplaySettingsChanged += _displaySettingsChanged;


            window.Loaded += _OnWindowLoaded;
            window.Closed += (sender, e) => Windows.Remove(window);
        }

        /// <summary>
        /// 当窗体加载进来
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void _OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            // Each window's Loaded event re-rotates and re-centres every registered window, not
            // only the sender.
            foreach (var win in Windows)
            {
                //判断窗体的角度
                if (win != null) DetectRotation(win, win.RenderTransform as RotateTransform);
                //让窗体居中显示
                if (win != null) ShowCenter(win);
            }
        }

        /// <summary>
        /// 判断窗口是否存在
        /// </summary>
        /// <returns></returns>
        private static bool _WindowExist(Window window)
        {
            foreach (var win in Windows)
            {
                if (win == null) Windows.Remove(win);

                if (Equals(win, window)) return true;
            }

            return false;
        }


        /// <summary>
        /// 当窗体发生变化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void _displaySettingsChanged(object sender, EventArgs e)
        {
            foreach (var win in Windows)
            {
                DetectRotation(win, win.RenderTransform as RotateTransform);

                ShowCenter(win);
            }

        }

        #endregion

        #region 窗体显示

        /// <summary>
        /// 居中显示
        /// </summary>
        /// <param name="win"></param>
        public static void ShowCenter(this Window win, bool showInTaskbar=false)
        {
            // ActualWidth is 0 before layout, so centring is meaningful from Loaded on; e.g.
            // 1920x1080 with an 800x600 window gives Left 560, Top 240.
            var workWidth = (int)SystemParameters.PrimaryScreenWidth;
            var workHeight = (int)SystemParameters.PrimaryScreenHeight;

            win.Left = (workWidth - win.ActualWidth) / 2;
            win.Top = (workHeight - win.ActualHeight) / 2;
            // Also resets ShowInTaskbar, so the default call hides the window from the taskbar.
            win.ShowInTaskbar = showInTaskbar;
        }

        /// <summary>
        /// 窗口延迟被激活，在移除注册的捕捉界面上窗口
        /// </summary>
        /// <param name="win"></param>
        /// <param name="lElapse"></param>
        public static void DelayActivate(this Window win, Window anotherWindow = null,long lElapse = 1500)
        {
            // DispatcherTimer ticks on the dispatcher of the creating thread, so call this from
            // the UI thread.
            var timer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(lElapse)
            };

            timer.Tick += (sender, args) =>
            {
                // Stopping in the first tick makes the timer fire once.
                timer.Stop();
                // The other window is focused first so that win ends up focused and activated.
                anotherWindow?.Focus();
                win?.Focus();
                win?.Activate();
            };

            timer.Start();
        }

        #endregion

        /// <summary>
        /// 判断窗体的旋转
        /// </summary>
        /// <param name="win"></param>
        /// <param name="rotateTransformer"></param>
        public static void DetectRotation(this Window win, RotateTransform rotateTransformer)
        {
            // Values 0 and 2 give 0°, 1 gives 90° and 3 gives -90°; any other value leaves the
            // angle unchanged.
            switch (SNoteAPI.GetDisplayAutoRotation())
            {
                case 0:
                    rotateTransformer.Angle = 0;
                    break;
                case 1:
                    rotateTransformer.Angle = 90;
                    break;

                case 2:
                    rotateTransformer.Angle = 0;
                    break;

                case 3:
                    rotateTransformer.Angle = -90;
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// 窗体颤抖
        /// </summary>
        /// <param name="window"></param>
        public static void FlickerWindow(this Window win)
        {
            // Returns early for a null window or while a shake is running.
            if (win == null || s_flickering) return;

            s_flickering = true;

            //保存原始位置的坐标
            var orgX = win.Left;
            var orgY = win.Top;

            // Sleeps on a background thread so the UI is not blocked; each position change is
            // marshalled to the UI thread with Dispatcher.Invoke.
            var thread = new System.Threading.Thread(() =>
            {
                //窗口抖动，实际也就图片的抖动，游标不动
                for (var step = 0; step < 10; step++)
                {
                    var offsetX = orgX;
                    var offsetY = orgY;

                    //计算每次抖动的相对位置
                    offsetX = (step % 2 == 0) ? offsetX - 5 : offsetX;


                    // 让某次抖动的位置位于不同位置
                    win.Dispatcher.Invoke(new Action(() =>
                    {
                        win.Left = offsetX;
                        win.Top = offsetY;
                    }));

                    //停止时间
                    System.Threading.Thread.Sleep(70);
                }

                // Cleared only after the loop, so the next call can shake again.
                s_flickering = false;
            });

            thread.Start();
        }
    }
}
