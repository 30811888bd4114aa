/*
 * Grid-based page turner that copies ItemsSource into _items and shows one item at a time in
 * _pageHost. A one- or two-finger swipe moves the page through _dragTransform. Releasing beyond a
 * quarter of the width calls TurnPage, which snapshots the old page into _turnImage, switches the
 * host to the new page at once, and slides the snapshot out while _isRendering blocks further
 * turns and drags. The "n / total" text is refreshed on every page change and can be rotated to
 * match the screen. The source is copied, not observed, so callers must call RefreshItems after
 * adding or removing pages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using KTPenEngine;

namespace TelveRia.NotePage
{
    /// <summary>
    /// 翻页控件：一次显示 ItemsSource 中的一页，手指滑动或 TurnPage 翻页（旧页截图滑出），底部显示页码
    /// </summary>
    public class BookControl : Grid, IBook
    {
        /// <summary>
        /// In milliseconds; a dropped page springs back in half this time, 150 ms.
        /// </summary>
        private const double TurnDuration = 300d;

        private readonly ContentControl _pageHost = new ContentControl();
        private readonly Image _turnImage = new Image();
        private readonly TextBlock _pageNumber = new TextBlock();
        private readonly TranslateTransform _dragTransform = new TranslateTransform();
        private readonly TranslateTransform _turnTransform = new TranslateTransform();
        private readonly RotateTransform _numberAngle = new RotateTransform();
        private readonly List<object> _items = new List<object>();

        private IEnumerable _itemsSource;
        /// <summary>
        /// -1 means no page is shown; CurrentPage then returns null and the page number text is
        /// empty.
        /// </summary>
        private int _pageIndex = -1;
        private bool _isRendering;
        private bool _isDragging;
        /// <summary>
        /// Sum of horizontal finger movement since the drag began; its sign later picks the turn
        /// direction.
        /// </summary>
        private double _dragOffset;

        public event EventHandler CannotTurnPage;
        public event EventHandler AnimationCompleted;

        public BookControl()
        {
            // Clipping keeps the sliding snapshot from being drawn outside the control while it
            // moves past the edge.
            this.ClipToBounds = true;
            this.Focusable = true;
            _pageHost.RenderTransform = _dragTransform;
            _pageHost.Focusable = false;
            _turnImage.RenderTransform = _turnTransform;
            // The snapshot ignores hit testing, so touches during an animation still reach the
            // control.
            _turnImage.IsHitTestVisible = false;
            _turnImage.Visibility = Visibility.Collapsed;
            _pageNumber.HorizontalAlignment = HorizontalAlignment.Center;
            _pageNumber.VerticalAlignment = VerticalAlignment.Bottom;
            _pageNumber.Margin = new Thickness(0, 0, 0, 12);
            _pageNumber.Foreground = Brushes.Gray;
            _pageNumber.IsHitTestVisible = false;
            _pageNumber.RenderTransformOrigin = new Point(0.5, 0.5);
            _pageNumber.RenderTransform = _numberAngle;
            // The order children are added sets drawing order: the live page at the bottom, the
            // turning snapshot over it, and the page number on top.
            this.Children.Add(_pageHost);
            this.Children.Add(_turnImage);
            this.Children.Add(_pageNumber);

            this.ManipulationDelta += BookControl_ManipulationDelta;
            this.ManipulationCompleted += BookControl_ManipulationCompleted;
        }

        /// <summary>
        /// 当前页序号（从0开始），没有页时为-1
        /// </summary>
        public int PageIndex
        {
            get { return _pageIndex; }
        }

        /// <summary>
        /// 当前显示的页
        /// </summary>
        public object CurrentPage
        {
            // Guards both ends, so -1 or an index left stale by a shrunken list gives null instead
            // of throwing.
            get { return _pageIndex >= 0 && _pageIndex < _items.Count ? _items[_pageIndex] : null; }
        }

        /// <summary>
        /// 为真时单指滑动翻页，否则需两指
        /// </summary>
        public bool IsOneTouch { get; set; }

        public int MaxPageCount
        {
            get { return _items.Count; }
        }

        public bool IsRendering
        {
            get { return _isRendering; }
        }

        public IEnumerable ItemsSource
        {
            get { return _itemsSource; }
            set
            {
                _itemsSource = value;
                RefreshItems();
            }
        }

        /// <summary>
        /// 重新读取 ItemsSource（增删页之后），当前页序号保持在范围内
        /// </summary>
        public void RefreshItems()
        {
            // Clamping examples: on page index 4 with a new list of 3, Min(4, 2) shows index 2,
            // the last page. With an empty list the index becomes -1 and nothing is shown. With
            // index -1 and a new list of 5, Min(-1, 4) is -1, so it is raised to 0.
            _items.Clear();
            if (_itemsSource != null)
            {
                foreach (var item in _itemsSource)
                    _items.Add(item);
            }
            int index = Math.Min(_pageIndex, _items.Count - 1);
            if (index < 0 && _items.Count > 0)
                index = 0;
            // Unlike SetStartPage this does not clear drag or animation state.
            ShowPage(index);
        }

        public void ShowPageNumber()
        {
            _pageNumber.Visibility = Visibility.Visible;
        }

        public void HidePageNumber()
        {
            _pageNumber.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// 按屏幕朝向（0-3）旋转页码
        /// </summary>
        /// <param name="mode"></param>
        public void RotateTransBook(int mode)
        {
            // Mode 1 gives 270 degrees and mode 3 gives 90; any value outside 1 to 3, including 0,
            // resets to upright.
            switch (mode)
            {
                case 1:
                    _numberAngle.Angle = 270d;
                    break;
                case 2:
                    _numberAngle.Angle = 180d;
                    break;
                case 3:
                    _numberAngle.Angle = 90d;
                    break;
                default:
                    _numberAngle.Angle = 0d;
                    break;
            }
        }

        /// <summary>
        /// 把当前页截图放到翻页层上，翻页动画滑动的是这张截图
        /// </summary>
        public void SnapshotPage()
        {
            // Sizes are truncated, so 799.6 becomes 799. A zero size or an empty host clears the
            // snapshot, and TurnPage then skips the animation.
            int w = (int)_pageHost.ActualWidth;
            int h = (int)_pageHost.ActualHeight;
            if (w <= 0 || h <= 0 || _pageHost.Content == null)
            {
                _turnImage.Source = null;
                return;
            }
            // At 96 DPI one bitmap pixel equals one device-independent unit, so the snapshot lines
            // up with the live page.
            var bmp = new RenderTargetBitmap(w, h, 96d, 96d, PixelFormats.Pbgra32);
            bmp.Render(_pageHost);
            _turnImage.Source = bmp;
        }

        /// <summary>
        /// 清除起始页：不再显示任何页
        /// </summary>
        public void ClearStartPage()
        {
            ClearPageStatus();
            _pageHost.Content = null;
            _pageIndex = -1;
            UpdatePageNumber();
        }

        /// <summary>
        /// 不带动画地显示指定页
        /// </summary>
        /// <param name="pageindex"></param>
        public void SetStartPage(int pageindex)
        {
            // An out-of-range index is ignored and the current page stays.
            if (pageindex < 0 || pageindex >= _items.Count)
                return;
            ClearPageStatus();
            ShowPage(pageindex);
        }

        /// <summary>
        /// 放弃正在拖动的页，页面回到原位
        /// </summary>
        public void DropPage()
        {
            _isDragging = false;
            _dragOffset = 0d;
            // The running animation is removed first, so X falls back to its base value, which
            // ManipulationDelta set to the last drag offset. The new animation then starts from
            // there. After it ends the animation holds 0 while the base value keeps the old
            // offset. ClearDrag and ManipulationDelta both remove the animation before setting X.
            _dragTransform.BeginAnimation(TranslateTransform.XProperty, null);
            var back = new DoubleAnimation(_dragTransform.X, 0d, TimeSpan.FromMilliseconds(TurnDuration / 2));
            _dragTransform.BeginAnimation(TranslateTransform.XProperty, back);
        }

        public bool IsPageDragging()
        {
            return _isDragging;
        }

        /// <summary>
        /// 清除拖动和动画状态
        /// </summary>
        public void ClearPageStatus()
        {
            ClearDrag();
            _turnTransform.BeginAnimation(TranslateTransform.XProperty, null);
            _turnImage.Visibility = Visibility.Collapsed;
            _turnImage.Source = null;
            _isRendering = false;
        }

        /// <summary>
        /// 向后（forward）或向前翻一页；不能翻时触发 CannotTurnPage 并返回 false
        /// </summary>
        /// <param name="forward"></param>
        /// <returns></returns>
        public bool TurnPage(bool forward)
        {
            // Example: on index 0 of 3 pages, forward asks for 1 and back asks for -1, which is
            // refused.
            int index = _pageIndex + (forward ? 1 : -1);
            // A turn is refused while an animation runs or at either end. A page being dragged
            // springs back, and listeners are told through CannotTurnPage.
            if (_isRendering || index < 0 || index >= _items.Count)
            {
                if (_isDragging)
                    DropPage();
                CannotTurnPage?.Invoke(this, EventArgs.Empty);
                return false;
            }

            // The offset is read before ClearDrag sets X to 0, so the snapshot keeps moving from
            // where the finger released it.
            double from = _dragTransform.X;
            ClearDrag();
            // The snapshot has to be taken before ShowPage, because afterwards the host already
            // shows the new page.
            SnapshotPage();
            ShowPage(index);

            double width = this.ActualWidth;
            // With nothing to animate, AnimationCompleted is still raised at once, so a successful
            // turn always ends with that event.
            if (_turnImage.Source == null || width <= 0)
            {
                AnimationCompleted?.Invoke(this, EventArgs.Empty);
                return true;
            }

            _isRendering = true;
            _turnImage.Visibility = Visibility.Visible;
            // Forward slides the old page left, back slides it right. Example: width 800, released
            // at -300 going forward, so the snapshot moves from -300 to -800 over 300 ms.
            var slide = new DoubleAnimation(from, forward ? -width : width, TimeSpan.FromMilliseconds(TurnDuration));
            slide.Completed += (s, e) =>
            {
                // Removing the animation returns the snapshot's X to its base value, 0, ready for
                // the next turn; _isRendering is cleared before listeners run, so they may turn
                // again.
                _turnTransform.BeginAnimation(TranslateTransform.XProperty, null);
                _turnImage.Visibility = Visibility.Collapsed;
                _turnImage.Source = null;
                _isRendering = false;
                AnimationCompleted?.Invoke(this, EventArgs.Empty);
            };
            _turnTransform.BeginAnimation(TranslateTransform.XProperty, slide);
            return true;
        }

        private void ClearDrag()
        {
            _isDragging = false;
            _dragOffset = 0d;
            // The animation is removed before X is set; otherwise a held animation value would
            // hide the new base value.
            _dragTransform.BeginAnimation(TranslateTransform.XProperty, null);
            _dragTransform.X = 0d;
        }

        private void ShowPage(int index)
        {
            _pageIndex = index;
            object page = CurrentPage;
            if (!ReferenceEquals(_pageHost.Content, page))
                _pageHost.Content = page;
            UpdatePageNumber();
        }

        private void UpdatePageNumber()
        {
            // Example: index 2 of 10 pages shows "3 / 10"; index -1 shows nothing.
            _pageNumber.Text = _pageIndex >= 0 ? (_pageIndex + 1) + " / " + _items.Count : string.Empty;
        }

        private bool IsTurnGesture(ManipulationDeltaEventArgs e)
        {
            // Manipulators is only enumerable, so the fingers are counted by walking it.
            int count = 0;
            foreach (var item in e.Manipulators)
                count++;
            // The count must match exactly: with IsOneTouch false, one finger or three fingers
            // never start a drag.
            return IsOneTouch ? count == 1 : count == 2;
        }

        private void BookControl_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            if (_isRendering || _items.Count == 0)
                return;
            // The finger count is checked only before a drag starts; once dragging, later deltas
            // are followed whatever the count.
            if (!_isDragging && !IsTurnGesture(e))
                return;

            _isDragging = true;
            _dragOffset += e.DeltaManipulation.Translation.X;
            _dragTransform.BeginAnimation(TranslateTransform.XProperty, null);
            _dragTransform.X = _dragOffset;
        }

        private void BookControl_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            if (!_isDragging)
                return;

            // Example: width 800 needs more than 200 units of movement. A negative offset, meaning
            // the finger moved left, turns forward; anything shorter springs back through
            // DropPage.
            if (Math.Abs(_dragOffset) > this.ActualWidth / 4)
                TurnPage(_dragOffset < 0);
            else
                DropPage();
        }
    }
}
