namespace LeNoteSetting.Views
{
    using KTPenEngine.Extension;
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Security.Cryptography;
    using System.Text;
    using System.Timers;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using LeNoteSetting.ViewModels;
    using TelveRia.Setting;

    /// <summary>
    /// WinSetting.xaml 的交互逻辑
    /// </summary>
    public partial class WinSetting : Window, ISettingWindow
    {
        #region declaration
        /// <summary>
        /// The window
        /// </summary>
        private Window _win;

        /// <summary>
        /// The time
        /// </summary>
        private Timer m_timer;

        /// <summary>
        /// The application
        /// </summary>
        private App m_app;

        /// <summary>
        /// The shownetimeupdata
        /// </summary>
        private int m_updatePromptCount = 0;
        /// <summary>
        /// The m unified guide window
        /// </summary>
        private GuideWindow m_GuideWindow;
        #endregion

        #region Method

        /// <summary>
        /// Initializes a new instance of the <see cref="WinSetting"/> class.
        /// </summary>
        /// <param name="App1">The application1.</param>
        public WinSetting(App App1)
        {
            InitializeComponent();
            this.m_app = App1;
            LeNoteSetting.Views.Hidewin hidewin = new LeNoteSetting.Views.Hidewin(this);
            hidewin.Show();
            this.ViewModel = new WinSettingViewModel(this)
            {
                ShowFirst = Program.Show
            };
            this.DataContext = this.ViewModel;
            this.m_timer = new Timer();
            this.m_timer.Interval = 10000;
            this.m_timer.Elapsed += new ElapsedEventHandler(this.CheckForUpdateOnTimer);
            this.m_timer.Start();
            this.ShowRealBuildNum(false);
            TaskbarIcon = TaskbarIcon1;
        }

        /// <summary>
        /// Checks for an update on Friday between 10:00 and 10:10.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ElapsedEventArgs"/> instance containing the event data.</param>
        private void CheckForUpdateOnTimer(object sender, ElapsedEventArgs e)
        {
            switch (DateTime.Now.DayOfWeek)
            {
                case DayOfWeek.Friday:
                    if (DateTime.Now.Hour == 10)
                    {
                        if (DateTime.Now.Minute >= 0 && DateTime.Now.Minute <= 10)
                        {
                            if (m_updatePromptCount == 0)
                            {
                                var updateFound = 0;
                                try
                                {
                                    m_timer.Stop();
                                    updateFound = m_app.CheckForUpdate();
                                    if (updateFound == 1)
                                    {
                                        m_updatePromptCount = m_updatePromptCount + 1;
                                        Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            ShowRealUpdateWin(1);
                                        }));
                                    }
                                }
                                catch (Exception ex)
                                {
                                    KTCore.Log.Error(ex);
                                }
                                finally
                                {
                                    m_timer.Start();
                                }
                                Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    ShowRealBuildNum(!(updateFound == 0));
                                }));
                            }
                        }
                        else
                        {
                            this.m_updatePromptCount = 0;
                        }
                    }
                    break;
            }
        }

          /// <summary>
          /// Handles the MouseDown event of the UIElement control.
          /// </summary>
          /// <param name="sender">The source of the event.</param>
          /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void UIElement_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                if (WindowState == WindowState.Maximized)
                {
                    WindowState = WindowState.Normal;
                }
                else if (WindowState == WindowState.Normal)
                {
                    WindowState = WindowState.Maximized;
                }
            }
            else
            {
                DragMove();
            }
        }

            /// <summary>
            /// Handles the Click event of the TipButton control.
            /// </summary>
            /// <param name="sender">The source of the event.</param>
            /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void TipButton_OnClick(object sender, RoutedEventArgs e)
        {
            var guidewin1 = new GuideWindow();
            guidewin1.ShowDialog();
        }

        /// <summary>
        /// Runs the view model's first-load step (hide unless started with "show", first-run balloon).
        /// </summary>
        private void WinSetting_OnLoaded(object sender, RoutedEventArgs e)
        {
            ViewModel.Load();
        }

        /// <summary>
        /// Handles the OnIsVisibleChanged event of the WinSetting control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void WinSetting_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue.Equals(true))
            {
                ViewModel.ReloadConfig();
            }
        }

              /// <summary>
              /// Gets the SHA-512 hash of the file.
              /// </summary>
              /// <param name="fileName">Name of the file.</param>
              /// <returns>System.String.</returns>
              /// <exception cref="System.Exception"></exception>
        private static string GetSha512HashFromFile(string fileName)
        {
            try
            {
                FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                //改用sha512,降低碰撞可能
                System.Security.Cryptography.HashAlgorithm hash = new SHA512CryptoServiceProvider();
                byte[] retVal = hash.ComputeHash(file);
                file.Close();
                var sb = new StringBuilder();
                for (var i = 0; i < retVal.Length; i++)
                {
                    sb.Append(retVal[i].ToString("x2"));
                }
                return sb.ToString();
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Handles the Click event of the ButtonBase control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        /// <exception cref="System.Exception"></exception>
        private void HelpButton_OnClick(object sender, RoutedEventArgs e)
        {
            var patholdr = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string expectedHash = null;
            if (string.Compare(App.g_LangName, "Zh-cn", true) == 0)
            {
                patholdr = Path.Combine(patholdr, "CN");
                expectedHash = "15319f01cbcda7386dd2453b2d76b2a500317e0ae083d2e088e8be171c3c9efe6711dfff05a6c0572cdc43d936b0e37ad2d918271a3a16b3ebc72228348a2072";
            }
            else
            {
                patholdr = Path.Combine(patholdr, "EN");
                expectedHash = "aca47a0441629e2dd1cb277e5e5afb6776a1b0d8dfb3c375a17efe18c17d9ee0d7bb86b1c38285929c1dad6bd61bafb5268a5fc5a4de37ec42a00edb356f2103";
            }
            patholdr = Path.Combine(patholdr, "Le-Note Help.htm");

            try
            {
                var actualHash = GetSha512HashFromFile(patholdr);
                if (actualHash == expectedHash)
                {
                    Process.Start(new ProcessStartInfo(patholdr) { UseShellExecute = true });//直接使用文档名，系统会去搜注册表
                }
            }
            catch (Exception ex)
            {
                KTCore.Log.Error(ex);
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Shows the guide window.
        /// </summary>
        public void ShowGuideWindow()
        {
            if (this.m_GuideWindow == null)
            {
                this.m_GuideWindow = new GuideWindow();
                this.m_GuideWindow.Show();
            }
            if (this.m_GuideWindow != null)
                this.m_GuideWindow.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Handles the Click event of the ImageButtonstartupdate control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void ImageButtonstartupdate_OnClick(object sender, RoutedEventArgs e)
        {
            ShowRealUpdateWin();
        }

    

        /// <summary>
        /// Shows the updating.
        /// </summary>
        private void ShowUpdating()
        {
            var updatingw = new UpdatingWindow(new Action(ShowUpdateFailed));
            _win = updatingw;
            _win.Show();
        }

        /// <summary>
        /// Shows the update failed.
        /// </summary>
        private void ShowUpdateFailed()
        {
            var updatingw = new UpdateFailedWindow(new Action(ShowUpdating));
            _win = updatingw;
            _win.Show();
        }

        /// <summary>
        /// Shows the real update win.
        /// </summary>
        /// <param name="num">The number.</param>
        public void ShowRealUpdateWin(int num = 0)
        {
            if (_win != null && _win.IsVisible)
            {
                return;
            }
            this.ViewModel.ReloadConfig();
            if (num != 0)
                if (App.g_newbuildnum != ViewModel.Config.VerNum || ViewModel.Config.DontShowUpdateMainWin == false)
                {
                    ViewModel.Config.DontShowUpdateMainWin = false;
                    KTPenEngine.Configs.Config.Save(ViewModel.Config);
                    var updateinformation = new UpdateAvailableWindow(0, this.ViewModel, new Action(ShowUpdating));//大更新判断
                    _win = updateinformation;
                    _win.Show();
                }
            if (num == 0)
            {
               
                ShowUpdating();
            }

        }

        /// <summary>
        /// Shows the real build number.
        /// </summary>
        /// <param name="hasUpdate">if set to <c>true</c> [has update].</param>
        public void ShowRealBuildNum(bool hasUpdate)
        {
            ViewModel.HasUpdate = hasUpdate;
            if (hasUpdate)
            {
                TextBlock4.Text = App.g_newbuildnum;
                TextBlocknew.Text = TextBlock2.Text + " Ver " + TextBlock4.Text;
                TextBlocknew.Visibility = Visibility.Visible;
                TextBlocknow.Visibility = Visibility.Hidden;
                ImageButtonstartupdate.Visibility = Visibility.Visible;
                TaskbarIcon1.IconSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Resources;component/Images/LeNote_Icon_B.ico"));
            }
            else
            {
                FileVersionInfo assemblyInformation1 = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetEntryAssembly().Location);
                string buildnum1 = assemblyInformation1.FileVersion;
                TextBlocknow.Text = TextBlock1.Text + " Ver " + buildnum1;
                TextBlocknow.Visibility = Visibility.Visible;
                TextBlocknew.Visibility = Visibility.Hidden;
                ImageButtonstartupdate.Visibility = Visibility.Hidden;
            }
        }

       /// <summary>
       /// Handles the OnClosing event of the WinSetting control.
       /// </summary>
       /// <param name="sender">The source of the event.</param>
       /// <param name="e">The <see cref="CancelEventArgs"/> instance containing the event data.</param>
        private void WinSetting_OnClosing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
        }

    /// <summary>
    /// Shows the first win.
    /// </summary>
    public void ShowFirstWin()
        {
            this.TaskbarIcon1.ShowCustomBalloon(new firstwin() { Margin = (Thickness)new DPM(0, 0, 0, 0).ProvideValue(null) }, PopupAnimation.None, 5000);
        }

        /// <summary>
        /// Handles the OnSizeChanged event of the WinSetting control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="SizeChangedEventArgs"/> instance containing the event data.</param>
        private void WinSetting_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        /// <summary>
        /// Handles the OnLocationChanged event of the WinSetting control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void WinSetting_OnLocationChanged(object sender, EventArgs e)
        {
        }
        #endregion

        #region Property

        /// <summary>
        /// Gets the view model.
        /// </summary>
        /// <value>The view model.</value>
        public WinSettingViewModel ViewModel { get; private set; }

        /// <summary>
        /// Gets or sets the task bar icon.
        /// </summary>
        /// <value>The task bar icon.</value>
        public H.NotifyIcon.TaskbarIcon TaskbarIcon { get; set; }
        #endregion
    }
}
