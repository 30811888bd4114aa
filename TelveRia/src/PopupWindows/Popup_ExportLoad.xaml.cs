/*
 * User control with no logic of its own; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace TelveRia.PopupWindows
{
    /// <summary>
    /// 导出时显示的进度提示
    /// </summary>
    public partial class Popup_ExportLoad : UserControl
    {
        public Popup_ExportLoad()
        {
            InitializeComponent();
        }
    }
}
