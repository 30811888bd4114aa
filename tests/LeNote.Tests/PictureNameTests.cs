using System;
using System.IO;
using KTPenEngine;
using TelveRia.NotePage;
using Xunit;

namespace LeNote.Tests
{
    // Camera pictures go into Consts.PictureFolder as "LeNote<yyyyMMdd> (n).jpg", numbered on from the day's highest.
    public class PictureNameTests : IDisposable
    {
        private static readonly byte[] Png = { 0x89, 0x50, 0x4E, 0x47 };
        private readonly string[] _files =
        {
            Picture(DateTime.Now.AddDays(-1), 12), Picture(DateTime.Now, 2), Picture(DateTime.Now, 10)
        };

        private static string Picture(DateTime day, int n)
        {
            return Path.Combine(Consts.PictureFolder, "LeNote" + day.ToString("yyyyMMdd") + " (" + n + ").jpg");
        }

        [Fact]
        public void NextPictureFollowsTheDaysHighestNumber()
        {
            Directory.CreateDirectory(Consts.PictureFolder);
            foreach (string file in _files)
                File.WriteAllBytes(file, Png);

            ImageNameFormater.InitPageNum();

            Assert.Equal(Path.GetFileName(Picture(DateTime.Now, 11)), ImageNameFormater.GetFileName(ImageNameFormater.PageNum));
        }

        public void Dispose()
        {
            foreach (string file in _files)
                File.Delete(file);
        }
    }
}
