/*
 * Off-screen window whose title is the one Program searches for, so a second launch can reach the
 * running copy. Once loaded, it hooks its own message procedure. The show message brings up the
 * settings window, maximized in tablet mode, and the close message removes update leftovers, hides
 * the tray icon and shuts down. Program also calls DeleteLenoteUpdate at startup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using KTCore;
using LeNoteSetting.ViewModels;
using Microsoft.Win32;
using TelveRia.Setting;

namespace LeNoteSetting.Views
{
    /// <summary>
    /// Hidewin.xaml 的交互逻辑
    /// </summary>
    public partial class Hidewin : Window
    {
        private WinSetting m_winsetting;
        private bool _isLoaded;
        public Hidewin(WinSetting win)
        {
            InitializeComponent();
            m_winsetting = win;
            // Placed far off screen so the window has a real handle for FindWindow and posted
            // messages without ever being seen.
            this.Top = -10000;
            this.Left = -100000;
        }
        private void Hidewin_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire more than once, so the flag keeps the hook from being added twice.
            if (!_isLoaded)
            {
                var src = PresentationSource.FromVisual(this) as HwndSource;
                if (src != null)
                {
                    src.AddHook(WndProc);
                }
                _isLoaded = true;
            }
        }
        internal static void DeleteLenoteUpdate()
        {
            // Deletes each file separately, so a file that cannot be removed is logged and
            // skipped. It then removes the whole folder in a separate try, so a failure in the
            // first pass does not stop the second.
            string AppPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Le-Note" );
            try
            {
                if (Directory.Exists(AppPath))
                {
                    IEnumerable<string> files = Directory.EnumerateFiles(AppPath, "*.*");
                    foreach (string file in files)
                    {
                        try
                        {
                            File.Delete(file);
                        }
                        catch (Exception e)
                        {
                            Log.Error(e);
                        }
                    }
                }

            }
            catch (Exception e)
            {
                Log.Error(e);
            }
            try
            {
                if (Directory.Exists(AppPath))
                {
                    Directory.Delete(AppPath, true);
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam,
            IntPtr lParam, ref bool handled)
        {
            if (msg == Program.WM_SHOW_WIN)
            {
                if (m_winsetting != null)
                {
                    m_winsetting.Show();
                    m_winsetting.Activate();
                    WindowEx.ShowCenter(m_winsetting, true);
                    // Registry.GetValue returns null when the key is missing and the default 0
                    // when the value is missing, so both cases fall through to Normal.
                    var intMode =
                    Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Windows\CurrentVersion\ImmersiveShell",
                        "TabletMode", 0); // (0=Desktop mode, 1=Tablet mode)
                    if (intMode != null && (int)intMode == 1)
                    {
                        m_winsetting.WindowState = WindowState.Maximized;
                    }
                    else
                    {
                        m_winsetting.WindowState = WindowState.Normal;
                    }
                }
                
            }

            else if(msg== Program.WM_CLOSE_WIN)
            {
                DeleteLenoteUpdate();
                m_winsetting.TaskbarIcon1.Visibility = Visibility.Hidden;
                Application.Current.Shutdown(0);
            }
            // Returns zero without setting handled, so WPF still processes every message,
            // including these two.
            return IntPtr.Zero;
        }
    }
}
