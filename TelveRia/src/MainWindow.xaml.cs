/*
 * Code-behind for the main notebook window. It rotates the layout and swaps the minimum size to
 * match the display rotation mode, and it handles dragging books and pages. A drag starts in a
 * preview mouse-move handler once the pointer passes the system drag distance, and it carries
 * either a Book or an ArrayList of new PageListItem objects. While it moves, DragOver shows a
 * floating image. On drop, the handler computes a target and hands the move to the view model.
 * After rendering, a timer brings the window forward and shows the Bluetooth and lock-screen note
 * prompts.
 */
using KTPenEngine;
using KTPenEngine.Extension;
using LeNoteApi;
using TelveRia.Controls;
using TelveRia.Helpers;
using TelveRia.MyUserControl;
using TelveRia.NotePage;
using TelveRia.PopupWindows;
using TelveRia.SoundClass;
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using TelveRia.Properties;
using System.Windows.Markup;
using KTControls;
using TelveRia;
using Microsoft.Win32;
using System.Threading;

namespace TelveRia
{
    public partial class MainWindow
    {
        /// <summary>
        /// Minimum window size in fitted units; Window_SizeChanged swaps the pair when the layout
        /// is rotated by 90 or 270 degrees.
        /// </summary>
        private double _minWidth = DP.CalcValueFit(2580);
        private double _minHeight = DP.CalcValueFit(1620);
        /// <summary>
        /// Set by OnDragBook when the pointer is above the list or inside its bottom strip, and
        /// cleared when it is back inside the usable band.
        /// </summary>
        public bool m_isout;
        /// <summary>
        /// Window handed to SetPrev; it is closed when a later call replaces it.
        /// </summary>
        public Window m_prewin = null;

        /// <summary>
        /// View model and DataContext; the drop and button handlers forward their work to it.
        /// </summary>
        public MainViewModel _view;
        internal Guide _guide;
        #region dragOver

        ///DragOver Support

        private double m_bookwidth = DP.CalcValueByWidth(655);
        /// <summary>
        /// Offsets added to a book item's window position to place the pageinbook marker over that
        /// book during a page drag.
        /// </summary>
        private double pageInBookTop = DP.CalcValueFit(180);
        private double pageInBookLeft = DP.CalcValueByWidth(60);
        #endregion
        /// <summary>
        /// Last rotation mode reported by SNoteAPI.GetDisplayAutoRotation, or -1 before the first
        /// size change; Booklistviewm_OnDragOver reads modes 1 and 3 to swap coordinates.
        /// </summary>
        internal int _mode = -1;
        /// <summary>
        /// Moves the insertion indicator to the gap nearest the pointer while a book is dragged;
        /// pos is relative to BooksListBox.
        /// </summary>
        public void OnDragBook(Point pos)
        {


            var cnt = BooksListBox.Items.Count;
            if (cnt <= 0) return;
            // Fallback used when the first container is not generated: half the list's height.
            var itemwidth = BooksListBox.ActualHeight * 0.5;
            var item = BooksListBox.ItemContainerGenerator.ContainerFromIndex(0) as ListBoxItem;
            if (item != null)
                itemwidth = item.ActualWidth;
            // Outside the vertical band the indicator is hidden and m_isout records that the
            // pointer left the list.
            if (pos.Y < 0 || pos.Y > BooksListBox.ActualHeight - DP.mCalcValue(71))
            {

                BookDraggingPosIndicatorGrid.Visibility = Visibility.Hidden;


                m_isout = true;
                return;
            }

            m_isout = false;
            // Expects the list template's first child to be a Decorator holding the ScrollViewer;
            // with any other template the method stops here.
            var decorator = VisualTreeHelper.GetChild(BooksListBox, 0) as Decorator;
            if (decorator == null) return;
            var scrollViewer = decorator.Child as ScrollViewer;
            if (scrollViewer == null) return;
            // left centres a row four items wide in the list, then shifts it by half the gap
            // between two fitted sizes.
            var left = (BooksListBox.ActualWidth - itemwidth * 4) / 2 - (DP.CalcValueFit(665) - DP.CalcValueFit(570)) / 2;
            var offsetx = scrollViewer.HorizontalOffset;
            
                double posx = pos.X - left;
                double dragIndex = (offsetx + posx) / itemwidth;

                // Rounds to the nearest gap: with itemwidth 100, offsetx 0 and posx 260, dragIndex
                // is 2.6 and nearbookindex 3, the gap before the fourth book.
                int nearbookindex = (int)(dragIndex + 0.5);

                if (nearbookindex < 0) nearbookindex = 0;
                // Clamped to cnt rather than cnt-1, so the gap after the last book is a valid
                // target.
                if (nearbookindex >= cnt) nearbookindex = cnt;
                var itempos = nearbookindex * itemwidth - offsetx + left;
                // Hides the indicator when that gap is scrolled outside the four visible slots,
                // allowing 20 units of slack on the right.
                if (itempos < left || itempos > 4 * itemwidth + left + 20)
                {
                    BookDraggingPosIndicatorGrid.Visibility = Visibility.Hidden;
                    return;
                }
                if (!BookDraggingPosIndicatorGrid.IsVisible)
                {

                    BookDraggingPosIndicatorGrid.Visibility = Visibility.Visible;
                    // Bottom is set only when the indicator first appears; later calls move only
                    // its Left.
                    Canvas.SetBottom(BookDraggingPosIndicatorGrid, DP.mCalcValue(71));
                }
                Canvas.SetLeft(BookDraggingPosIndicatorGrid, itempos);
        }

        /// <summary>
        /// Closes the window held from the last call, disables the new one and keeps it; passing
        /// null just closes the old one.
        /// </summary>
        public void SetPrev(Window win)
        {
            if (m_prewin != null)
            {
                m_prewin.Close();
            }
            if (win != null)
            {
                win.IsEnabled = false;
            }
            m_prewin = win;
        }

        public void NotifyUpdateStatus()
        {
            if (_view != null)
            {
                _view.ShowRealBuildNum(App.GCanUpdate);
            }
        }

        /// <summary>
        /// Makes the tray icon visible, closes any open Editcontinue window and swallows errors
        /// from that close, registers itself as Window1.s_mainWindow if none is set, then builds
        /// the view model.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            this.IsEnabled = false;

            if (Window1.s_HostWindow != null)
            {
                if (Window1.s_HostWindow.TaskbarIcon1.Visibility != Visibility.Visible)
                {
                    Window1.s_HostWindow.TaskbarIcon1.Visibility = Visibility.Visible;
                }
            }

            if (Editcontinue.s_Editcontinue != null)
            {
                try
                {
                    Editcontinue.s_Editcontinue.Close();
                    Editcontinue.s_Editcontinue = null;
                }
                catch
                {
                }
            }
            // An existing registration is kept; MainWindow_OnClosed clears it.
            if (Window1.s_mainWindow == null)
            {
                Window1.s_mainWindow = this;
            }

            _view = new MainViewModel(this);
            DataContext = _view;
        }

        private Window _lastWindow;

        /// <summary>
        /// Only one last window is kept, and registering a new one hides and closes the previous
        /// one first. MainWindow_OnContentRendered closes it once this window is fully shown.
        /// </summary>
        public void RegisterLastWindow(Window lastWindow)
        {
            _CloseLastWindow();
            _lastWindow = lastWindow;
        }

        private void _CloseLastWindow()
        {
            if (_lastWindow != null)
            {
                _lastWindow.Visibility = Visibility.Hidden;
                _lastWindow.Close();
                _lastWindow = null;
            }
        }





        private void ButtonClose_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        //升级失败
        void ShowUpdateFailed()
        {
        }

        void ShowUpdating()
        {
        }

        private void ButtonMin_OnClick(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Stamps the first-run time only while it still holds DateTime.MinValue, so later
            // loads keep the first value; ThreadPreloadCheckLSNStatus counts days from it.
            var config = KTPenEngine.Configs.Config.Load();
            if (config.LeNoteFirstRunTime == DateTime.MinValue)
            {
                config.LeNoteFirstRunTime = DateTime.Now;

                KTPenEngine.Configs.Config.Save(config);
            }
        }

        private void PageListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Stops the lock-screen note loop, has the view model record the last book, and drops the
        /// Window1.s_mainWindow registration.
        /// </summary>
        private void MainWindow_OnClosed(object sender, EventArgs e)
        {
            _lsnCheckClosed = true;
            _view._viewWindow = this;
            _view?.SetLastBook();
            if (Window1.s_mainWindow != null)
            {
                Window1.s_mainWindow = null;
            }
        }
        internal Grid PageDragImage
        {
            get { return PageDragGrid; }
        }
        internal Grid BookDragImage
        {
            get { return BookDragGrid; }
        }
        /// <summary>
        /// DragOver on the book list shows a drag image at the pointer, scrolls the list near its
        /// edges, and places the pageinbook marker over the book under the pointer. Effects stay
        /// None unless the data is a Book or PageListItem.
        /// </summary>
        private void Booklistviewm_OnDragOver(object sender, DragEventArgs e)
        {
            pageinbook.Visibility = Visibility.Hidden;
            var pos = e.GetPosition(BooksListBox);
            e.Effects = DragDropEffects.None;
            // Relative to the window, because the drag images are placed by Margin in window
            // coordinates.
            var pp = e.GetPosition(this);
            
            var data = DragDropHelper.GetData(e.Data);
            // Empty or unknown data clears both drag images and leaves the effect None, so the
            // drop is refused.
            if (data == null || data.Count == 0)
            {
                if (PageDragImage != null)
                {
                    PageDragImage.Children.Clear();
                    PageDragImage.Visibility = Visibility.Hidden;
                }
                if (BookDragImage != null)
                {
                    BookDragImage.Visibility = Visibility.Hidden;
                }
                return;
            }
            if (data[0] is Book) //移动书本
            {

                var b = data[0] as Book;
                if (BookDragImage != null)
                {
                    // DataContext is set only when the image first appears; later events only move
                    // it.
                    if (BookDragImage.Visibility == Visibility.Hidden)
                    {
                        BookDragImage.Visibility = System.Windows.Visibility.Visible;
                        BookDragImage.DataContext = b;
                    }

                    BookDragImage.Margin = new Thickness(pp.X, pp.Y, 0, 0);

                }

            }
            else if (data[0] is PageListItem)
            {
                if (PageDragImage != null)
                {

                    // The dragged item is added as a child once, on first showing; EndDrag clears
                    // the children again.
                    if (PageDragImage.Visibility == Visibility.Hidden)
                    {
                        var item = data[0] as PageListItem;
                        PageDragImage.Visibility = System.Windows.Visibility.Visible;
                        PageDragImage.Children.Add(item);
                    }

                    PageDragImage.Margin = new Thickness(pp.X, pp.Y, 0, 0);
                }
            }
            if (data[0] is PageListItem || data[0] is Book)
            {
                isdragover = false;
                // Within 200 units of either edge, each DragOver scrolls 10 units toward that
                // edge; at pos.X 150 with offset 300, the new offset is 290.
                if (pos.X < 200 || pos.X > BooksListBox.ActualWidth - 200) //如果是框架第一本之前或最后一本之后 则BooksListBox产生滚动效果 
                {
                    this.pageinbook.Visibility = Visibility.Hidden;
                    var decorator = VisualTreeHelper.GetChild(this.BooksListBox, 0) as Decorator;
                    if (decorator != null)
                    {
                        var scrollViewer = decorator.Child as ScrollViewer;
                        isdragover = true;
                        if (scrollViewer != null)
                        {

                            // Looks for a ScrollBar under the ScrollViewer's first child; if one
                            // is found it gets the same offset.
                            DependencyObject dov = VisualTreeHelper.GetChild(scrollViewer, 0);

                            ScrollBar scrollBar = null;
                            if (dov != null)
                            {
                                scrollBar = VisualTreeHelper.GetChild(dov, 0) as ScrollBar;
                            }

                            var offset = scrollViewer.HorizontalOffset + (pos.X < 200 ? -10 : 10);
                            m_move = offset;
                            scrollViewer.ScrollToHorizontalOffset(offset);
                            if (scrollBar != null)
                            {
                                scrollBar.Value = offset;
                            }
                        }
                    }
                }
                {//标注拖出位置
                    Point pos1 = e.GetPosition(this.BooksListBox);
                    HitTestResult result = VisualTreeHelper.HitTest(this.BooksListBox, pos1);
                    // Each early return below leaves e.Effects at None, so empty space or a
                    // non-book item refuses the drop.
                    if (result == null)
                        return;
                    ListBoxItem lbi = Utils.FindVisualParent<ListBoxItem>(result.VisualHit);
                    if (lbi == null)
                        return;
                    if (lbi.Content is Book == false)
                        return;
                    IList atdata = DragDropHelper.GetData(e.Data);
                    if (atdata == null || atdata.Count == 0)
                        return;
                    var border1 = Utils.FindVisualParent<Border>(result.VisualHit);
                    var lbitem = Utils.FindVisualParent<ListBoxItem>(result.VisualHit);
                    // Hovering over an already selected book shows no marker.
                    if (!lbitem.IsSelected)//当鼠标 拖到已选中的对象时 没效果
                    {
                        var p = e.GetPosition(lbitem);
                        Point pp1 = lbitem.TransformToAncestor(this).Transform(new Point(0, 0));
                        Point pp2 = border1.TransformToAncestor(this).Transform(new Point(0, 0));

                        double t;
                        // The marker appears only while the page list is shown.
                        if (_view.ShowPages)
                        {
                            // In modes 1 and 3 the layout is rotated, so the book's window
                            // coordinates are swapped. Mode 1 sets Y to ActualWidth minus X, and
                            // mode 3 sets X to ActualHeight minus Y. For example, mode 1 with
                            // ActualWidth 2000 turns (300, 50) into (50, 1700).
                            if (_mode == 1)
                            {
                                t = pp1.Y;
                                pp1.Y = this.ActualWidth - pp1.X;
                                pp1.X = t;
                            }
                            else if (_mode == 3)
                            {
                                t = pp1.Y;
                                pp1.Y = pp1.X;
                                pp1.X = this.ActualHeight - t;
                            }
                            this.pageinbook.Visibility = Visibility.Visible;

                            // The horizontal nudge depends on DP.ScreenProportionType: -1 for type
                            // 0 and for any other value, +4 for type 1, +1 for type 2.
                            if (DP.ScreenProportionType == 0)
                            {
                                this.pageinbook.Margin = new Thickness(pp1.X + pageInBookLeft - 1, pp1.Y + pageInBookTop, 0, 0);
                            }
                            else if (DP.ScreenProportionType == 1)
                            {
                                this.pageinbook.Margin = new Thickness(pp1.X + pageInBookLeft + 4, pp1.Y + pageInBookTop, 0, 0);
                            }
                            else if (DP.ScreenProportionType == 2)
                            {
                                this.pageinbook.Margin = new Thickness(pp1.X + pageInBookLeft + 1, pp1.Y + pageInBookTop, 0, 0);
                            }
                            else
                            {
                                this.pageinbook.Margin = new Thickness(pp1.X + pageInBookLeft - 1, pp1.Y + pageInBookTop, 0, 0);
                            }
                            this.pageinbook.Opacity = 1;
                        }
                    }
                }
                e.Effects = DragDropEffects.Move;
                return;
            }
        }
        /// <summary>
        /// A dropped Book goes into the gap beside the item under the pointer; dropped pages go
        /// into the book under the pointer.
        /// </summary>
        private void Booklistviewm_OnDrop(object sender, DragEventArgs e)
        {
            IList data = DragDropHelper.GetData(e.Data);
            if (data == null || data.Count == 0)
                return;
            ListBoxItem lbi = ItemAt(BooksListBox, e.GetPosition(BooksListBox));
            Book target = lbi == null ? null : lbi.Content as Book;
            if (data[0] is Book) //移动书本到落点前后的空隙
            {
                // Dropping on a book's right half inserts after it: a book at index 2 gives 3.
                // With no item under the pointer the book is appended at the end.
                int aindex = target == null ? BooksListBox.Items.Count
                    : BooksListBox.Items.IndexOf(target) + (e.GetPosition(lbi).X > lbi.ActualWidth / 2 ? 1 : 0);
                _view.MoveBook((Book)data[0], aindex);
            }
            else if (data[0] is PageListItem && target != null) //移动页面到落点的书本
            {
                _view.MovePagesToBook(data, target);
            }
        }

        /// <summary>
        /// Reorders pages by the same half-width rule as books and accepts only PageListItem data.
        /// </summary>
        private void PageListBox_OnDrop(object sender, DragEventArgs e)
        {
            IList data = DragDropHelper.GetData(e.Data);
            if (data == null || data.Count == 0 || !(data[0] is PageListItem))
                return;
            ListBoxItem lbi = ItemAt(PageListBox, e.GetPosition(PageListBox));
            int aindex = lbi == null ? PageListBox.Items.Count
                : PageListBox.Items.IndexOf(lbi.Content) + (e.GetPosition(lbi).X > lbi.ActualWidth / 2 ? 1 : 0);
            _view.MovePages(data, aindex);
        }

        /// <summary>
        /// Press point on the book list; null when the press must not start a drag.
        /// </summary>
        private Point? _bookDown;

        private void BooksListBox_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //在标题框里按下是编辑标题，不拖动书本
            var source = e.OriginalSource as Visual;
            // A press inside a BookTitle is for editing the title, so _bookDown stays null and no
            // drag starts.
            _bookDown = source != null && Utils.FindVisualParent<BookTitle>(source) != null ? (Point?)null : e.GetPosition(BooksListBox);
        }

        private void BooksListBox_OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            // A drag starts only once the pointer has moved the system minimum drag distance from
            // the press point with the button still held.
            if (e.LeftButton != MouseButtonState.Pressed || !_bookDown.HasValue || !IsDragMove(_bookDown.Value, e.GetPosition(BooksListBox)))
                return;
            // The item is taken at the press point, not the current one. Clearing _bookDown lets
            // one press start at most one drag.
            ListBoxItem lbi = ItemAt(BooksListBox, _bookDown.Value);
            _bookDown = null;
            if (lbi == null || !(lbi.Content is Book))
                return;
            // DoDragDrop returns only after the drop or cancel, so EndDrag then hides the drag
            // images.
            DragDrop.DoDragDrop(BooksListBox, new DataObject(typeof(Book), lbi.Content), DragDropEffects.Move);
            EndDrag();
        }

        private void PageListBox_OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            // The press point is kept by the PageListBox control itself.
            var start = PageListBox._startDown;
            if (e.LeftButton != MouseButtonState.Pressed || !start.HasValue || !IsDragMove(start.Value, e.GetPosition(PageListBox)))
                return;
            PageListBox._startDown = null;
            ListBoxItem lbi = ItemAt(PageListBox, start.Value);
            if (lbi == null) //在空白处按下是框选
                return;
            // Selects the pressed item so it is dragged along with any other selected pages.
            lbi.IsSelected = true;
            var pages = new ArrayList();
            foreach (PageListItem item in PageListBox.SelectedItems)
            {
                // New PageListItem objects built from PageId and Number go into the data, so
                // Booklistviewm_OnDragOver adds these rather than the listed items to
                // PageDragImage.
                pages.Add(new PageListItem(item.PageId, item.Number));
            }
            DragDrop.DoDragDrop(PageListBox, new DataObject(typeof(ArrayList), pages), DragDropEffects.Move);
            EndDrag();
        }

        private static bool IsDragMove(Point start, Point pos)
        {
            return Math.Abs(pos.X - start.X) >= SystemParameters.MinimumHorizontalDragDistance
                || Math.Abs(pos.Y - start.Y) >= SystemParameters.MinimumVerticalDragDistance;
        }

        /// <summary>
        /// Hit-tests at pos and climbs to the enclosing ListBoxItem; returns null over empty space.
        /// </summary>
        private static ListBoxItem ItemAt(ListBox list, Point pos)
        {
            HitTestResult result = VisualTreeHelper.HitTest(list, pos);
            return result == null ? null : Utils.FindVisualParent<ListBoxItem>(result.VisualHit);
        }

        //拖动结束（放下或取消）后收起拖动影像
        private void EndDrag()
        {
            pageinbook.Visibility = Visibility.Hidden;
            PageDragImage.Children.Clear();
            PageDragImage.Visibility = Visibility.Hidden;
            BookDragImage.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Opens the book whose pages are shown, at the double-clicked page.
        /// </summary>
        private void PageListBox_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ListBoxItem lbi = ItemAt(PageListBox, e.GetPosition(PageListBox));
            var item = lbi == null ? null : lbi.Content as PageListItem;
            if (item != null)
            {
                _view.OpenBook(_view.PagesBook, item.PageId);
            }
        }

        /// <summary>
        /// The cover and button handlers below take their Book from the sender's DataContext; any
        /// other DataContext gives null.
        /// </summary>
        private static Book BookOf(object sender)
        {
            return ((FrameworkElement)sender).DataContext as Book;
        }

        private void BookCover_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Opens the book at page 0.
            _view.OpenBook(BookOf(sender), 0);
        }

        private void BookTitle_OnPreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            BookOf(sender).UIElementOnGotFocusCommand.Execute(null);
        }

        private void ButtonAddBook_OnClick(object sender, RoutedEventArgs e)
        {
            // null asks for a new notebook; ButtonChangeBook_OnClick passes the existing book
            // instead.
            _view.OpenAddNewNoteBook(null);
        }

        private void ButtonChangeBook_OnClick(object sender, RoutedEventArgs e)
        {
            _view.OpenAddNewNoteBook(BookOf(sender));
        }

        private void ButtonDeleteBook_OnClick(object sender, RoutedEventArgs e)
        {
            _view.DeleteBook(BookOf(sender));
        }

        private void ButtonPages_OnClick(object sender, RoutedEventArgs e)
        {
            _view.ShowBookPages(BookOf(sender));
        }

        private void ButtonDeletePages_OnClick(object sender, RoutedEventArgs e)
        {
            _view.DeletePages(PageListBox.SelectedItems);
        }

        private void ButtonHidePages_OnClick(object sender, RoutedEventArgs e)
        {
            _view.HidePages();
        }

        /// <summary>
        /// True while a re-maximize is pending; size changes during that time start no new timer.
        /// </summary>
        bool _bResizing = false;
        /// <summary>
        /// Set by Booklistviewm_OnDragOver while the pointer is in an edge scroll zone.
        /// </summary>
        public bool isdragover;
        private double m_move;
        public void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            int mode = SNoteAPI.GetDisplayAutoRotation();
            if (mode != _mode)
            {
                _mode = mode;
            }
            // Modes 0 and 2 leave the layout unrotated. Modes 1 and 3 rotate it 90 and 270 degrees
            // and swap the minimum width and height. Other values leave both unchanged.
            if (mode == 0)
            {
                MainGridAngle.Angle = 0;
                MinWidth = _minWidth;
                MinHeight = _minHeight;
            }
            else if (mode == 1)
            {
                MainGridAngle.Angle = 90;
                MinWidth = _minHeight;
                MinHeight = _minWidth;
            }
            else if (mode == 2)
            {
                MainGridAngle.Angle = 0;
                MinWidth = _minWidth;
                MinHeight = _minHeight;
            }
            else if (mode == 3)
            {
                MainGridAngle.Angle = 270;
                MinWidth = _minHeight;
                MinHeight = _minWidth;
            }

            if (!_bResizing)
            {
                _bResizing = true;
                DispatcherTimer resizeTimer = new DispatcherTimer();
                resizeTimer.Interval = TimeSpan.FromMilliseconds(100);
                // The tick stops its own timer so it runs once, maximizes the window, and clears
                // _bResizing after a further 100 ms.
                resizeTimer.Tick += (a, b) =>
                  {
                      resizeTimer.Stop();
                      this.WindowState = WindowState.Maximized;
                      Thread.Sleep(100);
                      _bResizing = false;
                  };
                resizeTimer.Start();
            }
        }
        private void UIElement_OnLostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void UIElement_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            Grid.Focus();
        }

        /// <summary>
        /// Marking the feedback handled stops the window from being shifted when a touch scroll
        /// reaches its end.
        /// </summary>
        private void SCManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Same first-run stamp as MainWindow_OnLoaded; whichever runs second finds the time set
        /// and saves nothing.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var config = KTPenEngine.Configs.Config.Load();
            if (config.LeNoteFirstRunTime == DateTime.MinValue)
            {
                config.LeNoteFirstRunTime = DateTime.Now;

                KTPenEngine.Configs.Config.Save(config);
            }
        }

        /// <summary>
        /// Holds the grid at a 3:2 width-to-height ratio: height 400 gives width 600.
        /// </summary>
        private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            (sender as Grid).Width = (sender as Grid).Height * 1.5;
        }

        /// <summary>
        /// Each time the window becomes maximized, the Bluetooth and lock-screen note prompts are
        /// checked again.
        /// </summary>
        private void MainWindow_OnStateChanged(object sender, EventArgs e)
        {
            if (WindowState == WindowState.Maximized)
            {
                MainWindowCheckPopupWindow();
            }
        }

        /// <summary>
        /// Polls every millisecond until Opacity has read at least 1.0 on three ticks. It then
        /// closes the last registered window, activates this one and runs the prompt check.
        /// </summary>
        private void MainWindow_OnContentRendered(object sender, EventArgs e)
        {
            int counter = 0;
            var timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(1);
            timer.Tick += ((s, args) =>
            {
                if (Opacity >= 1.0)
                {
                    if (++counter >= 3)
                    {
                        timer.Stop();

                        _CloseLastWindow();
                        Activate();
                        // Focus goes to the Windows taskbar window, found by its class name, and
                        // then back to this window's handle; if the taskbar is not found, neither
                        // call runs.
                        var trayHandle = EvritraCommonUtil.FindWindow("Shell_TrayWnd", "");
                        if (trayHandle != IntPtr.Zero)
                        {
                            EvritraCommonUtil.SetForegroundWindow(trayHandle);
                            var mainHandle = (HwndSource)PresentationSource.FromVisual(this);
                            if (mainHandle != null)
                            {
                                EvritraCommonUtil.SetForegroundWindow(mainHandle.Handle);
                            }
                        }
                        Window1.ReleaseOperating("unknown");
                        MainWindowCheckPopupWindow();
                    }
                }
            });
            timer.Start();

        }

        /// <summary>
        /// Shows the Bluetooth pen dialog when BluetoothPenEnableWillShow is set and otherwise
        /// defers to Window1.BluetoothHelp. In both cases it then passes the lock-screen note toast
        /// to Window1.LockScreenNoteHelp.
        /// </summary>
        private void MainWindowCheckPopupWindow()
        {

            var bluetoothStoryboard = FindResource("BluetoothSBShow") as Storyboard;
            var bluetoothToast = BluetoothPopup as System.Windows.Controls.UserControl;

            if (BlueToothHelpManager.BluetoothPenEnableWillShow)
            {
                var config = KTPenEngine.Configs.Config.Load();
                // The dialog needs no opt-out, no earlier enabling and a paired pen. The notice
                // time is saved and the flag cleared either way, so it is offered at most once per
                // setting of the flag.
                if (!config.DontShowBluetoothPenEnableWin && !config.BluetoothPenHasEnableWin &&
                    BlueToothHelpManager.BlueToothHasPair())
                {
                    var btdialog = new Bluetooth(bluetoothStoryboard, bluetoothToast);
                    BlueToothHelpManager.BluetoothPenDialogFlag = true;
                    btdialog.ShowInTaskbar = false;
                    btdialog.Owner = this;
                    btdialog.Topmost = false;
                    btdialog.HelpOwnerWindow = this;
                    btdialog.ShowDialog();
                    config = KTPenEngine.Configs.Config.Load(); //keep what the dialog saved (enabled, do not show again)
                }

                config.BluetoothNoticeLastTime = DateTime.Now;
                KTPenEngine.Configs.Config.Save(config);

                BlueToothHelpManager.BluetoothPenEnableWillShow = false;
            }
            else
            {
                Window1.BluetoothHelp(this, bluetoothStoryboard, bluetoothToast);
            }
            //LockScreenNoteEnabled-ToastShow

            var toastStoryboard = FindResource("StoryboardLSNEnabledToast") as Storyboard;
            Window1.LockScreenNoteHelp(this, toastStoryboard, LockScreenNoteEnabledToast);
        }

        /// <summary>
        /// Background thread started by StartLSNCheck.
        /// </summary>
        Thread _thdLSNCheck;
        volatile bool _lsnCheckClosed; //set when the window closes: the check ends and shows no more popups

        /// <summary>
        /// Marked as a background thread, so it does not keep the process running.
        /// </summary>
        void StartLSNCheck()
        {
            _thdLSNCheck = new Thread(ThreadPreloadCheckLSNStatus);
            _thdLSNCheck.IsBackground = true;
            _thdLSNCheck.Start();
        }

        /// <summary>
        /// Loop that checks each hour whether to show the lock-screen note prompt. It ends once the
        /// prompt is switched off or ShowSuperNote is set, or at the next wake after the window
        /// closes.
        /// </summary>
        [STAThread]
        void ThreadPreloadCheckLSNStatus()
        {
            while (!_lsnCheckClosed)
            {
                var config = KTPenEngine.Configs.Config.Load();
                if (config.LSNNoticeNeverShow || config.ShowSuperNote)
                {
                    break;
                }

                var now = DateTime.Now;
                bool needShow = false;

                var sinceFirstRun = now.Subtract(config.LeNoteFirstRunTime);

                // A new calendar day resets the shown-today flag: a last notice at 23:00 yesterday
                // and a check at 00:10 today give a date gap of 1.
                if ((now.Date - config.LeNoteLSNNoticeLastTime.Date).Days > 0)
                {
                    //大于一天 没有超级笔记 可以再次弹出
                    config.IsLSNNoticedToday = false;
                    KTPenEngine.Configs.Config.Save(config);
                }


                // Before its first showing, the prompt needs 3 full days since first run or at
                // least 2 exits; after that it shows once on each new day.
                if (!config.IsLSNNoticedToday)
                {
                    if (!config.HasLSNNoticeTriggered)
                    {
                        if (sinceFirstRun.Days >= 3)
                        {
                            needShow = true;
                        }
                        if (config.ExitCount >= 2)
                        {
                            needShow = true;
                        }
                    }
                    else
                    {
                        needShow = true;
                    }
                }

                if (needShow)
                {
                    // Wait blocks this thread until the dialog closes on the UI thread; the config
                    // is then reloaded so settings saved from the dialog are kept.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (_lsnCheckClosed) return;
                        var popup = new PopupEnableLockScreenNote(null, null);
                        popup.Owner = this;
                        popup.ShowDialog();
                    })).Wait();
                    config = KTPenEngine.Configs.Config.Load();
                    config.IsLSNNoticedToday = true;
                    config.LeNoteLSNNoticeLastTime = now;
                    config.HasLSNNoticeTriggered = true;
                    KTPenEngine.Configs.Config.Save(config);
                }

                // Sleeps one hour (3,600,000 ms); a close during the sleep is noticed only on the
                // next pass.
                Thread.Sleep(3600000);
            }
        }
    }
}
