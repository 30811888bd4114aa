/*
 * Dialog bound to a `NotePageModel`; its button hides rather than closes it, so the same instance
 * can be shown again.
 */
using System.Windows;

namespace TelveRia.NotePage
{
    /// <summary>
    /// ClearSizeMessBox.xaml 的交互逻辑
    /// </summary>
    public partial class ClearSizeMessBox : Window
    {
        public ClearSizeMessBox(NotePageModel mvwm)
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
