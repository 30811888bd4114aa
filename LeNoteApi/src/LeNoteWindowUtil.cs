/*
 * Static WPF window helper exposing DelayActivateWindow, which takes a Window.
 */
using System.Windows;
using System.Windows.Interop;

namespace LeNoteApi
{
    public static class LeNoteWindowUtil
    {
        public static void DelayActivateWindow(Window wnd)
        {

        }
    }
}
