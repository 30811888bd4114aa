/*
 * Code-behind for a WPF control whose button hides itself and the MostRecord element on the note
 * page window, which is reached through a static field.
 */
#region

using System.Windows;
using System.Windows.Controls;

#endregion

namespace TelveRia.SoundClass
{
    /// <summary>
    ///     声音采集数值显示的UserControl
    ///     显示声音采集最大值的UserControl
    /// </summary>
    public partial class MostRecordUserControl : UserControl
    {
        public MostRecordUserControl()
        {
            this.InitializeComponent();
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            Window1.s_notePageWin.MostRecord.Visibility = Visibility.Collapsed;
            this.Visibility = Visibility.Collapsed;
            // The control ends up Hidden rather than Collapsed, so it keeps its layout space but
            // cannot take focus.
            this.Visibility = Visibility.Hidden;
            this.Focusable = false;
        }
    }
}
