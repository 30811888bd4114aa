/*
 * Pen palette for the lock-screen note window: it picks the pen type, the size and one of ten
 * colours, and pushes each choice into the host MainWindow's view model (_vm) and onto that
 * window's pen button BtnPen and colour bar underLineColor. The host window is found only when
 * Loaded fires, so every handler except the slider's relies on Loaded having run first. The pen
 * and brush handlers set the type, the pressure handling and the size preview, and the slider sets
 * the size. Each colour handler repeats one fixed sequence with its own colour, marker ellipse and
 * index, and the index in _vm.Config is what MainWindow saves when it closes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using EldeVia.ViewModels;

namespace EldeVia.Views
{
    /// <summary>
    /// LockScreenPalette.xaml 的交互逻辑
    /// </summary>
    public partial class LockScreenPalette : UserControl
    {
        /// <summary>
        /// The host window, set in UserControl_Loaded and null until then; all pen state is written
        /// through its _vm and its controls.
        /// </summary>
        private MainWindow win;



        /// <summary>
        /// The two pen-type buttons start black, which matches the black handler's index 0, the
        /// default value of the view model's PenColorIndex.
        /// </summary>
        public LockScreenPalette()
        {
            InitializeComponent();
            radioButtonPen.Background = new SolidColorBrush(Colors.Black);
            radioButtonBrushpen.Background = new SolidColorBrush(Colors.Black);

        }
        /// <summary>
        /// Set to true by each of the ten colour handlers and never reset in this class.
        /// </summary>
        private bool colorSelected = false;

        /// <summary>
        /// Window.GetWindow only finds a window once the control sits in that window's tree, so the
        /// lookup happens on Loaded rather than in the constructor. The cast requires the host to
        /// be a MainWindow, and BtnPen starts black like the palette's own buttons.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            win = (MainWindow)Window.GetWindow(this);
            win.BtnPen.Background = new SolidColorBrush(Color.FromRgb(0, 0, 0));

        }
        /// <summary>
        /// Selects the hard pen: type 1 with pressure ignored, which the InkIgnorePress setter
        /// copies onto the canvas's DrawingAttributes. Unlike the brush handler it leaves
        /// FitToCurve and StylusTip as they are, so after the brush has been used they stay false
        /// and Ellipse. It also refreshes the size preview from the slider, the same way the slider
        /// handler does.
        /// </summary>
        private void CommentPen_Click(object sender, RoutedEventArgs e)
        {
            win._vm.PenType = 1;//书写笔
            win._vm.InkIgnorePress = true;
            win._vm.IgnorePressure = true;
            win.BtnPen.Style = Resources["RadioButtonStyle4"] as Style;
            // The preview dot is 6 units larger than the pen size so that small sizes stay
            // visible: a slider value of 4.7 truncates to 4, which gives a 10 by 10 dot and the
            // text 4.
            styluPointSize.Width = (int)penSize_Slider.Value + 6;
            styluPointSize.Height = (int)penSize_Slider.Value + 6;
            PenSizeNumber.Text = ((int)penSize_Slider.Value).ToString();

        }
        /// <summary>
        /// Forwards a stylus press to the click handler so the pen is selected on press; the
        /// arguments are passed on, but the click handler never reads them.
        /// </summary>
        private void radioButtonPen_StylusDown(object sender, StylusButtonEventArgs e)
        {
            CommentPen_Click(sender, e);
        }

        /// <summary>
        /// The same forwarding for a finger press.
        /// </summary>
        private void radioButtonPen_TouchDown(object sender, TouchEventArgs e)
        {
            CommentPen_Click(sender, e);
        }
        /// <summary>
        /// Selects the brush: type 2 with pressure honoured, so the stroke width follows stylus
        /// pressure, with a round tip and curve fitting off. These are the canvas's own
        /// DefaultDrawingAttributes, so the next stroke uses them.
        /// </summary>
        private void WritingBrushPen_Click(object sender, RoutedEventArgs e)
        {
            win._vm.InkDrawingAttributes.FitToCurve = false;
            win._vm.InkDrawingAttributes.StylusTip = StylusTip.Ellipse;
            win._vm.PenType = 2;
            win._vm.InkIgnorePress = false;
            win._vm.IgnorePressure = false;
            win.BtnPen.Style = Resources["RadioButtonStyle3"] as Style;
            styluPointSize.Width = (int)penSize_Slider.Value + 6;
            styluPointSize.Height = (int)penSize_Slider.Value + 6;
            PenSizeNumber.Text = ((int)penSize_Slider.Value).ToString();

        }

        /// <summary>
        /// A stylus press is forwarded to the brush handler, as for the pen.
        /// </summary>
        private void radioButtonBrushpen_StylusButtonDown(object sender, StylusButtonEventArgs e)
        {
            WritingBrushPen_Click(sender, e);
        }

        /// <summary>
        /// A finger press is forwarded the same way.
        /// </summary>
        private void radioButtonBrushpen_TouchDown(object sender, TouchEventArgs e)
        {
            WritingBrushPen_Click(sender, e);
        }




        private void penSize_Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // ValueChanged can already fire while InitializeComponent applies the slider's XAML
            // value, before Loaded has set win. This guard skips that call, so the view model
            // keeps its own starting size of 2 until the slider moves.
            if (win != null)
            {
                // The PenSize setter writes the truncated value to both the Width and the Height
                // of the drawing attributes, so a value of 7.9 gives a 7 by 7 stroke.
                win._vm.PenSize = (int)penSize_Slider.Value;
                styluPointSize.Width = (int)penSize_Slider.Value + 6;
                styluPointSize.Height = (int)penSize_Slider.Value + 6;
                PenSizeNumber.Text = ((int)penSize_Slider.Value).ToString();
            }

        }

        /// <summary>
        /// Each colour handler runs the same steps with its own colour, marker and index. It marks
        /// a colour as chosen and tints the preview dot, both pen-type buttons, BtnPen and the
        /// window's underline. It then shows only its own ellipse_N as the selection marker. Last
        /// it sets the view model's PenColor (whose setter writes the stroke colour), the canvas
        /// colour, and the index in both the view model and Config. The index runs from 0 to 9 in
        /// handler order, N-1 for ellipse_N.
        /// </summary>
        private void firstColorChange(object sender, RoutedEventArgs e)//黑色
        {
            colorSelected = true;
            styluPointSize.Fill = new SolidColorBrush(Colors.Black);
            radioButtonPen.Background = new SolidColorBrush(Colors.Black);
            radioButtonBrushpen.Background = new SolidColorBrush(Colors.Black);
            win.BtnPen.Background = new SolidColorBrush(Colors.Black);
            // All ten markers are set on every call, so exactly one stays visible whichever one
            // was shown before.
            ellipse_1.Visibility = Visibility.Visible;
            ellipse_2.Visibility = Visibility.Hidden;
            ellipse_3.Visibility = Visibility.Hidden;
            ellipse_4.Visibility = Visibility.Hidden;
            ellipse_5.Visibility = Visibility.Hidden;
            ellipse_6.Visibility = Visibility.Hidden;
            ellipse_7.Visibility = Visibility.Hidden;
            ellipse_8.Visibility = Visibility.Hidden;
            ellipse_9.Visibility = Visibility.Hidden;
            ellipse_10.Visibility = Visibility.Hidden;//清除之前的点击效果
            win.underLineColor.Fill = new SolidColorBrush(Colors.Black);

            win._vm.PenColor = new SolidColorBrush(Colors.Black);
            win._vm.PenColorIndex = 0;
            win._vm.InkCanvas.DefaultDrawingAttributes.Color = Colors.Black;
            // Stored in Config so that the choice outlives the window; MainWindow saves Config
            // when it closes.
            win._vm.Config.PenColorIndex = 0;
        }

        /// <summary>
        /// White, with ellipse_2 and index 1. Here the canvas colour is written before the index,
        /// unlike in the black handler; the order does not matter, because the PenColorIndex setter
        /// only raises a notification.
        /// </summary>
        private void secondColorChange(object sender, RoutedEventArgs e)//白色
        {
            colorSelected = true;
            styluPointSize.Fill = new SolidColorBrush(Colors.White);
            radioButtonPen.Background = new SolidColorBrush(Colors.White);
            radioButtonBrushpen.Background = new SolidColorBrush(Colors.White);
            win.BtnPen.Background = new SolidColorBrush(Colors.White);
            ellipse_1.Visibility = Visibility.Hidden;
            ellipse_2.Visibility = Visibility.Visible;
            ellipse_3.Visibility = Visibility.Hidden;
            ellipse_4.Visibility = Visibility.Hidden;
            ellipse_5.Visibility = Visibility.Hidden;
            ellipse_6.Visibility = Visibility.Hidden;
            ellipse_7.Visibility = Visibility.Hidden;
            ellipse_8.Visibility = Visibility.Hidden;
            ellipse_9.Visibility = Visibility.Hidden;
            ellipse_10.Visibility = Visibility.Hidden;//清除之前的点击效果
            win.underLineColor.Fill = new SolidColorBrush(Colors.White);
            win._vm.PenColor = new SolidColorBrush(Colors.White);

            win._vm.InkCanvas.DefaultDrawingAttributes.Color = Colors.White;
            win._vm.PenColorIndex = 1;
            win._vm.Config.PenColorIndex = 1;
        }

        /// <summary>
        /// Index 2 with ellipse_3. Its RGB value appears five times in the method, so changing the
        /// colour means editing every occurrence, and the same holds for the handlers that follow.
        /// </summary>
        private void thirdColorChange(object sender, RoutedEventArgs e)//151   灰色
        {
            colorSelected = true;
            styluPointSize.Fill = new SolidColorBrush(Color.FromRgb(151, 151, 151));
            radioButtonPen.Background = new SolidColorBrush(Color.FromRgb(151, 151, 151));
            radioButtonBrushpen.Background = new SolidColorBrush(Color.FromRgb(151, 151, 151));
            win.BtnPen.Background = new SolidColorBrush(Color.FromRgb(151, 151, 151));
            ellipse_1.Visibility = Visibility.Hidden;
            ellipse_2.Visibility = Visibility.Hidden;
            ellipse_3.Visibility = Visibility.Visible;
            ellipse_4.Visibility = Visibility.Hidden;
            ellipse_5.Visibility = Visibility.Hidden;
            ellipse_6.Visibility = Visibility.Hidden;
            ellipse_7.Visibility = Visibility.Hidden;
            ellipse_8.Visibility = Visibility.Hidden;
            ellipse_9.Visibility = Visibility.Hidden;
            ellipse_10.Visibility = Visibility.Hidden;//清除之前的点击效果
            win.underLineColor.Fill = new SolidColorBrush(Color.FromRgb(151, 151, 151));

            win._vm.PenColor = new SolidColorBrush(Color.FromRgb(151, 151, 151));

            win._vm.InkCanvas.DefaultDrawingAttributes.Color = Color.FromRgb(151, 151, 151);
            win._vm.PenColorIndex = 2;
            win._vm.Config.PenColorIndex = 2;
        }

        /// <summary>
        /// Index 3 with ellipse_4, with the same steps as the black handler.
        /// </summary>
        private void fourthColorChange(object sender, RoutedEventArgs e)//237 8 0  红色
        {
            colorSelected = true;
            styluPointSize.Fill = new SolidColorBrush(Color.FromRgb(237, 8, 0));
            radioButtonPen.Background = new SolidColorBrush(Color.FromRgb(237, 8, 0));
            radioButtonBrushpen.Background = new SolidColorBrush(Color.FromRgb(237, 8, 0));
            win.BtnPen.Background = new SolidColorBrush(Color.FromRgb(237, 8, 0));
            ellipse_1.Visibility = Visibility.Hidden;
            ellipse_2.Visibility = Visibility.Hidden;
            ellipse_3.Visibility = Visibility.Hidden;
            ellipse_4.Visibility = Visibility.Visible;
            ellipse_5.Visibility = Visibility.Hidden;
            ellipse_6.Visibility = Visibility.Hidden;
            ellipse_7.Visibility = Visibility.Hidden;
            ellipse_8.Visibility = Visibility.Hidden;
            ellipse_9.Visibility = Visibility.Hidden;
            ellipse_10.Visibility = Visibility.Hidden;//清除之前的点击效果
            win.underLineColor.Fill = new SolidColorBrush(Color.FromRgb(237, 8, 0));

            win._vm.PenColor = new SolidColorBrush(Color.FromRgb(237, 8, 0));
            win._vm.InkCanvas.DefaultDrawingAttributes.Color = Color.FromRgb(237, 8, 0);
            win._vm.PenColorIndex = 3;
            win._vm.Config.PenColorIndex = 3;
        }

        /// <summary>
        /// Index 4 with ellipse_5; the colour is written five times here too.
        /// </summary>
        private void fifthColorChange(object sender, RoutedEventArgs e)//橘色  255  175 31
        {
            colorSelected = true;

            styluPointSize.Fill = new SolidColorBrush(Color.FromRgb(255, 175, 31));
            radioButtonPen.Background = new SolidColorBrush(Color.FromRgb(255, 175, 31));
            radioButtonBrushpen.Background = new SolidColorBrush(Color.FromRgb(255, 175, 31));
            win.BtnPen.Background = new SolidColorBrush(Color.FromRgb(255, 175, 31));
            ellipse_1.Visibility = Visibility.Hidden;
            ellipse_2.Visibility = Visibility.Hidden;
            ellipse_3.Visibility = Visibility.Hidden;
            ellipse_4.Visibility = Visibility.Hidden;
            ellipse_5.Visibility = Visibility.Visible;
            ellipse_6.Visibility = Visibility.Hidden;
            ellipse_7.Visibility = Visibility.Hidden;
            ellipse_8.Visibility = Visibility.Hidden;
            ellipse_9.Visibility = Visibility.Hidden;
            ellipse_10.Visibility = Visibility.Hidden;//清除之前的点击效果
            win.underLineColor.Fill = new SolidColorBrush(Color.FromRgb(255, 175, 31));

            win._vm.PenColor = new SolidColorBrush(Color.FromRgb(255, 175, 31));
            win._vm.InkCanvas.DefaultDrawingAttributes.Color = Color.FromRgb(255, 175, 31);
            win._vm.PenColorIndex = 4;
            win._vm.Config.PenColorIndex = 4;
        }

        /// <summary>
        /// Index 5 with ellipse_6.
        /// </summary>
        private void sixthColorChange(object sender, RoutedEventArgs e)// 255 253 23 亮黄色
        {
            colorSelected = true;

            styluPointSize.Fill = new SolidColorBrush(Color.FromRgb(255, 253, 23));
            radioButtonPen.Background = new SolidColorBrush(Color.FromRgb(255, 253, 23));
            radioButtonBrushpen.Background = new SolidColorBrush(Color.FromRgb(255, 253, 23));
            win.BtnPen.Background = new SolidColorBrush(Color.FromRgb(255, 253, 23));
            ellipse_1.Visibility = Visibility.Hidden;
            ellipse_2.Visibility = Visibility.Hidden;
            ellipse_3.Visibility = Visibility.Hidden;
            ellipse_4.Visibility = Visibility.Hidden;
            ellipse_5.Visibility = Visibility.Hidden;
            ellipse_6.Visibility = Visibility.Visible;
            ellipse_7.Visibility = Visibility.Hidden;
            ellipse_8.Visibility = Visibility.Hidden;
            ellipse_9.Visibility = Visibility.Hidden;
            ellipse_10.Visibility = Visibility.Hidden;//清除之前的点击效果
            win.underLineColor.Fill = new SolidColorBrush(Color.FromRgb(255, 253, 23));

            win._vm.PenColor = new SolidColorBrush(Color.FromRgb(255, 253, 23));
            win._vm.InkCanvas.DefaultDrawingAttributes.Color = Color.FromRgb(255, 253, 23);
            win._vm.PenColorIndex = 5;
            win._vm.Config.PenColorIndex = 5;
        }

        /// <summary>
        /// Index 6 with ellipse_7.
        /// </summary>
        private void seventhColorChange(object sender, RoutedEventArgs e)//0 255 104 绿
        {
            colorSelected = true;
            styluPointSize.Fill = new SolidColorBrush(Color.FromRgb(0, 255, 104));
            radioButtonPen.Background = new SolidColorBrush(Color.FromRgb(0, 255, 104));
            radioButtonBrushpen.Background = new SolidColorBrush(Color.FromRgb(0, 255, 104));
            win.BtnPen.Background = new SolidColorBrush(Color.FromRgb(0, 255, 104));
            ellipse_1.Visibility = Visibility.Hidden;
            ellipse_2.Visibility = Visibility.Hidden;
            ellipse_3.Visibility = Visibility.Hidden;
            ellipse_4.Visibility = Visibility.Hidden;
            ellipse_5.Visibility = Visibility.Hidden;
            ellipse_6.Visibility = Visibility.Hidden;
            ellipse_7.Visibility = Visibility.Visible;
            ellipse_8.Visibility = Visibility.Hidden;
            ellipse_9.Visibility = Visibility.Hidden;
            ellipse_10.Visibility = Visibility.Hidden;//清除之前的点击效果
            win.underLineColor.Fill = new SolidColorBrush(Color.FromRgb(0, 255, 104));

            win._vm.PenColor = new SolidColorBrush(Color.FromRgb(0, 255, 104));
            win._vm.InkCanvas.DefaultDrawingAttributes.Color = Color.FromRgb(0, 255, 104);
            win._vm.PenColorIndex = 6;
            win._vm.Config.PenColorIndex = 6;
        }

        /// <summary>
        /// Index 7 with ellipse_8.
        /// </summary>
        private void eighthColorChange(object sender, RoutedEventArgs e)// 67 64 254 蓝色
        {
            colorSelected = true;

            styluPointSize.Fill = new SolidColorBrush(Color.FromRgb(67, 64, 254));
            radioButtonPen.Background = new SolidColorBrush(Color.FromRgb(67, 64, 254));
            radioButtonBrushpen.Background = new SolidColorBrush(Color.FromRgb(67, 64, 254));
            win.BtnPen.Background = new SolidColorBrush(Color.FromRgb(67, 64, 254));
            ellipse_1.Visibility = Visibility.Hidden;
            ellipse_2.Visibility = Visibility.Hidden;
            ellipse_3.Visibility = Visibility.Hidden;
            ellipse_4.Visibility = Visibility.Hidden;
            ellipse_5.Visibility = Visibility.Hidden;
            ellipse_6.Visibility = Visibility.Hidden;
            ellipse_7.Visibility = Visibility.Hidden;
            ellipse_8.Visibility = Visibility.Visible;
            ellipse_9.Visibility = Visibility.Hidden;
            ellipse_10.Visibility = Visibility.Hidden;//清除之前的点击效果
            win.underLineColor.Fill = new SolidColorBrush(Color.FromRgb(67, 64, 254));

            win._vm.PenColor = new SolidColorBrush(Color.FromRgb(67, 64, 254));
            win._vm.InkCanvas.DefaultDrawingAttributes.Color = Color.FromRgb(67, 64, 254);
            win._vm.PenColorIndex = 7;
            win._vm.Config.PenColorIndex = 7;
        }

        /// <summary>
        /// Index 8 with ellipse_9.
        /// </summary>
        private void ninthColorChange(object sender, RoutedEventArgs e)//91 185 255 浅蓝色
        {
            colorSelected = true;

            styluPointSize.Fill = new SolidColorBrush(Color.FromRgb(91, 185, 255));
            radioButtonPen.Background = new SolidColorBrush(Color.FromRgb(91, 185, 255));
            radioButtonBrushpen.Background = new SolidColorBrush(Color.FromRgb(91, 185, 255));
            win.BtnPen.Background = new SolidColorBrush(Color.FromRgb(91, 185, 255));
            ellipse_1.Visibility = Visibility.Hidden;
            ellipse_2.Visibility = Visibility.Hidden;
            ellipse_3.Visibility = Visibility.Hidden;
            ellipse_4.Visibility = Visibility.Hidden;
            ellipse_5.Visibility = Visibility.Hidden;
            ellipse_6.Visibility = Visibility.Hidden;
            ellipse_7.Visibility = Visibility.Hidden;
            ellipse_8.Visibility = Visibility.Hidden;
            ellipse_9.Visibility = Visibility.Visible;
            ellipse_10.Visibility = Visibility.Hidden;//清除之前的点击效果
            win.underLineColor.Fill = new SolidColorBrush(Color.FromRgb(91, 185, 255));

            win._vm.PenColor = new SolidColorBrush(Color.FromRgb(91, 185, 255));
            win._vm.InkCanvas.DefaultDrawingAttributes.Color = Color.FromRgb(91, 185, 255);
            win._vm.PenColorIndex = 8;
            win._vm.Config.PenColorIndex = 8;
        }

        /// <summary>
        /// Index 9, the last one: here ellipse_10 is the marker that is shown.
        /// </summary>
        private void tenthColorChange(object sender, RoutedEventArgs e)//175 2 255 紫色
        {
            colorSelected = true;

            styluPointSize.Fill = new SolidColorBrush(Color.FromRgb(175, 2, 255));
            radioButtonPen.Background = new SolidColorBrush(Color.FromRgb(175, 2, 255));
            radioButtonBrushpen.Background = new SolidColorBrush(Color.FromRgb(175, 2, 255));
            win.BtnPen.Background = new SolidColorBrush(Color.FromRgb(175, 2, 255));
            ellipse_1.Visibility = Visibility.Hidden;
            ellipse_2.Visibility = Visibility.Hidden;
            ellipse_3.Visibility = Visibility.Hidden;
            ellipse_4.Visibility = Visibility.Hidden;
            ellipse_5.Visibility = Visibility.Hidden;
            ellipse_6.Visibility = Visibility.Hidden;
            ellipse_7.Visibility = Visibility.Hidden;
            ellipse_8.Visibility = Visibility.Hidden;
            ellipse_9.Visibility = Visibility.Hidden;
            ellipse_10.Visibility = Visibility.Visible;//清除之前的点击效果
            win.underLineColor.Fill = new SolidColorBrush(Color.FromRgb(175, 2, 255));

            win._vm.PenColor = new SolidColorBrush(Color.FromRgb(175, 2, 255));
            win._vm.InkCanvas.DefaultDrawingAttributes.Color = Color.FromRgb(175, 2, 255);
            win._vm.PenColorIndex = 9;
            win._vm.Config.PenColorIndex = 9;
        }
    }
}
