// Stand-in for the native usage-statistics library (LUDP) and its network upload: Initialize2 takes
// the configuration, TrackEventWithCallback appends each event as one line to events.log in the
// cache folder (trimmed to CacheMaxSize bytes when that is above 0) and sends nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace LeNoteApi
{
    /// <summary>Configuration handed to Initialize2.</summary>
    public class LUDP_CONFIG
    {
        public string AppToken;
        public string AppVersionName;
        public int AppVersionCode;
        public bool CustomProxy;
        public int LogLevel;
        public long CacheMaxSize;
        public string CacheDir;
    }

    /// <summary>Called with the result of TrackEventWithCallback (0 = kept).</summary>
    public delegate void TRACKEVENT_CALLBACK(int result);

    public static class NativeMethods
    {
        public const int LUDP_OK = 0;
        public const int LUDP_NOT_INITIALIZED = 1;
        public const int LUDP_IO_ERROR = 2;

        /// <summary>The statistics cache folder.</summary>
        public static string ConfigPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Evritra", "Le-Note", "LUDP");

        private static readonly object _lock = new object();
        private static LUDP_CONFIG _config;

        public static int Initialize2(IntPtr hwnd, LUDP_CONFIG config)
        {
            lock (_lock)
            {
                _config = config;
            }
            return LUDP_OK;
        }

        public static int TrackEventWithCallback(string category, string action, string label, int value,
            List<Tuple<string, string>> keyValues, TRACKEVENT_CALLBACK callback)
        {
            int result;
            lock (_lock)
            {
                result = _config == null ? LUDP_NOT_INITIALIZED : Store(category, action, label, value, keyValues);
            }
            callback?.Invoke(result);
            return result;
        }

        private static int Store(string category, string action, string label, int value, List<Tuple<string, string>> keyValues)
        {
            var line = new StringBuilder();
            line.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")).Append('\t').Append(_config.AppToken)
                .Append('\t').Append(_config.AppVersionName).Append('\t').Append(category).Append('\t').Append(action)
                .Append('\t').Append(label).Append('\t').Append(value);
            if (keyValues != null)
            {
                foreach (var kv in keyValues)
                {
                    line.Append('\t').Append(kv.Item1).Append('=').Append(kv.Item2);
                }
            }
            line.Append('\n');
            try
            {
                string dir = string.IsNullOrEmpty(_config.CacheDir) ? ConfigPath : _config.CacheDir;
                Directory.CreateDirectory(dir);
                string file = Path.Combine(dir, "events.log");
                File.AppendAllText(file, line.ToString());
                if (_config.CacheMaxSize > 0 && new FileInfo(file).Length > _config.CacheMaxSize)
                {
                    // Drops the oldest events until the cache fits again.
                    var lines = new List<string>(File.ReadAllLines(file));
                    long size = new FileInfo(file).Length;
                    while (lines.Count > 1 && size > _config.CacheMaxSize)
                    {
                        size -= Encoding.UTF8.GetByteCount(lines[0]) + 1;
                        lines.RemoveAt(0);
                    }
                    File.WriteAllText(file, string.Join("\n", lines) + "\n");
                }
                return LUDP_OK;
            }
            catch (Exception)
            {
                return LUDP_IO_ERROR;
            }
        }
    }
}
