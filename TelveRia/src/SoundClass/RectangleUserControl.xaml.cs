/*
 * A WPF control that adds itself to a caller's Grid, left-aligned and vertically centred, at a
 * given horizontal offset.
 */
#region

using System.Windows;
using System.Windows.Controls;

#endregion

namespace TelveRia.SoundClass
{
    public partial class RectangleUserControl : UserControl
    {
        public RectangleUserControl()
        {
            InitializeComponent();
        }

        public void SetPosition(Grid gd, double width)
        {
            // A null grid leaves the control detached; otherwise call once, because a WPF element
            // cannot join a second panel.
            if (gd == null) return;

            gd.Children.Add(this);
            this. RectangleGrid.HorizontalAlignment = HorizontalAlignment.Left;
            this.RectangleGrid.VerticalAlignment = VerticalAlignment.Center;
            this.RectangleGrid.Visibility = Visibility.Visible;
            // With a width of 120, the RectangleGrid sits 120 units right of the left edge.
            this. RectangleGrid.Margin = new Thickness(width, 0, 0, 0);
        }
    }
}
