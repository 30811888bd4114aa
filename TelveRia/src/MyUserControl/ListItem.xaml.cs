/*
 * Holds the display data for one notebook entry: its pages, id, cover image, title, number, page
 * count and several flags. The setters store a value only when it differs from the current one and
 * raise no notification of their own.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Media;

namespace TelveRia.MyUserControl
{
    /// <summary>
    /// MyListItem 的交互逻辑
    /// </summary>
    public partial class MyListItem : System.Windows.Controls.UserControl
    {
        /// <summary> 对应的页面集合 </summary>
        public ObservableCollection<PageListItem> Pages { get; set; }

        /// <summary> 笔记本ID </summary>
        public int NoteBookId { get; set; }

        /// <summary> 图片(资源) </summary>
        private ImageSource _imageSource;

        /// <summary> 图片(资源) </summary>
        public ImageSource ImageSource
        {
            get { return _imageSource; }
            // Assigning the same value does nothing; every other setter with a backing field
            // follows this pattern.
            set { if (_imageSource != value) { _imageSource = value; } }
        }

        /// <summary> 图片属性 </summary>
        private bool _isLockScreenBookImage;

        /// <summary>
        /// 是否是锁屏笔记本
        /// </summary>
        public bool IsLockScreenBookImage
        {
            get { return _isLockScreenBookImage; }
            set
            {
                if (_isLockScreenBookImage != value)
                {
                     _isLockScreenBookImage = value;
                }
            }
        }
        /// <summary>
        /// 是否是笔记本图片的坐标位置
        /// </summary>
        public int BookBackgroundIndex { get; set; }

        /// <summary>
        /// 页面颜色页码
        /// </summary>
        public int pagecolorindex { get; set; }

        /// <summary>
        /// 配置页面的背景图片
        /// </summary>
        public int pageBackgrounds { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        private string _title;
        public string Title
        {
            get { return _title; }
            set { if (_title != value) { _title = value; } }
        }

        /// <summary>
        /// 是否显示编号
        /// </summary>
        private bool _isBookIndexNum = true;
        public bool IsBookIndexNum
        {
            get { return _isBookIndexNum; }
            set { if (_isBookIndexNum != value) { _isBookIndexNum = value; } }
        }

        /// <summary>
        /// 是否可以删除
        /// </summary>
        private bool _isDeletBookEnable = true;
        /// <summary>
        /// Defaults to true, like IsBookIndexNum, so a new entry shows its number and can be
        /// deleted unless set otherwise.
        /// </summary>
        public bool IsDeletBookEnable
        {
            get { return _isDeletBookEnable; }
            set { if (_isDeletBookEnable != value) { _isDeletBookEnable = value; } }
        }

        /// <summary>
        /// 编号
        /// </summary>
        private string _bookIndex;

        public string BookIndex
        {
            get { return _bookIndex; }
            set { if (_bookIndex != value) { _bookIndex = value; } }
        }
        /// <summary>
        /// 页面数量
        /// </summary>
        private string _pageMun;

        /// <summary>
        /// The page count is kept as text in _pageMun rather than as a number.
        /// </summary>
        public string PageNum
        {
            get { return _pageMun; }
            set { if (_pageMun != value) { _pageMun = value; } }
        }


        /// <summary>
        /// 是否是系统（1、消息中心，2、快捷中心，3、录音中心）
        /// </summary>
        public int BookType { get; set; }

        /// <summary>
        /// 是否是桌面插入记录
        /// </summary>
        public int IsDesk { get; set; }

        /// <summary>
        /// InitializeComponent loads the XAML layout; no property is set here, so each keeps its
        /// default.
        /// </summary>
        public MyListItem()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 是否选中书籍
        /// </summary>
        private bool _showSelectBookIco;

        /// <summary>
        /// Starts false.
        /// </summary>
        public bool ShowSelectBookIco
        {
            get { return _showSelectBookIco; }
            set { if (_showSelectBookIco != value) { _showSelectBookIco = value; } }
        }
    }
}
