/*
 * Thumbs on the edges and corners of a CropImage's crop window. Dragging a thumb moves that side of
 * the window by changing the CropImage margins (Col1/Col3 for left/right, Row1/Row3 for top/bottom),
 * kept inside the image and leaving the window at least MinWidth x MinHeight of the CropImage.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace LeNoteCtrls.Adorners
{
    public class ResizeAdorner : Adorner
    {
        private const double ThumbSize = 16;

        private readonly CropImage _cropImage;
        private readonly FrameworkElement _cropWindow;
        private readonly VisualCollection _visuals;
        private readonly Thumb _left, _top, _right, _bottom, _topLeft, _topRight, _bottomLeft, _bottomRight;

        public ResizeAdorner(UIElement adorned, FrameworkElement cropWindow)
            : base(adorned)
        {
            _cropImage = adorned as CropImage;
            _cropWindow = cropWindow;
            _visuals = new VisualCollection(this);

            _left = CreateThumb(Cursors.SizeWE, -1, 0);
            _right = CreateThumb(Cursors.SizeWE, 1, 0);
            _top = CreateThumb(Cursors.SizeNS, 0, -1);
            _bottom = CreateThumb(Cursors.SizeNS, 0, 1);
            _topLeft = CreateThumb(Cursors.SizeNWSE, -1, -1);
            _bottomRight = CreateThumb(Cursors.SizeNWSE, 1, 1);
            _topRight = CreateThumb(Cursors.SizeNESW, 1, -1);
            _bottomLeft = CreateThumb(Cursors.SizeNESW, -1, 1);

            // The window's size changes after the grid is laid out again; the thumbs follow it.
            _cropWindow.SizeChanged += (sender, args) => InvalidateArrange();
        }

        /// <summary>
        /// sideX/sideY: -1 moves the left/top side, 1 the right/bottom side, 0 leaves that axis.
        /// </summary>
        private Thumb CreateThumb(Cursor cursor, int sideX, int sideY)
        {
            var thumb = new Thumb
            {
                Width = ThumbSize,
                Height = ThumbSize,
                Cursor = cursor,
                Background = Brushes.White,
                BorderBrush = Brushes.DodgerBlue,
                BorderThickness = new Thickness(1)
            };
            thumb.DragDelta += (sender, args) => Resize(sideX * args.HorizontalChange, sideY * args.VerticalChange, sideX, sideY);
            _visuals.Add(thumb);
            return thumb;
        }

        /// <summary>
        /// dx/dy are how far the moved side goes outward. For example, in a 600-wide overlay with
        /// Col1 100, Col3 100 and MinWidth 50, dragging the left thumb 500 to the right stops at
        /// Col1 450, leaving a 50-wide window.
        /// </summary>
        private void Resize(double dx, double dy, int sideX, int sideY)
        {
            if (_cropImage == null)
                return;
            double width = _cropImage.ActualWidth;
            double height = _cropImage.ActualHeight;
            double col1 = _cropImage.Col1.Width.Value;
            double col3 = _cropImage.Col3.Width.Value;
            double row1 = _cropImage.Row1.Height.Value;
            double row3 = _cropImage.Row3.Height.Value;

            if (sideX < 0)
            {
                _cropImage.Col1.Width = new GridLength(Clamp(col1 - dx, width - col3 - _cropImage.MinWidth));
            }
            else if (sideX > 0)
            {
                _cropImage.Col3.Width = new GridLength(Clamp(col3 - dx, width - col1 - _cropImage.MinWidth));
            }
            if (sideY < 0)
            {
                _cropImage.Row1.Height = new GridLength(Clamp(row1 - dy, height - row3 - _cropImage.MinHeight));
            }
            else if (sideY > 0)
            {
                _cropImage.Row3.Height = new GridLength(Clamp(row3 - dy, height - row1 - _cropImage.MinHeight));
            }
        }

        /// <summary>
        /// A margin lies between 0 (the image edge) and max (the window at its minimum size).
        /// </summary>
        private static double Clamp(double margin, double max)
        {
            return Math.Max(0, Math.Min(margin, max));
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // The crop window's bounds in the overlay's coordinates.
            Rect rect = _cropWindow.TransformToAncestor(AdornedElement).TransformBounds(new Rect(_cropWindow.RenderSize));
            double midX = rect.Left + rect.Width / 2;
            double midY = rect.Top + rect.Height / 2;

            ArrangeThumb(_left, rect.Left, midY);
            ArrangeThumb(_right, rect.Right, midY);
            ArrangeThumb(_top, midX, rect.Top);
            ArrangeThumb(_bottom, midX, rect.Bottom);
            ArrangeThumb(_topLeft, rect.Left, rect.Top);
            ArrangeThumb(_topRight, rect.Right, rect.Top);
            ArrangeThumb(_bottomLeft, rect.Left, rect.Bottom);
            ArrangeThumb(_bottomRight, rect.Right, rect.Bottom);
            return finalSize;
        }

        private static void ArrangeThumb(Thumb thumb, double x, double y)
        {
            thumb.Arrange(new Rect(x - ThumbSize / 2, y - ThumbSize / 2, ThumbSize, ThumbSize));
        }

        protected override int VisualChildrenCount
        {
            get { return _visuals.Count; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return _visuals[index];
        }
    }
}
