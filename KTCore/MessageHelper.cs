/*
 * Win32 window-message helpers: FindWindow gets another window's handle, then SendMessage waits
 * for that window to handle a message, while PostMessage only queues it.
 */
using System;

namespace KTCore
{
    /// <summary>
    /// 和其他进程通讯，发送消息。
    /// </summary>
    public class MessageHelper
    {
        #region API用到的方法的一些常量。
        /// <summary>
        /// A message number to pass as msg to SendMessage or PostMessage.
        /// </summary>
        public const Int32 WM_DOWNLOAD_COMPLETED = 170;

        #endregion API用到的方法的一些常量。



        /// <summary>
        /// 发送消息。
        /// </summary>
        [System.Runtime.InteropServices.DllImport("User32.dll")]
        public static extern Int32 SendMessage(IntPtr wnd, Int32 msg, IntPtr wP, IntPtr lP);

        /// <summary>
        /// 查找窗口句柄
        /// </summary>
        [System.Runtime.InteropServices.DllImport("User32.dll")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// 发送消息到指定窗口。
        /// </summary>
        [System.Runtime.InteropServices.DllImport("User32.dll")]
        public static extern Int32 PostMessage(IntPtr wnd, Int32 msg, IntPtr wP, IntPtr lP);
    }
}
