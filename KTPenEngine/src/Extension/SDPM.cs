/*
 * Markup extension that, like DPM, scales a XAML Thickness by DP.CurWidth / DP.OrgWidth. When the
 * current size is exactly 9:16 or 16:9, the bottom side is computed differently. The constructors
 * only store the Thickness, and ProvideValue picks the branch on each evaluation.
 */
using System;
using System.Windows.Markup;
using System.Windows;

namespace KTPenEngine.Extension
{
    public class SDPM : MarkupExtension
    {
        public Thickness Thickness { get; set; }

        public SDPM(Thickness thickness)
        {
            this.Thickness = thickness;
        }

        public SDPM(double l, double t, double r, double b)
        {
            this.Thickness = new Thickness(l, t, r, b);
        }

        public SDPM(double l, double t)
        {
            this.Thickness = new Thickness(l, t, l, t);
        }

        public SDPM(double v)
        {
            this.Thickness = new Thickness(v);
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var x = DP.CurWidth * 1.0 / DP.OrgWidth;
            var y = DP.CurHeight * 1.0 / DP.OrgHeight;
            var div = DP.CurHeight * 1.0 / DP.CurWidth;

            // Exact double equality means 1920x1080 matches, but a nearby size such as 1366x768
            // does not and takes the all-width branch.
            if (div == 9.0 / 16 || div == 16.0 / 9)
            {
                // Bottom subtracts 3 before scaling by the height ratio. For example,
                // Thickness(10) going from 1280x720 to 1920x1080 gives 15, 15, 15 and (10-3)*1.5 =
                // 10.5.
                return new Thickness(Thickness.Left * DP.CurWidth / DP.OrgWidth, (Thickness.Top) * DP.CurWidth / DP.OrgWidth, Thickness.Right * DP.CurWidth / DP.OrgWidth, (Thickness.Bottom - 3) * DP.CurHeight / DP.OrgHeight);
            }
            else
            {
                return new Thickness(Thickness.Left * DP.CurWidth / DP.OrgWidth, (Thickness.Top) * DP.CurWidth / DP.OrgWidth, Thickness.Right * DP.CurWidth / DP.OrgWidth, Thickness.Bottom * DP.CurWidth / DP.OrgWidth);
            }
        }
    }
}
