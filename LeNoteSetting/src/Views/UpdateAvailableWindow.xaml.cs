/*
 * Bottom-right notice that a newer build exists, showing App.g_newbuildnum. Update now runs the
 * caller's action. Every close path (close button, Later and Update now) first calls Saveconfig,
 * which stores the offered build in VerNum only when DontShowUpdateMainWin is set.
 */
using System.Windows;
using System.Windows.Input;
using LeNoteSetting.ViewModels;
using KTPenEngine.Configs;
using System;
using TelveRia.Setting;

namespace LeNoteSetting.Views
{
    public partial class UpdateAvailableWindow : Window
    {
        private string m_benbh;
        private WinSettingViewModel _viewmodel;
        private int m_instated;
        private Action _action;
        BottonRightWindowUtils _utils;
        public UpdateAvailableWindow(int statedd, WinSettingViewModel ViewModel, Action action)
        {
            InitializeComponent();
            _action = action;
            double leftCor = SystemParameters.PrimaryScreenWidth;
            double topCor = System.Windows.SystemParameters.WorkArea.Height;

            // Left is measured from the full screen width and Top from the work-area height. For
            // example, a 1920-wide screen with a 1040-high work area and a 360 by 120 window gives
            // Left 1560 and Top 920.
            Left = leftCor - Width;
            Top = topCor - Height;
            m_instated = statedd;
            DataContext = ViewModel;
            _viewmodel = ViewModel;
            _utils = new BottonRightWindowUtils(this);
        }

        private void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            VersionRun.Text = "V" + App.g_newbuildnum;
        }


        private void MainWindow_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void Close_OnMouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            Saveconfig();
            Close();
        }

        //正常升级
        private void UpdateNowButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The action runs before the config save and the close, so it starts while this window
            // is still open.
            _action.Invoke();
            Saveconfig();
            Close();
        }
        private void LaterButton_OnClick(object sender, RoutedEventArgs e)
        {
            Saveconfig();
            Close();
        }

        private void Saveconfig()
        {
            // Reloads from disk first, so the save keeps any settings changed elsewhere since the
            // view model last loaded.
            _viewmodel.ReloadConfig();
            if (_viewmodel.Config.DontShowUpdateMainWin)
            {
                _viewmodel.Config.VerNum = App.g_newbuildnum;
                Config.Save(_viewmodel.Config);
            }
        }

        private void UpdateAvailableWindow_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
        }
    }
}
