/*
 * P/Invoke declarations for installing, chaining and removing a Windows hook, plus GetModuleHandle
 * to supply the hInstance that SetWindowsHookEx takes.
 */
using System;
using System.Runtime.InteropServices;

namespace TelveRia.Helpers
{
    /// <summary>
    /// 键盘钩子用到的 user32/kernel32 函数
    /// </summary>
    public static class Win32Api
    {
        /// <summary>
        /// The delegate handed to SetWindowsHookEx must stay referenced until UnhookWindowsHookEx,
        /// or the collector may free it while Windows still calls it.
        /// </summary>
        public delegate int HookProc(int nCode, int wParam, IntPtr lParam);

        /// <summary>
        /// Fields follow the native keyboard hook record in order: virtual key, scan code, flags,
        /// time, extra info.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct KeyboardHookStruct
        {
            public int vkCode;
            public int scanCode;
            public int flags;
            public int time;
            public int dwExtraInfo;
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr GetModuleHandle(string lpModuleName);

        [DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hInstance, int threadId);

        [DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern bool UnhookWindowsHookEx(int idHook);

        /// <summary>
        /// A hook procedure calls this to pass the event on to the next hook and normally returns
        /// what it returns.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int CallNextHookEx(int idHook, int nCode, int wParam, IntPtr lParam);
    }
}
