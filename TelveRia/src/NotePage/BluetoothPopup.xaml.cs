/*
 * Bubble shown after the pen is enabled; it only loads its XAML layout, and the owning window's
 * BluetoothSBShow storyboard makes it visible.
 */
using System.Windows.Controls;

namespace TelveRia.NotePage
{
    /// <summary>
    /// 笔启用后的提示气泡，由窗口的 BluetoothSBShow 显示
    /// </summary>
    public partial class BluetoothPopup : UserControl
    {
        public BluetoothPopup()
        {
            InitializeComponent();
        }
    }
}
