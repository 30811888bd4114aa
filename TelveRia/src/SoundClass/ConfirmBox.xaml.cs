/*
 * A modal yes/no dialog. Every confirm handler sets IsConfirmed to true and closes the window, and
 * every cancel handler sets it to false and closes it. The caller shows the box with ShowDialog
 * and reads IsConfirmed afterwards.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using LeNoteApi;

namespace TelveRia.SoundClass
{
    /// <summary>
    /// ConfirmBox.xaml 的交互逻辑
    /// </summary>
    public partial class ConfirmBox
    {
        /// <summary>
        ///  是否确定
        /// </summary>
        public  bool IsConfirmed { get; set; }

        public ConfirmBox(int mode=0)
        {
            InitializeComponent();
            // Mode 1 shows the OK/Cancel panel and hides the Delete/Cancel panel. Any other mode
            // leaves both panels as the XAML declares them.
            if (mode == 1)
            {
                OkCancelPanel.Visibility = Visibility.Visible;
                DeleteCancelPanel.Visibility = Visibility.Hidden;
            }
        }

        private void confirmButton_Click(object sender, RoutedEventArgs e)
        {
            IsConfirmed = true;
            Close();

        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            IsConfirmed = false;
            Close();
        }

        /// <summary>
        /// The touch and stylus handlers give the same IsConfirmed value as the matching click
        /// handler, whichever input device released the button.
        /// </summary>
        private void cancelButton_TouchUp(object sender, System.Windows.Input.TouchEventArgs e)
        {
            IsConfirmed = false;
            Close();
        }

        private void confirmButton_TouchUp(object sender, System.Windows.Input.TouchEventArgs e)
        {
            IsConfirmed = true;
            Close();
        }

        private void confirmButton_StylusUp(object sender, System.Windows.Input.StylusEventArgs e)
        {
            IsConfirmed = true;
            Close();
        }

        private void cancelButton_StylusUp(object sender, System.Windows.Input.StylusEventArgs e)
        {
            IsConfirmed = false;
            Close();
        }
    }
}
