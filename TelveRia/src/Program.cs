/*
 * Custom entry point on an STA thread: it installs a native unhandled-exception filter that writes
 * a crash dump, adds logging handlers for WPF dispatcher and AppDomain exceptions, runs the App,
 * and closes the log before returning the App's exit code.
 */
using System;
using System.Runtime.InteropServices;
using LeNoteApi;
using KTCore;

namespace TelveRia
{
    class Program
    {
        /// <summary>
        /// Kept in a static field so the delegate is not garbage-collected while native code still
        /// holds its function pointer.
        /// </summary>
        private static readonly ExceptionHandlerFunc exceptionHandler = LeNoteExceptionHandlerFunc;

        [STAThread]
        static int Main(string[] args)
        {
            
            if (SetUnhandledExceptionFilter(exceptionHandler) == UIntPtr.Zero)
            {
                EvritraLogUtil.Log("UnhandledExceptionFilter registered; no earlier filter was set."); //the call returns the earlier filter, it has no failure value
            }
            App app = new App();
            app.DispatcherUnhandledException += App_DispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += AppDomain_UnhandledException;            
            app.InitializeComponent();

            var run = app.Run();

            EvritraLogUtil.CloseLog();

            return run;
        }
        static void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            KTCore.Log.Error(e.Exception);
            // Marking the exception handled keeps the application running after errors on the UI
            // thread.
            e.Handled = true;
        }
        static void AppDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Only logs; this event cannot stop the process from ending.
            KTCore.Log.Error(e.ExceptionObject);
        }
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate long ExceptionHandlerFunc(UIntPtr exceptionInfo);
        [DllImport("Kernel32.dll")]
        public static extern UIntPtr SetUnhandledExceptionFilter(ExceptionHandlerFunc handler);
        [DllImport("OrientationSensor.dll")]
        public static extern void CreateDumpFileA(string lpstrDumpFilePathName, UIntPtr pException);
        
        public static long LeNoteExceptionHandlerFunc(UIntPtr exceptionInfo)
        {
            string DumpFileName = EvritraCommonUtil.GenerateTempFilePath("dmp");
            CreateDumpFileA(EvritraCommonUtil.StringConvert_UTF8_to_ASCII(DumpFileName), exceptionInfo);
            EvritraLogUtil.Log(string.Format("Created dumpfile{0}", DumpFileName));
            EvritraLogUtil.CloseLog();
            // Returning 0 (EXCEPTION_CONTINUE_SEARCH) lets Windows go on with its default handling
            // after the dump is written and the log closed.
            return 0L;
        }
    }
}
