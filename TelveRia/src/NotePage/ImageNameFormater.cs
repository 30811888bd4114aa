/*
 * Hands out file names of the form LeNote<yyyyMMdd> (n).jpg in `Consts.PictureFolder`, with n
 * counting up within each day. The static constructor deletes leftover LeNote*.jpg.tmp files and
 * then runs `InitPageNum`. `InitPageNum` sets `PageNum` to one past the highest n found for today.
 * `GetFileName` re-runs it when the day changes, and `DeleteLastInvalidImage` checks the file
 * numbered `PageNum` - 1 by its header bytes.
 */
using System;
using System.IO;
using System.Linq;
using KTCore;
using KTPenEngine;

namespace TelveRia.NotePage
{
    internal class ImageNameFormater
    {
        /// <summary>
        /// The day `PageNum` was computed for; `GetFileName` compares it with the current date.
        /// </summary>
        public static DateTime Now { get; set; }
        public static int PageNum { get; set; }

        static ImageNameFormater()
        {
            foreach (string item in Directory.EnumerateFiles(Consts.PictureFolder, "LeNote*.jpg.tmp").ToList())
            {
                try
                {
                    File.Delete(item);
                }
                catch (Exception ee)
                {
                    Log.Error(ee);
                }
            }
            InitPageNum();
        }

        public static void InitPageNum()
        {
            try
            {
                PageNum = 0;
                Now = DateTime.Now;
                var list = Directory.EnumerateFiles(Consts.PictureFolder, "LeNote" + Now.ToString("yyyyMMdd") + " (*).jpg").ToList();
                // Sorts by the number between " (" and ")", read from index 16 because "LeNote",
                // eight date digits and " (" take 16 characters. This puts (10) after (9), and an
                // unparsable number counts as -1.
                list.Sort((s, s1) => {
                    s = Path.GetFileName(s);
                    s1 = Path.GetFileName(s1);
                    int n1 = s.IndexOf(')');
                    int n2 = s1.IndexOf(')');
                    int v1;
                    if (!Int32.TryParse(s.Substring(16, n1 - 16), out v1))
                        v1 = -1;
                    int v2;
                    if (!Int32.TryParse(s1.Substring(16, n2 - 16), out v2))
                        v2 = -1;
                    return v1.CompareTo(v2);
                });
                if (list.Count > 0)
                {
                    var s = Path.GetFileName(list.Last());
                    int n = s.IndexOf(')');
                    PageNum = Convert.ToInt32(s.Substring(16, n - 16));
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
            
            // For example, today's files (1), (2) and (7) give `PageNum` 8, and no files give 1.
            // If the folder scan throws, `PageNum` was already reset to 0 and also ends at 1.
            PageNum++;
        }

        public static void DeleteLastInvalidImage()
        {
            try
            {
                // Any error here is swallowed, and the file is deleted only if it exists and fails
                // the header check.
                var path = Path.Combine(Consts.PictureFolder, GetFileName(PageNum - 1));
                if (File.Exists(path) && !IsImageFileValid(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception)
            {
            }
        }

        //判断图片是否有效
        public static bool IsImageFileValid(string path)
        {
            // Only the first four bytes are read. A shorter file leaves zeros in the buffer and is
            // judged invalid.
            byte[] buffer = new byte[4];
            using (var fs = File.OpenRead(path))
            {
                fs.Read(buffer, 0, buffer.Length);
            }
            if (buffer[0] == 0xFF && buffer[1] == 0xD8 && buffer[2] == 0xFF ||              //JPG
                buffer[0] == 0x89 && buffer[1] == 0x50 && buffer[2] == 0x4E && buffer[3] == 0x47)  //PNG
                return true;
            return false;
        }

        public static string GetFileName(long id)
        {
            // After midnight, the id keeps its offset from the counter. For example, with
            // `PageNum` 5 yesterday, id 6 becomes 1, then 2 after a new day with no files resets
            // `PageNum` to 1.
            if (DateTime.Now.Date != Now.Date)
            {
                id -= PageNum;// 按旧计数算的序号换成新一天计数上的同一位置
                InitPageNum();
                id += PageNum;
            }
            return "LeNote" + Now.ToString("yyyyMMdd") + $" ({id}).jpg";
        }
    }
}
