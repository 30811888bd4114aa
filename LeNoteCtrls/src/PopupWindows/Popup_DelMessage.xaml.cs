/*
 * Confirmation popup whose answer the caller reads from isDel after it closes. OK sets true and
 * Cancel sets false; closing any other way leaves isDel as it was, which is false by default.
 */
using System.Windows;

namespace LeNoteCtrls.PopupWindows
{
    /// <summary>
    /// Popup_DelMessage.xaml 的交互逻辑
    /// </summary>
    public partial class Popup_DelMessage : Window
    {
        /// <summary>
        ///  是否删除
        /// </summary>
        public bool isDel;

        public Popup_DelMessage()
        {
            InitializeComponent();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            isDel = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            isDel = false;
            Close();
        }
    }
}
