/*
 * Markup extension that turns a Thickness given in XAML into one scaled by DP.CurWidth /
 * DP.OrgWidth. The constructors only store the Thickness, and ProvideValue does the scaling each
 * time the markup is evaluated.
 */
using System;
using System.Windows;
using System.Windows.Markup;

namespace KTPenEngine.Extension
{
    public class DPM : MarkupExtension
    {
        public Thickness Thickness { get; set; }

        public DPM(Thickness thickness)
        {
            this.Thickness = thickness;
        }

        public DPM(double l, double t, double r, double b)
        {
            this.Thickness = new Thickness(l, t, r, b);
        }

        public DPM(double l, double t)
        {
            this.Thickness = new Thickness(l, t, l, t);
        }

        public DPM(double v)
        {
            this.Thickness = new Thickness(v);
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // All four sides use the width ratio, top and bottom included. For example, 10 with
            // CurWidth 1920 and OrgWidth 1280 gives 15 per side.
            return new Thickness(Thickness.Left * DP.CurWidth / DP.OrgWidth, (Thickness.Top) * DP.CurWidth / DP.OrgWidth, Thickness.Right * DP.CurWidth / DP.OrgWidth, Thickness.Bottom * DP.CurWidth / DP.OrgWidth);
        }
    }
}
