/*
 * Markup extension that scales Value by DP.CurWidth / DP.OrgWidth and truncates toward zero: 13 at
 * 1920/1280 gives 19.5, returned as 19.0.
 */
using System;
using System.Windows.Markup;

namespace KTPenEngine.Extension
{
    public class SP : MarkupExtension
    {
        public double Value { get; set; }

        public SP(double val)
        {
            Value = val;
        }


        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return (double)(int)((Value * DP.CurWidth / DP.OrgWidth));
        }
    }
}
