/*
 * Confirmation overlay on UpdatingWindow, which hands itself over through SetOwner when built: yes
 * closes the download through CloseWin, no clears the cancel state and resumes whatever finished
 * while the overlay was up.
 */
using System.Windows;
using System.Windows.Controls;

namespace TelveRia.Setting
{
    /// <summary>
    /// UpdatingWindow 上的“取消下载？”确认层：是 → 关闭下载窗口；否 → 隐藏自己，继续下载，
    /// 先完成等待中的安装，否则若等待期间已下载完成则接着校验
    /// </summary>
    public partial class CancelDownloadConfirm : UserControl
    {
        private UpdatingWindow _owner;

        public CancelDownloadConfirm()
        {
            InitializeComponent();
        }

        public void SetOwner(UpdatingWindow owner)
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
            _owner.m_cancelledByUser = false;
            // OnDownloadCompleted takes its install path only while m_downloading is set, and the
            // cancel button had cleared it; a completion that arrived meanwhile was ignored by
            // OnDownloadFileCompleted, so it is replayed here.
            _owner.m_downloading = true;
            if (_owner.m_installPending)
            {
                _owner.BeginInstall();
                _owner.m_installPending = false;
                _owner.Close();
            }
            else if (_owner.IsDownloadCompleted)
            {
                _owner.OnDownloadCompleted();
            }
        }
    }
}
