// Stand-in for WPFMediaKit (camera preview library; not served): the one camera of the stand-in. It offers three
// capture sizes, a zoom control and makes its own frames (colour bars and a grey ramp with a moving band).
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DirectShowLib;

namespace WPFMediaKit.DirectShow.Controls
{
    internal class StandInCamera : IAMStreamConfig, IAMCameraControl
    {
        public const string DeviceName = "LeNote Stand-in Camera";

        private static readonly int[,] Sizes = { { 640, 480 }, { 1280, 720 }, { 1920, 1080 } };
        private static readonly int[] Bars = { 0xC0C0C0, 0xC0C000, 0x00C0C0, 0x00C000, 0xC000C0, 0xC00000, 0x0000C0, 0x101010 };
        private const int ZoomMin = 100, ZoomMax = 400, ZoomStep = 10;

        internal static StandInCamera InUse;

        private int _width = 640, _height = 480;
        private int _zoom = ZoomMin;
        private int[] _pattern;
        private int _tick;

        public int Width { get { return _width; } }
        public int Height { get { return _height; } }

        public int GetFormat(out AMMediaType pmt)
        {
            pmt = DsUtils.CreateVideoMediaType(_width, _height);
            return 0;
        }

        public int GetNumberOfCapabilities(out int piCount, out int piSize)
        {
            piCount = Sizes.GetLength(0);
            piSize = Marshal.SizeOf(typeof(VideoStreamConfigCaps));
            return 0;
        }

        public int GetStreamCaps(int iIndex, out AMMediaType ppmt, IntPtr pSCC)
        {
            if (iIndex < 0 || iIndex >= Sizes.GetLength(0))
            {
                ppmt = null;
                return -1;
            }
            int w = Sizes[iIndex, 0], h = Sizes[iIndex, 1];
            ppmt = DsUtils.CreateVideoMediaType(w, h);
            var caps = new VideoStreamConfigCaps
            {
                guid = FormatType.VideoInfo,
                InputSize = new DsSize { Width = w, Height = h },
                MinOutputSize = new DsSize { Width = w, Height = h },
                MaxOutputSize = new DsSize { Width = w, Height = h }
            };
            Marshal.StructureToPtr(caps, pSCC, false);
            return 0;
        }

        /// <summary>Takes the frame size of the media type chosen in VideoSetup (ignored if it has none).</summary>
        public void SetFormat(AMMediaType mediaType)
        {
            VideoFormat format = DsUtils.GetVideoFormat(mediaType);
            if (format.Width > 0 && format.Height > 0)
            {
                _width = format.Width;
                _height = format.Height;
                _pattern = null;
            }
        }

        public int GetRange(CameraControlProperty Property, out int pMin, out int pMax, out int pSteppingDelta, out int pDefault, out CameraControlFlags pCapsFlags)
        {
            if (Property != CameraControlProperty.Zoom)
            {
                pMin = pMax = pSteppingDelta = pDefault = 0;
                pCapsFlags = CameraControlFlags.None;
                return -1;
            }
            pMin = ZoomMin;
            pMax = ZoomMax;
            pSteppingDelta = ZoomStep;
            pDefault = ZoomMin;
            pCapsFlags = CameraControlFlags.Manual;
            return 0;
        }

        public int Set(CameraControlProperty Property, int lValue, CameraControlFlags Flags)
        {
            if (Property != CameraControlProperty.Zoom)
                return -1;
            // Flags is ignored, so CameraControlFlags.Auto still fixes the zoom; DirectShow
            // cameras given the auto flag adjust the property themselves.
            int zoom = Math.Max(ZoomMin, Math.Min(ZoomMax, lValue));
            if (zoom != _zoom)
            {
                _zoom = zoom;
                _pattern = null;
            }
            return 0;
        }

        /// <summary>Draws the next frame into the bitmap (which has the camera's size, Bgr32).</summary>
        public void RenderFrame(WriteableBitmap bitmap)
        {
            if (_pattern == null)
                _pattern = MakePattern();

            int stride = _width * 4;
            bitmap.WritePixels(new Int32Rect(0, 0, _width, _height), _pattern, stride, 0);

            int band = Math.Max(1, _height / 20);
            int top = (_tick * 8) % (_height - band);
            var rows = new int[_width * band];
            for (int i = 0; i < rows.Length; i++)
                rows[i] = 0xF0F0F0;
            bitmap.WritePixels(new Int32Rect(0, top, _width, band), rows, stride, 0);
            _tick++;
        }

        private int[] MakePattern()
        {
            var pixels = new int[_width * _height];
            double scale = _zoom / (double)ZoomMin;
            double cx = _width / 2d, cy = _height / 2d;
            for (int y = 0; y < _height; y++)
            {
                double sy = cy + (y - cy) / scale;
                for (int x = 0; x < _width; x++)
                {
                    double sx = cx + (x - cx) / scale;
                    int color;
                    if (sy < _height * 2 / 3d)
                    {
                        color = Bars[Math.Min(Bars.Length - 1, (int)(sx * Bars.Length / _width))];
                    }
                    else
                    {
                        int grey = (int)(sx * 255 / _width);
                        color = (grey << 16) | (grey << 8) | grey;
                    }
                    pixels[y * _width + x] = color;
                }
            }
            return pixels;
        }

        public WriteableBitmap CreateBitmap()
        {
            return new WriteableBitmap(_width, _height, 96d, 96d, PixelFormats.Bgr32, null);
        }
    }
}
