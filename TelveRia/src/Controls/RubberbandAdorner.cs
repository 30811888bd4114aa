/*
 * The rubber band of SelectableListBox: captures the mouse from the first move, draws a dashed
 * rectangle from the press point to the pointer, selects the list items it touches and removes
 * itself from the adorner layer on mouse-up.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace TelveRia.Controls
{
    /// <summary>
    /// The band is empty until the first move with the left button held, so a plain click draws and
    /// selects nothing.
    /// </summary>
    internal class RubberbandAdorner : Adorner
    {
        private readonly Point? _startPoint;
        private Point? _endPoint;
        private readonly Pen _rubberbandPen;
        private readonly ListBox _listBox;

        public RubberbandAdorner(UIElement adornedElement, Point? dragStartPoint)
            : base(adornedElement)
        {
            _startPoint = dragStartPoint;
            // When the adorned element is not a ListBox, this is null: the band is still drawn,
            // but UpdateSelection selects nothing.
            _listBox = adornedElement as ListBox;
            _rubberbandPen = new Pen(Brushes.LightSlateGray, 1);
            // Dashes and gaps are each two pen widths long, and the pattern starts one width in.
            _rubberbandPen.DashStyle = new DashStyle(new double[] { 2 }, 1);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Capture keeps later moves and the button release coming to the adorner even when
                // the pointer leaves the list.
                if (!IsMouseCaptured)
                    CaptureMouse();
                _endPoint = e.GetPosition(this);
                UpdateSelection();
                InvalidateVisual();
            }
            else if (IsMouseCaptured)
            {
                // A move without the button only lets the mouse go; the adorner stays in the layer
                // until OnMouseUp removes it.
                ReleaseMouseCapture();
            }
            e.Handled = true;
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            if (IsMouseCaptured)
                ReleaseMouseCapture();
            // Once removed, the adorner is finished; the next drag needs a new adorner.
            var layer = AdornerLayer.GetAdornerLayer(AdornedElement);
            if (layer != null)
                layer.Remove(this);
            e.Handled = true;
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            // A transparent fill keeps the mouse events on the adorner while it is shown.
            dc.DrawRectangle(Brushes.Transparent, null, new Rect(RenderSize));
            if (_startPoint.HasValue && _endPoint.HasValue)
                dc.DrawRectangle(Brushes.Transparent, _rubberbandPen, new Rect(_startPoint.Value, _endPoint.Value));
        }

        /// <summary>
        /// Selection is rebuilt on every move: each item is selected exactly when its bounds meet
        /// the band, so items the band has left are deselected again.
        /// </summary>
        private void UpdateSelection()
        {
            if (_listBox == null || !_startPoint.HasValue || !_endPoint.HasValue)
                return;
            // Rect built from two points contains both whichever corner is which, so dragging up
            // or to the left works too.
            var band = new Rect(_startPoint.Value, _endPoint.Value);
            foreach (object item in _listBox.Items)
            {
                var container = _listBox.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
                // Items without a realized container (for example, virtualized) and hidden items
                // keep whatever selection they had.
                if (container == null || !container.IsVisible)
                    continue;
                // Container bounds in list coordinates, the space the band points are compared in.
                Rect bounds = container.TransformToAncestor(_listBox).TransformBounds(new Rect(container.RenderSize));
                container.IsSelected = band.IntersectsWith(bounds);
            }
        }
    }
}
