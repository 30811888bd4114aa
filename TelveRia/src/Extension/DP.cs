/*
 * Holds screen size fields and a value-scaling hook; CalcValue returns its input unchanged and
 * ignores separate, so ScreenProportion plays no part.
 */
using System.Windows;

namespace TelveRia.Extension
{
    public class DP
    {

        public static int _screen_width;
        public static int _screen_height;
        #region 根据DPI计算值,作为预留接口，提供给客户端自定义DPI计算方式
        static double ScreenProportion = 0.625;

        /// <summary>
        /// 编译调试使用
        /// </summary>
        public static double CalcValue(double inValue,bool separate=false)
        {
            return inValue;
        }

        #endregion
    }
}
