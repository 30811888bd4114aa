/*
 * Static entry point owning the single BookshelfInfo that the rest of the API uses. LoadBooks must
 * run first: it creates or reloads the shelf, caches the book configs in BookListNew and records
 * BookSaveDir, which the page-state and last-book files depend on. Most wrappers do nothing or
 * return 0 until then.
 */
using System.Collections.Generic;
using Microsoft.Win32;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

#nullable disable
namespace LeNoteApi
{
    public static class BookshelfUtilitis
    {
        public static BookshelfInfo bookshelfInfo = null;
        private static string _quickNoteTitle = null;
        public static string BookSaveDir;
        public static List<BookConfig> BookListNew = new List<BookConfig>();
        public static bool IsTabletMode()
        {
            // Reads the Windows tablet-mode setting; a missing value gives the default 0 and a
            // missing key gives null, both reported as false.
            object val = Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Windows\CurrentVersion\ImmersiveShell", "TabletMode", 0);
            return val is int && (int)val != 0;
        }

        public static void SetQuickNoteTitle(string title)
        {
            // Takes effect only if set before LoadBooks has to create a missing quick-note book.
            _quickNoteTitle = title;
        }

        public static int LoadBooks(string saveDir)
        {
            if (bookshelfInfo == null)
            {
                bookshelfInfo = new BookshelfInfo();
            }
            bookshelfInfo.LoadBookShelf(saveDir, _quickNoteTitle);

            // BookListNew is rebuilt here and in SaveBook only; other shelf changes leave it as it
            // was.
            BookListNew = bookshelfInfo.GetBookConfigList();

            BookSaveDir = saveDir;

            return 1;
        }

        //新建笔记本
        public static long CreateBook(BookConfig book, long bookid = -1)
        {
            if (bookshelfInfo != null)
            {
                return bookshelfInfo.CreateBook(book, bookid);
            }
            return 0;
        }

        public static void DeleteBook(long id)
        {
            if (bookshelfInfo != null)
            {
                bookshelfInfo.DeleteBook(id);
            }
        }

        public static void SaveBook(long bookid, int savemode, BookConfig book)
        {
            // The explicit bookid overrides whatever id the config carried, so the save lands in
            // that book's folder.
            book.id = bookid;
            if (bookshelfInfo != null)
            {
                bookshelfInfo.SaveBook(book);
                BookListNew = bookshelfInfo.GetBookConfigList();
            }
        }

        public static void MoveBook(long id, int toIndex, int fromIndex)
        {
            if (bookshelfInfo != null)
            {
                bookshelfInfo.MoveBook(id, toIndex, fromIndex);
            }
        }

        public static string GetBookPath(long bookid)
        {
            // Requires LoadBooks to have created the shelf.
            return bookshelfInfo.GetSubPath(bookid);
        }

        public static void SetLastBookId(long bookid)
        {
            var infoPath = Path.Combine(BookSaveDir, "info.bin");

            BinaryFormatter formatter = new BinaryFormatter();

            try
            {
                using (FileStream stream = new FileStream(infoPath, FileMode.Create, FileAccess.Write, FileShare.None, 8192, FileOptions.WriteThrough))
                {
                    // The id is stored alone in info.bin under the save directory, replacing any
                    // earlier value; write errors are ignored.
                    formatter.Serialize(stream, bookid);
                }
            }
            catch { }
        }

        public static long GetLastBookId()
        {
            var infoPath = Path.Combine(BookSaveDir, "info.bin");

            if (File.Exists(infoPath))
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Binder = new BookDataBinder();

                using FileStream stream = new FileStream(infoPath, FileMode.Open);

                long bookid;
                // Returns 0 when info.bin is missing or cannot be read as a long.
                try { bookid = (long)formatter.Deserialize(stream); } catch { bookid = 0; }
                return bookid;
            }
            return 0;
        }
    }

}
