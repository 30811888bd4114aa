/*
 * Markup extension that scales a Thickness by the same fit factor as DP, which is the smaller of
 * the width and height ratios to the 2880 by 1920 design.
 */
using System;
using System.Windows.Markup;
using System.Windows;

namespace KTPenEngine.Extension
{
    public class DPMFit : MarkupExtension
    {
        public Thickness Thickness { get; set; }

        public DPMFit(Thickness thickness)
        {
            this.Thickness = thickness;
        }

        public DPMFit(double l, double t, double r, double b)
        {
            this.Thickness = new Thickness(l, t, r, b);
        }

        /// <summary>
        /// Two values give l for both left and right, and t for both top and bottom.
        /// </summary>
        public DPMFit(double l, double t)
        {
            this.Thickness = new Thickness(l, t, l, t);
        }

        public DPMFit(double v)
        {
            this.Thickness = new Thickness(v);
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var x = DP.CurWidth * 1.0 / DP.OrgWidth;
            var y = DP.CurHeight * 1.0 / DP.OrgHeight;

            double pro = x > y ? y : x;
            // With a factor of 0.5, a margin built from 20 and 10 becomes 10, 5, 10, 5.
            return new Thickness(Thickness.Left * pro, Thickness.Top * pro, Thickness.Right * pro, Thickness.Bottom * pro);
        }
    }
}
