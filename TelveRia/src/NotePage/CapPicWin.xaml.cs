/*
 * Shows an image in a crop window sized to fit the screen and, on confirm, cuts the selected
 * rectangle out of the image's pixels. The cropped image is saved as PNG to the path given to the
 * constructor and set on the `leimage` of the `MyTC` passed in. The constructor sizes and places
 * the window. The confirm click calls `CropPicture`, which calls `SaveImage` before returning.
 */
using KTControls;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using TelveRia.Extension;
using DP = TelveRia.Extension.DP;

namespace TelveRia.NotePage
{
    /// <summary>
    /// CapPicWin.xaml 的交互逻辑
    /// </summary>
    public partial class CapPicWin : Window
    {
        private PENAPIFUN.MyTC _Tc;
        private string _imagepath;
        /// <summary>
        /// 截图默认高度宽度
        /// </summary>
        public const int default_frame_w = 300;
        public const int default_frame_h = 300;
        /// <summary>
        /// 截图最小高度宽度
        /// </summary>
        public const int min_frame_w = 60;
        public const int min_frame_h = 60;

        public CapPicWin(BitmapSource imge,PENAPIFUN.MyTC _tc,string imagepath, string oldimagepath, double lt, double tp, double mangle)
        {
            this.InitializeComponent();
            // Half the primary screen size is the target the image is shrunk toward. For example,
            // a 1920x1080 screen gives limits of 960x540.
            double largew = SystemParameters.PrimaryScreenWidth / 2;
            double largeh = SystemParameters.PrimaryScreenHeight / 2;
            double screenheight = SystemParameters.WorkArea.Height;
            double screenwidth = SystemParameters.WorkArea.Width;
            if (imge != null)
            {
                int iw = imge.PixelWidth;
                int ih = imge.PixelHeight;
                // Shrinks by a quarter per pass until both sides fit. For example, 1920x1080
                // becomes 1440x810, then 1080x607, then 810x455, giving a 850x495 frame once the
                // 40-pixel margin is added.
                while (iw > largew || ih > largeh)
                {
                    // Shrinking stops once either side drops below 60, so a very long, thin image
                    // can stay larger than half the screen.
                    if (iw < min_frame_w || ih < min_frame_h)
                    {
                        break;
                    }
                    iw = iw * 3 / 4;
                    ih = ih * 3 / 4;
                }
                cropBox.pic.Width = iw + 40;
                cropBox.pic.Height = ih + 40;
            }
            else
            {
                cropBox.pic.Width = default_frame_w;
                cropBox.pic.Height = default_frame_h;
            }
            this.cropBox.pic.Source = imge;
            this.Width = this.cropBox.pic.Width;
            // The window is the picture's size plus `DP.CalcValue(90)` of extra height.
            this.Height = this.cropBox.pic.Height + DP.CalcValue(90);
            this.Left = lt;
            this.Top = tp;
            this._Tc = _tc;
            this._imagepath = imagepath;
            // Moves the window left or up so its right or bottom edge ends before the work area's
            // width or height.
            if (Left + Width >= screenwidth)
            {
                Left = (screenwidth - Width);
            }
            if (Top + Height >= screenheight)
            {
                Top = (screenheight - Height);
            }
        }

        private void ImageButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ImageButton_Click_1(object sender, RoutedEventArgs e)
        {
            // An empty selection closes the window without touching `leimage` or writing a file.
            if (!this.cropBox.SelectedRect.IsEmpty)
            {
                this._Tc.leimage.Image = CropPicture(this.cropBox.SelectedRect);
                this._Tc.leimage.Width = this.cropBox.SelectedRect.Width;
                this._Tc.leimage.Height = this.cropBox.SelectedRect.Height;
            }
            Close();
        }
        public BitmapSource CropPicture(Int32Rect region)
        {
            BitmapSource bmp = this.cropBox.pic.Source as BitmapSource;
            // Maps the selection from displayed units to source pixels. For example, X = 100 on an
            // 850-wide display of a 1920-pixel image gives 100*1920/850 = 225.
            region.X = (int)((double)(region.X * bmp.PixelWidth) / this.cropBox.pic.ActualWidth);
            region.Y = (int)((double)(region.Y * bmp.PixelHeight) / this.cropBox.pic.ActualHeight);
            region.Width = (int)((double)(region.Width * bmp.PixelWidth) / this.cropBox.pic.ActualWidth);
            region.Height = (int)((double)(region.Height * bmp.PixelHeight) / this.cropBox.pic.ActualHeight);
            // Trims the region so it ends at the bitmap edge, keeping the `CopyPixels` rectangle
            // inside the source.
            if (region.Width + region.X >= bmp.PixelWidth)
            {
                region.Width = bmp.PixelWidth - region.X;
            }
            if (region.Height + region.Y >= bmp.PixelHeight)
            {
                region.Height = bmp.PixelHeight - region.Y;
            }
            // Bytes per row, rounded up to whole bytes. For example, 32 bits per pixel and width
            // 100 give (3200+7)/8 = 400.
            int stride = (bmp.Format.BitsPerPixel * region.Width + 7) / 8;
            byte[] pixels = new byte[region.Height * stride];

            bmp.CopyPixels(region, pixels, stride, 0);

            //Create Bitmap from array
            bmp = BitmapSource.Create(region.Width, region.Height, 96d, 96d, bmp.Format, bmp.Palette, pixels, stride);

            // Each crop also writes the result to `_imagepath` before it is returned.
            SaveImage(bmp,this._imagepath);
            return bmp;
        }


        //保存为PNG格式图片
        public void SaveImage(BitmapSource bitmapS, string fileName)//第一个参数是PNG图像，第二个参数是保存路径
        {
            // Encodes one PNG frame; `File.Create` replaces any existing file at that path.
            PngBitmapEncoder PngBitmapEncoder = new PngBitmapEncoder();
            PngBitmapEncoder.Frames.Add(BitmapFrame.Create(bitmapS));
            using (Stream stream = File.Create(fileName))
            {
                PngBitmapEncoder.Save(stream);
                PngBitmapEncoder = null;
            }
        }
    }
}
