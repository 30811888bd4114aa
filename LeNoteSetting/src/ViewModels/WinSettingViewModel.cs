/*
 * Backs the tray program's settings window (after TelveRia.Setting.WinSettingViewModel, with
 * only what this program uses): the stored Config, whether an update was found, and the first
 * load, which hides the window unless the program was started with "show" and opens the first-run
 * balloon once.
 */
using System.Windows;
using KTCore.MVVM;
using KTPenEngine.Configs;
using TelveRia.Setting;

namespace LeNoteSetting.ViewModels
{
    public class WinSettingViewModel : LoadingViewModel
    {
        private Window _win;
        private ISettingWindow _settingWindow;

        public bool ShowFirst { get; set; }

        public WinSettingViewModel(Window win)
        {
            _win = win;
            _settingWindow = win as ISettingWindow;
        }

        #region 检测更新
        private bool _hasUpdate = false;
        public bool HasUpdate
        {
            get { return _hasUpdate; }
            set
            {
                if (_hasUpdate != value)
                {
                    _hasUpdate = value;
                    this.NotifyPropertyChanged("HasUpdate");
                }
            }
        }
        #endregion

        private Config _config;
        public Config Config
        {
            get { return _config; }
            set
            {
                if (_config != value)
                {
                    _config = value;
                    NotifyPropertyChanged("Config");
                }
            }
        }

        #region 重新加载配置
        public void ReloadConfig()
        {
            Config = Config.Load(null);
            if (Config == null)
            {
                Config = new Config();
            }
        }
        #endregion

        /// <summary>
        /// The window is hidden only on the first load and only when ShowFirst is false. A first
        /// start opens the first-run balloon and saves the cleared IsFirstStart flag at once.
        /// </summary>
        protected override void OnLoad()
        {
            if (!IsLoaded)
            {
                if (!ShowFirst)
                {
                    _win.Visibility = Visibility.Hidden;
                    _win.Hide();
                }
            }

            ReloadConfig();
            if (this.Config.IsFirstStart)
            {
                _settingWindow.ShowFirstWin();
                this.Config.IsFirstStart = false;
                KTPenEngine.Configs.Config.Save(this.Config, null);
            }
        }
    }
}
