/*
 * Dialog bound to a `NotePageModel`, owned by the given window and kept off the taskbar; its
 * button closes it.
 */
using System.Windows;

namespace TelveRia.NotePage
{
    /// <summary>
    /// ClearMessBox.xaml 的交互逻辑
    /// </summary>
    public partial class ClearMessBox : Window
    {
        public ClearMessBox(NotePageModel mvwm, Window ownerWindow = null)
        {
            this.InitializeComponent();
            this.DataContext = mvwm;
            Owner = ownerWindow;
            this.ShowInTaskbar = false;
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
