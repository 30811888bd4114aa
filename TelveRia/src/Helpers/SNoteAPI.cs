/*
 * Loads picture files as frozen WPF bitmaps and turns them for display. GDI+ first reads the JPEG
 * orientation tag and pixel size from a file stream. The same stream is rewound and decoded by
 * WPF, and the result is rotated by an angle built from the tag, the caller's `rotationMode` and the
 * display value from GetDisplayAutoRotation. Shared statics hold the last orientation tag read and
 * the last angle applied. Small Win32 wrappers post a message to a window titled "Disconnected",
 * trim the process working set and query the current display settings.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows.Media;
namespace TelveRia.Helpers
{
    /// <summary>
    /// All members are static, so every loader call overwrites the shared `_orientationIn`, `_mode`
    /// and `sm_angle` values seen by every other caller.
    /// </summary>
    public class SNoteAPI
    {
        /// <summary>
        /// Orientation tag from the most recent load by any of the three loaders: 1 when the file
        /// is not a JPEG or has no two-byte unsigned-short tag 274.
        /// </summary>
        static public int _orientationIn = 0;
        static private int _mode = -1;
        [DllImport("User32.dll")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [DllImport("User32.dll")]
        public static extern Int32 SendMessage(IntPtr wnd, Int32 msg, IntPtr wP, IntPtr lP);
        [DllImport("User32.dll")]
        public static extern Int32 PostMessage(IntPtr wnd, Int32 msg, Int32 wP, Int32 lP);
        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        public static extern bool LockWorkStation();
        [DllImport("kernel32.dll")]
        public static extern bool SetProcessWorkingSetSize(IntPtr proc, int min, int max);
        /// <summary>
        /// Field order and sizes must stay exactly as declared, because the marshaller lays the
        /// structure out in sequence for EnumDisplaySettings and ChangeDisplaySettings.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet =
CharSet.Auto)]
        internal struct DEVMODE
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            internal string dmDeviceName;
            internal short dmSpecVersion;
            internal short dmDriverVersion;
            internal short dmSize;
            internal short dmDriverExtra;
            internal int dmFields;
            internal short dmOrientation;
            internal short dmPaperSize;
            internal short dmPaperLength;
            internal short dmPaperWidth;
            internal short dmScale;
            internal short dmCopies;
            internal short dmDefaultSource;
            internal short dmPrintQuality;
            internal short dmColor;
            internal short dmDuplex;
            internal short dmYResolution;
            internal short dmTTOption;
            internal short dmCollate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            internal string dmFormName;
            internal short dmLogPixels;
            internal int dmBitsPerPel;
            internal int dmPelsWidth;
            internal int dmPelsHeight;
            internal int dmDisplayFlags;
            internal int dmDisplayFrequency;
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int ChangeDisplaySettings([In] ref
DEVMODE lpDevMode, int dwFlags);
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern bool EnumDisplaySettings(string
lpszDeviceName, int iModeNum, ref DEVMODE lpDevMode);
        public const int min_frame_w = 100;
        public const int min_frame_h = 100;
        public const int max_frame_w = 1300;
        public const int max_frame_h = 1000;
        public const int default_frame_w = 300;
        public const int default_frame_h = 300;
        public const int default_image_w = 200;
        public const int default_image_h = 200;
        /// <summary>
        /// Rotation in degrees last applied by api_PathToImgControlAddPic; the other loaders never
        /// update it.
        /// </summary>
        public static double sm_angle = 0;
        /// <summary>
        /// Returns null when the file does not exist. Otherwise returns an image shrunk to fit half
        /// the work area, wrapped in a rotated TransformedBitmap unless the orientation tag read as
        /// 0.
        /// </summary>
        public static BitmapSource api_PathToImgControlAddPic(string path, int rotationMode,
            double fixedAngle, int nw = 0, int nh = 0)
        {
            if (!System.IO.File.Exists(path))
            {
                return null;
            }

            // 最大サイズ
            // 横
            double x = System.Windows.SystemParameters.WorkArea.Width / 2;
            // 縦
            double y = System.Windows.SystemParameters.WorkArea.Height / 2;
            // The swap puts the larger half-dimension in x, so the limit is landscape-shaped
            // whatever the screen rotation.
            if (x < y)
            {
                double bk = y;
                y = x;
                x = bk;
            }

            BitmapImage result = new BitmapImage();
            // One read-only stream serves both the GDI+ metadata read and the WPF decode, so it
            // must stay open until EndInit.
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                //EXIF情報から回転情報を取得
                int orient = 1;
                double w = 0;
                double h = 0;
                // GDI+ decodes the stream here only to get the orientation tag and pixel size; WPF
                // decodes it again below.
                using (System.Drawing.
                    Image img = System.Drawing.Image.FromStream(stream))
                {
                    //ImageFormat.Jpeg:EXIF情報が含まれる可能性ある形式
                    if (img.RawFormat.Guid ==
                        System.Drawing.Imaging.ImageFormat.Jpeg.Guid)
                    {
                        //回転情報：Orientation  0x0112 ID:274
                        System.Drawing.Imaging.PropertyItem pi =
                            img.PropertyItems.FirstOrDefault(p => p.Id == 274 &&
                                p.Type == 3);//Type3：unsigned short なのをチェック
                        // Only an exactly two-byte value is taken; any other tag leaves orient at
                        // 1.
                        if (pi != null && pi.Value.Length == 2)
                        {
                            orient = BitConverter.ToInt16(pi.Value, 0);
                        }
                    }
                    if (img != null)
                    {
                        int w1 = img.Width;
                        int h1 = img.Height;
                        // Shrinks both sides by 3/4 with integer division until both fit, or until
                        // either side drops below 100. For example, with x=960, y=520 and a
                        // 4000x3000 image it steps through 3000x2250, 2250x1687, 1687x1265,
                        // 1265x948, 948x711, 711x533 and stops at 533x399.
                        while (w1 > x || h1 > y)
                        {
                            if ((w1 < 100) || (h1 < 100))
                            {
                                break;
                            }
                            w1 = w1 * 3 / 4;
                            h1 = h1 * 3 / 4;
                        }

                        // Forty pixels are added to each shrunk size, so the example decodes at
                        // 573x439. Because both decode sizes are set, WPF scales to exactly these
                        // values.
                        w = w1+40;
                        h = h1+40;
                    }
                    else
                    {
                        w = 300;
                        h = 300;
                    }
                    img.Dispose();
                }
                _orientationIn = orient;

                //画像の読み込み
                stream.Seek(0, SeekOrigin.Begin);
                // The stream must be rewound because GDI+ left it at its end.
                result.BeginInit();
                result.CacheOption = BitmapCacheOption.OnLoad;
                result.DecodePixelWidth = (int)w;
                result.DecodePixelHeight = (int)h;
                result.StreamSource = stream;
                result.EndInit();
                result.Freeze();
                // Closing here is possible because OnLoad makes EndInit read all the pixels first.
                // Freeze lets the bitmap be used from other threads.
                stream.Close();
                stream.Dispose();

                int orientation = 0;
                //回転
                if (orient != 0)
                {
                    double sm = 0;
                    double paddAngle = 0;

                    // Only tags 3, 6 and 8 add an angle. Tag 1 and the mirrored tags 2, 4, 5 and 7
                    // leave paddAngle at 0.
                    switch (orient)
                    {
                        case 3:
                            paddAngle = 180;
                            break;
                        case 6:
                            paddAngle = 90;
                            break;
                        case 8:
                            paddAngle = 270;
                            break;
                    }

                    orientation = GetDisplayAutoRotation();

                    // In mode 2 the tag is ignored and only the display value picks 0 or 180. Mode
                    // 3 leaves sm at 0. Mode 1 adds the tag's angle to 0, 270, 180 or 90: for
                    // example, tag 6 with display value 1 gives 270+90=360. A display value
                    // outside 0–3 leaves sm at 0 in modes 1 and 2.
                    if (rotationMode == 2)
                    {
                        if (orientation != _mode)
                        {
                            _mode = orientation;
                        }

                        if (orientation == 0)
                        {
                            sm = 0;
                        }
                        else if (orientation == 1)
                        {
                            sm = 180;
                        }
                        else if (orientation == 2)
                        {
                            sm = 0;
                        }
                        else if (orientation == 3)
                        {
                            sm = 180;
                        }
                    }
                    else if (rotationMode == 3)
                    {
                    }
                    else if (rotationMode == 1)
                    {
                        if (orientation != _mode)
                        {
                            _mode = orientation;
                        }

                        if (orientation == 0)
                        {
                            sm = 0 + paddAngle;
                        }
                        else if (orientation == 1)
                        {
                            sm = 270 + paddAngle;
                        }
                        else if (orientation == 2)
                        {
                            sm = 180 + paddAngle;
                        }
                        else if (orientation == 3)
                        {
                            sm = 90 + paddAngle;
                        }
                    }
                    else
                    {
                        // For any other mode the caller's fixedAngle is used as given.
                        sm = paddAngle;
                        sm = fixedAngle;
                    }

                    // The rotated copy wraps the frozen bitmap rather than re-decoding the file,
                    // and is frozen too so it can cross threads.
                    TransformedBitmap trans = new TransformedBitmap();
                    trans.BeginInit();
                    trans.Source = result;
                    sm_angle = sm;
                    RotateTransform ro = new RotateTransform(sm);
                    trans.Transform = ro;
                    trans.EndInit();
                    trans.Freeze();
                    return trans;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the angle from the last api_PathToImgControlAddPic call, or 0 before any rotated
        /// load.
        /// </summary>
        public static double getangle()
        {
            return sm_angle;
        }
        /// <summary>
        /// Same read, decode and rotate sequence as api_PathToImgControlAddPic, but without the
        /// fit-to-screen shrinking. The image is decoded at nw by nh as passed, and sm_angle is not
        /// recorded.
        /// </summary>
        public static BitmapSource api_PathToImgControl(string path, int rotationMode, int nw = 0, int nh = 0)
        {
            if (!System.IO.File.Exists(path))
            {
                return null;
            }

            BitmapImage result = new BitmapImage();
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                //EXIF情報から回転情報を取得
                int orient = 1;
                using (System.Drawing.Image img = System.Drawing.Image.FromStream(stream))
                {
                    //ImageFormat.Jpeg:EXIF情報が含まれる可能性ある形式
                    if (img.RawFormat.Guid == System.Drawing.Imaging.ImageFormat.Jpeg.Guid)
                    {
                        //回転情報：Orientation  0x0112 ID:274
                        System.Drawing.Imaging.PropertyItem pi = img.PropertyItems
                            .FirstOrDefault(p => p.Id == 274 && p.Type == 3);//Type3：unsigned short なのをチェック
                        if (pi != null && pi.Value.Length == 2)
                        {
                            orient = BitConverter.ToInt16(pi.Value, 0);
                        }
                    }
                    img.Dispose();
                }
                _orientationIn = orient;

                //画像の読み込み
                stream.Seek(0, SeekOrigin.Begin);
                result.BeginInit();
                result.CacheOption = BitmapCacheOption.OnLoad;
                result.DecodePixelWidth = nw;
                result.DecodePixelHeight = nh;
                result.StreamSource = stream;
                result.EndInit();
                result.Freeze();
                stream.Close();
                stream.Dispose();

                int orientation = 0;
                //回転
                if (orient != 0)
                {
                    double sm = 0;
                    double paddAngle = 0;

                    switch (orient)
                    {
                        case 3:
                            paddAngle = 180;
                            break;
                        case 6:
                            paddAngle = 90;
                            break;
                        case 8:
                            paddAngle = 270;
                            break;
                    }

                    orientation = GetDisplayAutoRotation();

                    // Mode 2 uses the same 0/180 table as in api_PathToImgControlAddPic.
                    if (rotationMode == 2)
                    {
                        if (orientation != _mode)
                        {
                            _mode = orientation;
                        }

                        if (orientation == 0)
                        {
                            sm = 0;
                        }
                        else if (orientation == 1)
                        {
                            sm = 180;
                        }
                        else if (orientation == 2)
                        {
                            sm = 0;
                        }
                        else if (orientation == 3)
                        {
                            sm = 180;
                        }
                    }
                    else
                    {
                        // Every mode other than 2, including 3 and any unknown value, takes the
                        // table with the tag's angle added. Mode 3 is not left unrotated here, and
                        // there is no fixedAngle fallback.
                        if (orientation != _mode)
                        {
                            _mode = orientation;
                        }

                        if (orientation == 0)
                        {
                            sm = 0 + paddAngle;
                        }
                        else if (orientation == 1)
                        {
                            sm = 270 + paddAngle;
                        }
                        else if (orientation == 2)
                        {
                            sm = 180 + paddAngle;
                        }
                        else if (orientation == 3)
                        {
                            sm = 90 + paddAngle;
                        }
                    }

                    TransformedBitmap trans = new TransformedBitmap();
                    trans.BeginInit();
                    trans.Source = result;
                    RotateTransform ro = new RotateTransform(sm);
                    trans.Transform = ro;
                    trans.EndInit();
                    trans.Freeze();
                    return trans;
                }
            }
            return result;
        }

        /// <summary>
        /// Decodes at nw by nh and records the orientation tag, but never rotates the image. It
        /// returns null for an empty path or for any exception while reading or decoding.
        /// </summary>
        public static BitmapSource api_PathToImgControl_old(string path, int nw = 0, int nh = 0)
        {
            if (path == "")
                return null;

            BitmapImage result = new BitmapImage();
            try
            {
                // The whole file is read into memory first, so the file itself is not held open
                // during decoding.
                MemoryStream bitmapStream = new MemoryStream(File.ReadAllBytes(path));

                int orient = 1;

                using (System.Drawing.Image img = System.Drawing.Image.
                    FromStream(bitmapStream))
                {
                    //Jpegなら
                    if (img.RawFormat.Guid ==
                        System.Drawing.Imaging.ImageFormat.Jpeg.Guid)
                    {
                        //回転情報：Orientation
                        System.Drawing.Imaging.PropertyItem pi =
                            img.PropertyItems.FirstOrDefault(p =>
                                p.Id == 274 && p.Type == 3);
                        if (pi != null && pi.Value.Length == 2)
                        {
                            orient = BitConverter.ToInt16(pi.Value, 0);
                        }
                    }
                }
                _orientationIn = orient;
                // The rewind is needed because the GDI+ read above left the memory stream at its
                // end.
                bitmapStream.Seek(0, SeekOrigin.Begin);

                result.BeginInit();
                result.CacheOption = BitmapCacheOption.OnLoad;
                //デコード後の画像の横幅。を0(読み込み時の幅）
                result.DecodePixelWidth = nw;
                //デコード後の画像の縦幅。を0(読み込み時の幅）
                result.DecodePixelHeight = nh;
                result.StreamSource = bitmapStream;
                result.EndInit();
                result.Freeze();

                result.StreamSource.Dispose();
                bitmapStream.Close();
                bitmapStream.Dispose();
            }
            catch
            {
                // Any failure, such as a missing file, an unreadable image or a bad decode size,
                // turns into a null return instead of an exception.
                result = null;
            }

            return result;
        }
        /// <summary>
        /// Finds a top-level window by its title only, with any class, and posts message 0x1029
        /// with lParam 500 without waiting for it to be handled.
        /// </summary>
        public static void closelock()
        {
            IntPtr hwnd = FindWindow(null, "Disconnected");
            PostMessage(hwnd, 0x1029, 0, 500);
        }

        /// <summary>
        /// Forces a full collection and runs pending finalizers, then asks Windows to trim the
        /// working set. Any exception is swallowed, so the call never fails visibly.
        /// </summary>
        public static void FlushMemory()
        {
            try
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    // Passing -1 for both limits is the Win32 convention for removing as many
                    // pages as possible from the working set.
                    SetProcessWorkingSetSize(System.Diagnostics.Process.
                        GetCurrentProcess().Handle, -1, -1);
                }
            }
            catch (Exception) { }
        }

        private const int ENUM_CURRENT_SETTINGS = -1;

        /// <summary>
        /// Fills a DEVMODE with the current settings of the default display and returns its dmScale
        /// field. Both loaders compare the result against 0 to 3.
        /// </summary>
        public static int GetDisplayAutoRotation()
        {
            DEVMODE mode = new DEVMODE();
            // EnumDisplaySettings uses dmSize to know how much of the structure it may fill, so it
            // must be set before the call.
            mode.dmSize = (short)Marshal.SizeOf(typeof(DEVMODE));
            EnumDisplaySettings(null, ENUM_CURRENT_SETTINGS, ref mode);
            mode.dmFields |= 1;
            mode.dmOrientation = 1;
            // The changes to dmFields and dmOrientation just above are made after the query and do
            // not affect the returned value.
            return mode.dmScale;
        }
    }
}
