/*
 * Appends error text to a log file, one timestamped entry per call, with appends serialised by a
 * lock within this process.
 */
using System;
using System.IO;

namespace KTCore
{
    /// <summary>
    /// Appends errors to the application's log file, in the style of LeNoteApi.EvritraLogUtil
    /// (CommonDocuments\Evritra\Le-Note). Logging never throws.
    /// </summary>
    public static class Log
    {
        private static readonly object _lock = new object();

        private static readonly string LogPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Evritra", "Le-Note", "Le-Note.log");

        public static void Error(Exception ex)
        {
            // The cast sends the call to the object overload; without it, this overload would call
            // itself.
            Error((object)ex);
        }

        public static void Error(object o)
        {
            try
            {
                lock (_lock)
                {
                    // Creates the folder on first use; a folder that already exists is fine.
                    Directory.CreateDirectory(Path.GetDirectoryName(LogPath));
                    File.AppendAllText(LogPath, "[" + DateTime.Now + "] ERROR\n" + o + "\n");
                }
            }
            catch (Exception) { }
        }
    }
}
