/*
 * Backs the bookshelf window by mirroring the stored shelf (BookshelfUtilitis.BookListNew) as Book
 * objects. Changes to books and pages are written to storage first and then shown through Refresh,
 * which rebuilds Books from storage and relists the pages of the book being shown; MovePages
 * relists only that book's pages. Because Books is rebuilt with new objects, the selected and
 * shown books are carried across reloads by notebook id. Dialogs are owned by the shelf window,
 * and the create or edit dialog's state sits in fields between OpenAddNewNoteBook and
 * OnCreateBookCommand.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using KTCore.MVVM;
using KTPenEngine;
using LeNoteApi;
using TelveRia.MyUserControl;
using TelveRia.NotePage;
using TelveRia.SoundClass;

namespace TelveRia
{
    /// <summary>
    /// 书架的 ViewModel：从书架存储读出笔记本，生成 Book 列表；新建、修改、删除、排序笔记本，
    /// 列出、排序、删除、移动页面，打开笔记窗口，保存最后打开的笔记本
    /// </summary>
    public class MainViewModel : LoadingViewModel
    {
        /// <summary>
        /// The title also becomes a desktop shortcut file name, and these characters are not
        /// allowed in Windows file names.
        /// </summary>
        private const string DisallowedTitleChars = "/\\:*?\"<>|";

        private readonly MainWindow _win;
        /// <summary>拥有书架的窗口，对话框打开时禁用它</summary>
        public Window _viewWindow;

        public MainViewModel(MainWindow win)
        {
            _win = win;
            // Starts as the shelf window; this is the window OpenAddNewNoteBook disables.
            _viewWindow = win;
            Books = new ObservableCollection<Book>();
            // Takes the result of the last update check; ShowRealBuildNum updates it later.
            HasUpdate = App.GCanUpdate;
            LoadBooks();
        }

        /// <summary>书架上的笔记本</summary>
        public ObservableCollection<Book> Books { get; private set; }

        private Book _selectedBook;
        /// <summary>书架上选中的笔记本（打开书架时为上次的笔记本）</summary>
        public Book SelectedBook
        {
            get { return _selectedBook; }
            set
            {
                if (_selectedBook != value)
                {
                    _selectedBook = value;
                    NotifyPropertyChanged("SelectedBook");
                }
            }
        }

        private Book _pagesBook;
        /// <summary>页面列表所显示的笔记本</summary>
        public Book PagesBook
        {
            get { return _pagesBook; }
            set
            {
                if (_pagesBook != value)
                {
                    _pagesBook = value;
                    NotifyPropertyChanged("PagesBook");
                }
            }
        }

        /// <summary>打开着的新建/修改笔记本对话框，及修改时的笔记本（新建时为 null）</summary>
        private AddNewNoteBook _addNewNoteBook;
        /// <summary>
        /// Set together with _addNewNoteBook and read by OnCreateBookCommand to tell editing from
        /// creating.
        /// </summary>
        private Book _changeBook;

        private bool _showPages;
        /// <summary>显示某本笔记本的页面列表（而非书架）</summary>
        public bool ShowPages
        {
            get { return _showPages; }
            set
            {
                if (_showPages != value)
                {
                    _showPages = value;
                    NotifyPropertyChanged("ShowPages");
                }
            }
        }

        /// <summary>书架左右两侧的阴影图片是否显示</summary>
        public bool bookShelfRollShadeVisibility { get; set; } = true;

        private bool _hasUpdate;
        /// <summary>“新版本”提示</summary>
        public bool HasUpdate
        {
            get { return _hasUpdate; }
            set
            {
                if (_hasUpdate != value)
                {
                    _hasUpdate = value;
                    NotifyPropertyChanged("HasUpdate");
                }
            }
        }

        public void ShowRealBuildNum(bool hasUpdate)
        {
            HasUpdate = hasUpdate;
        }

        /// <summary>重新读入书架，生成 Book 列表</summary>
        private void LoadBooks()
        {
            // The selection is kept by id, since the Book objects are replaced. Example: with id 7
            // selected, the new Book 7 is selected after reload; if book 7 is gone, SelectedBook
            // becomes null. With nothing selected, the stored last-book id is used.
            long lastid = SelectedBook != null ? SelectedBook.NoteBookId : 0;
            // Refills BookListNew from storage; the loop below and OpenBook and SavePageNum read
            // that list.
            BookshelfUtilitis.LoadBooks(Consts.PictureFolder);
            if (lastid == 0)
            {
                lastid = BookshelfUtilitis.GetLastBookId();
            }
            Books.Clear();
            foreach (BookConfig config in BookshelfUtilitis.BookListNew)
            {
                // booklx 1 sets IsQuckBookTitle, and the page count is kept as text for display.
                var book = new Book(this)
                {
                    NoteBookId = config.id,
                    Title = config.title,
                    BookBackgroundIndex = config.coverid,
                    pagecolorindex = config.colorid,
                    pageBackgrounds = config.pagebkid,
                    BookType = config.booklx,
                    IsDesk = config.isdesk,
                    SelectPageId = config.editpageid,
                    PageNum = config.pagenum.ToString(),
                    IsQuckBookTitle = config.booklx == 1
                };
                book.ImageSource = book.BookBackground;
                Books.Add(book);
            }
            SelectedBook = Books.FirstOrDefault(b => b.NoteBookId == lastid);
        }

        /// <summary>记住书架上选中的笔记本</summary>
        public void SetLastBook()
        {
            // Reads the list box selection, not SelectedBook; with nothing selected, nothing is
            // stored.
            var book = _win.BooksListBox.SelectedItem as Book;
            if (book != null)
            {
                BookshelfUtilitis.SetLastBookId(book.NoteBookId);
            }
        }

        /// <summary>标题为空、含非法字符或与其他笔记本重名时返回 true</summary>
        public bool IsTitleInvalid(string title, long bookId)
        {
            // Example: "a/b" and "   " are invalid, and "Math" is invalid when another book is
            // titled "Math" but not when bookId is that book's own id, so an edit may keep its
            // title. New books pass 0. Title comparison is case-sensitive.
            if (string.IsNullOrWhiteSpace(title) || title.IndexOfAny(DisallowedTitleChars.ToCharArray()) != -1)
            {
                return true;
            }
            return Books.Any(b => b.NoteBookId != bookId && b.Title == title);
        }

        /// <summary>打开新建笔记本对话框；给出 book 时为修改该笔记本的封面、纸张、标题</summary>
        public void OpenAddNewNoteBook(Book book)
        {
            _changeBook = book;
            _addNewNoteBook = new AddNewNoteBook(this, book);
            if (book != null)
            {
                // When editing, the cover and paper choices start from the book's current ones.
                _addNewNoteBook._model.NoteBookBackgroundIndex = book.BookBackgroundIndex;
                _addNewNoteBook._model.NoteBookPageBackgroundIndex = book.pageBackgrounds;
            }
            _addNewNoteBook.Owner = _win;
            // Show does not block, so the shelf stays disabled while the dialog is open.
            _viewWindow.IsEnabled = false;
            _addNewNoteBook.Show();
        }

        /// <summary>按打开的 AddNewNoteBook 对话框新建笔记本（可选在桌面创建快捷方式），或保存所修改的笔记本</summary>
        public void OnCreateBookCommand()
        {
            var dialog = _addNewNoteBook;
            if (dialog == null)
            {
                return;
            }

            // Validated after trimming, so surrounding spaces are dropped from the stored title.
            string title = dialog.NoteBookTitle.Text.Trim();
            if (IsTitleInvalid(title, _changeBook != null ? _changeBook.NoteBookId : 0))
            {
                // On an invalid title a notice is shown over the dialog, and the dialog stays open
                // for correction.
                var notify = new LnNotifyBox(0) { Owner = dialog };
                notify.TextBlockCreateShortcutDone.Visibility = Visibility.Hidden;
                notify.Filenametoexist.Visibility = Visibility.Visible;
                notify.ShowDialog();
                return;
            }

            if (_changeBook != null)
            {
                var book = _changeBook;
                // Editing rewrites the stored record with the new title, cover and paper, keeps
                // the other fields from the Book, and recounts the pages from storage.
                BookshelfUtilitis.SaveBook(book.NoteBookId, 3, new BookConfig
                {
                    title = title,
                    coverid = dialog._model.NoteBookBackgroundIndex,
                    pagebkid = dialog._model.NoteBookPageBackgroundIndex,
                    colorid = book.pagecolorindex,
                    isdesk = book.IsDesk,
                    pagenum = BookClass.LoadBook(book.NoteBookId).Count,
                    booklx = book.BookType,
                    editpageid = book.SelectPageId
                });
                Refresh();
                dialog.Close();
                return;
            }

            // A new book starts with colour, desk flag, page count and type all 0.
            var config = new BookConfig
            {
                title = title,
                coverid = dialog._model.NoteBookBackgroundIndex,
                pagebkid = dialog._model.NoteBookPageBackgroundIndex,
                colorid = 0,
                isdesk = 0,
                pagenum = 0,
                booklx = 0
            };
            long id = BookshelfUtilitis.CreateBook(config);

            if (dialog.IsCreateShortcutChkBox.IsChecked == true)
            {
                // The shortcut is named after the title with line breaks removed; other characters
                // invalid in file names were already rejected by IsTitleInvalid.
                var shortcut = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), title.Replace("\n", string.Empty).Replace("\r", string.Empty) + ".Lnk");
                var target = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LeNote.exe");
                string iconFile = AppDomain.CurrentDomain.BaseDirectory + "icon_book_3.ico";
                // The new notebook id is the shortcut's argument, which App's startup parses as a
                // number.
                Shortcut.CreateShortcut(shortcut, target, id.ToString(), Consts.PictureFolder, id.ToString(), iconFile);
                new ShortcutCreatedBox().Show();
            }

            // The shelf is reloaded before the dialog closes, so the new book is already listed.
            Refresh();
            dialog.Close();
        }

        /// <summary>确认后删除笔记本及其各页</summary>
        public void DeleteBook(Book book)
        {
            var box = new ConfirmBox(0);
            box.notebook.Visibility = Visibility.Visible;
            box.Owner = _win;
            box.ShowDialog();
            // Cancelling leaves storage and the shelf unchanged.
            if (!box.IsConfirmed)
            {
                return;
            }
            BookshelfUtilitis.DeleteBook(book.NoteBookId);
            Refresh();
        }

        /// <summary>把书架上的笔记本拖到第 aindex 个空隙（按拖动前的位置计）</summary>
        public void MoveBook(Book book, int aindex)
        {
            int bindex = Books.IndexOf(book);
            // Gaps are counted at the old positions: gap bindex lies just before the book and
            // bindex + 1 just after it, so both keep the order. Example: for the book at index 2,
            // gaps 2 and 3 do nothing, and gap 0 moves it to the front.
            if (bindex < 0 || aindex == bindex || aindex == bindex + 1)
            {
                return;
            }
            BookshelfUtilitis.MoveBook(book.NoteBookId, aindex, bindex);
            Refresh();
        }

        /// <summary>列出笔记本的各页</summary>
        public void ShowBookPages(Book book)
        {
            // Pages are renumbered from 1 in stored order on each listing.
            book.Pages.Clear();
            int number = 0;
            foreach (BookClass.PageInfo page in BookClass.LoadBook(book.NoteBookId))
            {
                book.Pages.Add(new PageListItem(page.pageid, ++number));
            }
            PagesBook = book;
            ShowPages = true;
        }

        public void HidePages()
        {
            ShowPages = false;
            PagesBook = null;
        }

        /// <summary>确认后删除页面列表中选中的页</summary>
        public void DeletePages(IList items)
        {
            // Without a shown book or with an empty selection, no confirmation is asked.
            if (PagesBook == null || items.Count == 0)
            {
                return;
            }
            var box = new ConfirmBox(0);
            box.pagination.Visibility = Visibility.Visible;
            box.Owner = _win;
            box.ShowDialog();
            if (!box.IsConfirmed)
            {
                return;
            }
            long bookid = PagesBook.NoteBookId;
            foreach (PageListItem item in items.Cast<PageListItem>().ToList())
            {
                BookClass.DeletePage(bookid, item.PageId);
            }
            // The stored page count is updated before Refresh so the shelf shows the new number.
            SavePageNum(bookid);
            Refresh();
        }

        /// <summary>把拖动的页移到本子中第 aindex 个空隙（按移动前的位置计）</summary>
        public void MovePages(IList items, int aindex)
        {
            if (PagesBook == null)
            {
                return;
            }
            var moved = items.Cast<PageListItem>().Select(p => p.PageId).ToList();
            var ids = PagesBook.Pages.Select(p => p.PageId).ToList();
            // Counts the unmoved pages before the gap to find the insert point after removal.
            // Example: pages A B C D E, moved B and D, gap 4 (before E): A and C precede it, so
            // before is 2, and the result is A C B D E.
            int before = ids.Take(aindex).Count(id => !moved.Contains(id));
            // Moved pages keep their order in the book, not the order in which they were selected.
            var movedInOrder = ids.Where(moved.Contains).ToList();
            ids.RemoveAll(moved.Contains);
            ids.InsertRange(before, movedInOrder);
            // MovePage takes the book id followed by every page id in the new order.
            var order = new List<long> { PagesBook.NoteBookId };
            order.AddRange(ids);
            BookClass.MovePage(order.ToArray());
            // Only this book's pages are relisted; the shelf is not reloaded.
            ShowBookPages(PagesBook);
        }

        /// <summary>把拖动的页移到书架上另一本笔记本的末尾</summary>
        public void MovePagesToBook(IList items, Book tobook)
        {
            // Dropping pages on the book they are shown from is ignored.
            if (PagesBook == null || tobook == PagesBook)
            {
                return;
            }
            long bookid = PagesBook.NoteBookId;
            long[] pageids = items.Cast<PageListItem>().Select(p => p.PageId).ToArray();
            BookClass.MovePageToBook(bookid, pageids, tobook.NoteBookId);
            // Both books' stored page counts change, so both are saved.
            SavePageNum(bookid);
            SavePageNum(tobook.NoteBookId);
            Refresh();
        }

        /// <summary>在笔记窗口中打开笔记本的一页（0 为上次编辑的页），笔记窗口显示后关闭书架</summary>
        public void OpenBook(Book book, long pageId)
        {
            // Only books still in the stored list can be opened; a stale Book does nothing.
            BookConfig config = BookshelfUtilitis.BookListNew.FirstOrDefault(c => c.id == book.NoteBookId);
            if (config == null)
            {
                return;
            }
            SelectedBook = book;
            var win = new NotePageWin(book.NoteBookId, pageId, config.pagebkid, config, 0);
            // Window1 is pointed at the new note window and no longer holds a shelf window.
            Window1.s_notePageWin = win;
            win.RegisterLastWindow(_win);
            Window1.s_mainWindow = null;
            win.Show();
            win.Activate();
        }

        /// <summary>页数存入笔记本信息（书架上显示的页数）</summary>
        private static void SavePageNum(long bookid)
        {
            // Only books in the loaded list are updated, with a count taken from the stored pages.
            BookConfig config = BookshelfUtilitis.BookListNew.FirstOrDefault(c => c.id == bookid);
            if (config != null)
            {
                config.pagenum = BookClass.LoadBook(bookid).Count;
                BookshelfUtilitis.SaveBook(bookid, 3, config);
            }
        }

        /// <summary>重新读入书架，重新列出所显示笔记本的页</summary>
        private void Refresh()
        {
            // If the shown book is gone after the reload, the page view is closed; otherwise its
            // page list is rebuilt from storage.
            long pagesid = PagesBook != null ? PagesBook.NoteBookId : 0;
            LoadBooks();
            Book book = Books.FirstOrDefault(b => b.NoteBookId == pagesid);
            if (book != null)
            {
                ShowBookPages(book);
            }
            else
            {
                HidePages();
            }
        }
    }
}
