/*
 * Animates a multi-frame GIF inside an Image by composing all frames up front and swapping them on
 * a timer. A Source change resets the state, looks for a GIF decoder for the new source and builds
 * full-size frames with their delays; when none can be built, the control draws as a plain Image.
 * One DispatcherTimer advances _frameIndex and asks for a redraw, and OnRender draws the current
 * frame.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace KTPenEngine
{
    /// <summary>
    /// An Image that plays an animated GIF: when Source is a GIF of several frames, the frames are
    /// composed to full size once and drawn in turn, each for its own delay, while the control is
    /// visible (from the first frame each time it is shown). Setting Source to null stops it.
    /// </summary>
    public class GifImage : Image
    {
        /// <summary>
        /// One timer for the control's whole lifetime; its Interval is reset to the current frame's
        /// delay each time it starts or ticks.
        /// </summary>
        private readonly DispatcherTimer _timer = new DispatcherTimer();
        /// <summary>
        /// Composed full-size frames, matched by position with _delays; both are null whenever the
        /// source is not an animated GIF.
        /// </summary>
        private List<BitmapSource> _frames;
        private List<TimeSpan> _delays;
        private int _frameIndex;

        public GifImage()
        {
            _timer.Tick += Timer_Tick;
            IsVisibleChanged += GifImage_IsVisibleChanged;
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == SourceProperty)
            {
                // Clearing first means that a failed or single-frame load leaves _frames null, and
                // OnRender then falls back to the base Image.
                _timer.Stop();
                _frames = null;
                _delays = null;
                _frameIndex = 0;
                LoadFrames(GetDecoder(e.NewValue as ImageSource));
                // A hidden control waits; the visibility handler starts it once it is shown.
                if (_frames != null && IsVisible)
                {
                    Play();
                }
            }
        }

        protected override void OnRender(DrawingContext dc)
        {
            if (_frames == null)
            {
                base.OnRender(dc);
                return;
            }
            // Draws the composed frame stretched over the full RenderSize.
            dc.DrawImage(_frames[_frameIndex], new Rect(RenderSize));
        }

        private void GifImage_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            _timer.Stop();
            if (_frames != null && IsVisible)
            {
                _frameIndex = 0;
                InvalidateVisual();
                Play();
            }
        }

        private void Play()
        {
            _timer.Interval = _delays[_frameIndex];
            _timer.Start();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // Wraps round: with 3 frames the index goes 0, 1, 2, 0, and the new Interval keeps the
            // frame just selected on screen for its own delay.
            _frameIndex = (_frameIndex + 1) % _frames.Count;
            _timer.Interval = _delays[_frameIndex];
            InvalidateVisual();
        }

        private static GifBitmapDecoder GetDecoder(ImageSource source)
        {
            BitmapFrame frame = source as BitmapFrame;
            if (frame != null)
            {
                return frame.Decoder as GifBitmapDecoder;
            }
            BitmapImage image = source as BitmapImage;
            if (image != null && image.UriSource != null)
            {
                // A relative UriSource is resolved against BaseUri when there is one; a
                // BitmapImage built from a stream has no UriSource and yields null.
                Uri uri = image.UriSource.IsAbsoluteUri || image.BaseUri == null ? image.UriSource : new Uri(image.BaseUri, image.UriSource);
                // Opens a second decoder on the same URI with OnLoad caching; the as-cast yields
                // null for any format other than GIF.
                return BitmapDecoder.Create(uri, BitmapCreateOptions.None, BitmapCacheOption.OnLoad) as GifBitmapDecoder;
            }
            return null;
        }

        /// <summary>
        /// Each GIF frame holds only its changed area at an offset; it is drawn over what the
        /// previous frame left, as that frame's disposal says (2 clears its area, 3 restores the
        /// image before it). The delay is in hundredths of a second; 0 counts as 0.1 s.
        /// </summary>
        private void LoadFrames(GifBitmapDecoder decoder)
        {
            // Single-frame images are left to the base Image.
            if (decoder == null || decoder.Frames.Count < 2)
            {
                return;
            }
            BitmapMetadata screen = decoder.Metadata;
            // The GIF's logical screen size is the canvas every frame is composed on; GetQuery
            // returns 0 when it is missing, and the first frame's size is used instead.
            int width = GetQuery(screen, "/logscrdesc/Width");
            int height = GetQuery(screen, "/logscrdesc/Height");
            if (width == 0 || height == 0)
            {
                width = decoder.Frames[0].PixelWidth;
                height = decoder.Frames[0].PixelHeight;
            }
            Rect full = new Rect(0, 0, width, height);
            List<BitmapSource> frames = new List<BitmapSource>();
            List<TimeSpan> delays = new List<TimeSpan>();
            // The picture that the next frame is drawn over; null before the first frame.
            BitmapSource under = null;
            foreach (BitmapFrame frame in decoder.Frames)
            {
                BitmapMetadata meta = frame.Metadata as BitmapMetadata;
                // The position comes from the frame's Left and Top, the size from its own pixels.
                Rect area = new Rect(GetQuery(meta, "/imgdesc/Left"), GetQuery(meta, "/imgdesc/Top"), frame.PixelWidth, frame.PixelHeight);
                DrawingVisual visual = new DrawingVisual();
                using (DrawingContext dc = visual.RenderOpen())
                {
                    if (under != null)
                    {
                        dc.DrawImage(under, full);
                    }
                    dc.DrawImage(frame, area);
                }
                BitmapSource composed = Render(visual, width, height);
                frames.Add(composed);
                int delay = GetQuery(meta, "/grctlext/Delay");
                // Example: a delay value of 5 gives 50 ms.
                delays.Add(TimeSpan.FromMilliseconds(delay > 0 ? delay * 10 : 100));
                int disposal = GetQuery(meta, "/grctlext/Disposal");
                if (disposal == 2)
                {
                    visual = new DrawingVisual();
                    using (DrawingContext dc = visual.RenderOpen())
                    {
                        // Everything outside this frame's area is kept, and its area is left
                        // transparent.
                        dc.PushClip(new CombinedGeometry(GeometryCombineMode.Exclude, new RectangleGeometry(full), new RectangleGeometry(area)));
                        dc.DrawImage(composed, full);
                        dc.Pop();
                    }
                    under = Render(visual, width, height);
                }
                else if (disposal != 3)
                {
                    // Any disposal other than 2 or 3 keeps the composed frame as the base; for 3,
                    // under keeps its earlier value.
                    under = composed;
                }
            }
            _frames = frames;
            _delays = delays;
        }

        private static BitmapSource Render(Visual visual, int width, int height)
        {
            // At 96 DPI one pixel is one unit, and Pbgra32 keeps transparency; Freeze makes the
            // bitmap immutable.
            RenderTargetBitmap bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            bitmap.Freeze();
            return bitmap;
        }

        private static int GetQuery(BitmapMetadata meta, string query)
        {
            // Missing metadata or a missing key reads as 0, which the callers treat as unset or as
            // no offset.
            if (meta == null || !meta.ContainsQuery(query))
            {
                return 0;
            }
            return Convert.ToInt32(meta.GetQuery(query));
        }
    }
}
