/*
 * Window that shows one notebook in a page-turning view, bound to a NotePageModel it creates and
 * owns; toolbar clicks are forwarded to that model, which does the actual work. The window also
 * closes whichever window it was opened from once its own content has rendered, asks the model to
 * save while closing, and clears the static Window1.s_notePageWin reference when it closes.
 * PageRecorder reaches back into it through that static reference to stop the record timer and
 * refresh the recording indicator.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LeNoteApi;

namespace TelveRia.NotePage
{
    /// <summary>
    /// 笔记窗口：翻页控件显示本子的各页，工具栏（书写/擦除/笔设置、录音、拍照、清空、翻页、关闭）
    /// </summary>
    public partial class NotePageWin : Window
    {
        /// <summary>
        /// Public so PageRecorder can reach the model's recordtime timer through
        /// Window1.s_notePageWin.
        /// </summary>
        public NotePageModel _vm;
        public long _NoteBookId;
        private Window _lastWindow;

        /// <summary>
        /// 打开笔记本
        /// </summary>
        /// <param name="bookId"></param>
        /// <param name="pageId">要打开的页，0 为上次编辑的页</param>
        /// <param name="pagebkid">页面背景</param>
        /// <param name="config"></param>
        /// <param name="mode">1 快速笔记（新的一页），0 笔记本</param>
        public NotePageWin(long bookId, long pageId, int pagebkid, BookConfig config, int mode)
        {
            InitializeComponent();
            _NoteBookId = bookId;
            _vm = new NotePageModel(this, bookId, pageId, pagebkid, config, mode);
            DataContext = _vm;
            // Each tick copies the model's elapsed-time text to the button; SetVoiceStatus starts
            // and stops this timer.
            _vm.recordtime.Tick += (s, e) => RecordTimeText.Text = _vm.RecordTimeText;
        }

        /// <summary>
        /// 窗口显示后关闭之前的窗口（如书架）
        /// </summary>
        /// <param name="lastWindow"></param>
        public void RegisterLastWindow(Window lastWindow)
        {
            // Any window registered earlier is closed first, so at most one previous window is
            // held; the new one is closed when this window's content renders.
            _CloseLastWindow();
            _lastWindow = lastWindow;
        }

        private void _CloseLastWindow()
        {
            if (_lastWindow != null)
            {
                _lastWindow.Visibility = Visibility.Hidden;
                _lastWindow.Close();
                // Cleared after closing so a later call from ContentRendered or RegisterLastWindow
                // does nothing.
                _lastWindow = null;
            }
        }

        /// <summary>
        /// 按录音状态刷新录音按钮上的计时
        /// </summary>
        public void SetVoiceStatus()
        {
            // Reads the global flag that StopSelfRecord clears, not the model; the text is set at
            // once so the button does not wait a full tick to show the time.
            if (RecordTurnPageFlag.IsRecordingFlag)
            {
                RecordTimeText.Text = _vm.RecordTimeText;
                RecordTimeText.Visibility = Visibility.Visible;
                _vm.recordtime.Start();
            }
            else
            {
                _vm.recordtime.Stop();
                RecordTimeText.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 取消当前页所有图片的选中
        /// </summary>
        public void UnactivatePictures()
        {
            if (_vm.BookPage == null)
                return;
            // The picture layer goes back to z-order 0 and each MyTC child is deactivated; other
            // children are skipped by the cast.
            Panel.SetZIndex(_vm.BookPage.Tc, 0);
            foreach (var item in _vm.BookPage.Tc.Children)
            {
                var tc = item as PENAPIFUN.MyTC;
                if (tc != null)
                {
                    tc.UnActive(0);
                }
            }
        }

        /// <summary>
        /// 显示或隐藏工具栏，隐藏时显示菜单按钮
        /// </summary>
        /// <param name="show"></param>
        public void ShowToolbar(bool show)
        {
            Toolbar.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            BtnShowMenu.Visibility = show ? Visibility.Collapsed : Visibility.Visible;
            // Hiding the toolbar also hides the pen popup so it is not left floating without its
            // button.
            if (!show)
                penPopup.Visibility = Visibility.Collapsed;
        }

        private void NotePageWin_OnLoaded(object sender, RoutedEventArgs e)
        {
            // With auto-hide on, the toolbar is hidden as soon as the window loads and again
            // whenever a stylus touches the book.
            if (_vm.Config.AutoHideWorkspace)
                _vm.HideToolbar();
        }

        private void NotePageWin_OnContentRendered(object sender, EventArgs e)
        {
            _CloseLastWindow();
        }

        private void NotePageWin_OnClosing(object sender, CancelEventArgs e)
        {
            // Runs before the window is gone; the close is never cancelled here.
            _vm.SaveOnClose();
        }

        private void NotePageWin_OnClosed(object sender, EventArgs e)
        {
            // Only clears the static reference when it still points to this window, so a newer
            // note window stays registered.
            if (Window1.s_notePageWin == this)
                Window1.s_notePageWin = null;
        }

        private void Book_OnPreviewStylusDown(object sender, StylusDownEventArgs e)
        {
            if (_vm.Config.AutoHideWorkspace)
                _vm.HideToolbar();
        }

        private void Book_OnStylusUp(object sender, StylusEventArgs e)
        {
            // 页面上抬笔后关闭笔设置弹窗（弹窗打开时误画的小笔画已由页面擦除）
            penPopup.Visibility = Visibility.Collapsed;
        }

        private void BtnClose_OnClick(object sender, RoutedEventArgs e)
        {
            _vm.OnCloseCommand();
        }

        private void BtnPrevPage_OnClick(object sender, RoutedEventArgs e)
        {
            _vm.OnPrevPageCommand();
        }

        private void BtnNextPage_OnClick(object sender, RoutedEventArgs e)
        {
            _vm.OnNextPageCommand();
        }

        private void BtnPen_OnClick(object sender, RoutedEventArgs e)
        {
            // A second press while the pen is already selected toggles the pen settings popup; the
            // first press only switches tools.
            if (_vm.Selection == Selection.Pen)
            {
                penPopup.Visibility = penPopup.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
                return;
            }
            _vm.SetSelection(Selection.Pen);
        }

        private void BtnErase_OnClick(object sender, RoutedEventArgs e)
        {
            penPopup.Visibility = Visibility.Collapsed;
            _vm.SetSelection(Selection.Erase);
        }

        private void BtnRecord_OnClick(object sender, RoutedEventArgs e)
        {
            _vm.OnRecord(1);
        }

        private void BtnCamera_OnClick(object sender, RoutedEventArgs e)
        {
            UnactivatePictures();
            _vm.OnCameraCommand();
        }

        private void BtnClear_OnClick(object sender, RoutedEventArgs e)
        {
            penPopup.Visibility = Visibility.Collapsed;
            _vm.OnClearCommand();
        }

        private void BtnShowMenu_OnClick(object sender, RoutedEventArgs e)
        {
            _vm.OnShowMenuCommand();
        }
    }
}
