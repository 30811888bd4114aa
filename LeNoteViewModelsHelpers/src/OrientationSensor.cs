/*
 * Declares two stdcall exports of OrientationSensor.dll: Start registers a callback that receives
 * an integer status and returns a handle, which Stop takes back.
 */
using System;
using System.Runtime.InteropServices;

namespace LeNote.ViewModels.Helpers
{
    public class OrientationSensor
    {
        [DllImport("OrientationSensor.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "Start")]
        public static extern IntPtr Start(OnOrientationDelegate callback);
        [DllImport("OrientationSensor.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "Stop")]
        public static extern void Stop(IntPtr handle);

        /// <summary>
        /// The delegate passed to Start must stay referenced until Stop, or the garbage collector
        /// may free it while native code still calls it.
        /// </summary>
        public delegate void OnOrientationDelegate(int status);
    }
}
