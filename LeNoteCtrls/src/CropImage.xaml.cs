/*
 * Crop overlay used by DesignControl in clip mode: the whole bitmap in a 3x3 grid. The outer rows
 * and columns (Row1, Row3, Col1, Col3) are the cut-off margins and are dimmed; the centre cell
 * holds CropWindow, the window that is kept. The Image binds to ImageSource with DataContext set to itself.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LeNoteCtrls
{
    /// <summary>
    /// CropImage.xaml 的交互逻辑
    /// </summary>
    public partial class CropImage : UserControl
    {
        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(CropImage), new PropertyMetadata(null));

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        public CropImage()
        {
            InitializeComponent();
        }
    }
}
