/*
 * User control with no code beyond loading its XAML; showing and animating it is done by its host.
 */
using System.Windows.Controls;

namespace TelveRia.PopupWindows
{
    /// <summary>
    /// 提示“锁屏笔记已开启”的气泡，由书架的 StoryboardLSNEnabledToast 显示
    /// </summary>
    public partial class ToastLockScreenNoteEnabled : UserControl
    {
        public ToastLockScreenNoteEnabled()
        {
            InitializeComponent();
        }
    }
}
