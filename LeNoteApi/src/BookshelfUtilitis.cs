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
        private static string _sBookTitle = null;
        public static string BookSaveDir;
        public static List<BookConfig> BookListNew = new List<BookConfig>();
        public static bool IsTabletMode()
        {
            object val = Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Windows\CurrentVersion\ImmersiveShell", "TabletMode", 0);
            return val is int && (int)val != 0;
        }

        public static void SetSBookTitle(string s)
        {
            _sBookTitle = s;
        }

        public static int LoadBooks(string BookSaveDir)
        {
            if (bookshelfInfo == null)
            {
                bookshelfInfo = new BookshelfInfo();
            }
            bookshelfInfo.LoadBookShelf(BookSaveDir, _sBookTitle);

            BookListNew = bookshelfInfo.GetBookConfigList();

            BookshelfUtilitis.BookSaveDir = BookSaveDir;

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
            book.id = bookid;
            if (bookshelfInfo != null)
            {
                bookshelfInfo.SaveBook(book);
                BookListNew = bookshelfInfo.GetBookConfigList();
            }
        }

        public static void MoveBook(long id, int aindex, int bindex)
        {
            if (bookshelfInfo != null)
            {
                bookshelfInfo.MoveBook(id, aindex, bindex);
            }
        }

        public static string GetBookPath(long bookid)
        {
            return bookshelfInfo.GetSubPath(bookid);
        }

        public static void SetLastBookId(long bookid)
        {
            var infox = Path.Combine(BookSaveDir, "info.bin");

            BinaryFormatter formatter = new BinaryFormatter();

            try
            {
                using (FileStream stream = new FileStream(infox, FileMode.Create, FileAccess.Write, FileShare.None, 8192, FileOptions.WriteThrough))
                {
                    formatter.Serialize(stream, bookid);
                }
            }
            catch { }
        }

        public static long GetLastBookId()
        {
            var infox = Path.Combine(BookSaveDir, "info.bin");

            if (File.Exists(infox))
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Binder = new BookDataBinder();

                using FileStream stream = new FileStream(infox, FileMode.Open);

                long bookid;
                try { bookid = (long)formatter.Deserialize(stream); } catch { bookid = 0; }
                return bookid;
            }
            return 0;
        }
    }

}
