using System;
using System.Collections.Generic;
using System.IO;
using KTPenEngine;
using TelveRia.NotePage;
using Xunit;

namespace LeNote.Tests
{
    // Camera pictures go into Consts.PictureFolder as "LeNote<yyyyMMdd> (n).jpg", numbered on from the day's highest.
    // That is the real folder: the test numbers its files above every picture already there and deletes only those.
    public class PictureNameTests : IDisposable
    {
        private static readonly byte[] Png = { 0x89, 0x50, 0x4E, 0x47 };
        private readonly List<string> _created = new List<string>();

        private static string Picture(DateTime day, long n)
        {
            return Path.Combine(Consts.PictureFolder, "LeNote" + day.ToString("yyyyMMdd") + " (" + n + ").jpg");
        }

        [Fact]
        public void NextPictureFollowsTheDaysHighestNumber()
        {
            Directory.CreateDirectory(Consts.PictureFolder);
            ImageNameFormater.InitPageNum();
            // p is above today's highest number; "(10p)" sorts before "(2p)" as text, so only a numeric order finds 10p.
            long p = (long)Math.Pow(10, ImageNameFormater.PageNum.ToString().Length);
            foreach (string file in new[] { Picture(DateTime.Now, 2 * p), Picture(DateTime.Now, 10 * p), Picture(DateTime.Now.AddDays(-1), 100 * p) })
            {
                if (!File.Exists(file))
                {
                    File.WriteAllBytes(file, Png);
                    _created.Add(file);
                }
            }

            ImageNameFormater.InitPageNum();

            Assert.Equal(Path.GetFileName(Picture(DateTime.Now, 10 * p + 1)), ImageNameFormater.GetFileName(ImageNameFormater.PageNum));
        }

        public void Dispose()
        {
            foreach (string file in _created)
                File.Delete(file);
        }
    }
}
