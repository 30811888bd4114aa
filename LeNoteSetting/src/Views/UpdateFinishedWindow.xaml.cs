/*
 * Shows a bottom-right notice once an update has been downloaded and colours its texts to match
 * the current high-contrast theme. When the reboot-now button is clicked, it launches the
 * installer at App.g_installerPath elevated with a -s argument. If that launch fails, the
 * installer file is deleted, and the window closes either way.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Windows;
using System.Windows.Media;
using LeNoteSetting.ViewModels;
using TelveRia.Setting;
using System.Windows.Forms;
using MessageBox = System.Windows.MessageBox;

namespace LeNoteSetting.Views
{
    /// <summary>
    /// UpdateFinishedWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UpdateFinishedWindow : Window
    {
        [DllImport("wininet")]
        private extern static bool InternetGetConnectedState(out int connectionDescription, int reservedValue);
        BottonRightWindowUtils _utils;
        public UpdateFinishedWindow()
        {
            InitializeComponent();
            // Pins the window to the bottom-right corner: primary screen width minus window width,
            // and work-area height minus window height. For example, a 1920-wide screen, a
            // 1040-high work area and a 360×200 window give Left 1560 and Top 840.
            double leftCor = SystemParameters.PrimaryScreenWidth;
            double topCor = System.Windows.SystemParameters.WorkArea.Height;

            Left = leftCor - Width;
            Top = topCor - Height;
            _utils = new BottonRightWindowUtils(this);
        }

        public void UserPreferenceChanged(object sender, Microsoft.Win32.UserPreferenceChangedEventArgs e)
        {
            ApplyContrastColors();
        }

        //检测黑白主题
        public void ApplyContrastColors()
        {
            // Only a pure black or pure white desktop colour selects a contrast set (1 for black,
            // 2 for white). Any other high-contrast colour leaves both the index and the
            // foregrounds as they were. Outside high contrast, index 0 and the default colours are
            // restored.
            Boolean highContrast = System.Windows.Forms.SystemInformation.HighContrast;
            if (highContrast == true)
            {
                Color sc = System.Windows.SystemColors.DesktopColor;
                uint red = sc.R;
                uint green = sc.G;
                uint blue = sc.B;
                if (red == 0 && green == 0 && blue == 0)
                {
                    LeNoteSetting.Converters.ContrastTheme.Instance.ColorSetIndex = 1;
                    changeBlack();
                }
                if (red == 255 && green == 255 && blue == 255)
                {
                    LeNoteSetting.Converters.ContrastTheme.Instance.ColorSetIndex = 2;
                    changeWhite();
                }

            }
            else
            {
                LeNoteSetting.Converters.ContrastTheme.Instance.ColorSetIndex = 0;
                changeinit();
            }
        }
        //改变初始值
        public void changeinit()
        {
            // Default set: dark grey (38,38,38) title text, white button text and black body text.
            Brush borderBrush = new SolidColorBrush(Color.FromArgb(255, 38, 38, 38));
            this.TextBlock1.Foreground = borderBrush;
            this.RebootNowButton.Foreground = Brushes.White;
            this.TextBlock2.Foreground = Brushes.Black;
        }
        //改变为黑色
        public void changeBlack()
        {
            this.TextBlock1.Foreground = Brushes.Black;
            this.RebootNowButton.Foreground = Brushes.Black;
            this.TextBlock2.Foreground = Brushes.White;
        }
        //改变为白色
        public void changeWhite()
        {
            this.TextBlock1.Foreground = Brushes.White;
            this.RebootNowButton.Foreground = Brushes.White;
            this.TextBlock2.Foreground = Brushes.Black;
        }
        private void Close_Mousedown(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public void DataReceivedEventHandler(object sender, DataReceivedEventArgs e)
        {

        }

        public void EventHandler(object sender, EventArgs e)
        {

        }

        public void DataReceivedEventHandler1(object sender, DataReceivedEventArgs e)
        {

        }

        //以管理员执行程序
        private bool RunElevatedInstaller(string fileName)
        {
            // Starts the installer with the runas verb and a -s argument. Any exception
            // Process.Start throws is logged and reported as false, so the caller can react
            // instead of failing.
            var start = new ProcessStartInfo
            {
                Verb = "runas",
                FileName = fileName,
                Arguments = "-s"
            };

            try
            {
                Process.Start(start);
                return true;
            }
            catch (Exception ex)
            {
                KTCore.Log.Error(ex);
                return false;
            }
        }
        private void Rebootnow_Mousedown(object sender, RoutedEventArgs e)
        {
            // When the elevated launch fails, the downloaded installer is deleted. A delete error
            // is only logged, so the window still closes.
            if (!RunElevatedInstaller(App.g_installerPath))
            {
                try
                {
                    File.Delete(App.g_installerPath);
                    Console.WriteLine(App.g_installerPath);
                }
                catch (Exception ex)
                {
                    KTCore.Log.Error(ex);
                }
            }
            Close();
        }
    }
}
