/*
 * Builds one NoteBookPage per stored page info of the notebook, hands the list to the page-turning
 * control, and chooses the start page from the requested page id, then the new-page mode, then the
 * last edited page, then the first page. Each time the control finishes a turn, ShowPage saves the
 * page being left, marks the new page as open and asks the cache loader for it and its neighbours.
 * Pen size, colour and editing mode are pushed to every page's ink canvas. One recorder is shared
 * by all pages, and SaveOnClose stops recording, closes the camera window, saves synchronously and
 * marks the page closed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using KTCore.MVVM;
using KTPenEngine;
using KTPenEngine.Configs;
using LeNoteApi;

namespace TelveRia.NotePage
{
    /// <summary>
    /// 笔记窗口的页面模型：建立本子的各页（NoteBookPage），通过翻页控件切换，离开页面时保存；
    /// 持有唯一的录音器 PageRecorder、相机窗口和笔的设置
    /// </summary>
    public class NotePageModel
    {
        private readonly long _bookId;
        private readonly int _pagebkid;
        private readonly BookConfig _bookConfig;
        private readonly BookControl _book;
        /// <summary>
        /// A single recorder shared by every page, including pages appended later by NewPage.
        /// </summary>
        private readonly PageRecorder _recorder = new PageRecorder();
        /// <summary>
        /// _pageInfos and _pages are parallel lists: entry i of one belongs to entry i of the
        /// other, NewPage appends to both, and IsEmptyPage relies on that pairing.
        /// </summary>
        private readonly List<BookClass.PageInfo> _pageInfos;
        private readonly List<NoteBookPage> _pages = new List<NoteBookPage>();
        /// <summary>
        /// Raw pen size; the default of 2 is also the starting InkSize.
        /// </summary>
        private int _penSize = 2;
        private Color _penColor;

        public NotePageModel(NotePageWin win, long bookId, long pageId, int pagebkid, BookConfig config, int mode)
        {
            this.PageWindow = win;
            this._bookId = bookId;
            this._pagebkid = pagebkid;
            this._bookConfig = config;
            this.Config = Config.Load(null);

            this.IgnorePressure = true;
            this.PenType = 1;
            this.EditingMode = InkCanvasEditingMode.Ink;
            // InkSize is set directly rather than through PenSize, and _pages is still empty here,
            // so no page is touched.
            this.InkSize = _penSize;
            this.EraseSize = 20d;
            this.Selection = Selection.Pen;
            // The PenColor setter loops over _pages, which is still empty at this point, so only
            // the stored colour is set.
            this.PenColor = Config.PenColors[Config.nDefaultColorIndex];
            this._penPopup = win.penPopup;
            this.ClearPageCommand = new DelegateCommand(OnClearPageCommand);

            // The timer is created with a one-second tick but not started here; SaveOnClose stops
            // it.
            this.recordtime = new DispatcherTimer();
            this.recordtime.Interval = TimeSpan.FromSeconds(1);

            if (BookshelfUtilitis.bookshelfInfo == null)
                BookshelfUtilitis.LoadBooks(Consts.PictureFolder);

            this._pageInfos = BookClass.LoadBook(bookId);
            // The recorder is given the page info list that this model fills and appends to.
            this._recorder.m_gpages = this._pageInfos;
            foreach (var info in this._pageInfos)
            {
                this._pages.Add(new NoteBookPage(info, pagebkid, this, win.Width, win.Height, config, this._recorder));
            }

            // Start index chain, where each step runs only if the previous one left -1. For
            // example, with pageId 0 and mode 1, if the last page has strokes, NewPage appends a
            // page and its index is used. A pageId that is not found also yields -1 and falls
            // through.
            int index = -1;
            if (pageId != 0)
                index = this._pageInfos.FindIndex(p => p.pageid == pageId);
            // In mode 1 an empty last page is reused rather than appending another blank page.
            // With no pages, IsEmptyPage(-1) is false, so a page is created.
            if (index < 0 && mode == 1)
                index = this.IsEmptyPage(this._pages.Count - 1) ? this._pages.Count - 1 : this.NewPage();
            if (index < 0 && config.editpageid != 0)
                index = this._pageInfos.FindIndex(p => p.pageid == config.editpageid);
            // If NewPage fails here, index stays -1 and is passed to SetStartPage as is.
            if (index < 0)
                index = this._pages.Count > 0 ? 0 : this.NewPage();

            this._book = win.book;
            this.Book = win.book;
            this._book.AnimationCompleted += Book_AnimationCompleted;
            this._book.ItemsSource = this._pages;
            this._book.SetStartPage(index);
            // ShowPage is called directly so the start page is loaded and marked open; a later
            // AnimationCompleted for the same page returns early in ShowPage.
            this.ShowPage();
        }

        #region 页面与设置
        public Config Config { get; private set; }

        /// <summary>
        /// 翻页控件
        /// </summary>
        public IBook Book { get; private set; }

        /// <summary>
        /// 当前显示的页
        /// </summary>
        public NoteBookPage BookPage { get; private set; }

        /// <summary>
        /// 笔记窗口，刷新录音按钮状态
        /// </summary>
        public NotePageWin PageWindow { get; private set; }

        /// <summary>
        /// 录音按钮上的计时
        /// </summary>
        public DispatcherTimer recordtime;

        /// <summary>
        /// 当前录音的时长文本
        /// </summary>
        public string RecordTimeText
        {
            // Recomputed on every read from the recorder's current seconds.
            get { return PageRecorder.FormatTime(this._recorder.GetRecordSeconds()); }
        }

        /// <summary>
        /// 笔设置弹窗，打开时误画的小笔画会被擦除
        /// </summary>
        public FrameworkElement _penPopup;

        public Selection Selection { get; set; }

        /// <summary>
        /// 为真时忽略笔压
        /// </summary>
        public bool IgnorePressure { get; set; }

        public InkCanvasEditingMode EditingMode { get; set; }

        public double InkSize { get; private set; }

        public double EraseSize { get; private set; }

        /// <summary>
        /// 1 书写笔（无压感），2 毛笔（有压感）
        /// </summary>
        public int PenType { get; set; }

        /// <summary>
        /// 笔粗细，改变后作用于所有页的墨迹
        /// </summary>
        public int PenSize
        {
            get { return _penSize; }
            set
            {
                _penSize = value;
                // The drawn width is clamped to at least 1, so setting PenSize to 0 stores 0 but
                // inks with width 1.
                this.InkSize = Math.Max(1, value);
                foreach (var page in this._pages)
                {
                    page.ktink.DefaultDrawingAttributes.Width = this.InkSize;
                    page.ktink.DefaultDrawingAttributes.Height = this.InkSize;
                }
            }
        }

        /// <summary>
        /// 笔颜色，改变后作用于所有页的墨迹
        /// </summary>
        public Color PenColor
        {
            get { return _penColor; }
            set
            {
                _penColor = value;
                foreach (var page in this._pages)
                {
                    page.ktink.DefaultDrawingAttributes.Color = value;
                }
            }
        }

        /// <summary>
        /// 选择书写或擦除
        /// </summary>
        /// <param name="selection"></param>
        public void SetSelection(Selection selection)
        {
            this.Selection = selection;
            // Any selection other than Pen maps to point erasing.
            this.EditingMode = selection == Selection.Pen ? InkCanvasEditingMode.Ink : InkCanvasEditingMode.EraseByPoint;
            foreach (var page in this._pages)
            {
                page.ktink.EditingMode = this.EditingMode;
            }
        }
        #endregion

        #region 翻页
        /// <summary>
        /// A page counts as empty only with no images, no recordings and no strokes; null lists
        /// count as empty. A negative index is reported as not empty, so callers create a page
        /// instead.
        /// </summary>
        private bool IsEmptyPage(int index)
        {
            if (index < 0)
                return false;
            var info = this._pageInfos[index];
            return (info.PImgInfo == null || info.PImgInfo.Count == 0) &&
                   (info.PRecInfo == null || info.PRecInfo.Count == 0) &&
                   this._pages[index].ktink.Strokes.Count == 0;
        }

        /// <summary>
        /// 在本子末尾新建一页，返回其序号
        /// </summary>
        /// <returns></returns>
        private int NewPage()
        {
            var info = BookClass.CreatPage(this._bookId);
            if (info == null)
                return -1;
            // Books of type 1 take the background from the settings; other books use the
            // background id given to the constructor.
            int nbi = this._bookConfig.booklx == 1 ? this.Config.BackgroundColorIndex : this._pagebkid;
            info.pagebackgound = nbi;
            // The page is saved before it is added to the lists. SaveBookConfig runs after the
            // add, so pagenum includes the new page.
            BookClass.SavePage(this._bookId, Consts.PictureFolder, 1, info);

            var page = new NoteBookPage(nbi, this, this._bookConfig.booklx, this._bookId, this._recorder);
            page.PageInfo = info;
            // Only the colour is copied, so the new page inks in the current pen colour.
            page.ktink.DefaultDrawingAttributes.Color = this.PenColor;
            this._pageInfos.Add(info);
            this._pages.Add(page);
            this.SaveBookConfig();
            return this._pages.Count - 1;
        }

        public void OnNextPageCommand()
        {
            // Turns are ignored while the control is still rendering, so PageIndex is not read
            // mid-animation.
            if (this._book.IsRendering)
                return;
            // Turning forward from the last page first appends a page and refreshes the control's
            // items so it can turn onto it; if creation fails, nothing happens.
            if (this._book.PageIndex == this._pages.Count - 1)
            {
                if (this.NewPage() < 0)
                    return;
                this._book.RefreshItems();
            }
            this._book.TurnPage(true);
        }

        public void OnPrevPageCommand()
        {
            this._book.TurnPage(false);
        }

        private void Book_AnimationCompleted(object sender, EventArgs e)
        {
            this.ShowPage();
        }

        /// <summary>
        /// 翻页控件显示了新页：保存离开的页，加载当前页和相邻页
        /// </summary>
        private void ShowPage()
        {
            var page = this._book.CurrentPage as NoteBookPage;
            // Returns when the control has no NoteBookPage or the page did not change, so a page
            // is not saved and reloaded for nothing.
            if (page == null || page == this.BookPage)
                return;

            // The leaving page is saved before BookPage is replaced, because SaveCurrentPage works
            // on BookPage.
            this.SaveCurrentPage(false);
            this.BookPage = page;
            BookClass.SetPageState(this._bookId, page.PageInfo.pageid, false);//页面打开中，未正常关闭时 Window1 提示继续编辑
            int index = this._book.PageIndex;
            // The current page loads first, then the next and the previous page, so a turn either
            // way finds its page ready.
            PageCacheLoader.Instance.Load(page);
            if (index + 1 < this._pages.Count)
                PageCacheLoader.Instance.Load(this._pages[index + 1]);
            if (index > 0)
                PageCacheLoader.Instance.Load(this._pages[index - 1]);
        }

        /// <summary>
        /// 保存当前页；关闭时同步保存
        /// </summary>
        /// <param name="isclose"></param>
        private void SaveCurrentPage(bool isclose)
        {
            var page = this.BookPage;
            if (page == null)
                return;
            int index = this._pages.IndexOf(page);
            page.SaveRecordClassroomMark();
            var title = this._bookConfig.title.Replace("\n", string.Empty).Replace("\r", string.Empty);//标题可有换行，文件名不可
            if (isclose)
                page.SavePageSync(this._bookId, index, page.PageInfo, 1, true, title);
            else
                page.SavePage(this._bookId, index, page.PageInfo, 0, false, title);
        }

        /// <summary>
        /// 记下最后编辑的页和页数
        /// </summary>
        private void SaveBookConfig()
        {
            // editpageid changes only when a page is shown, while pagenum is always refreshed; the
            // constructor reads editpageid to reopen this page.
            if (this.BookPage != null)
                this._bookConfig.editpageid = this.BookPage.PageInfo.pageid;
            this._bookConfig.pagenum = this._pages.Count;
            BookshelfUtilitis.SaveBook(this._bookId, 3, this._bookConfig);
        }

        /// <summary>
        /// 快速笔记本的最后一页换成设置中的画板背景
        /// </summary>
        public void ChangeLastPageBack()
        {
            // With no pages there is nothing to change.
            if (this._pages.Count == 0)
                return;
            var page = this._pages[this._pages.Count - 1];
            int index = this.Config.BackgroundColorIndex;
            page.PageInfo.pagebackgound = index;
            // The background image comes from Config.Backgrounds at the same index and is scaled
            // with UniformToFill to cover the page grid.
            page.mygrid.Background = new ImageBrush(Config.Backgrounds[index]) { Stretch = Stretch.UniformToFill };
            BookClass.SavePage(this._bookId, Consts.PictureFolder, 1, page.PageInfo);
        }
        #endregion

        #region 工具栏
        public void HideToolbar()
        {
            this.PageWindow.ShowToolbar(false);
        }

        public void OnShowMenuCommand()
        {
            this.PageWindow.ShowToolbar(true);
        }

        /// <summary>
        /// 保存并关闭笔记窗口（保存在窗口 Closing 时的 SaveOnClose 中）
        /// </summary>
        public void OnCloseCommand()
        {
            this.PageWindow.Close();
        }

        /// <summary>
        /// 窗口关闭时：停止录音，关闭相机，同步保存当前页，记下最后编辑的页
        /// </summary>
        public void SaveOnClose()
        {
            // Recording is stopped through the shown page when there is one; otherwise it is
            // stopped on the shared recorder directly.
            if (this.BookPage != null)
                this.BookPage.StopRecording();
            else
                this._recorder.Stop();
            this.recordtime.Stop();
            // Closing the camera runs its Closed handler, which clears _win and the open flag.
            if (this._win != null)
                this._win.Close();
            // The page is saved first, then the book config records this page as last edited, and
            // only then is the page marked closed normally, undoing the open state set in
            // ShowPage.
            this.SaveCurrentPage(true);
            this.SaveBookConfig();
            if (this.BookPage != null)
                BookClass.SetPageState(this._bookId, this.BookPage.PageInfo.pageid, true);
        }
        #endregion

        #region 清空页面
        /// <summary>
        /// 确认清空当前页（ClearMessBox 的确定按钮）
        /// </summary>
        public DelegateCommand ClearPageCommand { get; private set; }

        /// <summary>
        /// 询问是否清空当前页
        /// </summary>
        public void OnClearCommand()
        {
            new ClearMessBox(this, this.PageWindow).ShowDialog();
        }

        private void OnClearPageCommand()
        {
            if (this.BookPage == null)
                return;
            // Any running recording is stopped before the page content is cleared.
            this.BookPage.StopRecording();
            this.BookPage.ClearPageContent(this._bookId, this.BookPage.PageInfo);
        }
        #endregion

        #region 录音
        /// <summary>
        /// 在当前页新建录音（mode 1 按钮；0 硬件键，正在录音时停止）
        /// </summary>
        /// <param name="mode"></param>
        public void OnRecord(int mode)
        {
            if (this.BookPage == null)
                return;
            // The new recording uses the shared recorder and the background index from the
            // settings.
            this.BookPage.NewRecordTc(this._bookId, this.BookPage.PageInfo.pageid, mode, this.Config.BackgroundColorIndex, this._recorder);
        }
        #endregion

        #region 相机
        public CameraWin _win;
        public bool _IsCameraWin;

        /// <summary>
        /// 打开相机窗口，照片按 ImageNameFormater 命名（LeNote日期 (n).jpg）存到笔记文件夹
        /// </summary>
        public void OnCameraCommand()
        {
            // The flag keeps a second camera window from opening, and a photo needs a shown page.
            if (this._IsCameraWin || this.BookPage == null)
                return;

            string name = ImageNameFormater.GetFileName(ImageNameFormater.PageNum);

            this._win = new CameraWin(Path.Combine(Consts.PictureFolder, name), name, this);
            this._IsCameraWin = true;
            this._win.Owner = this.PageWindow;
            // Resetting both fields on close lets the camera be opened again.
            this._win.Closed += (s, e) =>
            {
                this._win = null;
                this._IsCameraWin = false;
            };
            this._win.Show();
        }

        /// <summary>
        /// 把拍好的照片放到当前页（flag 2 后置相机，3 前置相机）
        /// </summary>
        /// <param name="savepath">笔记文件夹中的照片文件名，复制到页面文件夹</param>
        /// <param name="flag"></param>
        public void AddCameraPicture(string savepath, int flag)
        {
            // The counter advances even when no page is shown, so the next photo name differs.
            ImageNameFormater.PageNum++;
            if (this.BookPage == null)
                return;
            string pagepath = BookClass.GetPagePath(this._bookId, this.BookPage.PageInfo.pageid);
            // Creates the page folder if it is missing; the copy overwrites a file of the same
            // name.
            Directory.CreateDirectory(pagepath);
            File.Copy(Path.Combine(Consts.PictureFolder, savepath), Path.Combine(pagepath, savepath), true);
            // The photo is added to the page as a file item under the next picture index, carrying
            // the camera flag.
            var tc = new PENAPIFUN.MyTC(this.BookPage.NextPicIndex());
            tc.NewTC(this.BookPage.Tc, null, null, null, null, savepath, PENAPIFUN.MyTC.tctypeFile, this._bookId, this.BookPage.PageInfo.pageid, flag);
            // The page is marked for saving, so the next save writes the new picture.
            this.BookPage.IsNeedSave = true;
        }
        #endregion
    }
}
