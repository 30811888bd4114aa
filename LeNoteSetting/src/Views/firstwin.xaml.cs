using System.Windows.Controls;

namespace LeNoteSetting.Views
{
    /// <summary>
    /// First-run balloon over the tray icon: tells where the settings program lives.
    /// </summary>
    public partial class firstwin : UserControl
    {
        public firstwin()
        {
            InitializeComponent();
        }
    }
}
