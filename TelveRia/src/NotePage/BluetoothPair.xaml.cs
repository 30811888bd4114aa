/*
 * Guidance window for when no pen is paired. The constructor starts a one-second DispatcherTimer
 * that polls BlueToothHasPair and closes the window as soon as a pairing is reported. The Pair
 * button opens the system Bluetooth UI and a topmost help window with the pairing steps. The
 * Closed handler stops the timer, closes the help window and, if ticked, saves
 * DontShowBluetoothMainWin. ShowHelp also builds the help window for the Bluetooth enable prompt.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using KTPenEngine.Configs;
using TelveRia.Helpers;

namespace TelveRia.NotePage
{
    /// <summary>
    /// 没有配对的笔时的引导：打开系统蓝牙设置并显示配对步骤，配对后关闭
    /// fromEnableButton：由设置窗口的“启用”打开（配对后由 BlueToothHelpManager 启用）
    /// </summary>
    public partial class BluetoothPair : Window
    {
        /// <summary>
        /// The open help window or null; its Closed handler resets it so only one exists at a time.
        /// </summary>
        public Window bluetoothHelp;
        private readonly DispatcherTimer _pairTimer;

        /// <summary>
        /// 配对步骤窗口的父窗口
        /// </summary>
        public Window OwnerWindow { private get; set; }

        public BluetoothPair(bool fromEnableButton)
        {
            InitializeComponent();
            // When opened from the settings Enable button, the don't-show option is hidden.
            if (fromEnableButton)
            {
                DontShowCheckBox.Visibility = Visibility.Collapsed;
            }
            // The timer runs on the window's dispatcher, so Close in the tick runs on the UI
            // thread. It keeps ticking until the Closed handler stops it.
            _pairTimer = new DispatcherTimer();
            _pairTimer.Interval = TimeSpan.FromSeconds(1);
            _pairTimer.Tick += PairTimer_Tick;
            _pairTimer.Start();
        }

        private void PairTimer_Tick(object sender, EventArgs e)
        {
            // Polling is the only way this window notices a pairing made in the system settings.
            if (BlueToothHelpManager.BlueToothHasPair())
            {
                Close();
            }
        }

        private void ButtonPair_OnClick(object sender, RoutedEventArgs e)
        {
            // The system UI is launched on every click, but the help window is created only if
            // none is open.
            BlueToothHelpManager.LaunchSystemBluetoothUi();
            if (bluetoothHelp == null)
            {
                bluetoothHelp = ShowHelp(OwnerWindow, Title, HelpText.Text);
                bluetoothHelp.Topmost = true; //留在系统蓝牙设置之上
                bluetoothHelp.Closed += (s, a) => bluetoothHelp = null;
            }
        }

        private void ButtonLater_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void BluetoothPair_OnClosed(object sender, EventArgs e)
        {
            // Stopping here covers every way of closing, including the timer's own Close, so no
            // further ticks call Close on a closed window.
            _pairTimer.Stop();
            if (bluetoothHelp != null)
            {
                bluetoothHelp.Close();
            }
            if (DontShowCheckBox.IsChecked == true)
            {
                if (BlueToothHelpManager.BluetoothConfig != null)
                {
                    BlueToothHelpManager.BluetoothConfig.DontShowBluetoothMainWin = true;
                }
                var cfg = Config.Load();
                cfg.DontShowBluetoothMainWin = true;
                Config.Save(cfg);
            }
        }

        /// <summary>
        /// 显示说明文字的小窗口
        /// </summary>
        internal static Window ShowHelp(Window owner, string title, string text)
        {
            // The width is fixed at 420 and the height follows the content, so long text wraps
            // downward. Without an owner the window is centred on the screen. It is shown
            // modeless, and the caller keeps the returned reference so it can close it later.
            var help = new Window
            {
                Title = title,
                Width = 420,
                SizeToContent = SizeToContent.Height,
                ResizeMode = ResizeMode.NoResize,
                WindowStyle = WindowStyle.ToolWindow,
                ShowInTaskbar = false,
                Owner = owner,
                WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen,
                Content = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(20) }
            };
            help.Show();
            return help;
        }
    }
}
