/*
 * Prompt window with three choices: enabling sets ShowSuperNote in the saved config and plays the
 * given storyboard on the given toast, never-show sets LSNNoticeNeverShow, and later just closes.
 * Each saving choice loads the config fresh, changes one flag and saves it back.
 */
using System.Windows;
using System.Windows.Media.Animation;
using KTPenEngine.Configs;

namespace TelveRia.PopupWindows
{
    /// <summary>
    /// 提示开启锁屏笔记：开启后播放“已开启”气泡（storyboard 作用于 toast），不再提示则记入配置
    /// </summary>
    public partial class PopupEnableLockScreenNote : Window
    {
        /// <summary>
        /// Kept as object and cast when used; if either cast fails, the setting is still saved but
        /// no toast is shown.
        /// </summary>
        private readonly object _storyboard;
        private readonly object _toast;

        public PopupEnableLockScreenNote(object storyboard, object toast)
        {
            InitializeComponent();
            _storyboard = storyboard;
            _toast = toast;
        }

        private void ButtonEnable_OnClick(object sender, RoutedEventArgs e)
        {
            var config = Config.Load();
            config.ShowSuperNote = true;
            Config.Save(config);
            var sb = _storyboard as Storyboard;
            var toast = _toast as FrameworkElement;
            if (sb != null && toast != null)
            {
                toast.Visibility = Visibility.Visible;
                sb.Begin(toast);
            }
            Close();
        }

        private void ButtonNeverShow_OnClick(object sender, RoutedEventArgs e)
        {
            var config = Config.Load();
            config.LSNNoticeNeverShow = true;
            Config.Save(config);
            Close();
        }

        private void ButtonLater_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
