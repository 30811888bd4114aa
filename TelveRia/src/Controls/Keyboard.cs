/*
 * Produces keyboard input through the native SendInput call. Press and Release each send one key
 * event, Type(Key) pairs them, Type(string) maps each character to a key plus an optional Shift,
 * and Reset releases every key that WPF reports as down. All paths end in SendKeyboardInput, which
 * builds one keyboard INPUT record and throws Win32Exception when nothing was sent.
 */
namespace TelveRia.Controls
{
    using KTPenEngine;
    using KTPenEngine.Pen;
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Security.Permissions;
    using System.Windows.Input;

    public static class Keyboard
    {
        /// <summary>
        /// Keys in this list get flag bit 1 added in SendKeyboardInput.
        /// </summary>
        private static readonly Key[] ExtendedKeys = new Key[] { Key.RightAlt, Key.RightCtrl, Key.NumLock, Key.Insert, Key.Delete, Key.Home, Key.End, Key.Prior, Key.Next, Key.Up, Key.Down, Key.Left, Key.Right, Key.Apps, Key.RWin, Key.LWin };

        public static void Press(Key key)
        {
            SendKeyboardInput(key, true);
        }

        public static void Release(Key key)
        {
            SendKeyboardInput(key, false);
        }

        public static void Reset()
        {
            foreach (Key key in Enum.GetValues(typeof(Key)))
            {
                // Fully qualified because this class is itself named Keyboard; the WPF class is
                // the one that reports the current key state.
                if ((key != Key.None) && (System.Windows.Input.Keyboard.GetKeyStates(key) & KeyStates.Down) > KeyStates.None)
                {
                    Release(key);
                }
            }
        }

        public static void Type(Key key)
        {
            Press(key);
            Release(key);
        }

        public static void Type(string text)
        {
            foreach (char ch in text)
            {
                // When the result has bit 0x100 set, the low byte is typed with LeftShift held;
                // for example, 0x0141 types the key for virtual key 0x41 under Shift.
                short keyScan = NativeMethods.VkKeyScan(ch);
                bool shift = (keyScan & 0x100) == 0x100;
                Key key = KeyInterop.KeyFromVirtualKey(keyScan & 0xff);
                if (shift)
                {
                    Type(key, new Key[] { Key.LeftShift });
                }
                else
                {
                    Type(key);
                }
            }
        }

        private static void Type(Key key, Key[] modifierKeys)
        {
            foreach (Key modifier in modifierKeys)
            {
                Press(modifier);
            }
            Type(key);
            // Modifiers are released in the reverse of the order they were pressed.
            foreach (Key modifier in modifierKeys.Reverse<Key>())
            {
                Release(modifier);
            }
        }

        [PermissionSet(SecurityAction.Assert, Name="FullTrust")]
        private static void SendKeyboardInput(Key key, bool press)
        {
            PermissionSet set = new PermissionSet(PermissionState.Unrestricted);
            set.Demand();
            NativeMethods.INPUT input = new NativeMethods.INPUT();
            input.type = 1;
            input.union.keyboardInput.wVk = (short) KeyInterop.VirtualKeyFromKey(key);
            input.union.keyboardInput.wScan = (short) NativeMethods.MapVirtualKey(input.union.keyboardInput.wVk, 0);
            // Flag bits: 8 when a scan code was found, 2 for a release, and 1 for ExtendedKeys. A
            // press of a listed key that has a scan code therefore sends 9.
            int flags = 0;
            if (input.union.keyboardInput.wScan > 0)
            {
                flags |= 8;
            }
            if (!press)
            {
                flags |= 2;
            }
            input.union.keyboardInput.dwFlags = flags;
            if (ExtendedKeys.Contains<Key>(key))
            {
                input.union.keyboardInput.dwFlags |= 1;
            }
            input.union.keyboardInput.time = 0;
            input.union.keyboardInput.dwExtraInfo = IntPtr.Zero;
            int cbSize = Marshal.SizeOf(input);
            // SendInput returns the number of events it inserted, so 0 means the single event was
            // not inserted, and the last Win32 error is thrown.
            if (NativeMethods.SendInput(1, ref input, cbSize) == 0)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }
    }
}
