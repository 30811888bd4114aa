/*
 * Download-failed notice placed at the bottom-right of the screen. The constructor positions it
 * and keeps the retry action. While App.g_installerVerified is false it shows Text2 and sets the flag, so
 * later notices show Text1. ApplyContrastColors picks text colours for the normal, black high-contrast or
 * white high-contrast theme. Retry runs the action and closes; the close button only closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using KTCore;
using KTPenEngine;
using LeNoteSetting.Converters;
using LeNoteSetting.ViewModels;
using TelveRia.Setting;
using Log = KTCore.Log;
namespace LeNoteSetting.Views
{
    /// <summary>
    /// UpdateFailedWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UpdateFailedWindow 
    {
        private Action _action;
        private BottonRightWindowUtils _utils;
        public UpdateFailedWindow(Action action)
        {
            _action = action;
            InitializeComponent();
            windowinit();
            if (!App.g_installerVerified)
            {
                Text1.Visibility=Visibility.Hidden;
                Text2.Visibility=Visibility.Visible;
                App.g_installerVerified = true;
            }
            else
            {
                Text2.Visibility = Visibility.Hidden;
                Text1.Visibility = Visibility.Visible;
            }
            _utils = new BottonRightWindowUtils(this);
        }
        public void UserPreferenceChanged(object sender, Microsoft.Win32.UserPreferenceChangedEventArgs e)
        {
            ApplyContrastColors();
        }
        /// <summary>
        /// High contrast is read through Windows Forms. A pure black desktop colour sets ColorSetIndex
        /// 1 and calls changeBlack, and pure white sets 2 and calls changeWhite; any other
        /// high-contrast colour changes neither. Outside high contrast, ColorSetIndex returns to 0 and
        /// the default colours apply.
        /// </summary>
        public void ApplyContrastColors()
        {
            var mybool = System.Windows.Forms.SystemInformation.HighContrast;
            if (mybool)
            {
                var themebai = System.Windows.SystemColors.DesktopColor;
                var result = themebai.R;
                var result1 = themebai.G;
                var result2 = themebai.B;
                if ((result == 0) && (result1 == 0) && (result2 == 0))
                {
                    ContrastTheme.Instance.ColorSetIndex = 1;
                        changeBlack();
                }
                if ((result == 255) && (result1 == 255) && (result2 == 255))
                {
                    ContrastTheme.Instance.ColorSetIndex = 2;
                        changeWhite();
                }
            }
            else
            {
                ContrastTheme.Instance.ColorSetIndex = 0;
               changeinit();
            }
        }
        /// <summary>
        /// Default theme: dark grey at full opacity for TextBlock1, white for the retry button and
        /// black for Text1.
        /// </summary>
        public void changeinit()
        {
            var re= new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 38, 38, 38));
            TextBlock1.Foreground = re;
            RetryButton.Foreground = System.Windows.Media.Brushes.White;
            Text1.Foreground = System.Windows.Media.Brushes.Black;
        }
        public void changeBlack()
        {
            TextBlock1.Foreground = System.Windows.Media.Brushes.Black;
            RetryButton.Foreground = System.Windows.Media.Brushes.Black;
            Text1.Foreground = System.Windows.Media.Brushes.White;
        }
        public void changeWhite()
        {
            TextBlock1.Foreground = System.Windows.Media.Brushes.White;
            RetryButton.Foreground = System.Windows.Media.Brushes.White;
            Text1.Foreground = System.Windows.Media.Brushes.Black;
        }
        public void windowinit()
        {
            var width = SystemParameters.PrimaryScreenWidth;
            var hight = System.Windows.SystemParameters.WorkArea.Height;
            // Example: on a 1920-wide primary screen with a 1040-high work area, a 360 by 120
            // window gets Left 1560 and Top 920. Left is measured from the full screen width while
            // Top is measured from the work area height.
            this.Left = width-this.Width;
            this.Top = hight- this.Height;
        }
        private void RetryButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The retry action runs before the window closes, and the window closes after it in
            // every case.
            _action.Invoke();
            this.Close();
        }
        private void Close_Mousedown(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
