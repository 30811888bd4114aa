/*
 * Shows a bitmap, optionally cut down to CropRect, as ShowImage, and supports interactive cropping
 * while the control sits directly in a Canvas. ClipCommand sets IsNormal to false. The property
 * callback then adds two things to the parent canvas: a transparent backdrop, and a CropImage of
 * the whole bitmap placed so its middle window lies exactly over this control, with a
 * ResizeAdorner for dragging the edges. A press on the backdrop runs OnClipCompleted, which turns
 * the CropImage margins back into a pixel CropRect, rebuilds ShowImage and moves and resizes the
 * control. It then sets IsNormal to true, which removes the overlay. Rotation is kept as a
 * RotateTransform in RenderTransform and is copied onto the overlay so both turn about the same
 * canvas point.
 */
using KTCore.MVVM;
using LeNoteCtrls.Adorners;
using LeNoteCtrls.PopupWindows;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace LeNoteCtrls
{
    public class DesignControl : Control
    {
        /// <summary>
        /// Resize adorner on the crop overlay; it is created only once the overlay has loaded and
        /// is null in normal mode.
        /// </summary>
        private Adorner _adorner;
        /// <summary>
        /// Guards against Loaded being raised again when the control re-enters the tree, so
        /// ShowImage is built from CropRect only the first time.
        /// </summary>
        private bool _loaded;
        /// <summary>
        /// Full-image crop overlay placed on the parent canvas in clip mode.
        /// </summary>
        private CropImage _image;
        /// <summary>
        /// Transparent backdrop covering the canvas in clip mode; a mouse or touch press on it ends
        /// cropping.
        /// </summary>
        private Border _backdrop;
        /// <summary>
        /// Angle kept until the template supplies _rotate; OnApplyTemplate applies it.
        /// </summary>
        private double _rotateAngle;
        private RotateTransform _rotate;
        private System.Windows.Controls.Image _imagePart;

        #region DependencyProperty

        //选中时IsSelected为true
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(DesignControl), new PropertyMetadata(false));


        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        //原始图片
        public static readonly DependencyProperty ImageProperty = DependencyProperty.Register("Image", typeof(System.Windows.Media.Imaging.BitmapSource), typeof(DesignControl), new PropertyMetadata(null));

        public System.Windows.Media.Imaging.BitmapSource Image
        {
            get { return (System.Windows.Media.Imaging.BitmapSource)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }

        //原始图片裁减的矩形范围
        public static readonly DependencyProperty CropRectProperty = DependencyProperty.Register("CropRect", typeof(Rect?), typeof(DesignControl), new PropertyMetadata(null));

        /// <summary>
        /// Measured in source-image pixels; null means the whole bitmap is shown.
        /// </summary>
        public Rect? CropRect
        {
            get { return (Rect?)GetValue(CropRectProperty); }
            set { SetValue(CropRectProperty, value); }
        }

        /// <summary>
        /// 设置图像裁减信息
        /// </summary>
        /// <param name="angle">裁减的角度</param>
        public void SetImageCropRotate(double angle)
        {
            // Stored as well as applied, so a call made before the template exists is not lost.
            _rotateAngle = angle;
            if (_rotate != null)
            {
                _rotate.Angle = angle;
            }
        }

        /// <summary>
        /// 角度旋转属性
        /// </summary>
        public double RotateAngle
        {
            get
            {
                // Reports 0 when RenderTransform is not a RotateTransform.
                var rotateTransform = RenderTransform as RotateTransform;
                if (rotateTransform != null)
                {
                    return rotateTransform.Angle;
                }
                return 0;
            }
            set
            {
                var rotateTransform = RenderTransform as RotateTransform;
                if (rotateTransform == null)
                {
                    // The first assignment creates the transform centred on the control, for
                    // example at (100,50) for a 200x100 control. Before layout ActualWidth is 0,
                    // so Width and Height are used. Later assignments change only Angle and keep
                    // that centre; OnClipCompleted re-centres it.
                    if (ActualWidth != 0)
                    {
                        RenderTransform = new RotateTransform(value, ActualWidth / 2, ActualHeight / 2);
                        return;
                    }
                    RenderTransform = new RotateTransform(value, Width / 2, Height / 2);
                    return;
                }
                rotateTransform.Angle = value;
            }
        }

        //最终显示在中心控件里面的图片
        public static readonly DependencyProperty ShowImageProperty = DependencyProperty.Register("ShowImage", typeof(CroppedBitmap), typeof(DesignControl), new PropertyMetadata(null));

        public CroppedBitmap ShowImage
        {
            get { return (CroppedBitmap)GetValue(ShowImageProperty); }
            set { SetValue(ShowImageProperty, value); }
        }

        //是否是常态，指的是显示的模式，常态的形式是中心控件显示，当剪辑时为剪辑模式，此时为非常态
        public static readonly DependencyProperty IsNormalProperty =
            DependencyProperty.Register("IsNormal", typeof(bool), typeof(DesignControl), new PropertyMetadata(true, OnIsNormalPropertyChangedCallback));

        public bool IsNormal
        {
            get { return (bool)GetValue(IsNormalProperty); }
            set { SetValue(IsNormalProperty, value); }
        }

        /// <summary>
        /// The cast assumes the owner is a DesignControl, which holds because the property is
        /// registered on this type.
        /// </summary>
        private static void OnIsNormalPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            (dependencyObject as DesignControl).OnIsNormalChanged();
        }

        #endregion

        public System.Windows.Input.ICommand CloseCommand { get; private set; }
        public System.Windows.Input.ICommand ClipCommand { get; private set; }

        public DesignControl()
        {
            CloseCommand = new DelegateCommand(OnClose);
            ClipCommand = new DelegateCommand(OnClip);
            Loaded += DesignControl_Loaded;
        }

        private void DesignControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (_loaded == true)
                return;
            _loaded = true;

            CreateShowImage();
        }

        private void CreateShowImage()
        {
            if (Image != null)
            {
                if (CropRect == null)
                {
                    // With no crop, the whole bitmap is wrapped.
                    ShowImage = new CroppedBitmap(Image, new Int32Rect(0, 0, Image.PixelWidth, Image.PixelHeight));
                }
                else
                {
                    // The rectangle is clamped into the bitmap and written back. For example, a
                    // 400x300 image with CropRect (350,-10,100,50) becomes (350,0,50,50). The
                    // Int32Rect casts drop any fractional part.
                    double x = Math.Max(0, CropRect.Value.X);
                    double y = Math.Max(0, CropRect.Value.Y);
                    double w = Math.Max(0, CropRect.Value.Width);
                    double h = Math.Max(0, CropRect.Value.Height);

                    w = Math.Min(w, Image.PixelWidth - x);
                    h = Math.Min(h, Image.PixelHeight - y);

                    CropRect = new Rect(x, y, w, h);
                    ShowImage = new CroppedBitmap(Image, new Int32Rect((int)x, (int)y, (int)w, (int)h));
                }
            }
        }

        protected virtual void OnIsNormalChanged()
        {
            if (IsNormal)
            {
                // Normal mode: the overlay and backdrop are removed from the canvas, and the
                // adorner is hidden, removed from its layer and released.
                if (_image != null)
                {
                    _image.Visibility = Visibility.Hidden;
                    var canvas = Parent as Canvas;
                    if (canvas != null)
                    {
                        canvas.Children.Remove(_image);
                    }
                    _image = null;
                }
                if (_backdrop != null)
                {
                    var canvas = Parent as Canvas;
                    if (canvas != null)
                    {
                        canvas.Children.Remove(_backdrop);
                    }
                    _backdrop = null;
                }
                if (_adorner != null)
                {
                    _adorner.Visibility = Visibility.Hidden;
                    var layer = AdornerLayer.GetAdornerLayer(this);
                    if (layer != null)
                    {
                        layer.Remove(_adorner);
                    }
                }
                _adorner = null;
                IsSelected = false;
            }
            else
            {
                // Clip mode. Everything is built only while no adorner exists, and the adorner is
                // assigned asynchronously in the overlay's Loaded handler.
                IsSelected = false;
                if (_adorner == null)
                {
                    var canvas = Parent as Canvas;
                    if (canvas == null)
                    {
                        // Without a Canvas parent no overlay can be placed, so clip mode shows
                        // nothing.
                        return;
                    }
                    if (_backdrop == null)
                    {
                        // Sized to the canvas at this moment. It is added before the overlay, so
                        // with equal ZIndex the overlay is drawn above it and gets presses first.
                        _backdrop = new Border
                        {
                            Background = Brushes.Transparent,
                            IsHitTestVisible = true,
                            Width = canvas.ActualWidth,
                            Height = canvas.ActualHeight
                        };
                        _backdrop.MouseLeftButtonDown += (sender, args) => { 
                            OnClipCompleted();
                        };
                        _backdrop.TouchDown += (sender, args) => { 
                            OnClipCompleted();
                        };
                        canvas.Children.Add(_backdrop);
                    }
                    if (_image == null)
                    {
                        // The overlay inherits this control's minimum size, so the crop window can
                        // never be dragged smaller than the control allows.
                        _image = new CropImage();
                        _image.MinWidth = MinWidth;
                        _image.MinHeight = MinHeight;
                        _image.DataContext = _image;
                        canvas.Children.Add(_image);
                    }
                    _image.Loaded += (sender, args) =>
                    {
                        if (CropRect != null && Image != null)
                        {
                            // Sets the margins around the crop window at the control's display
                            // scale, ActualHeight/CropRect.Height per pixel. For example, with a
                            // 600x400 image, CropRect (100,50,200,100) and a 400x200 control the
                            // scale is 2. That gives Row1 100, Col1 200, Row3 (400-150)*2=500 and
                            // Col3 (600-300)*2=600.
                            _image.Row1.Height = new GridLength(CropRect.Value.Top * ActualHeight / CropRect.Value.Height);
                            _image.Col1.Width = new GridLength(CropRect.Value.Left * ActualWidth / CropRect.Value.Width);
                            _image.Row3.Height = new GridLength((Image.PixelHeight - CropRect.Value.Bottom) * ActualHeight / CropRect.Value.Height);
                            _image.Col3.Width = new GridLength((Image.PixelWidth - CropRect.Value.Right) * ActualWidth / CropRect.Value.Width);
                        }
                        // The adorner needs the loaded overlay's CropWindow, so it is created here;
                        // the layer is looked up from this control.
                        var layer = AdornerLayer.GetAdornerLayer(this);
                        if (layer != null)
                        {
                            _adorner = new ResizeAdorner(_image, _image.CropWindow);
                            layer.Add(_adorner);
                        }
                    };
                    //创建需要显示的图像
                    if (Image != null)
                        _image.ImageSource = Image;
                }
                // Without crop data the overlay matches the control's bounds and shares its
                // RenderTransform instance.
                if (CropRect == null || Image == null)
                {
                    _image.Width = ActualWidth;
                    _image.Height = ActualHeight;
                    Canvas.SetLeft(_image, Canvas.GetLeft(this));
                    Canvas.SetTop(_image, Canvas.GetTop(this));
                    _image.RenderTransform = RenderTransform;
                }
                else
                {
                    // The overlay is the whole bitmap at the same display scale, shifted up and
                    // left by the scaled margins so its crop window sits over the control. In the
                    // example above it is 1200x800, moved 200 left and 100 up.
                    _image.Width = (ActualWidth / CropRect.Value.Width) * Image.PixelWidth;
                    _image.Height = (ActualHeight / CropRect.Value.Height) * Image.PixelHeight;
                    var left = Canvas.GetLeft(this);
                    var top = Canvas.GetTop(this);
                    var overlayTop = top - CropRect.Value.Top * ActualHeight / CropRect.Value.Height;
                    var overlayLeft = left - CropRect.Value.Left * ActualWidth / CropRect.Value.Width;
                    Canvas.SetLeft(_image, overlayLeft);
                    Canvas.SetTop(_image, overlayTop);
                    if (RenderTransform is RotateTransform)
                    {
                        var rotate = RenderTransform as RotateTransform;
                        // The rotation centre is re-expressed in overlay coordinates: the
                        // control's centre plus the offset between the overlay origin and the
                        // control. A centre of (200,100) becomes (400,200) in the example.
                        var x = left - overlayLeft + rotate.CenterX;
                        var y = top - overlayTop + rotate.CenterY;
                        _image.RenderTransform = new RotateTransform(rotate.Angle) { CenterX = x, CenterY = y };
                    }
                }
                // On the first entry this is still null; the adorner only appears when the
                // overlay's Loaded handler runs.
                if (_adorner != null)
                {
                    _adorner.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// 点中切图时
        /// </summary>
        protected virtual void OnClip()
        {
            // The IsNormal callback builds the crop overlay.
            IsNormal = false;
        }

        /// <summary>
        /// 当选择完切图信息时
        /// </summary>
        public virtual void OnClipCompleted()
        {
            // Without an image or overlay, only normal mode is restored.
            if (Image != null&&_image!=null)
            {
                //设置切割范围
                var scaleX = Image.PixelWidth / _image.ActualWidth;
                var scaleY = Image.PixelHeight / _image.ActualHeight;
                CropRect = new Rect(
                    _image.Col1.Width.Value * scaleX, 
                    _image.Row1.Height.Value * scaleY, 
                    (_image.ActualWidth - _image.Col1.Width.Value - _image.Col3.Width.Value) * scaleX, 
                    (_image.ActualHeight - _image.Row1.Height.Value - _image.Row3.Height.Value) * scaleY);
                CreateShowImage();
                // The control takes the crop window's on-screen size, so the display scale stays
                // the same after cropping.
                Width = _image.ActualWidth - _image.Col1.Width.Value - _image.Col3.Width.Value;
                Height = _image.ActualHeight - _image.Row1.Height.Value - _image.Row3.Height.Value;

                var x = Canvas.GetLeft(_image);
                var y = Canvas.GetTop(_image);
                var rotate = RenderTransform as RotateTransform;
                if (rotate == null)
                {
                    // Unrotated, the control's top-left is the overlay origin plus the left and
                    // top margins.
                    Canvas.SetLeft(this, x + _image.Col1.Width.Value);
                    Canvas.SetTop(this, y + _image.Row1.Height.Value);
                }
                else
                {
                    // Rotated, the crop window's top-left corner is mapped through the overlay's
                    // rotation onto the canvas, before the centre (which the overlay may share)
                    // moves to the new middle. The control is then offset so that its own rotated
                    // top-left, rotate.Transform of (0,0), lands on that point.
                    var origin = _image.RenderTransform.Transform(new Point(_image.Col1.Width.Value, _image.Row1.Height.Value));
                    origin.X += x;
                    origin.Y += y;

                    rotate.CenterY = Height / 2;
                    rotate.CenterX = Width / 2;

                    var rotatedTopLeft = rotate.Transform(new Point(0, 0));
                    Canvas.SetLeft(this, origin.X - rotatedTopLeft.X);
                    Canvas.SetTop(this, origin.Y - rotatedTopLeft.Y);
                }
            }
            // Always runs last, so the overlay, backdrop and adorner are torn down even when no
            // crop was taken.
            IsNormal = true;
        }

        /// <summary>
        /// 当点击关闭的时候
        /// </summary>
        protected virtual void OnClose()
        {
            // The dialog is modal. OnClosed is raised, with null event args, only when the popup's
            // isDel is true after it closes.
            Popup_DelMessage delWindow = new Popup_DelMessage();
            delWindow.Activate();
            delWindow.Topmost = true;
            delWindow.ShowDialog();
            if (delWindow.isDel)
            {
                if (OnClosed != null)
                {
                    OnClosed(this, null);
                }
            }
        }

        public event EventHandler OnClosed;

        static DesignControl()
        {
            // Lets the theme style keyed on this type supply the template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DesignControl), new FrameworkPropertyMetadata(typeof(DesignControl)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The as-casts yield null when a template part is missing, in which case
            // SetImageCropRotate only stores the angle.
            _rotate = GetTemplateChild("rotate") as RotateTransform;
            _imagePart = GetTemplateChild("ImageS") as System.Windows.Controls.Image;
            SetImageCropRotate(_rotateAngle);
        }
    }
}
