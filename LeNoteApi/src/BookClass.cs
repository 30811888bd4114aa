/*
 * Static page-level operations on notebooks plus the serializable page records, all working
 * through the shared BookshelfInfo in BookshelfUtilitis. Most methods first resolve the book with
 * LoadBook, which returns null for ids not on the shelf, and then do nothing or return null. Page
 * contents are saved in each page's own folder, while the ordered page-id list lives in the book
 * and is written to disk immediately by AddSub, DelSub and MoveSubs. The page-state record lives
 * in pagestate.bin under BookSaveDir, so LoadBooks must have run first.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;

namespace LeNoteApi
{
    public class BookClass
    {
        [Serializable]
        public class PageImgInfo
        {
            public int ImgId;
            public double ImgWidth;
            public double ImgHeight;
            public double ImgLX;
            public double ImgLY;
            public double ImgRecX;
            public double ImgRecY;
            public double ImgRecWidth;
            public double ImgRecHeight;
            public double ImgAngle;
            //改路径为相对路径，相对路径在PageInfo的pagepath文件夹内
            public string ImgPath;
            //解释在 ： 放大缩小图片后，原路径存储，点击撤销后，指向原路径
            public string ImgOldPath;
            public int zindex;
            public double ca;
        }

        [Serializable]
        public class PageRecInfo
        {
            public bool IsMove;
            public int RecIndex;
            public int RecId;
            public double RecX;
            public double RecY;
            public double RecWidth;
            public double RecHeight;
            public string RecPath;
            public string RecStart;
            public string RecLenth;
            public int Transverse;
        }
        /// <summary>
        /// A page record; pagepath is recomputed from pageid on every BookshelfInfo.SavePage, so
        /// the saved value points into the shelf's imgs folder.
        /// </summary>
        [Serializable]
        //每页的序列
        public class PageInfo
        {
            public long pageid;
            //页背景图类型
            public int pagebackgound;
            //页面的路径
            public string pagepath;
            public List<PageImgInfo> PImgInfo;
            public List<PageRecInfo> PRecInfo;
        }

        //修改page页面查看状态（修改可读写）
        [Serializable]
        public class PageState
        {
            public long bookid;
            public long pageid;
            public bool pagestate;
        }

        //LoadBook 读取笔记本各页信息（PageInfo）
        public static List<PageInfo> LoadBook(long bookid)
        {
            // Pages come back in the book's stored order; a page whose folder or info file is
            // missing yields an empty default record instead of being skipped, and an unknown book
            // gives an empty list.
            List<PageInfo> pageInfos = new List<PageInfo>();
            BookInfoN book = BookshelfUtilitis.bookshelfInfo.LoadBook(bookid);
            if (book != null)
            {
                foreach (var pageid in book.m_list)
                {
                    PageInfoN pi = BookshelfUtilitis.bookshelfInfo.LoadPage(pageid);
                    pageInfos.Add(pi.m_pageinfo);
                }
            }
            return pageInfos;
        }

        //GetPagePath 获取PageInfo中pagepath
        public static string GetPagePath(long bookid, long pageid)
        {
            // load is false, so this only checks that the book is on the shelf without reading its
            // files; the path itself depends only on the page id.
            BookInfoN book = BookshelfUtilitis.bookshelfInfo.LoadBook(bookid, false);
            if (book == null) { return null; }
            return BookshelfUtilitis.bookshelfInfo.GetPagePath(pageid);
        }

        //LoadPage 加载一页信息
        public static PageInfo LoadPage(long bookid, long pageid)
        {
            BookInfoN book = BookshelfUtilitis.bookshelfInfo.LoadBook(bookid);
            if (book == null) { return null; }

            PageInfoN pi = BookshelfUtilitis.bookshelfInfo.LoadPage(pageid);
            return pi.m_pageinfo;
        }

        //CreatPage 仅仅创建一页，成功返回pPageInfo，失败返回null
        public static PageInfo CreatPage(long bookid, bool isnotadd = true)
        {
            // The page is written to disk before it is linked into the book. With isnotadd false
            // the caller must link it, for example via SavePage, which adds the id when FindSub
            // misses it.
            BookInfoN book = BookshelfUtilitis.bookshelfInfo.LoadBook(bookid);
            if (book != null)
            {
                PageInfo page = BookshelfUtilitis.bookshelfInfo.CreateNewPage();
                BookshelfUtilitis.bookshelfInfo.SavePage(page);
                if (isnotadd)
                {
                    book.AddSub(page.pageid);
                }
                return page;
            }
            return null;

        }

        public static int AddPageImgOrRec(int bookid, int pageid, int type)
        {

            return -1;
        }

        //保存页面
        public static void SavePage(long bookid, string address, int savemode, PageInfo pInfo)
        {
            BookInfoN book = BookshelfUtilitis.bookshelfInfo.LoadBook(bookid);
            if (book != null)
            {
                BookshelfUtilitis.bookshelfInfo.SavePage(pInfo);
                // FindSub returning -1 means the page is new to this book, so saving also links
                // it; an already linked page keeps its position.
                if (book.FindSub(pInfo.pageid) < 0)
                {
                    book.AddSub(pInfo.pageid);
                }
            }
        }

        //DeletePage 删除指定页
        public static void DeletePage(long bookid, long pageid)
        {
            BookInfoN book = BookshelfUtilitis.bookshelfInfo.LoadBook(bookid);
            if (book != null)
            {
                // The page folder is removed first, then the id leaves the book's list, which
                // saves the book.
                BookshelfUtilitis.bookshelfInfo.DeletePage(pageid);
                book.DelSub(pageid);
            }
        }

        //MovePage 移动页
        public static void MovePage(long[] ids)
        {
            // ids[0] is the book id and the rest is the full new page order, e.g. {bookId, 30, 10,
            // 20} leaves the list as [30, 10, 20].
            BookInfoN book = BookshelfUtilitis.bookshelfInfo.LoadBook(ids[0]);
            if (book != null)
            {
                book.MoveSubs(ids);
            }
        }

        //MovePageToBook 移动页到其他笔记本
        public static void MovePageToBook(long fromBookId, long[] pageids, long toBookId)
        {
            BookInfoN fromBook = BookshelfUtilitis.bookshelfInfo.LoadBook(fromBookId);
            BookInfoN toBook = BookshelfUtilitis.bookshelfInfo.LoadBook(toBookId);
            if (fromBook == null || toBook == null) { return; }
            // Ids are appended to the target in the given order, then the first occurrence of each
            // is removed from the source; both books are saved afterwards.
            for (int i = 0; i < pageids.Length; i++)
            {
                toBook.m_list.Add(pageids[i]);
            }
            for (int i = pageids.Length; i > 0; i--)
            {
                fromBook.m_list.Remove(pageids[i - 1]);
            }
            fromBook.editdata();
            toBook.editdata();
        }
        public static void SetPageState(long bookid, long pageid, bool pagestate)
        {
            try
            {
                PageState ps = new PageState();
                ps.bookid = bookid;
                ps.pageid = pageid;
                ps.pagestate = pagestate;
                // One file holds one record, so each call replaces the previous state whatever the
                // book or page; write errors are ignored.
                var statePath = Path.Combine(BookshelfUtilitis.BookSaveDir, "pagestate.bin");

                BinaryFormatter formatter = new BinaryFormatter();

                using FileStream stream = new FileStream(statePath, FileMode.Create, FileAccess.Write, FileShare.None, 8192, FileOptions.WriteThrough);

                formatter.Serialize(stream, ps);
            }
            catch { }
        }

        public static PageState GetPageState()
        {
            var statePath = Path.Combine(BookshelfUtilitis.BookSaveDir, "pagestate.bin");

            if (File.Exists(statePath))
            {
                BinaryFormatter formatter = new BinaryFormatter();
                // The binder limits deserialization to the book data types; corrupt or unexpected
                // content yields null.
                formatter.Binder = new BookDataBinder();

                using FileStream stream = new FileStream(statePath, FileMode.Open);

                PageState ps;
                try { ps = formatter.Deserialize(stream) as PageState; } catch { ps = null; }
                return ps;
            }
            return null;
        }
    }

}
