/*
 * Tells single clicks from double clicks on one element. The first mouse-down records a
 * double-click rectangle and starts a 100 ms timer. A later mouse-down inside that rectangle,
 * before the time runs out, marks a double click. When the counted time reaches the system
 * double-click time, the timer raises either Click or DoubleClick and resets the state.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Input;

namespace TelveRia.Setting
{
    internal class ClickHelper
    {
        private System.Drawing.Rectangle doubleClickRectangle;

        private bool isDoubleClick;

        private int milliseconds;

        public event EventHandler Click;

        public event EventHandler DoubleClick;

        private bool isFirstClick = true;

        private System.Windows.Forms.Timer doubleClickTimer = new System.Windows.Forms.Timer();

        public ClickHelper(FrameworkElement ctrl)
        {
            this.doubleClickTimer.Interval = 100;
            this.doubleClickTimer.Tick += DoubleClickTimer_Tick;
            ctrl.MouseDown += new MouseButtonEventHandler(this.Ctrl_MouseDown);
        }

        private void Ctrl_MouseDown(object sender, MouseEventArgs e)
        {
            // Passing null gives a position relative to the root element, not to the screen.
            var positionScreen = e.GetPosition(null);

            if (this.isFirstClick)
            {
                this.isFirstClick = false;
                // The rectangle is centred on the first click. With a 4x4 double-click size and a
                // click at (100, 50), it spans x 98 to 101 and y 48 to 51.
                doubleClickRectangle = new System.Drawing.Rectangle((int)(positionScreen.X - System.Windows.Forms.SystemInformation.DoubleClickSize.Width / 2),
                    (int)(positionScreen.Y - System.Windows.Forms.SystemInformation.DoubleClickSize.Height / 2),
                    System.Windows.Forms.SystemInformation.DoubleClickSize.Width,
                    System.Windows.Forms.SystemInformation.DoubleClickSize.Height);
                this.doubleClickTimer.Start();
            }
            else
            {
                if (doubleClickRectangle.Contains((int)positionScreen.X,
                    (int)positionScreen.Y) &&
                    this.milliseconds < System.Windows.Forms.SystemInformation.DoubleClickTime)
                {
                    this.isDoubleClick = true;
                }
            }
        }

        private void DoubleClickTimer_Tick(object sender, System.EventArgs e)
        {
            // Elapsed time is counted in 100 ms ticks, so Click is raised only after the full
            // double-click time has passed.
            milliseconds += 100;
            if (this.milliseconds >= System.Windows.Forms.SystemInformation.DoubleClickTime)
            {
                this.doubleClickTimer.Stop();
                if (this.isDoubleClick)
                {
                    if (DoubleClick != null)
                    {
                        DoubleClick(this, null);
                    }
                }
                else
                {
                    if (this.Click != null)
                    {
                        this.Click(this, null);
                    }
                }
                this.isFirstClick = true;
                this.isDoubleClick = false;
                this.milliseconds = 0;
            }
        }
    }
}
