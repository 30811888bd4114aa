using System.Windows;
using System.Windows.Controls;

namespace TelveRia.Setting
{
    /// <summary>
    /// updataing 上的“取消下载？”确认层：是 → 关闭下载窗口；否 → 隐藏自己，继续下载，
    /// 先完成等待中的安装，否则若等待期间已下载完成则接着校验
    /// </summary>
    public partial class confirmwin : UserControl
    {
        private updataing _owner;

        public confirmwin()
        {
            InitializeComponent();
        }

        public void myonload(updataing owner)
        {
            _owner = owner;
        }

        private void ButtonYes_OnClick(object sender, RoutedEventArgs e)
        {
            _owner.CloseWin();
        }

        private void ButtonNo_OnClick(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Collapsed;
            _owner.m_canclebyuser = false;
            _owner.m_updataing = true;
            if (_owner.m_updatingisok)
            {
                _owner.BeginInstall();
                _owner.m_updatingisok = false;
                _owner.Close();
            }
            else if (_owner.IsDownloadCompleted)
            {
                _owner.OnDownloadCompleted();
            }
        }
    }
}
