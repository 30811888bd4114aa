/*
 * Lock-screen note window: an ink canvas, the pen button BtnPen with its colour underline
 * underLineColor, and the LockScreenPattle palette that BtnPen shows and hides. The palette drives
 * the pen through _vm.
 */
using System.Windows;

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
    }
}
