using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using LeNoteApi;

namespace TelveRia.SoundClass
{
    /// <summary>
    /// MessageBoxDelet.xaml 的交互逻辑
    /// </summary>
    public partial class MessageBoxDelet
    {
        /// <summary>
        ///  是否确定
        /// </summary>
        public  bool _isqueding { get; set; }

        public MessageBoxDelet(int mode=0)
        {
            InitializeComponent();
            if (mode == 1)
            {
                quxiaobouutn.Visibility = Visibility.Visible;
                shanchubotton.Visibility = Visibility.Hidden;
            }
        }

        private void ImageButton_Click(object sender, RoutedEventArgs e)
        {
            _isqueding = true;
            Close();

        }

        private void ImageButton_Click_1(object sender, RoutedEventArgs e)
        {
            _isqueding = false;
            Close();
        }

        private void quxiaobotton_TouchUp(object sender, System.Windows.Input.TouchEventArgs e)
        {
            _isqueding = false;
            Close();
        }

        private void quedingbotton_TouchUp(object sender, System.Windows.Input.TouchEventArgs e)
        {
            _isqueding = true;
            Close();
        }

        private void quedingbotton_StylusUp(object sender, System.Windows.Input.StylusEventArgs e)
        {
            _isqueding = true;
            Close();
        }

        private void quxiaobotton_StylusUp(object sender, System.Windows.Input.StylusEventArgs e)
        {
            _isqueding = false;
            Close();
        }
    }
}
