/*
 * Reads the machine model string through WMI for device checks such as IsYoga. Product Version is
 * tried first and system Model only when that is blank; each query returns the first non-blank
 * value, trimmed, and a failing query is logged and counts as no value.
 */
using System;
using System.Management;
using KTCore;

namespace TelveRia.Helpers
{
    /// <summary>
    /// 通过 WMI 读取设备型号
    /// </summary>
    public static class WMI
    {
        public static bool IsYoga()
        {
            // Case-insensitive substring test; an unreadable model gives an empty string, so the
            // result is false.
            return GetDeviceModuleName().IndexOf("Yoga", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// 设备型号：Win32_ComputerSystemProduct.Version，没有时取
        /// Win32_ComputerSystem.Model；读不到时为空字符串
        /// </summary>
        public static string GetDeviceModuleName()
        {
            string name = Query("SELECT Version FROM Win32_ComputerSystemProduct", "Version");
            if (string.IsNullOrWhiteSpace(name))
            {
                name = Query("SELECT Model FROM Win32_ComputerSystem", "Model");
            }
            return name ?? string.Empty;
        }

        private static string Query(string wql, string property)
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher(wql))
                {
                    foreach (ManagementBaseObject obj in searcher.Get())
                    {
                        // Null or non-string values are skipped, so the next returned object is
                        // tried.
                        var value = obj[property] as string;
                        if (!string.IsNullOrWhiteSpace(value))
                        {
                            return value.Trim();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            return null;
        }
    }
}
