/*
 * Code-behind for a window that only builds its markup layout and closes itself when its event
 * handler runs.
 */
namespace LeNoteSetting.Views
{
    using System.Windows;

    /// <summary>
    /// Updateok.xaml 的交互逻辑
    /// </summary>
    public partial class Updateok : Window
    {
        public Updateok()
        {
            InitializeComponent();
        }

        private void close_mousedown(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
