/*
 * Scales sizes laid out for a 2880 by 1920 design to the primary screen, both as a XAML markup
 * extension and as static helpers. The static constructor reads the screen size once, ordered so
 * that the width is the longer side, and DPMFit reuses these values. Most helpers multiply by the
 * smaller of the width and height ratios, so the scaled layout fits both ways.
 */
using System.Reflection;
using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Forms;

namespace KTPenEngine.Extension
{
    public class DP : MarkupExtension
    {
        public double Value { get; set; }
        public static int OrgWidth { get; set; }
        public static int OrgHeight { get; set; }
        public static int CurWidth { get; set; }
        public static int CurHeight { get; set; }
        public static int Dpi { get; private set; }
        private static double ScreenProportion { get; set; }
        public static int ScreenProportionType { get; set; } //16:9:0   15:10:1    16:10:2

        static DP()
        {
            OrgWidth = 2880;
            OrgHeight = 1920;
            CurWidth = (int)SystemParameters.PrimaryScreenWidth;
            CurHeight = (int)SystemParameters.PrimaryScreenHeight;

            // Swapped so that a portrait screen is measured as landscape.
            if (CurHeight > CurWidth)
            {
                var temp = CurWidth;
                CurWidth = CurHeight;
                CurHeight = temp;
            }

            // Read by reflection from the non-public static Dpi property of SystemParameters.
            Dpi = (int)(typeof(SystemParameters).GetProperty("Dpi",
                BindingFlags.Static | BindingFlags.NonPublic).GetValue(null));

            ScreenProportion = (double)CurWidth / CurHeight;
            // An exact ratio match sets 0, 1 or 2; any other ratio leaves the property at its
            // default.
            if (ScreenProportion == 16.0 / 9)
            {
                ScreenProportionType = 0;
            }
            if (ScreenProportion == 15.0 / 10)
            {
                ScreenProportionType = 1;
            }
            if (ScreenProportion == 16.0 / 10)
            {
                ScreenProportionType = 2;
            }
        }

        public DP(double val)
        {
            Value = val;
        }

        public static double CalcValue(double val)
        {
            // Uses the WinForms pixel width of the primary screen rather than CurWidth, so only
            // the width ratio counts.
            return (val * System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width / OrgWidth);
        }

        public static double mCalcValue(double val)
        {
            double x = DP.CurWidth * 1.0 / DP.OrgWidth;
            double y = DP.CurHeight * 1.0 / DP.OrgHeight;
            double pro = x > y ? y : x;
        
  
            return (val * pro);
        }

        public static double CalcValueFit(double val)
        {
           
            double x = DP.CurWidth * 1.0 / DP.OrgWidth;
            double y = DP.CurHeight * 1.0 / DP.OrgHeight;

            double pro = x > y ? y : x;
            return (val * pro);
        }


        public static double CalcValueByWidth(double val)
        {

            double x = DP.CurWidth * 1.0 / DP.OrgWidth;
            double y = DP.CurHeight * 1.0 / DP.OrgHeight;

            return (val * x);
        }


        /// <summary>
        /// Reads the live screen size, not the swapped CurWidth and CurHeight; a square screen
        /// counts as portrait.
        /// </summary>
        public static bool IsPortrait()
        {
            if (SystemParameters.PrimaryScreenWidth > SystemParameters.PrimaryScreenHeight)
                return false;

            return true;

        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var x = CurWidth * 1.0 / OrgWidth;
            var y = CurHeight * 1.0 / OrgHeight;
            // Example: a 1920 by 1080 screen gives x = 0.667 and y = 0.5625, so a Value of 100
            // becomes 56.25.
            double pro = x > y ? y : x;
            return Value * pro;
        }
    }
}
