// Stand-in for WPFMediaKit (camera preview library; not served): the capture element and the device list,
// showing the stand-in camera's frames as an Image.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using DirectShowLib;
using WPFMediaKit.DirectShow.MediaPlayers;

namespace WPFMediaKit.DirectShow.Controls
{
    public static class MultimediaUtil
    {
        /// <summary>Names of the video capture devices: the stand-in has one camera.</summary>
        public static string[] VideoInputNames
        {
            // Always this one name; WPFMediaKit lists the DirectShow video input devices found on
            // the machine.
            get { return new[] { StandInCamera.DeviceName }; }
        }
    }

    /// <summary>
    /// Derives from Image and shows frames through Source, whereas WPFMediaKit's element renders
    /// through its own Direct3D-based base class.
    /// </summary>
    public class VideoCaptureElement : Image
    {
        private string _videoCaptureSource;
        private StandInCamera _camera;
        private WriteableBitmap _frame;
        private readonly DispatcherTimer _frameTimer;

        public event EventHandler<VideoSetupArgs> VideoSetup;
        public event EventHandler<MediaFailedEventArgs> MediaFailed;
        public event RoutedEventHandler MediaOpened;
        public event RoutedEventHandler MediaClosed;
        public event RoutedEventHandler MediaEnded;

        public VideoCaptureElement()
        {
            // Frames come from a fixed 100 ms timer that draws synthetic images, not from a
            // capture device.
            _frameTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
            _frameTimer.Tick += OnFrameTick;
        }

        /// <summary>Setting a device name opens it (after the current dispatcher work, as a capture graph would).</summary>
        public string VideoCaptureSource
        {
            get { return _videoCaptureSource; }
            set
            {
                _videoCaptureSource = value;
                Close();
                if (!string.IsNullOrEmpty(value))
                    Dispatcher.BeginInvoke(new Action(Open), DispatcherPriority.Background);
            }
        }

        public bool HasVideo
        {
            get { return _camera != null; }
        }

        public void Control(Action<IAMCameraControl> action)
        {
            if (_camera != null)
                action(_camera);
        }

        /// <summary>Stops the frames; the stream then ends.</summary>
        public void Stop()
        {
            if (!_frameTimer.IsEnabled)
                return;
            _frameTimer.Stop();
            MediaEnded?.Invoke(this, new RoutedEventArgs());
        }

        public void Close()
        {
            _frameTimer.Stop();
            if (_camera == null)
                return;
            if (StandInCamera.InUse == _camera)
                StandInCamera.InUse = null;
            _camera = null;
            MediaClosed?.Invoke(this, new RoutedEventArgs());
        }

        private void Open()
        {
            if (_camera != null || string.IsNullOrEmpty(_videoCaptureSource))
                return;
            if (_videoCaptureSource != StandInCamera.DeviceName)
            {
                MediaFailed?.Invoke(this, new MediaFailedEventArgs("No capture device named " + _videoCaptureSource, null));
                return;
            }
            if (StandInCamera.InUse != null)
            {
                MediaFailed?.Invoke(this, new MediaFailedEventArgs("The capture device is in use", null));
                return;
            }

            var camera = new StandInCamera();
            var args = new VideoSetupArgs(camera);
            VideoSetup?.Invoke(this, args);
            if (args.MediaType != null)
            {
                camera.SetFormat(args.MediaType);
                DsUtils.FreeAMMediaType(args.MediaType);
            }

            StandInCamera.InUse = camera;
            _camera = camera;
            _frame = camera.CreateBitmap();
            camera.RenderFrame(_frame);
            Source = _frame;
            _frameTimer.Start();
            MediaOpened?.Invoke(this, new RoutedEventArgs());
        }

        private void OnFrameTick(object sender, EventArgs e)
        {
            if (_camera != null)
                _camera.RenderFrame(_frame);
        }
    }
}
