/*
 * Shows one preset notice, chosen by the mode passed to the constructor, and closes when the image
 * button is clicked.
 */
using System.Windows;
using System.Windows.Controls;
using KTControls;

namespace TelveRia.SoundClass
{
    /// <summary>
    /// LnNotifyBox.xaml 的交互逻辑
    /// </summary>
    public partial class LnNotifyBox : Window
    {
        public LnNotifyBox(int mode=0)
        {
            this.InitializeComponent();
            // The default message stays visible for mode 0 or any value other than 1, 2 or 3. Each
            // listed mode reveals its own hidden text block and hides the default, so exactly one
            // message shows.
            switch (mode)
            {
                case 1:
                    {
                        this.soundmaxtext.Visibility = System.Windows.Visibility.Visible;
                        TextBlockCreateShortcutDone.Visibility = System.Windows.Visibility.Hidden;
                        break;
                    }
                        
                case 2:
                    {
                        this.suopjztext.Visibility = System.Windows.Visibility.Visible;
                        TextBlockCreateShortcutDone.Visibility = System.Windows.Visibility.Hidden;
                        break;
                    }
                    
                case 3:
                    {
                        this.cameraisopen.Visibility = System.Windows.Visibility.Visible;
                        this.TextBlockCreateShortcutDone.Visibility = System.Windows.Visibility.Hidden;
                        break;
                    }
            }
        }
        /// <summary>
        /// Wired to the image button's Click event in the markup.
        /// </summary>
        private void ImageButton_Click(object sender, RoutedEventArgs e) { this.Close(); }
    }
}
