/*
 * View model for one notebook on the bookshelf: it holds the book's display state and raises a
 * change notification whenever a bound value actually changes. Hovering swaps the shadow flags,
 * but only while the shared MainViewModel is not showing pages. Title editing is a two-step pair
 * of commands: gaining focus remembers the current title, and losing focus either restores it or
 * saves the book through BookshelfUtilitis.SaveBook. Setting PageNum also derives two opposite
 * visibility flags from the page count.
 */
using KTCore;
using KTCore.MVVM;
using KTPenEngine.Configs;
using LeNoteApi;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using TelveRia.MyUserControl;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Windows;

namespace TelveRia
{
    /// <summary>
    /// Has no state or members; Book keeps its pages as PageListItem objects, not as this type.
    /// </summary>
    public class Page
    {
        public Page()
        {
        }
    }
    /// <summary>
    /// Book
    /// </summary>
    [Serializable]
    public class Book : LoadingViewModel
    {
        /// <summary>
        /// Shared main view model, read for ShowPages when hovering and asked to validate the title
        /// when editing ends.
        /// </summary>
        private MainViewModel _view;
        public Book(MainViewModel view)
        {
            _view = view;
            // Starts empty rather than null, so bindings and callers can enumerate Pages at once.
            Pages = new ObservableCollection<PageListItem>();
        }

        private bool _IsMouseOver;
        public bool IsMouseOver
        {
            get { return _IsMouseOver; }
            set
            {
                if (_IsMouseOver != value)
                {
                    _IsMouseOver = value;
                    // While pages are shown, hover changes only IsMouseOver and both shadow flags
                    // keep their last values.
                    if (!_view.ShowPages)
                    {
                        // Shadow and ShadowSelected are always set to opposite values, so exactly
                        // one shadow style is active.
                        if (_IsMouseOver)
                        {
                            this.Shadow = false;
                            this.ShadowSelected = true;
                        }
                        else
                        {
                            this.ShadowSelected = false;
                            this.Shadow = true;
                        }
                    }
                    this.NotifyPropertyChanged("IsMouseOver");
                }
            }
        }

        /// <summary>
        /// Starts true to match the not-hovered state that IsMouseOver restores on leave.
        /// </summary>
        private bool _shadow = true;
        public bool Shadow
        {
            get { return _shadow; }
            set
            {
                if (_shadow != value)
                {
                    _shadow = value;
                    this.NotifyPropertyChanged("Shadow");
                }
            }
        }
        private bool _shadowSelected;
        public bool ShadowSelected
        {
            get { return _shadowSelected; }
            set
            {
                if (_shadowSelected != value)
                {
                    _shadowSelected = value;
                    this.NotifyPropertyChanged("ShadowSelected");
                }
            }
        }

        private bool _isQuckBookTitle = true;
        /// <summary>
        /// 是否是快速记本
        /// </summary>
        public bool IsQuckBookTitle
        {
            get { return _isQuckBookTitle; }
            set
            {
                if (_isQuckBookTitle != value)
                {
                    _isQuckBookTitle = value;
                    this.NotifyPropertyChanged("IsQuckBookTitle");
                }
            }
        }
        /// <summary>
        /// 封面图片
        /// </summary>
        private ImageSource _imageSource;
        private ImageSource _imageSource2;
        private ImageSource _imageSource3;
        
        /// <summary>
        /// 记事本中的所有页
        /// </summary>
        public ObservableCollection<PageListItem> Pages { get; set; }
        /// <summary>
        /// 记事本ID
        /// </summary>
        public long NoteBookId { get; set; }
        /// <summary>
        /// 记事本当前选中的页ID
        /// </summary>
        public long SelectPageId { get; set; }
        /// <summary>
        /// 获取或设置记事本中的封面
        /// </summary>
        public ImageSource ImageSource
        {
            get { return _imageSource; }
            set
            {
                if (_imageSource != value)
                {
                    _imageSource = value;
                    this.NotifyPropertyChanged("ImageSource");
                }
            }
        }
        public ImageSource ImageSource2
        {
            get { return _imageSource2; }
            set
            {
                if (_imageSource2 != value)
                {
                    _imageSource2 = value;
                    this.NotifyPropertyChanged("ImageSource2");
                }
            }
        }
        public ImageSource ImageSource3
        {
            get { return _imageSource3; }
            set
            {
                if (_imageSource3 != value)
                {
                    _imageSource3 = value;
                    this.NotifyPropertyChanged("ImageSource3");
                }
            }
        }

        private bool _isLockScreenBookImage;
        public bool IsLockScreenBookImage
        {
            get { return _isLockScreenBookImage; }
            set
            {
                if (_isLockScreenBookImage != value)
                {
                    _isLockScreenBookImage = value;
                    this.NotifyPropertyChanged("IsLockScreenBookImage");
                }
            }
        }
        public BitmapImage BookBackground
        {
            get
            {
                // Read fresh on every access, so BookBackgroundIndex must lie within the range of
                // Config.BookBackgrounds.
                return Config.BookBackgrounds[BookBackgroundIndex];
            }
        }
        /// <summary>
        /// Also saved as the cover id when the title is saved.
        /// </summary>
        public int BookBackgroundIndex { get; set; }
        /// <summary>
        /// Saved as the color id when the title is saved.
        /// </summary>
        public int pagecolorindex { get; set; }
        /// <summary>
        /// Saved as the page background id when the title is saved.
        /// </summary>
        public int pageBackgrounds { get; set; }

        private string _title;

        /// <summary>
        /// 标题
        /// </summary>
        public string Title
        {
            get { return _title; }
            set
            {
                if (_title != value)
                {
                    _title = value;
                    this.NotifyPropertyChanged("Title");
                }
            }
        }

        

        private bool _isBookIndexNum = true;
        public bool IsBookIndexNum
        {
            get { return _isBookIndexNum; }
            set
            {
                if (_isBookIndexNum != value)
                {
                    _isBookIndexNum = value;
                    this.NotifyPropertyChanged("IsBookIndexNum");
                }
            }
        }

        private bool _isDeletBookEnable = true;
        /// <summary>
        /// 可否删除记事本
        /// </summary>
        public bool IsDeletBookEnable
        {
            get { return _isDeletBookEnable; }
            set
            {
                if (_isDeletBookEnable != value)
                {
                    _isDeletBookEnable = value;
                    this.NotifyPropertyChanged("IsDeletBookEnable");
                }
            }
        }

        private string _bookIndex;
        /// <summary>
        /// 书本编号
        /// </summary>
        public string BookIndex
        {
            get { return _bookIndex; }
            set
            {
                if (_bookIndex != value)
                {
                    _bookIndex = value;
                    this.NotifyPropertyChanged("BookIndex");
                }
            }
        }

        /// <summary>
        /// 页码
        /// </summary>

        private string _pageMun;
        public string PageNum
        {
            get { return _pageMun; }
            set
            {
                if (_pageMun != value)
                {
                    _pageMun = value;
                    int pagecount;
                    // The page count decides the flags: "5" sets PageMunPageS true and
                    // NPageMunPageS false, while "1", "0", null or non-numeric text give the
                    // reverse.
                    if (int.TryParse(_pageMun, out pagecount) && pagecount > 1)
                    {
                        PageMunPageS = true;
                        NPageMunPageS = false;
                    }
                    else
                    {
                        PageMunPageS = false;
                        NPageMunPageS = true;
                    }
                    // Both flags are updated before PageNum itself is announced.
                    this.NotifyPropertyChanged("PageNum");
                }
            }
        }

        public int BookType { get; set; }
        public int IsDesk { get; set; }


        private bool _showSelectBookIco;

        public bool ShowSelectBookIco
        {
            get { return _showSelectBookIco; }
            set
            {
                if (_showSelectBookIco != value)
                {
                    _showSelectBookIco = value;
                    this.NotifyPropertyChanged("ShowSelectBookIco");
                }
            }
        }

        /// <summary>
        /// Starts true, which matches the result PageNum gives for a null value.
        /// </summary>
        private bool _nPageMunPageS = true;
        public bool NPageMunPageS
        {
            get { return _nPageMunPageS; }
            set
            {
                if (_nPageMunPageS != value)
                {
                    _nPageMunPageS = value;
                    this.NotifyPropertyChanged("NPageMunPageS");
                }
            }
        }

        private bool _pageMunPageS;
        /// <summary>
        /// 页数显示
        /// </summary>
        public bool PageMunPageS
        {
            get { return _pageMunPageS; }
            set
            {
                if (_pageMunPageS != value)
                {
                    _pageMunPageS = value;
                    this.NotifyPropertyChanged("PageMunPageS");
                }
            }
        }

        private ICommand _uIElementOnLostFocusCommand;
        public ICommand UIElementOnLostFocusCommand
        {
            get
            {
                // Created on first read and then cached, so the binding always gets the same
                // command instance.
                return _uIElementOnLostFocusCommand ?? (_uIElementOnLostFocusCommand = new DelegateCommand(OnUIElementOnLostFocusCommand));
            }
        }

        private void OnUIElementOnLostFocusCommand()
        {
            // Focus flag is cleared first, so it ends up false on both the revert path and the
            // save path.
            IsTextFocus = false;
            // If the main view model rejects the edited title for this book id, the title captured
            // when focus was gained is restored and nothing is saved.
            if (_view.IsTitleInvalid(this.Title, this.NoteBookId))
            {
                this.Title = pretext;
                return;
            }

            // The config is rebuilt from this object's current fields, so every stored property is
            // written again, not just the title.
            LeNoteApi.BookConfig book = new BookConfig();
            book.id = this.NoteBookId;
            book.booklx = BookType;
            book.colorid = pagecolorindex;
            book.coverid = BookBackgroundIndex;
            book.editpageid = SelectPageId;
            book.pagebkid = pageBackgrounds;
            book.isdesk = IsDesk;
            // A null PageNum converts to 0, and text that is not a number throws FormatException.
            book.pagenum = Convert.ToInt16(this.PageNum);
            book.title = this.Title;
            LeNoteApi.BookshelfUtilitis.SaveBook(NoteBookId, 3, book);
        }
        /// <summary>
        /// 判断当前的焦点获取情况
        /// 同于选中标题的时候进入编辑状态
        /// </summary>
        public bool IsTextFocus { get; set; }

        private ICommand _uIElementOnGotFocusCommand;
        public ICommand UIElementOnGotFocusCommand
        {
            get
            {
                return _uIElementOnGotFocusCommand ?? (_uIElementOnGotFocusCommand = new DelegateCommand(OnUIElementOnGotFocusCommand));
            }
        }

        private void OnUIElementOnGotFocusCommand()
        {
            // Marks the title as being edited and takes a snapshot, which the lost-focus handler
            // uses to undo an invalid edit.
            this.IsTextFocus = true;
            pretext = this.Title;
        }

        /// <summary>
        /// Title as it was when focus was last gained. It is null until the got-focus command has
        /// run once.
        /// </summary>
        string pretext;
    }
}
