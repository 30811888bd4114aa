/*
 * A consent dialog for the user-experience programme: it stores whether the user agrees and
 * reports that answer through LeNoteApi.NativeMethods. Both constructors load the saved config and
 * copy config_UserExpApproved into App.UserExpApproved, so the handlers start from the stored
 * answer. Approving, refusing and closing (the last two run the same steps) each save the answer
 * to the config, set App.GUseludp and, when one was given, the settings view model's IsUserCheck,
 * then call Initialize2 with a LUDP_CONFIG built on ConfigPath and send one event with an agree or
 * disagree pair before closing User_Exp. Refusing calls Initialize2 only when the loaded answer
 * was already false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using LeNoteApi;
using Window = System.Windows.Window;
using MessageBox = System.Windows.MessageBox;
using System.Windows.Forms;
using System.Windows.Interop;
using Image = System.Windows.Controls.Image;
using ContextMenu = System.Windows.Controls.ContextMenu;
using MenuItem = System.Windows.Controls.MenuItem;

namespace TelveRia
{
    /// <summary>
    /// WinUserExp.xaml 的交互逻辑
    /// </summary>
    public partial class WinUserExp : Window
    {
        /// <summary>
        /// Replaced in both constructors by Config.Load(null); the click handlers change
        /// config_UserExpApproved on this instance and save it back.
        /// </summary>
        KTPenEngine.Configs.Config _config = new KTPenEngine.Configs.Config();
         private LeNoteApi.TRACKEVENT_CALLBACK _trackEventCallback;
         /// <summary>
         /// Stays null when the parameterless constructor is used; every handler checks for null
         /// before setting IsUserCheck.
         /// </summary>
         TelveRia.Setting.WinSettingViewModel _settingViewModel;
        /// <summary>
        /// Takes the settings view model so that the answer given here is pushed into its
        /// IsUserCheck.
        /// </summary>
        public WinUserExp(TelveRia.Setting.WinSettingViewModel settingViewModel)
        {
            InitializeComponent();
            _config = KTPenEngine.Configs.Config.Load(null);
            // Seeds App.UserExpApproved with the saved answer; the refusing handlers read it to
            // decide whether Initialize2 still has to run.
            App.UserExpApproved = _config.config_UserExpApproved;
            _settingViewModel = settingViewModel;
            TelveRia.Setting.WindowEx.RegisterRotation(this);
        }
        public WinUserExp()
        {
            InitializeComponent();
            _config = KTPenEngine.Configs.Config.Load(null);
            App.UserExpApproved = _config.config_UserExpApproved;
            TelveRia.Setting.WindowEx.RegisterRotation(this);
        }

        /// <summary>
        /// Refusal saves false at once, but App.UserExpApproved keeps its old value until after the
        /// event is sent, so the check below sees the answer that held before the click.
        /// </summary>
        private void BtnRefuse_OnClick(object sender, RoutedEventArgs e)
        {
            List<Tuple<string, string>> _params = new List<Tuple<string, string>>();
            _config.config_UserExpApproved = false;
            KTPenEngine.Configs.Config.Save(_config, null);

            App.GUseludp = false;
            if (_settingViewModel != null)
            {
                _settingViewModel.IsUserCheck = false;
            }
            // Example: with a saved answer of false, App.UserExpApproved is false and Initialize2
            // runs here; with a saved answer of true, Initialize2 is skipped and the disagree
            // event is sent without a new configuration.
            if (!App.UserExpApproved)
            {
                string path = LeNoteApi.NativeMethods.ConfigPath;
                DirectoryInfo di = new DirectoryInfo(path);
                // The folder is passed as CacheDir below, so it is created before Initialize2
                // receives it.
                if (!di.Exists)
                    di.Create();

                LUDP_CONFIG config = new LUDP_CONFIG()
                {
                    AppToken = "YOUR_APP_TOKEN",
                    AppVersionName = "1.5",
                    AppVersionCode = 100,
                    CustomProxy = false,
                    LogLevel = 2,
                    CacheMaxSize = 0,
                    CacheDir = path
                };
                LeNoteApi.NativeMethods.Initialize2(IntPtr.Zero, config);

            }
            // The event's only key/value pair carries the answer; approving sends agree=yes
            // instead.
            _params.Add(new Tuple<string, string>("disagree", "no"));
            LeNoteApi.NativeMethods.TrackEventWithCallback("Category", "Action", "", 2, _params, _trackEventCallback);

            App.UserExpApproved = false;
            User_Exp.Close();
        }

        /// <summary>
        /// Approval, unlike the refusing handlers, sets App.UserExpApproved first and always calls
        /// Initialize2 before sending the agree event.
        /// </summary>
        private void BtnApprove_OnClick(object sender, RoutedEventArgs e)
        {
           
            List<Tuple<string, string>> _params = new List<Tuple<string, string>>();
            App.UserExpApproved = true;
            _config.config_UserExpApproved = true;
            KTPenEngine.Configs.Config.Save(_config, null);
            App.GUseludp = true;
            if (_settingViewModel != null)
            {
                _settingViewModel.IsUserCheck = true;
            }
            string path = LeNoteApi.NativeMethods.ConfigPath;

            DirectoryInfo di = new DirectoryInfo(path);
            if (!di.Exists)
                di.Create();

            LUDP_CONFIG config = new LUDP_CONFIG()
            {
                AppToken = "YOUR_APP_TOKEN",
                AppVersionName = "1.5",
                AppVersionCode = 100,
                CustomProxy = false,
                LogLevel = 2,
                CacheMaxSize = 0,
                CacheDir = path
            };

            LeNoteApi.NativeMethods.Initialize2(IntPtr.Zero, config);

            _params.Add(new Tuple<string, string>("agree", "yes"));
            LeNoteApi.NativeMethods.TrackEventWithCallback("Category", "Action", "", 2, _params, _trackEventCallback);

            User_Exp.Close();
        }

        private void WinUserExp_OnLoaded(object sender, RoutedEventArgs e)
        {


        }

        /// <summary>
        /// Closing the dialog counts as refusal: the steps match BtnRefuse_OnClick one for one.
        /// </summary>
        private void BtnClose_OnClick(object sender, RoutedEventArgs e)
        {
            List<Tuple<string, string>> _params = new List<Tuple<string, string>>();
            _config.config_UserExpApproved = false;
            KTPenEngine.Configs.Config.Save(_config, null);
            App.GUseludp = false;
            if (_settingViewModel != null)
            {
                _settingViewModel.IsUserCheck = false;
            }
            if (!App.UserExpApproved)
            {
                string path = LeNoteApi.NativeMethods.ConfigPath;
                DirectoryInfo di = new DirectoryInfo(path);
                if (!di.Exists)
                    di.Create();

                LUDP_CONFIG config = new LUDP_CONFIG()
                {
                    AppToken = "YOUR_APP_TOKEN",
                    AppVersionName = "1.5",
                    AppVersionCode = 100,
                    CustomProxy = false,
                    LogLevel = 2,
                    CacheMaxSize = 0,
                    CacheDir = path
                };
                LeNoteApi.NativeMethods.Initialize2(IntPtr.Zero, config);

            }
            _params.Add(new Tuple<string, string>("disagree", "no"));
            LeNoteApi.NativeMethods.TrackEventWithCallback("Category", "Action", "", 2, _params, _trackEventCallback);

            App.UserExpApproved = false;
            User_Exp.Close();
        }

        /// <summary>
        /// DragMove throws InvalidOperationException when the left mouse button is not pressed, as
        /// on a right-click, so that exception is swallowed and the window stays put.
        /// </summary>
        private void WinUserExp_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DragMove();
            }
            catch
            {
            }
        }

        private void ButtonPrivacy_Click(object sender, RoutedEventArgs e)
        {
            // Only the exact value "EN-US" opens the first page; any other language name, null
            // included, opens the second. UseShellExecute hands the address to the default
            // browser.
            if (App.SLangname == "EN-US")
            {
                Process.Start(new ProcessStartInfo("http://www.privacy-notice.example/privacy/software/us/en/") { UseShellExecute = true });
            }
            else
            {
                Process.Start(new ProcessStartInfo("http://appserver.privacy-notice.example/Public/public_bottom/cookies.shtml") { UseShellExecute = true });
            }
        }
    }
}
