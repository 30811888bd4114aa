using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using KTCore.MVVM;
using KTPenEngine;
using LeNoteApi;

namespace TelveRia
{
    /// <summary>
    /// 书架的 ViewModel：从书架存储读出笔记本，生成 Book 列表；新建笔记本，保存最后打开的笔记本
    /// </summary>
    public class MainViewModel : LoadingViewModel
    {
        private const string DisallowedTitleChars = "/\\:*?\"<>|";

        private readonly MainWindow _win;
        /// <summary>拥有书架的窗口，对话框打开时禁用它</summary>
        public Window _vieWindow;

        public MainViewModel(MainWindow win)
        {
            _win = win;
            _vieWindow = win;
            Books = new ObservableCollection<Book>();
            LoadBooks();
        }

        /// <summary>书架上的笔记本</summary>
        public ObservableCollection<Book> Books { get; private set; }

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
            BookshelfUtilitis.LoadBooks(Consts.PictureFolder);
            Books.Clear();
            foreach (BookConfig config in BookshelfUtilitis.BookListNew)
            {
                var book = new Book(this)
                {
                    NoteBookId = config.id,
                    Title = config.title,
                    BookBackgroundIndex = config.coverid,
                    pagecolorindex = config.colorid,
                    pageBackgrounds = config.pagebkid,
                    IsBooklx = config.booklx,
                    IsDesk = config.isdesk,
                    SelectPageId = config.editpageid,
                    PageMun = config.pagenum.ToString(),
                    IsQuckBookTitle = config.booklx == 1
                };
                book.ImageSource = book.BookBackground;
                Books.Add(book);
            }
        }

        /// <summary>记住书架上选中的笔记本</summary>
        public void SetLastBook()
        {
            var book = _win.BooksListBox.SelectedItem as Book;
            if (book != null)
            {
                BookshelfUtilitis.SetLastBookId(book.NoteBookId);
            }
        }

        /// <summary>标题为空、含非法字符或与其他笔记本重名时返回 true</summary>
        public bool IsText(string title, long bookId)
        {
            if (string.IsNullOrWhiteSpace(title) || title.IndexOfAny(DisallowedTitleChars.ToCharArray()) != -1)
            {
                return true;
            }
            return Books.Any(b => b.NoteBookId != bookId && b.Title == title);
        }

        /// <summary>按打开的 AddNewNoteBook 对话框新建笔记本，可选在桌面创建快捷方式</summary>
        public void OnCreateBookCommand()
        {
            var dialog = Application.Current.Windows.OfType<AddNewNoteBook>()
                .FirstOrDefault(w => w._model != null && w._model._mainModel == this);
            if (dialog == null)
            {
                return;
            }

            string title = dialog.NoteBookTitle.Text.Trim();
            if (IsText(title, 0))
            {
                return;
            }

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
                var shortcut = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), title + ".Lnk");
                var target = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LeNote.exe");
                string iconFile = AppDomain.CurrentDomain.BaseDirectory + "icon_book_3.ico";
                Shortcut.CreateShortcut(shortcut, target, id.ToString(), Consts.PictureFolder, id.ToString(), iconFile);
            }

            LoadBooks();
            dialog.Close();
        }
    }
}
