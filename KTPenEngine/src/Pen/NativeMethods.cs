/*
 * Declares the user32 calls and records used to synthesize keystrokes. VkKeyScan maps a character
 * to a virtual-key code, with the shift state in the high byte. MapVirtualKey converts key codes
 * to scan codes. SendInput injects an INPUT record whose explicit union overlays the mouse and
 * keyboard records, so the managed struct has the native size.
 */
using System;
using System.Runtime.InteropServices;

namespace KTPenEngine.Pen
{
    /// <summary>
    /// user32 calls that send keyboard input (the on-screen keyboard).
    /// </summary>
    public static class NativeMethods
    {
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern short VkKeyScan(char ch);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int MapVirtualKey(int uCode, int uMapType);

        /// <summary>
        /// Only one record is passed by reference, so nInputs must be 1. cbSize must be the
        /// marshalled size of INPUT, and the call returns how many records it inserted.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern int SendInput(int nInputs, ref INPUT pInputs, int cbSize);

        [StructLayout(LayoutKind.Sequential)]
        public struct INPUT
        {
            /// <summary>
            /// Selects which union member Windows reads: 0 for mouseInput, 1 for keyboardInput.
            /// </summary>
            public int type;
            public InputUnion union;
        }

        [StructLayout(LayoutKind.Explicit)]
        public struct InputUnion
        {
            // The mouse record is the largest member, so it gives INPUT the size SendInput checks.
            [FieldOffset(0)]
            public MOUSEINPUT mouseInput;
            [FieldOffset(0)]
            public KEYBDINPUT keyboardInput;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MOUSEINPUT
        {
            public int dx;
            public int dy;
            public int mouseData;
            public int dwFlags;
            public int time;
            public IntPtr dwExtraInfo;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct KEYBDINPUT
        {
            public short wVk;
            public short wScan;
            public int dwFlags;
            public int time;
            public IntPtr dwExtraInfo;
        }
    }
}
