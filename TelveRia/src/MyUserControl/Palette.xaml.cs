/*
 * Lets the user pick a pen type (plain pen or pressure-sensitive brush pen), a pen size from a
 * slider, and one of ten fixed ink colours, and pushes each choice into the hosting NotePageWin:
 * its view model `_vm`, its pen button `BtnPen` and its `underLineColor` shape.
 * `UserControl_Loaded` finds the host window and stores it in `win`. Every handler except the
 * slider's uses `win` without a check, so they only work once the control is loaded inside a
 * NotePageWin. Touch and stylus handlers forward to the two click handlers, so every input path
 * for a pen type runs the same code. Each colour handler updates the same set of targets in the
 * same order and shows exactly one of ten selection ellipses.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Ink;
using TelveRia.NotePage;
using MediaColor = System.Windows.Media.Color;
using System.Windows.Resources;
using System.Windows.Interop;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Threading;
using System.Xml.Serialization;
namespace TelveRia.MyUserControl
{
    /// <summary>
    /// Interaction logic for Palette.xaml
    /// </summary>
    public partial class Palette : UserControl
    {
        #region 属性配置
       DrawingAttributes drawingAttributes = new DrawingAttributes();
        bool IsMouseDown;
       /// <summary>
       /// Host window, assigned in UserControl_Loaded and null until then; the pen and colour
       /// handlers reach the view model, BtnPen and underLineColor through it.
       /// </summary>
       NotePageWin win;
       public static MediaColor staticPenColor;
       System.Windows.Media.Color selectedColor = Colors.Transparent;
        System.Windows.Media.Color firstColor = Colors.Transparent;
        System.Windows.Media.Color secondColor = Colors.Transparent;
        #endregion
        #region 属性
        /// <summary>
        /// Public to read but set only from inside this class; the setter writes the backing field
        /// only when the new value differs from the stored one.
        /// </summary>
        public MediaColor SecondColor
        {
            get { return secondColor; }
            private set
            {
                if (secondColor != value)
                {
                    secondColor = value;
                }
            }
        }
        #endregion
        private int bitmapWidth,bitmapHight;

        private System.Drawing.Color scrColor;
        private int vertPixel, horiPixel;
        /// <summary>
        /// Starts false and is set to true by each of the ten colour handlers below.
        /// </summary>
        bool colorSelected = false;
        #region 配置函数
        /// <summary>
        /// InitializeComponent must run first, because it creates the named XAML elements such as
        /// radioButtonPen. Afterwards both pen-type buttons are painted with initialColor so they
        /// preview the starting ink. The size preview and the host button are not touched here; the
        /// host button is set later in UserControl_Loaded.
        /// </summary>
        public Palette(System.Windows.Media.Color initialColor)
        {
            InitializeComponent();        
            this.radioButtonPen.Background = new SolidColorBrush(initialColor);
            this.radioButtonBrushpen.Background = new SolidColorBrush(initialColor);
        }
        /// <summary>
        /// Chains to the main constructor with Black, the same colour that UserControl_Loaded puts
        /// on the host's BtnPen and that firstColorChange selects.
        /// </summary>
        public Palette()
            : this(System.Windows.Media.Colors.Black)
        {
        }
        #endregion
        #region 画板操作
        /// <summary>
        /// Switches to the plain pen. It copies the slider size into the view model and turns
        /// pressure off on the page's ktink default drawing attributes, so stroke width stays
        /// fixed. It sets PenType to 1, restyles the host's pen button, and refreshes the size
        /// preview and label. For example, a slider value of 3.7 gives PenSize 3, a 9×9 preview
        /// circle and the label "3".
        /// </summary>
        private void CommentPen_Click(object sender, RoutedEventArgs e)
        {
            // The cast to int truncates toward zero, so any fractional slider value is dropped
            // before it reaches the view model.
            win._vm.PenSize = (int)penSize_Slider.Value;
            #region 取消压感
            // With IgnorePressure true, strokes drawn with these attributes keep one width
            // whatever pressure the stylus reports.
            win._vm.BookPage.ktink.DefaultDrawingAttributes.IgnorePressure = true;
            win._vm.PenType = 1;
            #endregion
            // The style is looked up in this control's own resources, not the host window's, and
            // then applied to the host's button.
            win.BtnPen.Style = this.Resources["RadioButtonStyle4"] as System.Windows.Style;
            // The preview circle is 6 units larger than the pen size; at a slider value of 0 it is
            // still a 6×6 circle.
            styluPointSize.Width = (int)penSize_Slider.Value + 6;
            styluPointSize.Height = (int)penSize_Slider.Value + 6;
            PenSizeNumber.Text = ((int)penSize_Slider.Value).ToString();
        }

        /// <summary>
        /// Brush-pen version of CommentPen_Click, with the same size, preview and label updates. It
        /// differs only in turning pressure sensitivity back on, setting PenType to 2 and using
        /// RadioButtonStyle3 for the host button.
        /// </summary>
        private void WritingBrushPen_Click(object sender, RoutedEventArgs e)
        {
            win._vm.PenSize = (int)penSize_Slider.Value;
            #region 加上压感
            // With IgnorePressure false, stylus pressure changes the width along each stroke,
            // which is what separates this pen from the plain one.
            win._vm.BookPage.ktink.DefaultDrawingAttributes.IgnorePressure = false;
            win._vm.PenType = 2;
            #endregion
            win.BtnPen.Style = this.Resources["RadioButtonStyle3"] as System.Windows.Style;
            styluPointSize.Width = (int)penSize_Slider.Value + 6;
            styluPointSize.Height = (int)penSize_Slider.Value + 6;
            PenSizeNumber.Text = ((int)penSize_Slider.Value).ToString();
           
        }
      
       
       #endregion

        /// <summary>
        /// Window.GetWindow walks up to the window that contains this control, and the cast expects
        /// it to be a NotePageWin. WPF can raise Loaded again when the control is re-added to a
        /// visual tree. Each time, this resets win and paints the host's pen button black, to match
        /// the default Black colour.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
           win = (NotePageWin)Window.GetWindow(this);
            win.BtnPen.Background = new SolidColorBrush(Colors.Black);
        }
        /// <summary>
        /// ValueChanged can be raised before Loaded has assigned win; the null check skips those
        /// early changes. Only size, preview and label are updated here, so moving the slider keeps
        /// the current pen type and pressure setting.
        /// </summary>
        private void penSize_Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (win != null)
            {
                win._vm.PenSize = (int)penSize_Slider.Value;
                styluPointSize.Width = (int)penSize_Slider.Value + 6;
                styluPointSize.Height = (int)penSize_Slider.Value + 6;
                PenSizeNumber.Text = ((int)penSize_Slider.Value).ToString();
            }  
        }

        #region 画笔颜色
        /// <summary>
        /// Selects black as the ink colour. All ten colour handlers follow one pattern: set
        /// colorSelected, fill the size preview, paint both pen-type buttons and the host's BtnPen,
        /// and show only the matching selection ellipse. They then fill the host's underLineColor
        /// and finally write PenColor to the view model. Each target gets its own new
        /// SolidColorBrush. Adding another colour means adding a Hidden line for its ellipse to
        /// every existing handler.
        /// </summary>
        private void firstColorChange(object sender, RoutedEventArgs e)
        {
            colorSelected = true;
            styluPointSize.Fill = new SolidColorBrush(System.Windows.Media.Colors.Black);
            this.radioButtonPen.Background = new SolidColorBrush(System.Windows.Media.Colors.Black);
            this.radioButtonBrushpen.Background = new SolidColorBrush(System.Windows.Media.Colors.Black);
            win.BtnPen.Background = new SolidColorBrush(System.Windows.Media.Colors.Black);
            // ellipse_1 belongs to this first colour; the other nine marks are hidden, so exactly
            // one mark is visible at any time after a colour is picked.
            this.ellipse_1.Visibility = System.Windows.Visibility.Visible;
            this.ellipse_2.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_3.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_4.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_5.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_6.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_7.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_8.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_9.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_10.Visibility = System.Windows.Visibility.Hidden;
            win.underLineColor.Fill = new SolidColorBrush(System.Windows.Media.Colors.Black);
            // The view model gets the Color value itself, not a brush; only this line changes the
            // colour of the ink that is drawn.
            win._vm.PenColor = System.Windows.Media.Colors.Black;
        }
        /// <summary>
        /// Selects white (255,255,255) using the same sequence as firstColorChange, marking the
        /// choice with ellipse_2.
        /// </summary>
        private void secondColorChange(object sender, RoutedEventArgs e)
        {
            colorSelected = true;
            styluPointSize.Fill = new SolidColorBrush(System.Windows.Media.Colors.White);
            this.radioButtonPen.Background = new SolidColorBrush(System.Windows.Media.Colors.White);
            this.radioButtonBrushpen.Background = new SolidColorBrush(System.Windows.Media.Colors.White);
            win.BtnPen.Background = new SolidColorBrush(System.Windows.Media.Colors.White);
            this.ellipse_1.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_2.Visibility = System.Windows.Visibility.Visible;
            this.ellipse_3.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_4.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_5.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_6.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_7.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_8.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_9.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_10.Visibility = System.Windows.Visibility.Hidden;
            win.underLineColor.Fill = new SolidColorBrush(System.Windows.Media.Colors.White);
            win._vm.PenColor = System.Windows.Media.Colors.White;
        }
        /// <summary>
        /// Selects RGB 151,151,151 for every target, marked by ellipse_3.
        /// </summary>
        private void thirdColorChange(object sender, RoutedEventArgs e)
        {
            colorSelected = true;
            // The same RGB triple is repeated in six places in this handler; changing the colour
            // means editing all of them, or the preview and the ink will disagree.
            styluPointSize.Fill = new SolidColorBrush(System.Windows.Media.Color.FromRgb(151, 151, 151));
            this.radioButtonPen.Background =  new SolidColorBrush(System.Windows.Media.Color.FromRgb(151, 151, 151));
            this.radioButtonBrushpen.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(151, 151, 151));
            win.BtnPen.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(151, 151, 151));
            this.ellipse_1.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_2.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_3.Visibility = System.Windows.Visibility.Visible;
            this.ellipse_4.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_5.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_6.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_7.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_8.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_9.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_10.Visibility = System.Windows.Visibility.Hidden;
            win.underLineColor.Fill = new SolidColorBrush(System.Windows.Media.Color.FromRgb(151, 151, 151));
            win._vm.PenColor = System.Windows.Media.Color.FromRgb(151, 151, 151);
        }
        /// <summary>
        /// Selects RGB 237,8,0, marked by ellipse_4, using the shared colour-handler sequence.
        /// </summary>
        private void fourthColorChange(object sender, RoutedEventArgs e)
        {
            colorSelected = true;
            styluPointSize.Fill = new SolidColorBrush(System.Windows.Media.Color.FromRgb(237, 8, 0));
            this.radioButtonPen.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(237, 8, 0));
            this.radioButtonBrushpen.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(237, 8, 0));
            win.BtnPen.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(237, 8, 0));
            this.ellipse_1.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_2.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_3.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_4.Visibility = System.Windows.Visibility.Visible;
            this.ellipse_5.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_6.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_7.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_8.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_9.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_10.Visibility = System.Windows.Visibility.Hidden;
            win.underLineColor.Fill = new SolidColorBrush(System.Windows.Media.Color.FromRgb(237, 8, 0));
            win._vm.PenColor = System.Windows.Media.Color.FromRgb(237, 8, 0);
        }
        /// <summary>
        /// Selects RGB 255,175,31, marked by ellipse_5, using the shared colour-handler sequence.
        /// </summary>
        private void fifthColorChange(object sender, RoutedEventArgs e)
        {
            colorSelected = true;
            styluPointSize.Fill = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 175, 31));
            this.radioButtonPen.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 175, 31));
            this.radioButtonBrushpen.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 175, 31));
            win.BtnPen.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 175, 31));
            this.ellipse_1.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_2.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_3.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_4.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_5.Visibility = System.Windows.Visibility.Visible;
            this.ellipse_6.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_7.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_8.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_9.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_10.Visibility = System.Windows.Visibility.Hidden;
            win.underLineColor.Fill = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 175, 31));
            win._vm.PenColor = System.Windows.Media.Color.FromRgb(255, 175, 31);
        }
        /// <summary>
        /// Selects RGB 255,253,23, marked by ellipse_6, using the shared colour-handler sequence.
        /// </summary>
        private void sixthColorChange(object sender, RoutedEventArgs e)
        {
            colorSelected = true;
            styluPointSize.Fill = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 253, 23));
            this.radioButtonPen.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 253, 23));
            this.radioButtonBrushpen.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 253, 23));
            win.BtnPen.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 253, 23));
            this.ellipse_1.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_2.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_3.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_4.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_5.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_6.Visibility = System.Windows.Visibility.Visible;
            this.ellipse_7.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_8.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_9.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_10.Visibility = System.Windows.Visibility.Hidden;
            win.underLineColor.Fill = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 253, 23));
            win._vm.PenColor = System.Windows.Media.Color.FromRgb(255, 253, 23);
        }
        /// <summary>
        /// Selects RGB 0,255,104, marked by ellipse_7, using the shared colour-handler sequence.
        /// </summary>
        private void seventhColorChange(object sender, RoutedEventArgs e)
        {
            colorSelected = true;
            styluPointSize.Fill = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 255, 104));
            this.radioButtonPen.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 255, 104));
            this.radioButtonBrushpen.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 255, 104));
            win.BtnPen.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 255, 104));
            this.ellipse_1.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_2.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_3.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_4.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_5.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_6.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_7.Visibility = System.Windows.Visibility.Visible;
            this.ellipse_8.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_9.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_10.Visibility = System.Windows.Visibility.Hidden;
            win.underLineColor.Fill = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 255, 104));
            win._vm.PenColor = System.Windows.Media.Color.FromRgb(0, 255, 104);
        }
        /// <summary>
        /// Selects RGB 67,64,254, marked by ellipse_8, using the shared colour-handler sequence.
        /// </summary>
        private void eighthColorChange(object sender, RoutedEventArgs e)
        {
            colorSelected = true;
            styluPointSize.Fill = new SolidColorBrush(System.Windows.Media.Color.FromRgb(67, 64, 254));
            this.radioButtonPen.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(67, 64, 254));
            this.radioButtonBrushpen.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(67, 64, 254));
            win.BtnPen.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(67, 64, 254));
            this.ellipse_1.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_2.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_3.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_4.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_5.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_6.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_7.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_8.Visibility = System.Windows.Visibility.Visible;
            this.ellipse_9.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_10.Visibility = System.Windows.Visibility.Hidden;
            win.underLineColor.Fill = new SolidColorBrush(System.Windows.Media.Color.FromRgb(67, 64, 254));
            win._vm.PenColor = System.Windows.Media.Color.FromRgb(67, 64, 254);
        }
        /// <summary>
        /// Selects RGB 91,185,255, marked by ellipse_9, using the shared colour-handler sequence.
        /// </summary>
        private void ninthColorChange(object sender, RoutedEventArgs e)
        {
            colorSelected = true;
            styluPointSize.Fill = new SolidColorBrush(System.Windows.Media.Color.FromRgb(91, 185, 255));
            this.radioButtonPen.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(91, 185, 255));
            this.radioButtonBrushpen.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(91, 185, 255));
            win.BtnPen.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(91, 185, 255));
            this.ellipse_1.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_2.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_3.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_4.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_5.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_6.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_7.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_8.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_9.Visibility = System.Windows.Visibility.Visible;
            this.ellipse_10.Visibility = System.Windows.Visibility.Hidden;
            win.underLineColor.Fill = new SolidColorBrush(System.Windows.Media.Color.FromRgb(91, 185, 255));
            win._vm.PenColor = System.Windows.Media.Color.FromRgb(91, 185, 255);
        }
        /// <summary>
        /// Selects RGB 175,2,255, marked by ellipse_10, using the shared colour-handler sequence.
        /// </summary>
        private void tenthColorChange(object sender, RoutedEventArgs e)
        {
            colorSelected = true;
            styluPointSize.Fill = new SolidColorBrush(System.Windows.Media.Color.FromRgb(175, 2, 255));
            this.radioButtonPen.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(175, 2, 255));
            this.radioButtonBrushpen.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(175, 2, 255));
            win.BtnPen.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(175, 2, 255));
            this.ellipse_1.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_2.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_3.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_4.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_5.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_6.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_7.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_8.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_9.Visibility = System.Windows.Visibility.Hidden;
            this.ellipse_10.Visibility = System.Windows.Visibility.Visible;
            win.underLineColor.Fill = new SolidColorBrush(System.Windows.Media.Color.FromRgb(175, 2, 255));
            win._vm.PenColor = System.Windows.Media.Color.FromRgb(175, 2, 255);
        }
        #endregion
        #region 颜色改变事件响应
        /// <summary>
        /// Touch on the plain-pen button runs the same code as a click. The forwarding works
        /// because CommentPen_Click reads neither sender nor e, so TouchEventArgs can be passed
        /// where RoutedEventArgs is expected.
        /// </summary>
        private void radioButtonPen_TouchDown(object sender, TouchEventArgs e)
        {
            CommentPen_Click(sender, e);
        }
        /// <summary>
        /// A stylus button press on the brush-pen button selects the brush pen through
        /// WritingBrushPen_Click, with pressure sensitivity and PenType 2.
        /// </summary>
        private void radioButtonBrushpen_StylusButtonDown(object sender, StylusButtonEventArgs e)
        {
            WritingBrushPen_Click(sender, e);
        }
        /// <summary>
        /// Touch on the brush-pen button follows the same path as the stylus and click cases.
        /// </summary>
        private void radioButtonBrushpen_TouchDown(object sender, TouchEventArgs e)
        {
            WritingBrushPen_Click(sender, e);
        }
        /// <summary>
        /// Takes StylusButtonEventArgs, so its handler type is that of a stylus-button event. It
        /// forwards to CommentPen_Click, selecting the plain pen with pressure ignored.
        /// </summary>
        private void radioButtonPen_StylusDown(object sender, StylusButtonEventArgs e)
        {
            CommentPen_Click(sender, e);
        }

        #endregion


    }


}
