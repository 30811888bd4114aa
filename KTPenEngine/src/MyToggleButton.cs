using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;

namespace KTPenEngine
{
    public class MyToggleButton : System.Windows.Controls.Primitives.ToggleButton
    {
        protected override void OnTouchDown(TouchEventArgs e)
        {
            base.OnTouchDown(e);
            if (Command != null)
            {
                // One click here (toggle, CanExecute, CommandParameter); a handled touch is not promoted to a second.
                OnClick();
                e.Handled = true;
            }
        }
    }
}
