/*
 * Tracks left-button presses: the preview press handler records every press point and arms a drag
 * origin when the press hits the items panel directly, and mouse moves in Multiple mode pass that
 * origin to a RubberbandAdorner on the adorner layer.
 */
#region

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

#endregion

namespace TelveRia.Controls
{
    internal class SelectableListBox : ListBox
    {
        public Point? _startDown;
        private Point? _dragStartPoint;

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (SelectionMode == SelectionMode.Multiple)
            {
                // Drops the origin on the first move made without the left button, so each rubber
                // band needs a fresh press.
                if (e.LeftButton != MouseButtonState.Pressed)
                    _dragStartPoint = null;

                if (_dragStartPoint.HasValue)
                {
                    var layer = AdornerLayer.GetAdornerLayer(this);
                    if (layer != null)
                    {
                        var adorner = new RubberbandAdorner(this, _dragStartPoint);
                        if (adorner != null)
                            layer.Add(adorner);
                    }
                    e.Handled = true;
                }
            }
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            _startDown = null;
        }
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            _startDown = e.GetPosition(this);
            base.OnPreviewMouseLeftButtonDown(e);
            // Only a press on the panel itself, not inside an item, arms the drag origin.
            if (e.Source == this)
                if (e.OriginalSource is VirtualizingStackPanel)
                {
                    _dragStartPoint = e.GetPosition(this);
                }
        }
    }
}
