/*
 * Dialog bound to a `NotePageModel`; its button hides it rather than closing, so the instance can
 * be shown again.
 */
using System.Windows;

namespace TelveRia.NotePage
{
    /// <summary>
    /// NoSaveSizeMessBox.xaml 的交互逻辑
    /// </summary>
    public partial class NoSaveSizeMessBox : Window
    {
        public NoSaveSizeMessBox(NotePageModel mvwm)
        {
            this.InitializeComponent();
            this.DataContext = mvwm;
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }
    }
}
