/*
 * A VirtualizingStackPanel that scrolls by moving a TranslateTransform rather than by moving its
 * children. Measure reports the full content size, and arrange shifts the render transform by the
 * current offsets and reports the viewport size back.
 */
namespace TelveRia.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;

    

    internal class MyVirtualizingStackPanel : VirtualizingStackPanel, IScrollInfo
    {
        public MyVirtualizingStackPanel()
            : base()
        {
            _transform = new TranslateTransform();
            this.RenderTransform = _transform;
        }

        #region IScrollInfo 成员

        TranslateTransform _transform;
        Size _viewportSize;
        Size _totalSize;

        protected override Size MeasureOverride(Size availableSize)
        {
            _viewportSize = availableSize;
            //因为决定滚动条可滚动区域，即最大变小值根据的是测量面积，
            //由于横向排列，测量面积也是横向，高度方向测量面积并不影响实际面积，所
            //以将测量面积的高方向设置为无限（在横竖两种滚动方式下测量面积当然是设为无限的）

            if (this.Orientation == System.Windows.Controls.Orientation.Horizontal)
            {
                availableSize = new Size(availableSize.Width, double.PositiveInfinity);
            }
            else
            {

                availableSize = new Size(double.PositiveInfinity, availableSize.Height);
            }
            // The result of the unbounded measure is kept in _totalSize and returned as the
            // desired size.
            _totalSize = base.MeasureOverride(availableSize);
            return _totalSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            base.ArrangeOverride(finalSize);


            if (this.ScrollOwner != null)
            {
                // Offsets are negated so content moves left or up as the offset grows.
                // InvalidateScrollInfo makes the ScrollViewer read the extent and offset again.
                _transform.Y = -this.VerticalOffset;
                _transform.X = -this.HorizontalOffset;
                this.ScrollOwner.InvalidateScrollInfo();
            }
            return _viewportSize;
        }
        #endregion
    }
}
