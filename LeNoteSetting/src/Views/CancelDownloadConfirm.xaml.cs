/*
 * "Cancel the download?" overlay of the updating window. Yes ends the download through
 * UpdatingWindow.CloseWin; No hides the overlay, clears the cancel flag, marks the download as going on
 * again (Cancel had marked it stopped) and finishes whatever arrived
 * while it was shown: an install that was held back, or a download that completed.
 */
using System.Windows;
using System.Windows.Controls;

namespace LeNoteSetting.Views
{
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

        private void Yes_OnClick(object sender, RoutedEventArgs e)
        {
            _owner.CloseWin();
        }

        private void No_OnClick(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Collapsed;
            _owner.m_cancelledByUser = false;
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
