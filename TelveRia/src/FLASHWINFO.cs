/*
 * Sequential layout keeps the native field order; cbSize must hold this struct's byte size before
 * FlashWindowEx is called.
 */
using System;
using System.Runtime.InteropServices;

namespace TelveRia
{
    /// <summary>
    /// FlashWindowEx 的参数（user32 FLASHWINFO）
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct FLASHWINFO
    {
        public uint cbSize;
        public IntPtr hwnd;
        public uint dwFlags;
        public uint uCount;
        public uint dwTimeout;
    }
}
