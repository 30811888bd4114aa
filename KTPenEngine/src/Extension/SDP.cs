/*
 * Markup extension that returns Value scaled by the smaller of the width and height ratios from
 * DP. CalcValue is a separate static helper that scales by the primary screen's pixel width
 * instead.
 */
using System;
using System.Windows.Markup;

namespace KTPenEngine.Extension
{
    public class SDP : MarkupExtension
    {
        public double Value { get; set; }

        public SDP(double val)
        {
            Value = val;
        }

        public static double CalcValue(double val)
        {
            return (val * System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width / DP.OrgWidth);
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Multiplying by 1.0 keeps the division in floating point even when the fields are
            // integers.
            var x = DP.CurWidth * 1.0 / DP.OrgWidth;
            var y = DP.CurHeight * 1.0 / DP.OrgHeight;


            double div = DP.CurHeight * 1.0 / DP.CurWidth;

            // This is an exact double comparison. 1920x1080 matches and keeps Value, while other
            // sizes scale Value - 6, so 20 at a ratio of 0.5 gives 7.
            if (div == 9.0 / 16 || div == 16.0 / 9)
            {
                double pro = x > y ? y : x;
                return Value * pro;
            }
            else
            {
                double pro = x > y ? y : x;
                return ((Value - 6) * pro);
            }
        }
    }
}
