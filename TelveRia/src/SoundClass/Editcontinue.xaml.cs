/*
 * Asks the user whether to continue editing a note page. `ShowAndFlash` creates the window,
 * registers it on `Window1`, and activates it only when tablet mode reads 1. It then stores the
 * page state on `Window1` and flashes the taskbar button. Confirm closes the main window, reopens
 * that page in a `NotePageWin` and brings it forward one second later. Cancel closes the prompt,
 * and in mode 1 it replaces the main window with a new `MainWindow`.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using LeNoteApi;
using static LeNoteApi.BookClass;
using Application = System.Windows.Application;

namespace TelveRia.SoundClass
{
    public partial class Editcontinue
    {
        public static Editcontinue s_Editcontinue;
        private int _mode;
        public static void ShowAndFlash(int mode, PageState pageState)
        {
            Editcontinue ec = new Editcontinue(mode);
            Window1.s_HostWindow._editContinueWin = ec;//打开书架、设置或笔记窗口时由 Window1 关闭
            ec.ShowInTaskbar = true;
            // A missing key yields null and a non-integer value fails the `as int?` cast; both
            // fall back to 0, so the window then opens without taking focus.
            var tMode = Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Windows\CurrentVersion\ImmersiveShell", "TabletMode", 0) as int? ?? 0;
            if (tMode == 0)
            {
                ec.ShowActivated = false;
            }
            else
            {
                ec.ShowActivated = true;
            }
            ec.Show();
            // Any tablet-mode value other than 0 or 1 shows the window activated but skips the
            // explicit `Activate` call.
            if (tMode == 1)
            {
                ec.Activate();
            }
            Window1. HelloPageState = pageState;
            var fInfo = new FLASHWINFO();
            fInfo.cbSize = (uint)Marshal.SizeOf(fInfo);
            fInfo.hwnd = new WindowInteropHelper(ec).Handle;
            // With `FLASHW_TIMERNOFG`, flashing stops once the window reaches the foreground, so
            // 600 flashes at 400 ms act only as an upper limit.
            fInfo.uCount = 600;
            fInfo.dwTimeout = 400;
            fInfo.dwFlags = PInvoke.FLASHW_TRAY | PInvoke.FLASHW_TIMERNOFG; //任务栏闪烁，直到窗口获得焦点
            PInvoke.FlashWindowEx(ref fInfo);
        }

        public bool isConfirmed;
        public Editcontinue(int mode = 0)
        {
            InitializeComponent();
            s_Editcontinue = this;
            _mode = mode;
        }

        public void OnBtnConfirmClick(object sender, RoutedEventArgs e)
        {
            isConfirmed = true;
            if (Window1.s_mainWindow != null)
            {
                Window1.s_mainWindow.Close();

            }
            if (Window1.HelloPageState != null)
            {
                List<BookConfig> dirlist = new List<BookConfig>();
                dirlist = BookshelfUtilitis.BookListNew;
                BookConfig bookConfig = new BookConfig();
                // The search runs from the end, so with duplicate ids the last entry wins. If
                // nothing matches, an empty `BookConfig` is passed on.
                for (int i = dirlist.Count - 1; i >= 0; i--)
                {
                    if (dirlist[i].id == Window1.HelloPageState.bookid)
                    {
                        bookConfig = dirlist[i];
                        break;
                    }
                }

                Window1.s_notePageWin = new NotePage.NotePageWin(bookConfig.id, Window1.HelloPageState.pageid, bookConfig.pagebkid, bookConfig,
                    0);
                Window1.s_notePageWin.Show();
                Window1.s_notePageWin.Activate();

            }
            Close();

            // Clearing the mode keeps a later cancel from rebuilding the main window.
            _mode = 0;

            DispatcherTimer showWindowTimer = new DispatcherTimer()
            {
                Interval = TimeSpan.FromMilliseconds(1000)
            };
            showWindowTimer.Tick += (o, e1) =>
            {
                // Stopping on the first tick makes the one-second delay a single retry.
                showWindowTimer.Stop();
                if (Window1.s_notePageWin == null)
                    return;
                EvritraCommonUtil.SetForegroundWindow(Window1.s_notePageWin);
                Window1.s_notePageWin.Activate();
            };
            showWindowTimer.Start();

        }

        private void OnBtnCancelClick(object sender, RoutedEventArgs e)
        {
            isConfirmed = false; 
            Close();
            if(_mode ==1)
            {
                if (Window1.s_mainWindow != null)
                {
                    Window1.s_mainWindow.Close();
                }
                var mainwin = new MainWindow();
                mainwin.Show();
                mainwin.Activate();
            }
            
            _mode = 0;
        }

        /// <summary>
        /// Each time focus is lost, the taskbar flashing starts again.
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            var fInfo = new FLASHWINFO();
            fInfo.cbSize = (uint)Marshal.SizeOf(fInfo);
            fInfo.hwnd = new WindowInteropHelper(this).Handle;
            fInfo.uCount = 600;
            fInfo.dwTimeout = 400;
            fInfo.dwFlags = PInvoke.FLASHW_TRAY | PInvoke.FLASHW_TIMERNOFG; //任务栏闪烁，直到窗口获得焦点
            PInvoke.FlashWindowEx(ref fInfo);
        }
    }
}
