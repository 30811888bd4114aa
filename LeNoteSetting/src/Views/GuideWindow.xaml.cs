/*
 * Guide window whose buttons hide it rather than close it, so the same instance stays alive and
 * can be shown again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LeNoteSetting.Views
{
    /// <summary>
    /// GuideWindow.xaml 的交互逻辑
    /// </summary>
    public partial class GuideWindow : Window
    {
        public GuideWindow()
        {
            InitializeComponent();
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Hidden;
        }

        private void GuideWindow_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
