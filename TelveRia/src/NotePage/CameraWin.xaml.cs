/*
 * Runs a camera capture window. The constructor picks a video input. The user can switch between
 * two inputs, and the live preview is rotated and mirrored to suit the display rotation and the
 * device model. A captured frame is saved as a PNG file and then registered with the page model.
 * Display rotation comes from SNoteAPI and model names come from WMI. CameraWin_OnStateChanged and
 * the window-message hook keep _mode current, and _checkFlip reads _mode and the current source to
 * set FlipTransformer. Capture takes two steps: the shoot button renders the preview into _shot
 * and shows it, and the confirm button writes _shot to _fileName and closes the window.
 */
using System;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using DirectShowLib;
using WPFMediaKit.DirectShow.MediaPlayers;
using WPFMediaKit.DirectShow.Controls;
using Brushes = System.Windows.Media.Brushes;
using MessageBox = System.Windows.MessageBox;
using MediaType = DirectShowLib.MediaType;
using TelveRia.Helpers;

namespace TelveRia.NotePage
{
    public partial class CameraWin : Window
    {
        /// <summary>
        /// Page model that receives AddCameraPicture once a PNG has been written. It is assigned at
        /// the end of the constructor, so nothing before that point may use it.
        /// </summary>
        private NotePageModel _pagemodel;

        /// <summary>
        /// Full path the PNG bytes are written to. TakePhoto and the confirm handler test this path
        /// with File.Exists before they notify the page model.
        /// </summary>
        public  String _fileName { get; set; }

        /// <summary>
        /// Value passed to AddCameraPicture instead of _fileName, together with the front/rear
        /// flag.
        /// </summary>
        public String _savepath { get; set; }

        /// <summary>
        /// 底掀910和912机型主相机有两个
        /// </summary>
        private int cameraid = 0;
        /// <summary>
        /// 内部X86相机701 （只有 700/701机型有真假，真的为红外相机）0-真相机 1-假相机
        /// </summary>
        private int cameraid700 = 0;
        /// <summary>
        /// 当前显示相机 红外相机以外的相机
        /// </summary>
        private int cameraid700c = 0;
        /// <summary>
        /// Composited frame kept between the shoot click and the confirm click. It is cleared after
        /// the confirm handler saves it, so a second confirm saves nothing.
        /// </summary>
        private BitmapSource _shot;

        /// <summary>
        /// Chooses the initial source. With several inputs, it prefers the hard-coded RGB device
        /// name and otherwise takes index 1. With one input it takes index 0, and with none it sets
        /// no source. For example, inputs {A, B, C} with no match give cameraid = 1 and source B.
        /// </summary>
        public CameraWin(String fileName,String savepath, NotePageModel pagemodel)
        {
            InitializeComponent();
            this.DataContext = this;
            _fileName = fileName;
            _savepath = savepath;
            // The handler is attached before VideoCaptureSource is set, so that it can choose the
            // resolution when the graph for that source is built.
            vce.VideoSetup += vce_VideoSetup;

            if (MultimediaUtil.VideoInputNames.Length > 1)
            {
                switchCameraButton.Visibility = Visibility.Visible;//显示切换按钮
                // The loop does not break, so if the name appears more than once, the last
                // matching index wins and is remembered in _realSenseIndex.
                for (int i = 0; i < MultimediaUtil.VideoInputNames.Length; i++)
                {
                    if (MultimediaUtil.VideoInputNames[i] == "Intel(R) RealSense(TM) 3D Camera (R200) RGB")
                    {
                        vce.VideoCaptureSource = MultimediaUtil.VideoInputNames[i];
                        cameraid700 = 1;
                        cameraid700c = 1;
                        _realSenseIndex = i;
                    }
                }
                // No matching device was found, so the second input is used and cameraid = 1 marks
                // the front-camera path for rotation and the save flag.
                if (cameraid700 == 0)
                {
                    cameraid = 1;
                    vce.VideoCaptureSource = MultimediaUtil.VideoInputNames[cameraid];
                }
            }
            else if (MultimediaUtil.VideoInputNames.Length == 1)
            {
                switchCameraButton.Visibility = Visibility.Hidden;
                vce.VideoCaptureSource = MultimediaUtil.VideoInputNames[cameraid];
            }
            else
            {
                switchCameraButton.Visibility = Visibility.Hidden;
            }

            // The timer is enabled here with no Elapsed handler. Vce_OnMediaOpened later checks
            // Enabled to decide whether to call SetTimerParam, and the close and failure paths
            // clear it.
            aTimer.Enabled = true;
            _pagemodel = pagemodel;
            // _mode is still -1 here, so _checkFlip sets the info angle to 0 and takes the
            // non-rotated branch of its model table.
            _checkFlip(vce.VideoCaptureSource);
        }

        /// <summary>
        /// Subscribes OnTimerElapsed and makes the timer fire every 1000 ms repeatedly. It is
        /// called from Vce_OnMediaOpened each time media opens while the timer is still enabled.
        /// </summary>
        public void SetTimerParam()
        {
            aTimer.Elapsed += new ElapsedEventHandler(OnTimerElapsed);
            //设置时间控件运行的时间单位   毫秒
           aTimer.Interval = 1000;
            //是否重复执行
            aTimer.AutoReset = true;
            //是否执行
            aTimer.Enabled = true;
        }

        /// <summary>
        /// Keeps the stream's current pixel subtype but asks for the largest frame size offered in
        /// that subtype.
        /// </summary>
        void vce_VideoSetup(object sender, VideoSetupArgs e)
        {
            //设置合适的分辨率
            AMMediaType pmt;
            e.AMStreamConfig.GetFormat(out pmt);
            e.MediaType = FindMaxMediaType(e.AMStreamConfig, pmt.subType);
            // The current format is freed only after its subType Guid has been copied into the
            // FindMaxMediaType call, because that Guid is a value copy.
            DsUtils.FreeAMMediaType(pmt);
        }

        /// <summary>
        /// Makes two passes over the stream capabilities. The first finds a size; the second
        /// returns the first capability of exactly that size. It returns null if the reported
        /// capability size is not a VideoStreamConfigCaps or if no entry matches. On success, the
        /// caller owns the returned AMMediaType.
        /// </summary>
        public static AMMediaType FindMaxMediaType(IAMStreamConfig cfg, Guid subType)
        {
            int iCount, iSize;
            int iMaxWidth = 0, iMaxHeight = 0;
            cfg.GetNumberOfCapabilities(out iCount, out iSize);
            // The caps buffer is only read as VideoStreamConfigCaps when the driver reports that
            // exact structure size.
            if (iSize == Marshal.SizeOf(typeof(VideoStreamConfigCaps)))
            {
                for (int iIndex = 0; iIndex < iCount; iIndex++)
                {
                    IntPtr ptrCaps = Marshal.AllocHGlobal(iSize);
                    AMMediaType amMediaType;
                    if (cfg.GetStreamCaps(iIndex, out amMediaType, ptrCaps) == 0)
                    {
                        amMediaType.majorType = MediaType.Video;
                        amMediaType.subType = subType;
                        amMediaType.formatType = FormatType.VideoInfo;
                        VideoStreamConfigCaps caps = Marshal.PtrToStructure(ptrCaps, typeof(VideoStreamConfigCaps)) as VideoStreamConfigCaps;
                        if (caps != null && amMediaType.subType == subType)
                        {
                            // A later entry replaces the maximum when either dimension is larger,
                            // and both dimensions are copied. For example, 1280x720 followed by
                            // 640x960 leaves 640x960, because 960 > 720.
                            if (iMaxWidth < (caps.InputSize.Width) || iMaxHeight < (caps.InputSize.Height))
                            {
                                iMaxWidth = caps.InputSize.Width;
                                iMaxHeight = caps.InputSize.Height;
                            }
                        }
                    }
                    // Each iteration frees its media type and its unmanaged caps buffer, whether
                    // or not the entry matched.
                    DsUtils.FreeAMMediaType(amMediaType);
                    Marshal.FreeHGlobal(ptrCaps);
                }

                for (int iIndex = 0; iIndex < iCount; iIndex++)
                {
                    IntPtr ptrCaps = Marshal.AllocHGlobal(iSize);
                    AMMediaType amMediaType;
                    if (cfg.GetStreamCaps(iIndex, out amMediaType, ptrCaps) == 0)
                    {
                        amMediaType.majorType = MediaType.Video;
                        amMediaType.subType = subType;
                        amMediaType.formatType = FormatType.VideoInfo;
                        VideoStreamConfigCaps caps = Marshal.PtrToStructure(ptrCaps, typeof(VideoStreamConfigCaps)) as VideoStreamConfigCaps;
                        if (caps != null && amMediaType.subType == subType && caps.InputSize.Width == iMaxWidth && caps.InputSize.Height == iMaxHeight)
                        {
                            // The caps buffer is freed here, but the media type is not, because it
                            // is returned to the caller.
                            Marshal.FreeHGlobal(ptrCaps);
                            return amMediaType;
                        }
                    }
                    DsUtils.FreeAMMediaType(amMediaType);
                    Marshal.FreeHGlobal(ptrCaps);
                }
            }
            return null;
        }

        /// <summary>
        /// Renders the capture control at its laid-out size at 96 DPI, writes it as a PNG to
        /// _fileName, reports it to the page model, and then stops and closes the capture.
        /// </summary>
        public void TakePhoto()
        {
            RenderTargetBitmap bmp = new RenderTargetBitmap((int)vce.ActualWidth, (int)vce.ActualHeight,
    96d, 96d, PixelFormats.Default);
            // vcerotate is set to 270 degrees before Render, so the rendered bitmap reflects that
            // angle.
            vcerotate.Angle = 270;
            bmp.Render(vce);

            BitmapEncoder encoder = new PngBitmapEncoder();

            encoder.Frames.Add(BitmapFrame.Create(bmp));
            
                using (MemoryStream stream = new MemoryStream())
                {
                    encoder.Save(stream);

                    byte[] bytes = stream.ToArray();

                    File.WriteAllBytes(_fileName, bytes);
                }

            if (File.Exists(_fileName))
            {
                // Flag 3 is reported when cameraid is 1 or the source is the hard-coded RGB
                // device; otherwise flag 2 is reported. The initial 0 is always overwritten.
                int flag = 0;//后置相机
                if (cameraid == 1 || vce.VideoCaptureSource == "Intel(R) RealSense(TM) 3D Camera (R200) RGB")
                {
                    flag = 3;//前置相机
                }
                else
                {
                    flag = 2;//后置相机
                }
                // _savepath, not _fileName, is what the page model receives.
                _pagemodel.AddCameraPicture(this._savepath, flag);
            }

            vce.Stop();
            vce.Close();
        }

        /// <summary>
        /// 是否是前置设备
        /// </summary>
        /// <returns></returns>
        private bool _IsFrontCamera(string deviceName = null)
        {
            // With no argument, the test uses the source currently assigned to the capture
            // control.
            if (deviceName == null)
            {
                deviceName = vce.VideoCaptureSource;
            }

            // A camera counts as front-facing only if its name is exactly one of these three
            // strings; any other name, including an unset source, counts as not front-facing.
            return deviceName == "Intel(R) AVStream Camera 2500" ||
                   deviceName == "EasyCamera" ||
                   deviceName == "User Facing Right";
        }

        /// <summary>
        /// Freezes the current preview into _shot and swaps the shoot and close buttons for confirm
        /// and cancel.
        /// </summary>
        private void OnClickShootButton(object sender, RoutedEventArgs e)
        {
            
            switchCameraButton.Visibility = Visibility.Hidden;

            // The flip scales are saved here because the front-camera branch toggles one axis for
            // the capture only; both are restored at the end.
            var scaleXBackup = FlipTransformer.ScaleX;
            var scaleYBackup = FlipTransformer.ScaleY;
            if (_IsFrontCamera())
            {
                // Modes 1 and 3 are the quarter-turn rotations, so the vertical scale is toggled
                // there; in every other mode the horizontal scale is toggled.
                if (_mode == 1 || _mode == 3)
                {
                    FlipTransformer.ScaleY *= -1;
                }
                else
                {
                    FlipTransformer.ScaleX *= -1;
                }
            }

            
          var bmp = new RenderTargetBitmap((int)vce.ActualWidth, (int)vce.ActualHeight, 96d, 96d, PixelFormats.Default);
            picture.Width = vce.ActualWidth;
            picture.Height = vce.ActualHeight;
            
            picture.Visibility = Visibility.Visible;
            shootButton.Visibility = Visibility.Hidden;
            closeButton.Visibility = Visibility.Hidden;
            ok.Visibility = Visibility.Visible;
            cancelButton.Visibility = Visibility.Visible;
            bmp.Render(vce);

            BitmapEncoder encoder1 = new PngBitmapEncoder();
            encoder1.Frames.Add(BitmapFrame.Create(bmp));
            // This stream must stay open while img1 and img2 exist, because System.Drawing images
            // created from a stream need that stream for their whole lifetime.
            using var stream = new MemoryStream();
            encoder1.Save(stream);

            // The position is rewound before each decode, because saving the encoder output left
            // it at the end.
            stream.Position = 0;
            using System.Drawing.Image img1 = System.Drawing.Image.FromStream(stream);
            stream.Position = 0;
            using System.Drawing.Image img2 = System.Drawing.Image.FromStream(stream);
            using System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(img1);
  

            // The frame is drawn over solid black, so any pixels that are not fully opaque in the
            // render come out blended onto black instead of staying transparent.
            g.FillRectangle(System.Drawing.Brushes.Black, new System.Drawing.Rectangle(0, 0, img1.Width, img1.Height));
            g.DrawImage(img2, new System.Drawing.PointF(0, 0));
            MemoryStream st = new MemoryStream();
            img1.Save(st, System.Drawing.Imaging.ImageFormat.Png);
            // The composited PNG is rewound so that ImageSourceConverter reads it from the start.
            st.Position = 0;

            ImageSourceConverter converter = new ImageSourceConverter();
            BitmapSource bitmapsource = (BitmapSource)converter.ConvertFrom(st);
            // _shot keeps the image for the confirm handler, and the same image becomes the
            // background of the preview overlay.
            this._shot = bitmapsource;
            picture.Background = null;
            ImageBrush a = new ImageBrush(bitmapsource);
            picture.Background = a;

            FlipTransformer.ScaleX = scaleXBackup;
            FlipTransformer.ScaleY = scaleYBackup;
        }


        private void OnTimerElapsed(Object source, ElapsedEventArgs e)
        {
        }

        /// <summary>
        /// Cancel stops and closes the capture control before closing the window. The same calls
        /// run again in CameraWin_OnClosed.
        /// </summary>
        private void Buttoncancle_OnClick(object sender, RoutedEventArgs e)
        {
            vce.Stop();
            vce.Close();
            this.Close();
        }

        /// <summary>
        /// Disables the timer so that Vce_OnMediaOpened will not subscribe it again, then releases
        /// the capture control.
        /// </summary>
        private void CameraWin_OnClosed(object sender, EventArgs e)
        {
            aTimer.Enabled = false;
            vce.Stop();
            vce.Close();
        }
        /// <summary>
        /// Also called directly by GetTransparentBounds with null arguments; neither argument is
        /// read.
        /// </summary>
        private void Vce_OnMediaFailed(object sender, MediaFailedEventArgs e)
        {
            aTimer.Enabled = false;
            System.Diagnostics.Trace.WriteLine("sheXiangTouZhanYong");
            // The dialog and the Close call are queued onto the window's dispatcher, so the UI
            // work runs on the UI thread whichever thread raised the event.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                SoundClass.LnNotifyBox ln = new SoundClass.LnNotifyBox(3);   //摄像头占用
                ln.Owner = this;
                ln.ShowDialog();
                this.Close();
            }), null);
        }

        /// <summary>
        /// Scales the accumulated zoom by a factor, clamps it to the driver range read in
        /// Vce_OnMediaOpened, and applies it as a manual zoom. For example, zoom 100 × 1.2 = 120 is
        /// clamped to 110 when m_max is 110. The value is then truncated to an int.
        /// </summary>
        private void CameraZoom(double zoomsize)
        {
            zoom *= zoomsize;

            if (zoom < m_min)
            {
                zoom = m_min;
            }
            if (zoom > m_max)
            {
                zoom = m_max;
            }
            vce.Control(delegate (IAMCameraControl control)
            {
                control.Set(CameraControlProperty.Zoom, (int)zoom, CameraControlFlags.Manual);
            }
            );

        }

        /// <summary>
        /// Reads the zoom range and starts at the minimum, so CameraZoom multiplies from a valid
        /// value. Until this runs, m_min and m_max are 0 and any zoom clamps to 0.
        /// </summary>
        private void Vce_OnMediaOpened(object sender, RoutedEventArgs e)
        {
            bool hasVideo = vce.HasVideo;
            vce.Control(delegate (IAMCameraControl control)
            {
                control.GetRange(CameraControlProperty.Zoom, out m_min, out m_max, out pSteppingDelta, out pDefaultv, out mCameraControlFlags);
                zoom = m_min;
            }
          );
            if (aTimer.Enabled)
                SetTimerParam();
            // Shows the shoot button again after Change_OnClick hid it while the new source was
            // opening.
            shootButton.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Set only in the constructor, when the hard-coded RGB device is found; -1 means it was
        /// not found there.
        /// </summary>
        private int _realSenseIndex = -1;
        /// <summary>
        /// Cached by Change_OnClick the first time "User Facing Right" is found.
        /// </summary>
        private int _userFacingIndex = -1;
        #region 左右
        System.Timers.Timer aTimer = new System.Timers.Timer();
        
        /// <summary>
        /// Zoom state shared by CameraZoom and Vce_OnMediaOpened. The range and flags come from
        /// IAMCameraControl.GetRange.
        /// </summary>
        double zoom;
        int m_min;
        int m_max;
        int pSteppingDelta;
        int pDefaultv;
        CameraControlFlags mCameraControlFlags;
        /// <summary>
        /// Scans a 32-bit image with alpha as the fourth byte of each pixel and takes the bounding
        /// box of pixels that are not fully opaque. It then disables the timer and reports a media
        /// failure if any part of the box is non-zero. A single such pixel at (0,0) gives an
        /// all-zero box and does not trigger the failure.
        /// </summary>
        public void GetTransparentBounds(BitmapSource source)
        {
            int width = source.PixelWidth;
            int height = source.PixelHeight;
            // The buffer assumes 4 bytes per pixel. The stride passed to CopyPixels is width * 4
            // accordingly, so the source must use a 32-bit format.
            byte[] pixels = new byte[height * width * 4];
            source.CopyPixels(pixels, width * 4, 0);
            double? minx = null, miny = null;
            double? maxx = null, maxy = null;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    if (pixels[(y * width + x) * 4 + 3] != 0xff)
                    {
                        if (minx.HasValue)
                        {
                            minx = Math.Min(minx.Value, x);
                            maxx = Math.Max(maxx.Value, x);
                        }
                        else
                        {
                            minx = x;
                            maxx = x;
                        }
                        if (miny.HasValue)
                        {
                            miny = Math.Min(miny.Value, y);
                            maxy = Math.Max(maxy.Value, y);
                        }
                        else
                        {
                            miny = y;
                            maxy = y;
                        }
                    }
                }
            }
            Rect rect = new Rect();
            if (minx.HasValue && miny.HasValue)
            {
                rect.X = minx.Value;
                rect.Y = miny.Value;
                // Width and height are differences of the outermost coordinates. For example,
                // pixels from x = 10 to x = 10 give width 0, not 1.
                rect.Width = (maxx.Value - minx.Value);
                rect.Height = (maxy.Value - miny.Value);
            }
            aTimer.Enabled = false;
            if ((int)rect.X != 0 || (int)rect.Y != 0 || (int)rect.Width != 0 || (int)rect.Height != 0)
                Vce_OnMediaFailed(null, null);
        }
        #endregion

        private void Vce_OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
        }

        /// <summary>
        /// Only gestures with more than one contact zoom. The factor is the product of the X and Y
        /// scale deltas; for example, 1.1 × 1.1 gives a factor of 1.21.
        /// </summary>
        private void image_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            if (e.Manipulators.Count() > 1)
            {
                ManipulationDelta deltams = e.DeltaManipulation;
                CameraZoom(deltams.Scale.X * deltams.Scale.Y);
            }
        }

        private void image_ManipulationStarting(object sender, ManipulationStartingEventArgs e)
        {
            if (e.IsSingleTouchEnabled)
            {
            }
        }
        private void UIElement_OnTouchDown(object sender, TouchEventArgs e)
        {
        }
        private void image_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
          
        }

        /// <summary>
        /// Last display-rotation mode read from SNoteAPI. It is -1 until CameraWin_OnStateChanged
        /// first runs, and _checkFlip treats any value other than 1 or 3 as non-rotated.
        /// </summary>
        internal int _mode = -1;
        /// <summary>
        /// Watches WM_DISPLAYCHANGE (0x7E). It re-runs the rotation layout only when the mode
        /// differs from _mode by 2, for example 1 to 3 or 0 to 2. A half-turn leaves the screen's
        /// width and height as they were. It always returns zero without setting handled, so normal
        /// processing continues.
        /// </summary>
        private IntPtr HookProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == 0x7E)
            {
                int modeNow = 0;
               
                modeNow = SNoteAPI.GetDisplayAutoRotation();
                if (Math.Abs(_mode - modeNow) == 2)
                {
                    CameraWin_OnStateChanged(null, null);
                }
            }
            return IntPtr.Zero;
        }
        double ch, cw;//画中画大小
        double vceangle;
        /// <summary>
        /// Fits caremgrid to 16:9 using the screen's longer side as the width. For example, a
        /// 1920x1200 screen gives 1920x1080, while 1920x1000 overflows, so the height drops to 1000
        /// and the width becomes about 1777.8.
        /// </summary>
        private void CameraWin_OnLoaded(object sender, RoutedEventArgs e)
        {
            ch = caremgrid.ActualHeight;
            cw = caremgrid.ActualWidth;
            if (SystemParameters.PrimaryScreenWidth > SystemParameters.PrimaryScreenHeight)
            {
                this.caremgrid.Width = SystemParameters.PrimaryScreenWidth;
                this.caremgrid.Height = this.caremgrid.Width * 9 / 16;
                if (caremgrid.Height > SystemParameters.PrimaryScreenHeight)
                {
                    this.caremgrid.Height = SystemParameters.PrimaryScreenHeight;
                    this.caremgrid.Width = this.caremgrid.Height * 16 / 9;
                }
            }
            else
            {
                // In portrait, the screen height is used as the grid width and the screen width as
                // the height limit, matching the rotated preview.
                this.caremgrid.Width = SystemParameters.PrimaryScreenHeight;
                this.caremgrid.Height = this.caremgrid.Width * 9 / 16;
                if (caremgrid.Height > SystemParameters.PrimaryScreenWidth)
                {
                    this.caremgrid.Height = SystemParameters.PrimaryScreenWidth;
                    this.caremgrid.Width = this.caremgrid.Height * 16 / 9;
                }
            }
            System.Diagnostics.Trace.WriteLine(SystemParameters.PrimaryScreenWidth);
            System.Diagnostics.Trace.WriteLine(SystemParameters.PrimaryScreenHeight);
            System.Diagnostics.Trace.WriteLine("caremgrid  " + caremgrid.Width);
            System.Diagnostics.Trace.WriteLine("caremgrid  " + caremgrid.Height);
            WindowInteropHelper helper = new WindowInteropHelper(this);

            if (helper != null)
            {
                IntPtr hWnd = helper.Handle;

                // The hook is installed on Loaded, when the window handle exists, so that HookProc
                // receives display-change messages.
                HwndSource source = HwndSource.FromHwnd(helper.Handle);
                if (source != null)
                {
                    source.AddHook(HookProc);
                }
            }
        }

        /// <summary>
        /// Switches between two inputs. It stops and closes the current capture first, then picks
        /// the other device by name or index, and re-applies the flip for the new source. It does
        /// nothing when there is only one input.
        /// </summary>
        private void Change_OnClick(object sender, RoutedEventArgs e)
        {
            shootButton.Visibility = Visibility.Hidden;
            string name = "";
            if (MultimediaUtil.VideoInputNames.Length > 1)
            {
                vce.Stop();
                vce.Close();
                if (cameraid700 == 1)//存在红外相机 701机型
                {
                    switch (cameraid700c)
                    {
                        case 0://后置相机
                            // Reuses the index found by the constructor. If that index is -1, it
                            // searches the names again for the RGB device.
                            if (_realSenseIndex != -1)//真相机不为-1，上次也有过真的
                            {
                                name = MultimediaUtil.VideoInputNames[_realSenseIndex];
                                cameraid700c = 1;
                            }
                            else//真相机为-1，在未找到真相机下一次都找
                            {
                                foreach (var item in MultimediaUtil.VideoInputNames)
                                {
                                    if (item == "Intel(R) RealSense(TM) 3D Camera (R200) RGB")
                                    {
                                        name = item;
                                        cameraid700c = 1;
                                        break;
                                    }
                                }
                            }
                            break;
                        case 1:
                            if (_userFacingIndex != -1)//找到假相机
                            {
                                name = MultimediaUtil.VideoInputNames[_userFacingIndex];
                                cameraid700c = 0;
                            }
                            // The name search runs even when _userFacingIndex is already set, so
                            // the cached index is overwritten by the same or a newer match.
                            for (int i = 0; i < MultimediaUtil.VideoInputNames.Length; i++)
                            {
                                if (MultimediaUtil.VideoInputNames[i] == "User Facing Right")
                                {
                                    name = MultimediaUtil.VideoInputNames[i];
                                    _userFacingIndex = i;
                                    cameraid700c = 0;
                                    break;
                                }
                            }
                            break;
                    }
                }
                else//不存在红外相机 910 912机型
                {
                    switch (cameraid)
                    {
                        case 0://后置相机
                            cameraid = 1;
                            // cameraid is changed before CameraWin_OnStateChanged runs, so the
                            // preview angles follow the new camera. Its own _checkFlip call still
                            // sees the old source, which is why _checkFlip runs again after the
                            // source is set.
                            CameraWin_OnStateChanged(null,null);
                            name = MultimediaUtil.VideoInputNames[cameraid];
                            break;
                        case 1:
                            cameraid = 0;
                            CameraWin_OnStateChanged(null, null);
                            name = MultimediaUtil.VideoInputNames[cameraid];
                            break;
                    } 
                } 
                // Assigning the source reopens the capture control with the new device, and
                // Vce_OnMediaOpened then shows the shoot button.
                vce.VideoCaptureSource = name;
                _checkFlip(vce.VideoCaptureSource);
                shootButton.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Same release order as cancel: stop and close the capture control before closing the
        /// window.
        /// </summary>
        private void Close_OnClick(object sender, RoutedEventArgs e)
        {
            vce.Stop();
            vce.Close();
            this.Close();
        }

        private void Vce_OnVideoSetup(object sender, VideoSetupArgs e)
        {
        }

        /// <summary>
        /// Maps the display-rotation mode to preview and overlay angles and stores it in _mode. For
        /// cameraid 1, mode 1 gives 90 and mode 3 gives 270; for other cameras these are swapped.
        /// Mode 0 sets both angles to 0 but leaves vceangle unchanged.
        /// </summary>
        private void CameraWin_OnStateChanged(object sender, SizeChangedEventArgs e)
        {
            int modeNow = 0;
            double viewboxheight = this.caremgrid.ActualHeight;
            double viewboxwidth = this.caremgrid.ActualWidth;
            modeNow = SNoteAPI.GetDisplayAutoRotation();

            if (cameraid == 1)
            {
                if (modeNow != _mode)
                {
                    _mode = modeNow;
                }
                if (modeNow == 0) //正常
                {
                    this.rotate.Angle = 0;
                    this.picture11.Angle = 0;
                }
                else if (modeNow == 1) //向左
                {
                    this.vceangle = 90;
                    this.rotate.Angle = 90;
                    this.picture11.Angle = 90;
                }
                else if (modeNow == 2) //向下
                {
                    this.vceangle = 180;
                    this.rotate.Angle = 180;
                    this.picture11.Angle = 180;
                }
                else if (modeNow == 3) //向右
                {
                    this.vceangle = 270;
                    this.rotate.Angle = 270;
                    this.picture11.Angle = 270;
                }
            }
            else
            {
                if (modeNow != _mode)
                {
                    _mode = modeNow;
                }
                if (modeNow == 0) //正常
                {
                    this.rotate.Angle = 0;
                    this.picture11.Angle = 0;
                }
                else if (modeNow == 1) //向左
                {
                    this.vceangle = 270;
                    this.rotate.Angle = 270;
                    this.picture11.Angle = 270;
                }
                else if (modeNow == 2) //向下
                {
                    this.vceangle = 180;
                    this.rotate.Angle = 180;
                    this.picture11.Angle = 180;
                }
                else if (modeNow == 3) //向右
                {
                    this.vceangle = 90;
                    this.rotate.Angle = 90;
                    this.picture11.Angle = 90;
                }
            }

            // Shows the model name, mode and angle on the test button, then recomputes the
            // mirroring for the new mode.
            TestButton.Content = WMI.GetDeviceModuleName() + " " + modeNow + " " + rotate.Angle;
            _checkFlip(vce.VideoCaptureSource);
        }


        /// <summary>
        /// Retake: hides the frozen frame and the confirm/cancel buttons and restores the shoot,
        /// switch and close buttons. _shot is kept until the next shot replaces it.
        /// </summary>
        private void ImageButton_Click(object sender, RoutedEventArgs e)
        {
            switchCameraButton.Visibility = Visibility.Visible;
            picture.Visibility = Visibility.Hidden;
            ok.Visibility = Visibility.Hidden;
            cancelButton.Visibility = Visibility.Hidden;
            shootButton.Visibility = Visibility.Visible;
            closeButton.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Confirm: writes _shot as a PNG to _fileName, reports it with the same flag rule as
        /// TakePhoto, and clears _shot. It then releases the capture and closes the window, even
        /// when there was no shot.
        /// </summary>
        private void ImageButton_Click_1(object sender, RoutedEventArgs e)
        {

            switchCameraButton.Visibility = Visibility.Visible;
            if (this._shot != null)
            {


                BitmapEncoder encoder = new PngBitmapEncoder();

                encoder.Frames.Add(BitmapFrame.Create(this._shot));
                   

                    using (MemoryStream stream = new MemoryStream())
                    {
                    encoder.Save(stream);

                        byte[] bytes = stream.ToArray();

                        File.WriteAllBytes(_fileName, bytes);
                    }

                if (File.Exists(_fileName))
                {
                    int flag = 0;//后置相机
                    if (cameraid == 1 || vce.VideoCaptureSource == "Intel(R) RealSense(TM) 3D Camera (R200) RGB")
                    {
                        flag = 3;//前置相机
                    }
                    else
                    {
                        flag = 2;//后置相机
                    }
                    _pagemodel.AddCameraPicture(this._savepath, flag);
                }

                        this._shot = null;
            }
            vce.Stop();
            vce.Close();
            this.Close();
        }


        /// <summary>
        /// Sets the info angle from _mode, then decides the preview mirroring from the model name,
        /// whether _mode is a quarter turn, and whether the camera is front-facing. The deviceName
        /// argument is not read; front detection uses the capture control's current source, so set
        /// VideoCaptureSource before calling this.
        /// </summary>
        private void _checkFlip(string deviceName)
        {
            double degree = 0;
            switch (_mode)
            {
                case 0:
                    degree = 0;
                    break;
                case 1:
                    degree = 90;
                    break;
                case 2:
                    degree = 180;
                    break;
                case 3:
                    degree = 270;
                    break;
            }
            InfoTransformer.Angle = degree;

            var flipX = false;
            var flipY = false;

            var isFrontCamera = _IsFrontCamera();
            var moduleName = WMI.GetDeviceModuleName();

            // For the first model-name match, a quarter turn always mirrors X and also mirrors Y
            // for a rear camera. For example, mode 1 with a rear camera gives ScaleX = -1 and
            // ScaleY = -1.
            if (moduleName.Contains("MIIX 720"))
            {
                if (_mode == 1 || _mode == 3)
                {
                    flipX = true;
                    if (!isFrontCamera)
                    {
                        flipY = true;
                    }
                }
                else
                {
                    if (isFrontCamera)
                    {
                        flipX = true;
                    }
                }
            }
            else if (moduleName.Contains("MIIX 700"))
            {
                if (_mode == 1 || _mode == 3)
                {
                    flipY = true;
                    if (!isFrontCamera)
                    {
                        flipX = true;
                    }
                }
                else
                {
                    if (isFrontCamera)
                    {
                        flipX = true;
                    }
                }
            }
            else
            {
                // For any other model, only front cameras are mirrored: Y when rotated a quarter
                // turn, X otherwise.
                if (_mode == 1 || _mode == 3)
                {
                    if (isFrontCamera)
                    {
                        flipY = true;
                    }
                }
                else
                {
                    if (isFrontCamera)
                    {
                        flipX = true;
                    }
                }
            }

            // Both scales are reset to 1 or -1 here, so any earlier toggles from the shoot or
            // diagnostic handlers are discarded.
            FlipTransformer.ScaleX = flipX ? -1 : 1;
            FlipTransformer.ScaleY = flipY ? -1 : 1;
        }

        /// <summary>
        /// Same table as _checkFlip for the second model-name match and the default branch. For the
        /// first model-name match, it never mirrors X, and it mirrors Y only for a rear camera in a
        /// quarter-turn mode. Like _checkFlip, it ignores deviceName.
        /// </summary>
        private void _checkShootFlip(string deviceName)
        {
            var flip1 = false;
            var flip2 = false;

            var isFrontCamera = _IsFrontCamera();
            var moduleName = WMI.GetDeviceModuleName();

            if (moduleName.Contains("MIIX 720"))
            {
                if (_mode == 1 || _mode == 3)
                {
                    if (!isFrontCamera)
                    {
                        flip2 = true;
                    }
                }
                else
                {
                    if (isFrontCamera)
                    {
                        ;
                    }
                }
            }
            else if (moduleName.Contains("MIIX 700"))
            {
                if (_mode == 1 || _mode == 3)
                {
                    flip2 = true;
                    if (!isFrontCamera)
                    {
                        flip1 = true;
                    }
                }
                else
                {
                    if (isFrontCamera)
                    {
                        flip1 = true;
                    }
                }
            }
            else
            {
                if (_mode == 1 || _mode == 3)
                {
                    if (isFrontCamera)
                    {
                        flip2 = true;
                    }
                }
                else
                {
                    if (isFrontCamera)
                    {
                        flip1 = true;
                    }
                }
            }

            FlipTransformer.ScaleX = flip1 ? -1 : 1;
            FlipTransformer.ScaleY = flip2 ? -1 : 1;
        }

        #region Diagnostics

        private void vce_MediaClosed(object sender, RoutedEventArgs e)
        {
        }

        private void vce_MediaEnded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Diagnostic toggles invert one axis of the current flip; the next _checkFlip call
        /// overwrites them.
        /// </summary>
        private void TestButton_OnClick(object sender, RoutedEventArgs e)
        {
            FlipTransformer.ScaleX *= -1;
        }

        private void OnScaleXChange(object sender, RoutedEventArgs e)
        {
            FlipTransformer.ScaleX *= -1;
        }

        private void OnScaleYChange(object sender, RoutedEventArgs e)
        {
            FlipTransformer.ScaleY *= -1;
        }

        /// <summary>
        /// Shows the active source name and the model name reported by WMI.
        /// </summary>
        private void OnShowInfo(object sender, RoutedEventArgs e)
        {
            TextBlock_DeviceName.Text = vce?.VideoCaptureSource;
            TextBlock_ModuleName.Text = WMI.GetDeviceModuleName();
        }

        #endregion
    }
}
