using System;
using System.Runtime.InteropServices;

namespace LeNote.ViewModels.Helpers
{
    public class OgientationSensor
    {
        [DllImport("OgientationSensor.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "Start")]
        public static extern IntPtr Start(OnOgientationDelegate callback);
        [DllImport("OgientationSensor.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "Stop")]
        public static extern void Stop(IntPtr handle);

        public delegate void OnOgientationDelegate(int status);
    }
}
