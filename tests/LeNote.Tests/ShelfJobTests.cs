/*
 * Runs the book and page operations of BookshelfUtilitis and BookClass against the fresh shelf
 * folder each test gets from ShelfTestBase. Each test makes a change, then reads it back through
 * Reopen, BookIds or PageIds, which reload from disk, so the assertions check what was stored and
 * not only the in-memory list. Book ids are long values and are compared in full throughout.
 */
using System.IO;
using LeNoteApi;
using Xunit;

namespace LeNote.Tests
{
    [Collection("Shelf")]
    public class ShelfJobTests : ShelfTestBase
    {
        [Fact]
        public void NewShelfHoldsQuickNoteOnce()
        {
            // A new shelf holds exactly one book: id 1, titled "Quick Note", booklx 1. Reopen
            // loads the same folder again and must not add a second copy.
            var book = Assert.Single(BookshelfUtilitis.BookListNew);
            Assert.Equal(1, book.id);
            Assert.Equal("Quick Note", book.title);
            Assert.Equal(1, book.booklx);
            Assert.Single(Reopen());
        }

        [Fact]
        public void CreateBookAppendsItWithATimestampId()
        {
            // NewBook gives every book cover 2, so coverid 2 read back at index 1 shows the config
            // was stored with the book. The new book follows book 1.
            long id = NewBook("Maths");
            var books = Reopen();
            Assert.Equal(new long[] { 1, id }, BookIds());
            Assert.Equal("Maths", books[1].title);
            Assert.Equal(2, books[1].coverid);
            // The returned id is not a small counter: it has 17 digits.
            Assert.Equal(17, id.ToString().Length);
        }

        [Fact]
        public void SaveBookRenamesAndKeepsPages()
        {
            long id = NewBook("Maths");
            var page = BookClass.CreatPage(id);
            BookshelfUtilitis.SaveBook(id, 3, new BookConfig { title = "Physics", coverid = 4 });
            // The editor opens with the shelf's cached config and saves it back when it closes.
            BookshelfUtilitis.SaveBook(id, 3, BookshelfUtilitis.BookListNew.Find(b => b.id == id));
            // Both renamed values must survive the second save. That only holds if the cached
            // entry already carries the first save's title and cover. The page made before the
            // renames must still be listed.
            var books = Reopen();
            Assert.Equal(id, books[1].id);
            Assert.Equal("Physics", books[1].title);
            Assert.Equal(4, books[1].coverid);
            Assert.Equal(new[] { page.pageid }, PageIds(id));
        }

        // bindex: where the dragged book is; aindex: the gap it is dropped into (counted before it leaves).
        [Theory]
        [InlineData(1, 4, new[] { 0, 2, 3, 1 })]
        [InlineData(3, 1, new[] { 0, 3, 1, 2 })]
        public void MoveBookReorders(int bindex, int aindex, int[] order)
        {
            // With ids {1, A, B, C}, the first case moves A (index 1) into gap 4, after C, giving
            // 1, B, C, A. The second moves C (index 3) into gap 1, giving 1, C, A, B.
            long[] ids = { 1, NewBook("A"), NewBook("B"), NewBook("C") };
            BookshelfUtilitis.MoveBook(ids[bindex], aindex, bindex);
            Assert.Equal(System.Array.ConvertAll(order, i => ids[i]), BookIds());
        }

        [Fact]
        public void DeleteBookRemovesItAndItsPages()
        {
            long id = NewBook("Old");
            var page = BookClass.CreatPage(id);
            // DeleteBook must remove three things: the book's entry on the shelf, the folder of
            // each of its pages, and the book folder itself.
            Assert.True(Directory.Exists(page.pagepath));
            BookshelfUtilitis.DeleteBook(id);
            Assert.Equal(new long[] { 1 }, BookIds());
            Assert.False(Directory.Exists(page.pagepath));
            Assert.False(Directory.Exists(BookshelfUtilitis.GetBookPath(id)));
        }

        [Fact]
        public void SavedPageJoinsItsBookOnceAndLoadsBack()
        {
            long id = NewBook("B");
            // Passing false creates the page without listing it in the book. The first SavePage
            // adds it; the second save must not add it twice. Assert.Single after Reopen checks
            // that, along with the background, image and recording info.
            var page = BookClass.CreatPage(id, false);
            Assert.Empty(PageIds(id));
            BookClass.SavePage(id, Dir, 1, page);
            page.pagebackgound = 3;
            page.PImgInfo.Add(new BookClass.PageImgInfo { ImgId = 7, ImgPath = "a.png" });
            page.PRecInfo.Add(new BookClass.PageRecInfo { RecId = 2, RecLenth = "00:05" });
            BookClass.SavePage(id, Dir, 1, page);
            Reopen();
            var loaded = Assert.Single(BookClass.LoadBook(id));
            Assert.Equal(page.pageid, loaded.pageid);
            Assert.Equal(3, loaded.pagebackgound);
            Assert.Equal("a.png", Assert.Single(loaded.PImgInfo).ImgPath);
            Assert.Equal("00:05", Assert.Single(loaded.PRecInfo).RecLenth);
        }

        [Fact]
        public void DeletePageRemovesItsFolder()
        {
            long id = NewBook("B");
            var p1 = BookClass.CreatPage(id);
            var p2 = BookClass.CreatPage(id);
            // Deleting p1 leaves p2 listed and removes p1's folder.
            BookClass.DeletePage(id, p1.pageid);
            Assert.Equal(new[] { p2.pageid }, PageIds(id));
            Assert.False(Directory.Exists(p1.pagepath));
        }

        [Fact]
        public void MovePageStoresTheNewOrder()
        {
            long id = NewBook("B");
            long p1 = BookClass.CreatPage(id).pageid, p2 = BookClass.CreatPage(id).pageid, p3 = BookClass.CreatPage(id).pageid;
            // The single array holds the book id first, then the page ids in their new order.
            BookClass.MovePage(new[] { id, p3, p1, p2 });
            Reopen();
            Assert.Equal(new[] { p3, p1, p2 }, PageIds(id));
        }

        [Fact]
        public void BookMovePageTakesATimestampPageId()
        {
            long id = NewBook("B");
            long p1 = BookClass.CreatPage(id).pageid, p2 = BookClass.CreatPage(id).pageid;
            // The instance MovePage on a loaded book, called with p2, 0 and 1, puts p2 before p1.
            BookshelfUtilitis.bookshelfInfo.LoadBook(id).MovePage(p2, 0, 1);
            Assert.Equal(new[] { p2, p1 }, PageIds(id));
        }

        [Fact]
        public void MovePageToBookMovesPagesWithContent()
        {
            long from = NewBook("From"), to = NewBook("To");
            var p1 = BookClass.CreatPage(from);
            long p2 = BookClass.CreatPage(from).pageid, q1 = BookClass.CreatPage(to).pageid;
            p1.pagebackgound = 5;
            BookClass.SavePage(from, Dir, 1, p1);
            // The moved page leaves the source list and is appended after q1 in the target. Its
            // saved background of 5 loads from the target book.
            BookClass.MovePageToBook(from, new[] { p1.pageid }, to);
            Reopen();
            Assert.Equal(new[] { p2 }, PageIds(from));
            Assert.Equal(new[] { q1, p1.pageid }, PageIds(to));
            Assert.Equal(5, BookClass.LoadPage(to, p1.pageid).pagebackgound);
        }

        [Fact]
        public void PageStateMarksAPageToResume()
        {
            long id = NewBook("B");
            long pageid = BookClass.CreatPage(id).pageid;
            // There is no page state until one is set; setting it again with true replaces the
            // stored flag.
            Assert.Null(BookClass.GetPageState());
            BookClass.SetPageState(id, pageid, false);
            var ps = BookClass.GetPageState();
            Assert.Equal((id, pageid, false), (ps.bookid, ps.pageid, ps.pagestate));
            BookClass.SetPageState(ps.bookid, ps.pageid, true);
            Assert.True(BookClass.GetPageState().pagestate);
        }

        [Fact]
        public void LastBookIdKeepsA17DigitId()
        {
            long id = NewBook("Last");
            var page = BookClass.CreatPage(id);
            page.pagebackgound = 2;
            BookClass.SavePage(id, Dir, 1, page);
            // A new shelf reports 0 as its last book id. After SetLastBookId and a reload, the
            // full 17-digit id must come back, usable to load the page.
            Assert.Equal(0, BookshelfUtilitis.GetLastBookId());
            BookshelfUtilitis.SetLastBookId(id);
            Reopen();
            long last = BookshelfUtilitis.GetLastBookId();
            Assert.Equal(id, last);
            Assert.Equal(2, BookClass.LoadPage(last, page.pageid).pagebackgound);
        }
    }
}
