using System;
using System.IO;
using LeNoteSetting.Views;
using Xunit;

namespace LeNote.Tests
{
    // UpdatingWindow installs a download only when GetTrustStatus says FileTrusted.
    public class FileValidatorTests
    {
        [Fact]
        public void UnsignedFileIsRefused()
        {
            string file = Path.Combine(Path.GetTempPath(), "LeNoteTests", Guid.NewGuid().ToString("N") + ".exe");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, new byte[] { 0x4D, 0x5A, 0x90, 0, 3, 0, 0, 0 });
            try
            {
                // Windows: WinVerifyTrust finds no signature. Elsewhere there is no trust provider to ask: the call fails, which is not trust.
                var expected = OperatingSystem.IsWindows() ? FileValidator.TrustStatus.WinVerifyTrustFailed : FileValidator.TrustStatus.UntrustedFile;
                Assert.Equal(expected, FileValidator.GetTrustStatus(file));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void MissingFileIsRefused()
        {
            string file = Path.Combine(Path.GetTempPath(), "LeNoteTests", Guid.NewGuid().ToString("N") + ".exe");
            Assert.Equal(FileValidator.TrustStatus.FileNotFound, FileValidator.GetTrustStatus(file));
        }

        [Fact]
        public void EmptyNameIsRefused()
        {
            Assert.Equal(FileValidator.TrustStatus.InValidFilenamePassed, FileValidator.GetTrustStatus(""));
        }
    }
}
