/*
 * Win32 and file-system helpers for the API: focusing windows through User32, building timestamped
 * paths in a shared public-documents folder, keeping a process-wide text log and writing crash
 * dumps. The log and the dump both take their file names from GenerateTempFilePath, so a log and a
 * dump created in the same second differ only in extension. TryDump reports its own failures
 * through EvritraLogUtil, which keeps one open writer across calls until CloseLog.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Interop;

namespace LeNoteApi
{
    public static class EvritraCommonUtil
    {
        [DllImport("User32.dll", SetLastError = false, CharSet = CharSet.Unicode)]
        public static extern IntPtr GetFocus();

        [DllImport("User32.dll", SetLastError = false, CharSet = CharSet.Unicode)]
        public static extern int SetForegroundWindow(IntPtr hwnd);

        [DllImport("User32.dll", SetLastError = false, CharSet = CharSet.Unicode)]
        public static extern IntPtr SetFocus(IntPtr hwnd);

        [DllImport("User32.dll", SetLastError = false, CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindow(string className, string windowName);

        /// <summary>
        /// Finds the HwndSource hosting the WPF visual and brings its window forward; returns -1
        /// when the visual has no source, otherwise the native result, which is nonzero on success.
        /// </summary>
        public static int SetForegroundWindow(System.Windows.Media.Visual visual)
        {
            var source = (HwndSource)HwndSource.FromVisual(visual);
            if (source != null) { return SetForegroundWindow(source.Handle); }
            return -1;
        }

        /// <summary>
        /// Creates Evritra\Le-Note under the common documents folder when missing and names the
        /// file from the current time to the second, e.g. extension "log" gives
        /// Le-Note&lt;yyyyMMdd-HHmmss&gt;.log. Two calls in the same second with the same extension
        /// return the same path.
        /// </summary>
        public static string GenerateTempFilePath(string extension)
        {
            var commonDocumentDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
            var evritraFolder = Path.Combine(commonDocumentDir, "Evritra");
            if (!Directory.Exists(evritraFolder))
            {
                Directory.CreateDirectory(evritraFolder);
            }
            var leNoteFolder = Path.Combine(evritraFolder, "Le-Note");
            if (!Directory.Exists(leNoteFolder))
            {
                Directory.CreateDirectory(leNoteFolder);
            }
            var newFileName = string.Format("Le-Note{0}", DateTime.Now.ToString("yyyyMMdd-HHmmss") + string.Format(".{0}", extension));
            return Path.Combine(leNoteFolder, newFileName);
        }

        /// <summary>
        /// Round-trips the text from UTF-8 bytes into ASCII, so any non-ASCII character comes out
        /// as '?'; the result suits the ANSI marshalling of CreateDumpFileA.
        /// </summary>
        public static string StringConvert_UTF8_to_ASCII(string strUtf8)
        {
            byte[] bytes_utf8 = Encoding.UTF8.GetBytes(strUtf8.ToCharArray());
            byte[] bytes_ascii = Encoding.Convert(Encoding.UTF8, Encoding.ASCII, bytes_utf8);
            return Encoding.ASCII.GetString(bytes_ascii);
        }
    }

    /// <summary>
    /// Holds one lazily opened log for the whole process; _logPath is fixed on first use and never
    /// reset, so logging after CloseLog reopens the same file.
    /// </summary>
    public static class EvritraLogUtil
    {
        static string _logPath = null;
        static FileStream _fileStream = null;
        static StreamWriter _streamWriter = null;
        public static void Log(string log, bool closeLog = false)
        {
            if (_logPath == null) { _logPath = EvritraCommonUtil.GenerateTempFilePath("log"); }
            if (_fileStream == null)
            {
                // OpenOrCreate plus the seek to the end makes a reopened file append instead of
                // overwriting earlier entries.
                _fileStream = new FileStream(_logPath, FileMode.OpenOrCreate);
                _fileStream.Seek(0, SeekOrigin.End);
            }
            if (_streamWriter == null)
            {
                _streamWriter = new StreamWriter(_fileStream);
                _streamWriter.WriteLine("\n");
            }
            // Each entry is a timestamp line followed by the message; nothing is flushed here, so
            // entries stay buffered until CloseLog runs, directly or through closeLog.
            _streamWriter.WriteLine("[" + DateTime.Now + "]\n");
            _streamWriter.WriteLine(log);
            if (closeLog) { CloseLog(); }
        }
        public static void CloseLog()
        {
            // Any exception while flushing or closing is swallowed, so callers never see one from
            // here.
            try
            {
                _streamWriter?.Flush();
                _streamWriter?.Close();
                _streamWriter = null;
                _fileStream?.Flush();
                _fileStream?.Close();
                _fileStream = null;
            }
            catch (Exception) { }
        }
    }
    public static class EvritraCrashUtil
    {

        [DllImport("DbgHelp.dll", SetLastError = true)]
        private static extern int MiniDumpWriteDump(IntPtr hProcess, int processId, IntPtr fileHandle, MiniDumpType dumpType, ref MinidumpExceptionInfo excepInfo, IntPtr userInfo, IntPtr extInfo);

        [DllImport("Kernel32.dll", SetLastError = false, CharSet = CharSet.Unicode)]
        private static extern UInt32 GetLastError();

        [DllImport("Kernel32.dll", SetLastError = false, CharSet = CharSet.Unicode)]
        private static extern UInt32 GetCurrentThreadId();

        [DllImport("OrientationSensor.dll", SetLastError = false, CharSet = CharSet.Ansi)]
        private static extern int CreateDumpFileA(string lpstrDumpFilePathName, IntPtr pException);

        /// <summary>
        /// Mirrors the Win32 MINIDUMP_EXCEPTION_INFORMATION layout that MiniDumpWriteDump takes by
        /// reference.
        /// </summary>
        private struct MinidumpExceptionInfo
        {
            public int ThreadId;
            public IntPtr ExceptionPointers;
            public bool ClientPointers;
        }
        public enum MiniDumpType
        {
            None = 65536,
            Normal = 0,
            WithDataSegs = 1,
            WithFullMemory = 2,
            WithHandleData = 4,
            FilterMemory = 8,
            ScanMemory = 16,
            WithUnloadedModules = 32,
            WithIndirectlyReferencedMemory = 64,
            FilterModulePaths = 128,
            WithProcessThreadData = 256,
            WithPrivateReadWriteMemory = 512,
            WithoutOptionalData = 1024,
            WithFullMemoryInfo = 2048,
            WithThreadInfo = 4096,
            WithCodeSegs = 8192
        }

        /// <summary>
        /// Dumps the current process into dmpPath, created or overwritten, using the calling thread
        /// and Marshal.GetExceptionPointers as exception context. Returns true only when
        /// MiniDumpWriteDump returns 1; on 0 the Win32 error, available because the import sets
        /// SetLastError, is logged.
        /// </summary>
        public static bool TryDump(string dmpPath, MiniDumpType dmpType)
        {
            using (FileStream fs = new FileStream(dmpPath, FileMode.Create))
            {
                Process process = Process.GetCurrentProcess();
                MinidumpExceptionInfo mei = new MinidumpExceptionInfo() { ThreadId = (int)GetCurrentThreadId(), ExceptionPointers = Marshal.GetExceptionPointers(), ClientPointers = true };
                IntPtr raw_handle = IntPtr.Zero;
                if (fs.SafeFileHandle != null)
                {
                    // The raw handle is only borrowed: fs still owns it and closes it at the end
                    // of the using block.
                    raw_handle = fs.SafeFileHandle.DangerousGetHandle();
                }
                var ret = MiniDumpWriteDump(process.Handle, process.Id, raw_handle, dmpType, ref mei, IntPtr.Zero, IntPtr.Zero);
                if (ret == 0)
                {
                    var err = (UInt32)Marshal.GetLastWin32Error();
                    EvritraLogUtil.Log(string.Format("MiniDumpWriteDump failed with {0}", err));
                }
                fs.Flush();
                fs.Close();
                return ret == 1;
            }
        }

        public static int CreateDump(IntPtr pExceptionInfo)
        {
            // Narrows the new .dmp path to ASCII for the ANSI export and passes the caller's
            // exception pointer through; the native result is returned unchanged.
            return CreateDumpFileA(EvritraCommonUtil.StringConvert_UTF8_to_ASCII(EvritraCommonUtil.GenerateTempFilePath("dmp")), pExceptionInfo);
        }

    }
}
