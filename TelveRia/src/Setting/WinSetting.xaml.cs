/*
 * Code-behind for the settings window. The constructor makes a WinSettingViewModel the
 * DataContext, fills the picture path and shows the installed or the new build number. It also
 * brings the pen-enable button and the BluetoothPenEnable resource into line with the Bluetooth
 * pen state, then saves the flags. The update windows are chained through _win.
 * UpdateAvailableWindow and UpdateFailedWindow both get ShowUpdating as a callback, and
 * UpdatingWindow gets ShowUpdateFailed. Closing the window clears Window1's static reference and
 * flags and re-enables the main view.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using KTControls;
using KTCore;
using KTPenEngine.Configs;
using TelveRia.Helpers;
using TelveRia.NotePage;

using LeNoteApi;
using System.IO.Compression;
using System.Threading;

using System.Linq;
using System.Text;

using System.Windows.Controls;


using System.Windows.Shapes;


namespace TelveRia.Setting
{
    /// <summary>
    /// WinSetting.xaml 的交互逻辑
    /// </summary>
    public partial class WinSetting : Window,ISettingWindow
    {



        /// <summary>
        /// Holds the current update window, so that ShowRealUpdateWin can activate it instead of
        /// opening another one.
        /// </summary>
        private Window _win;
        /// <summary>
        /// The copy of the config that the constructor and PenEnableButton_OnClick edit and save
        /// for the Bluetooth pen flags.
        /// </summary>
        private KTPenEngine.Configs.Config cfg;
        public WinSettingViewModel ViewModel { get; private set; }
        System.Timers.Timer m_timer;
        /// <summary>
        /// Reset to 0 when the timer fires on a Friday during hour 10 but after minute 10.
        /// </summary>
        int m_updatePromptCount = 0;

        private Guide _guideWindow;
        public WinSetting(NotePageModel notepageviewmode = null,int bookType = 0)
        {


            InitializeComponent();
            // With ShowFirst set to true, OnLoad does not hide the window on its first load.
            ViewModel = new WinSettingViewModel(this, notepageviewmode, bookType)
            {
                ShowFirst = true
            };
            this.DataContext = ViewModel;

            KTPenEngine.Configs.Config config = KTPenEngine.Configs.Config.Load();

            // An empty SavePicPath leaves path.Text as it was set in XAML.
            if (config.SavePicPath != string.Empty)
            {

                path.Text = config.SavePicPath;
            }

            ShowRealBuildNum(App.GCanUpdate);

            // A second load gives the pen logic its own copy, kept in cfg.
            cfg = KTPenEngine.Configs.Config.Load();
            // Enables the pen automatically only when all three hold: enable was clicked earlier,
            // the enabled state is not yet recorded, and a pen is paired. Clearing
            // IsClickEnableBtn stops this from repeating.
            if (cfg.IsClickEnableBtn && !cfg.BluetoothPenHasEnableWin && BlueToothHelpManager.BlueToothHasPair())
            {
                BlueToothHelpManager.EnablePen();
                cfg.IsClickEnableBtn = false;
                cfg.BluetoothPenHasEnableWin = true;
                penEnableButton.IsEnabled = false;
            }

            // The live pen state then decides the resource text, the button and the flag,
            // overriding what the branch above set.
            if (BlueToothHelpManager.IsPenEnabled())
            {
                this.Resources["BluetoothPenEnable"] = this.BluetoothPenHaveEnabled.Text;
                penEnableButton.IsEnabled = false;
                cfg.BluetoothPenHasEnableWin = true;
            }
            else
            {
                this.Resources["BluetoothPenEnable"] = this.BluetoothPenNoEnabled.Text;
                penEnableButton.IsEnabled = true;
                cfg.BluetoothPenHasEnableWin = false;
            }
            // Saved in every case, so the stored BluetoothPenHasEnableWin matches the state
            // checked here.
            KTPenEngine.Configs.Config.Save(cfg);
        }


        //检测更新
        private void CheckForUpdateOnTimer(object sender, ElapsedEventArgs e)
        {
            // Acts only on a Friday from 10:00 to 10:10, and only while m_updatePromptCount is 0.
            if (DateTime.Now.DayOfWeek == DayOfWeek.Friday &&
                DateTime.Now.Hour == 10)
            {
                if (DateTime.Now.Minute >= 0 &&
                    DateTime.Now.Minute <= 10)
                {

                    if (m_updatePromptCount == 0)
                    {

                        int updateFound = 0;
                        try
                        {

                            // The timer is stopped around the check and restarted in finally, so
                            // it keeps running even after an exception.
                            m_timer.Stop();
                            if (updateFound == 1)
                            {
                                m_updatePromptCount++;
                                // UI work is posted to the dispatcher because System.Timers.Timer
                                // raises Elapsed on a thread-pool thread.
                                this.Dispatcher.BeginInvoke(
                                    new Action(() => { ShowRealUpdateWin(1); }));
                            }

                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex);
                        }
                        finally
                        {
                            m_timer.Start();
                        }

                        this.Dispatcher.BeginInvoke(new Action(() => { ShowRealBuildNum(updateFound != 0); }));



                    }
                }
                else
                {
                    m_updatePromptCount = 0;
                }
            }

        }

        private void UIElement_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A double-click switches between maximised and normal and leaves a minimised window
            // alone. Any other press drags the window.
            if (e.ClickCount == 2)
            {

                if (this.WindowState == WindowState.Maximized)
                {
                    this.WindowState = WindowState.Normal;
                }
                else if (this.WindowState == WindowState.Normal)
                {
                    this.WindowState = WindowState.Maximized;
                }
            }
            else
            {
                DragMove();
            }
        }

        private void TipButton_OnClick(object sender, RoutedEventArgs e)
        {

            // ShowDialog blocks until the guide closes. The field lets WinSetting_OnClosing close
            // a guide that is still open.
            _guideWindow = new Guide() { Owner = this };
            _guideWindow.ShowDialog();
            _guideWindow = null;

        }



        private void WinSetting_OnLoaded(object sender, RoutedEventArgs e)
        {
            ViewModel.Load();
        }

        private void WinSetting_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Reloads the config each time the window becomes visible, which discards unsaved
            // edits.
            if (e.NewValue.Equals(true))
            {
                ViewModel.ReloadConfig();
            }
        }

        private static string GetSha512HashFromFile(string fileName)
        {

            // FileShare.ReadWrite lets the file be hashed while another handle has it open for
            // writing.
            FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

            SHA512CryptoServiceProvider sha512 = new SHA512CryptoServiceProvider();



            byte[] retVal = sha512.ComputeHash(file);

            file.Close();



            StringBuilder sb = new StringBuilder();

            // Each byte becomes two lowercase hex digits, so the 64-byte SHA-512 digest yields a
            // 128-character string. For example, byte 10 gives "0a".
            for (int i = 0; i < retVal.Length; i++)
            {

                sb.Append(retVal[i].ToString("x2"));

            }

            return sb.ToString();

        }


        private void HelpButton_OnClick(object sender, RoutedEventArgs e)
        {
            string chmPath = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            // The comparison ignores case. "Zh-cn" selects the CN folder, and any other language
            // selects EN.
            if (string.Compare(App.GLangName, "Zh-cn", true) == 0)
                chmPath = System.IO.Path.Combine(chmPath, "CN");
            else
                chmPath = System.IO.Path.Combine(chmPath, "EN");
            chmPath = System.IO.Path.Combine(chmPath, "Le-Note Help.chm");
            try
            {
                // UseShellExecute lets the shell open the .chm with its associated viewer. If that
                // fails, the exception is logged and its message is shown.
                Process.Start(new ProcessStartInfo(chmPath) { WindowStyle = ProcessWindowStyle.Maximized, UseShellExecute = true });

            }
            catch (Exception ex)
            {
                Log.Error(ex);
                MessageBox.Show(ex.Message);
            }
        }

        public void ShowGuideWindow()
        {
            TipButton_OnClick(this, null);
        }
        private void ImageButtonstartupdate_OnClick(object sender, RoutedEventArgs e)
        {
            ShowRealUpdateWin();
        }

        private void ShowUpdating()
        {
            _win = new UpdatingWindow(ShowUpdateFailed);
            _win.Show();
            _win.Activate();
        }

        private void ShowUpdateFailed()
        {
            _win = new UpdateFailedWindow(ShowUpdating);
            _win.Show();
        }

        public void ShowRealUpdateWin(int num = 0)
        {
            // An update window that is already visible is only brought to the front.
            if (_win != null && _win.IsVisible)
            {
                _win.Activate();
                return;
            }
            ViewModel.ReloadConfig();
            // A non-zero num opens UpdateAvailableWindow unless two things hold: the new build
            // equals the stored VerNum and DontShowUpdateMainWin is set. In that case nothing
            // opens. A num of 0 goes straight to ShowUpdating.
            if (num != 0)
            {
                if (App._newBuildVersion != ViewModel.Config.VerNum || !ViewModel.Config.DontShowUpdateMainWin)
                {
                    // The flag is cleared and saved before UpdateAvailableWindow is created.
                    ViewModel.Config.DontShowUpdateMainWin = false;
                    KTPenEngine.Configs.Config.Save(ViewModel.Config);
                    _win = new UpdateAvailableWindow(0, ViewModel, ShowUpdating);
                    _win.Show();
                    _win.Activate();
                    return;
                }
            }

            if(num == 0)
            {
                ShowUpdating();
            }
        }

        public void ShowRealBuildNum(bool hasUpdate)
        {
            // The view model flag is set first, so bindings on HasUpdate match the text chosen
            // below.
            ViewModel.HasUpdate = hasUpdate;
            if (hasUpdate)
            {

                TextBlock4.Text = App._newBuildVersion;

                TextBlocknew.Text = TextBlock2.Text + " Ver " + TextBlock4.Text;
                TextBlocknew.Visibility = Visibility.Visible;
                TextBlocknow.Visibility = Visibility.Hidden;
                ImageButtonstartupdate.Visibility = Visibility.Visible;
            }
            else
            {
                string t = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location).FileVersion;
                TextBlocknow.Text = TextBlock1.Text + " Ver " + t;
                TextBlocknow.Visibility = Visibility.Visible;
                TextBlocknew.Visibility = Visibility.Hidden;
                ImageButtonstartupdate.Visibility = Visibility.Hidden;
            }
        }

        private void WinSetting_OnClosing(object sender, CancelEventArgs e)
        {
            _guideWindow?.Close();
            _guideWindow = null;
        }

        public void ShowFirstWin()
        {
        }

        public void WinSetting_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            int curDisplayMode;
            // Maps the auto-rotation mode to an angle: 0 and 2 give 0 degrees, 1 gives 90 and 3
            // gives 270. Any other value leaves the current angle in place.
            curDisplayMode = SNoteAPI.GetDisplayAutoRotation();
            if (curDisplayMode != _mode)
            {
                _mode = curDisplayMode;
            }

            if (curDisplayMode == 0)
            {
                ContentRotation.Angle = 0;
            }

            if (curDisplayMode == 1)
            {
                ContentRotation.Angle = 90;
            }

            if (curDisplayMode == 2)
            {
                ContentRotation.Angle = 0;
            }

            if (curDisplayMode == 3)
            {
                ContentRotation.Angle = 270;
            }

        }

        internal int _mode = -1;

        private void WinSetting_OnLocationChanged(object sender, EventArgs e)
        {
        }

        private void WinSetting_OnClosed(object sender, EventArgs e)
        {
            // Clears the static reference and flag that Window1 keeps for this window, and
            // re-enables the main view window if one exists.
            Window1.s_winsetting = null;
            if (Window1.s_mainWindow != null)
            {
                Window1.s_mainWindow._view._viewWindow.IsEnabled = true;
            }

            Window1.ClickWinSettingBtn = false;
        }

        private void ImageButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void ImageButton_Click_1(object sender, RoutedEventArgs e)
        {
        }

        private void PrivacyPolicy_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (App.SLangname == "EN-US")
                Process.Start(new ProcessStartInfo("http://www.vendor.example/privacy/software/us/en/") { UseShellExecute = true });
            else
                Process.Start(new ProcessStartInfo("http://appserver.vendor.example/Public/public_bottom/cookies.shtml") { UseShellExecute = true });
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            // After every state change the window is recentred on the primary screen using its
            // Height and Width. For example, on a 1920x1080 screen an 800x600 window is placed at
            // Left 560 and Top 240.
            double height = SystemParameters.PrimaryScreenHeight;
            double width = SystemParameters.PrimaryScreenWidth;
            this.Top = height / 2 - this.Height / 2;
            this.Left = width / 2 - this.Width / 2;
        }

        private void ButtonShowUI_OnClick(object sender, RoutedEventArgs e)
        {
            Window1.ClickWinSettingNewPairBtn = true;
            BlueToothHelpManager.LaunchSystemBluetoothUi();
        }

        private void PenEnableButton_OnClick(object sender, RoutedEventArgs e)
        {
            cfg = KTPenEngine.Configs.Config.Load(); //the constructor's copy would undo settings saved since
            // When the guide reports success, the text, flag and button switch to the enabled
            // state. IsClickEnableBtn is set and saved either way, and the constructor reads it to
            // enable the pen automatically the next time the window opens.
            if (Window1.ShowBluetoothGuide(cfg, this, clickEnableBtn: true))
            {
                this.Resources["BluetoothPenEnable"] = this.BluetoothPenHaveEnabled.Text;
                cfg.BluetoothPenHasEnableWin = true;
                penEnableButton.IsEnabled = false;
            }
            cfg.IsClickEnableBtn = true;
            KTPenEngine.Configs.Config.Save(cfg);
        }

        public void ChangePenEnabelBtn()
        {
            // Works on Window1.s_winsetting rather than on this instance, so it assumes that
            // reference is set.
            Window1.s_winsetting.Resources["BluetoothPenEnable"] = Window1.s_winsetting.BluetoothPenHaveEnabled.Text;
            Window1.s_winsetting.penEnableButton.IsEnabled = false;
            Window1.ClickWinSettingBtn = false;
        }
    }
}
