/*
 * Builds one thumbnail in the page list: the page number plus, when one can be found, the newest
 * preview PNG saved for that page id. The constructor stores the id and number and writes the
 * number text. It then asks LoadPreview to search the preview folder. If the folder is missing or
 * no matching file can be decoded, the image source is left null and the thumbnail shows only the
 * number.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using KTPenEngine;

namespace TelveRia.MyUserControl
{
    /// <summary>
    /// 页面列表中的一页（缩略图），也用作拖动页面时的影像
    /// </summary>
    public partial class PageListItem : UserControl
    {
        public PageListItem(long pageId, int number)
        {
            InitializeComponent();
            PageId = pageId;
            Number = number;
            PageNumber.Text = number.ToString();
            // A null result leaves the image empty instead of throwing, so a page that has never
            // been saved still gets a list item.
            PageImage.Source = LoadPreview(pageId);
        }

        /// <summary>页ID</summary>
        public long PageId { get; private set; }

        /// <summary>页码（从 1 起）</summary>
        public int Number { get; private set; }

        /// <summary>
        /// 保存页面时写下的预览图 SavePictureFolder\"标题 页码 页ID.png"（取最新的）；没有则为空
        /// </summary>
        private static BitmapImage LoadPreview(long pageId)
        {
            if (!Directory.Exists(Consts.SavePictureFolder))
            {
                return null;
            }
            // The pattern matches names that end in a space, the id and ".png", which is the tail
            // the save code writes. For id 42, "Book 3 42.png" matches but "Book 3 142.png" does
            // not, because the space must come right before the id. Matches are tried newest first
            // by last write time.
            foreach (string file in Directory.GetFiles(Consts.SavePictureFolder, "* " + pageId + ".png").OrderByDescending(File.GetLastWriteTime))
            {
                // A file that fails to decode is skipped by the empty catch, and the next older
                // match is tried.
                try
                {
                    var image = new BitmapImage();
                    image.BeginInit();
                    // OnLoad reads the whole file during EndInit so the file is not held open
                    // afterwards. IgnoreImageCache makes a preview rewritten at the same path load
                    // fresh rather than from WPF's image cache.
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                    image.UriSource = new Uri(file);
                    image.EndInit();
                    return image;
                }
                catch
                {
                }
            }
            return null;
        }
    }
}
