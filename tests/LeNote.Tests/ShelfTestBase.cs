using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LeNoteApi;
using Xunit;

namespace LeNote.Tests
{
    // BookshelfUtilitis keeps the open shelf in statics: shelf tests run one at a time.
    [CollectionDefinition("Shelf", DisableParallelization = true)]
    public class ShelfCollection
    {
    }

    // Each test opens its own shelf in a new temporary folder, as Window1 does with Consts.PictureFolder.
    public abstract class ShelfTestBase : IDisposable
    {
        protected readonly string Dir = Path.Combine(Path.GetTempPath(), "LeNoteTests", Guid.NewGuid().ToString("N"));

        protected ShelfTestBase()
        {
            BookshelfUtilitis.LoadBooks(Dir);
        }

        protected List<BookConfig> Reopen()
        {
            BookshelfUtilitis.LoadBooks(Dir);
            return BookshelfUtilitis.BookListNew;
        }

        protected static long NewBook(string title)
        {
            return BookshelfUtilitis.CreateBook(new BookConfig { title = title, coverid = 2, pagebkid = 1 });
        }

        protected static long[] PageIds(long bookid)
        {
            return BookClass.LoadBook(bookid).Select(p => p.pageid).ToArray();
        }

        protected long[] BookIds()
        {
            return Reopen().Select(b => b.id).ToArray();
        }

        public void Dispose()
        {
            try { Directory.Delete(Dir, true); } catch { }
        }
    }
}
