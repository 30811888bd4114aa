/*
 * Code-behind for a user control that builds its XAML content in the constructor and holds
 * mouse-down handlers for its Yes and No elements.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace TelveRia.NotePage
{
    public partial class UMessageBox : UserControl
    {

        public UMessageBox()
        {
            InitializeComponent();
          
        }

        #region 按钮事件

        private void Yes_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
        #endregion

        private void No_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
           
        }
    }
}
