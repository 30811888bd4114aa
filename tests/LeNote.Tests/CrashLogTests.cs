using System;
using System.IO;
using Xunit;

namespace LeNote.Tests
{
    // Program.AppDomain_UnhandledException hands KTCore.Log the event args; the log must hold the exception itself.
    public class CrashLogTests
    {
        [Fact]
        public void UnhandledExceptionIsLoggedWithItsMessage()
        {
            string logFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Evritra", "Le-Note", "Le-Note.log");
            string message = "test crash " + Guid.NewGuid().ToString("N");

            KTCore.Log.Error(new UnhandledExceptionEventArgs(new InvalidOperationException(message), true));

            Assert.Contains("System.InvalidOperationException: " + message, File.ReadAllText(logFile));
        }
    }
}
