/*
 * Wraps kernel32 calls for reading and writing keys in INI files. It also provides a memory flush
 * that runs a full garbage collection, waits for finalizers and then asks Windows to trim the
 * process working set.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;

namespace TelveRia.Setting
{
    public class NoteAPI
    {
        #region  操作.INI文件
        [DllImport("kernel32")]
        private static extern int WritePrivateProfileString(string section, string key, string val, string filePath);
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
        #endregion
        #region 释放内存
        [DllImport("kernel32.dll", EntryPoint = "SetProcessWorkingSetSize")]
        public static extern bool SetProcessWorkingSetSize(IntPtr proc, int min, int max);
        /// <summary>
        /// 释放内存
        /// </summary>
        public static void FlushMemory()
        {
            try
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    // Passing -1 for both sizes asks Windows to remove as many pages as it can
                    // from the working set. Any exception in this method is swallowed.
                    SetProcessWorkingSetSize(System.Diagnostics.Process.GetCurrentProcess().Handle, -1, -1);
                }
            }
            catch (Exception e) { }
        }
        #endregion
        #region ini文件操作
        /// <summary>
        /// iniFilePath
        /// </summary>
        /// <param name="Section">目录名</param>
        /// <param name="Key">键名</param>
        /// <param name="Value">赋值</param>
        /// <param name="iniFilePath">路径名</param>
        /// <returns></returns>
        public static bool API_WriteIniData(string Section, string Key, string Value, string iniFilePath)
        {
            // WritePrivateProfileString returns zero on failure, which maps to false.
            if (WritePrivateProfileString(Section, Key, Value, iniFilePath) == 0)
            {
                return false;
            }
            return true;
        }
        public static string API_ReadIniData(string Section, string Key, string NoText, string iniFilePath)
        {
            // A missing file returns an empty string rather than NoText, while a missing key in an
            // existing file returns NoText.
            if (File.Exists(iniFilePath))
            {
                // Values are limited to the 1024-character buffer, so longer ones come back
                // truncated.
                StringBuilder temp = new StringBuilder(1024);
                GetPrivateProfileString(Section, Key, NoText, temp, 1024, iniFilePath);
                return temp.ToString();
            }
            else
            {
                return String.Empty;
            }
        }
        #endregion
    }
}
