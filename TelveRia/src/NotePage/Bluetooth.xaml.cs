/*
 * Prompt window shown when a paired pen is not yet enabled. The Enable button asks
 * BlueToothHelpManager to enable the pen. On success it records the enabled flag in both the
 * in-memory BluetoothConfig and the saved Config, refreshes the settings window's button, closes,
 * and plays the parent's storyboard on the popup it was given. Help opens at most one help window
 * at a time. Every way of closing clears the dialog flag, closes that help window and, if ticked,
 * saves the don't-show choice.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using KTPenEngine.Configs;
using TelveRia.Helpers;

namespace TelveRia.NotePage
{
    /// <summary>
    /// 已配对的笔尚未启用时的提示：启用后关闭，并在父窗口播放提示气泡
    /// </summary>
    public partial class Bluetooth : Window
    {
        /// <summary>
        /// Holds the open help window, or null; it is reset to null when that window closes, so
        /// Help can open a new one.
        /// </summary>
        public Window bluetoothHelp;
        private readonly Storyboard _storyboard;
        private readonly UserControl _popup;

        /// <summary>
        /// 说明窗口的父窗口
        /// </summary>
        public Window HelpOwnerWindow { private get; set; }

        /// <param name="storyboard">父窗口的 BluetoothSBShow</param>
        /// <param name="userControl">父窗口的 BluetoothPopup</param>
        public Bluetooth(Storyboard storyboard, UserControl userControl)
        {
            InitializeComponent();
            _storyboard = storyboard;
            _popup = userControl;
        }

        private void ButtonEnable_OnClick(object sender, RoutedEventArgs e)
        {
            // On failure the window stays open and only the failure text is shown; no flags are
            // saved.
            if (!BlueToothHelpManager.EnablePen())
            {
                EnableFailedText.Visibility = Visibility.Visible;
                return;
            }
            // The in-memory config may not exist, so the saved Config is loaded, changed and
            // written separately; both copies need the flag.
            if (BlueToothHelpManager.BluetoothConfig != null)
            {
                BlueToothHelpManager.BluetoothConfig.BluetoothPenHasEnableWin = true;
            }
            var cfg = Config.Load();
            cfg.BluetoothPenHasEnableWin = true;
            Config.Save(cfg);
            // The settings window is a static reference that is null when it is not open.
            if (Window1.s_winsetting != null)
            {
                Window1.s_winsetting.ChangePenEnabelBtn();
            }
            Close();
            // Begin is given the popup as its containing object, so the storyboard's targets
            // resolve against the popup's name scope. Without either argument nothing is played.
            if (_storyboard != null && _popup != null)
            {
                _storyboard.Begin(_popup);
            }
        }

        private void ButtonHelp_OnClick(object sender, RoutedEventArgs e)
        {
            // The null check keeps a second click from stacking another help window over the
            // first.
            if (bluetoothHelp == null)
            {
                bluetoothHelp = BluetoothPair.ShowHelp(HelpOwnerWindow, Title, HelpText.Text);
                bluetoothHelp.Closed += (s, a) => bluetoothHelp = null;
            }
        }

        private void ButtonLater_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Bluetooth_OnClosed(object sender, EventArgs e)
        {
            // Runs for Enable, Later and the system close button alike, so the "dialog showing"
            // flag is cleared whichever way the window goes.
            BlueToothHelpManager.BluetoothPenDialogFlag = false;
            if (bluetoothHelp != null)
            {
                bluetoothHelp.Close();
            }
            // IsChecked is a nullable bool; comparing with true treats an indeterminate state as
            // unchecked.
            if (DontShowCheckBox.IsChecked == true)
            {
                if (BlueToothHelpManager.BluetoothConfig != null)
                {
                    BlueToothHelpManager.BluetoothConfig.DontShowBluetoothPenEnableWin = true;
                }
                var cfg = Config.Load();
                cfg.DontShowBluetoothPenEnableWin = true;
                Config.Save(cfg);
            }
        }
    }
}
