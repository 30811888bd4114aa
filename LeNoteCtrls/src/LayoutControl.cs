/*
 * Provides one lazily created shared instance that moves a DesignControl by adding deltas to its
 * Canvas.Left and Canvas.Top. The start, completion and resize methods are empty hooks that accept
 * calls and do nothing.
 */
using KTCore;
using System;
using System.Windows;
using System.Windows.Controls;

namespace LeNoteCtrls
{
    public class LayoutControl
    {
        static LayoutControl _instance = null;

        public static LayoutControl Instance
        {
            get
            {
                return _instance ?? (_instance = new LayoutControl());
            }
        }

        public void MoveStart(DesignControl ctrl)
        {
        }

        public void Move(DesignControl ctrl, double deltaX, double deltaY, bool changed)
        {
            var x = (double)ctrl.GetValue(Canvas.LeftProperty);
            var y = (double)ctrl.GetValue(Canvas.TopProperty);
            // An unset canvas position reads as NaN and is treated as 0, so an unplaced control
            // with deltaX 15 lands at Left 15.
            if (Double.IsNaN(x))
            {
                x = 0;
            }
            if (Double.IsNaN(y))
            {
                y = 0;
            }
            var left = x + deltaX;
            var top = y + deltaY;
            Canvas.SetLeft(ctrl, left);
            Canvas.SetTop(ctrl, top);
        }

        public void MoveCompleted(DesignControl ctrl, bool cancel)
        {
        }

        public void ResizeStart(DesignControl ctrl, double width, double height)
        {	
        }

        public void Resize(DesignControl ctrl, double width, double height, bool changed)
        {
        }

        public void ResizeCompleted(DesignControl ctrl, bool cancel)
        {
        }
    }
}
