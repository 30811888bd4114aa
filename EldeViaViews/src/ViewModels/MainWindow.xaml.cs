/*
 * Lock-screen note window: an ink canvas, the pen button BtnPen with its colour underline
 * underLineColor, and the LockScreenPalette palette that BtnPen shows and hides. The palette drives
 * the pen through _vm. A pen's stylus-down sets the canvas back to Ink (a finger sets it to None),
 * and the palette's settings are saved when the window closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using KTPenEngine.Configs;

namespace EldeVia.ViewModels
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindowViewModel _vm;

        public MainWindow()
        {
            InitializeComponent();
            _vm = new MainWindowViewModel(ktink);
        }

        private void BtnPen_Click(object sender, RoutedEventArgs e)
        {
            palette.Visibility = palette.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
        }

        private void ktink_StylusDown(object sender, StylusDownEventArgs e)
        {
            if (e.StylusDevice.TabletDevice.Type == TabletDeviceType.Stylus)
            {
                ktink.EditingMode = InkCanvasEditingMode.Ink;
            }
        }

        private void MainWindow_OnClosed(object sender, EventArgs e)
        {
            Config.Save(_vm.Config);
        }
    }
}
