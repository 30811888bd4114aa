using System.Windows.Controls;

namespace TelveRia.MyUserControl
{
    /// <summary>
    /// 页面列表中的一页（缩略图），也用作拖动页面时的影像
    /// </summary>
    public partial class PageListItem : UserControl
    {
        public PageListItem()
        {
            InitializeComponent();
        }
    }
}
