/*
 * Bottom-right popup announcing a new version, bound to the settings view model. Update now runs
 * the callback it was given, and every way of closing first calls Saveconfig, which records the
 * new version number in the config when the user has chosen not to see this window again.
 */
using System; 
using System.Windows;
using System.Windows.Input;
using TelveRia.Setting;
using System.Windows.Interop;
using KTControls;
using KTPenEngine;

namespace TelveRia.Setting
{
    /// <summary>
    /// UpdateAvailableWindow.xaml 的交互逻辑
    /// </summary> 
    public partial class UpdateAvailableWindow : Window
    {
        /// <summary>
        /// 视图模型
        /// </summary>
        private WinSettingViewModel _viewmodel;
        private int m_instated;
        private System.Action _action;
        private BottonRightWindowUtils _utils;
        public UpdateAvailableWindow(int statedd, WinSettingViewModel  ViewModel, Action  action)
        {
            InitializeComponent();
            _action = action;
            // Placed in the bottom-right corner: for example a 1920-wide screen with a 1040-high
            // work area and a 360 by 200 window gives Left 1560 and Top 840.
            System.Double maxX = SystemParameters.PrimaryScreenWidth;
            System.Double maxY = SystemParameters.WorkArea.Height;
            Left = maxX - Width;
            Top = maxY - Height;
            m_instated = statedd;
            this.DataContext = ViewModel;
            _viewmodel = ViewModel;
            _utils = new BottonRightWindowUtils(this);
        }
        private void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            this.VersionRun.Text = @"V" + App._newBuildVersion;
        }

        /// <summary>
        /// 整个窗体（除按钮）都能实现拖动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainWindow_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held down, which this handler's event guarantees.
            DragMove();
        }

        /// <summary>
        /// x按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Close_OnMouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            Saveconfig();
            this.Close();
        }    

        /// <summary>
        /// 立即更新
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UpdateNowButton_OnClick(object sender, RoutedEventArgs e)  
        {
            // The callback runs before the config is saved and the window closed.
            _action.Invoke();
            Saveconfig();
            this.Close();
        }

        /// <summary>
        /// 取消，关闭软件，而连接失败的窗口只是关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LaterButton_OnClick(object sender, RoutedEventArgs e)  //取消
        {
            Saveconfig();
            this.Close();
        }
        private void Saveconfig()
        {
            // Whatever ReloadConfig leaves in Config is what gets checked and saved; with
            // DontShowUpdateMainWin off nothing is written.
            _viewmodel.ReloadConfig();
            if (_viewmodel.Config.DontShowUpdateMainWin)
            {
                _viewmodel.Config.VerNum = App._newBuildVersion;
                KTPenEngine.Configs.Config.Save(_viewmodel.Config, null);
            }
        }

        private void UpdateAvailableWindow_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
               
        }
    }
}
