/*
 * Bottom-right popup shown when an update attempt fails, with a retry button that runs the
 * callback it was given. Which text it shows depends on App.GInstallerVerified, which
 * UpdatingWindow clears when the downloaded installer fails its trust or hash check.
 * ApplyContrastColors switches the text and button colors to match the system high-contrast
 * setting.
 */
using System.Windows;
using System;
using LeNoteSetting.Converters;
using System.Windows.Media;
using Microsoft.Win32;
using System.Windows.Forms;

namespace TelveRia.Setting
{
    /// <summary>
    /// Interaction logic for UpdateFailedWindow.xaml
    /// </summary>
    public partial class UpdateFailedWindow : Window
    {
        private Action _action;
        private BottonRightWindowUtils _utils;
        public UpdateFailedWindow(Action action)
        {
            this._action = action;
            InitializeComponent();
            windowinit();
            if (!App.GInstallerVerified)
            {
                // A false flag comes from a failed verification, so the second text is shown and
                // the flag is set back to true for the next attempt.
                Text1.Visibility = Visibility.Collapsed;
                Text2.Visibility = Visibility.Visible;
                App.GInstallerVerified = true;
            }
            else
            {
                Text2.Visibility = Visibility.Collapsed;
                Text1.Visibility = Visibility.Visible;
            }

            _utils = new BottonRightWindowUtils(this);
        }
        public void UserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            this.ApplyContrastColors();
        }

        public void ApplyContrastColors()
        {
            // In high contrast, a black desktop color selects color set 1 and a white one set 2;
            // any other desktop color leaves the colors as they are. Without high contrast, set 0
            // and the default colors are used.
            if (System.Windows.Forms.SystemInformation.HighContrast)
            {
                var Col = System.Windows.SystemColors.DesktopColor;
                var colorR = Col.R;
                var colorG = Col.G;
                var colorB = Col.B;
                if (colorR == 0 && colorG == 0 && colorB == 0)
                {
                    ContrastTheme.Instance.ColorSetIndex = 1;
                    changeBlack();
                }
                if (colorR == 255 && colorG == 255 && colorB == 255)
                {
                    ContrastTheme.Instance.ColorSetIndex = 2;
                    this.changeWhite();
                }
            }
            else
            {
                ContrastTheme.Instance.ColorSetIndex = 0;
                changeinit();
            }
        }
        //原来的高对比度
        public void changeinit()
        {
            var solcolor = new SolidColorBrush(Color.FromArgb(255, 38, 38, 38));
            TextBlock1.Foreground = solcolor;
            RetryButton.Foreground = Brushes.White;
            Text1.Foreground = Brushes.Black;
        }
        //新的高对比度
        public void changeBlack()
        {
            TextBlock1.Foreground = Brushes.Black;
            RetryButton.Foreground = Brushes.Black;
            Text1.Foreground = Brushes.White;
        }
        //新的高对比度
        public void changeWhite()
        {
            TextBlock1.Foreground = Brushes.White;
            RetryButton.Foreground = Brushes.White;
            Text1.Foreground = Brushes.Black;
        }
        public void windowinit()
        {
            // Same bottom-right placement as the other update windows: primary screen width and
            // work-area height minus the window's size.
            double width = SystemParameters.PrimaryScreenWidth;
            double height = SystemParameters.WorkArea.Height;
            Left = width - this.Width;
            Top = height - this.Height;
        }

        private void RetryButton_OnClick(object sender, RoutedEventArgs e)
        {
            _action.Invoke();
            this.Close();
        }

        private void Close_Mousedown(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
