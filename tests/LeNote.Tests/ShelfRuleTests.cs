/*
 * Checks how shelf storage copes with damaged or missing files and with unusual book ids and
 * positions. Each test builds books on a fresh shelf and, where needed, tampers with files in a
 * book's folder. It then reads the result back through PageIds or BookIds, which reload from disk.
 */
using System.IO;
using System.Linq;
using LeNoteApi;
using Xunit;

namespace LeNote.Tests
{
    [Collection("Shelf")]
    public class ShelfRuleTests : ShelfTestBase
    {
        // A save writes data_0.bin first, then moves it over data.bin: a list left broken or missing is read from data_0.bin.
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void PageListFallsBackToData0(bool dataBroken)
        {
            long id = NewBook("B");
            long pageid = BookClass.CreatPage(id).pageid;
            string data = Path.Combine(BookshelfUtilitis.GetBookPath(id), "data.bin");
            // The copy puts a valid page list in data_0.bin before data.bin is broken or deleted.
            File.Copy(data, Path.Combine(BookshelfUtilitis.GetBookPath(id), "data_0.bin"));
            if (dataBroken)
            {
                File.WriteAllBytes(data, new byte[] { 1, 2, 3 });
            }
            else
            {
                File.Delete(data);
            }
            Assert.Equal(new[] { pageid }, PageIds(id));
        }

        // data_0.bin cannot be written (a folder stands there): the save fails and data.bin stays as it was.
        [Fact]
        public void FailedListWriteKeepsTheSavedList()
        {
            long id = NewBook("B");
            long pageid = BookClass.CreatPage(id).pageid;
            string data0 = Path.Combine(BookshelfUtilitis.GetBookPath(id), "data_0.bin");
            // A folder at the data_0.bin path makes the list write throw. It is removed afterwards
            // so the later read sees only data.bin.
            Directory.CreateDirectory(data0);
            Assert.ThrowsAny<System.Exception>(() => BookClass.CreatPage(id));
            Directory.Delete(data0);
            Assert.Equal(new[] { pageid }, PageIds(id));
        }

        [Fact]
        public void MoveBookIgnoresAnIdNotAtTheGivenIndex()
        {
            long a = NewBook("A"), b = NewBook("B");
            // b sits at index 2 (after 1 and a), not 1, so the call leaves the order 1, a, b
            // unchanged.
            BookshelfUtilitis.MoveBook(b, 0, 1);
            Assert.Equal(new long[] { 1, a, b }, BookIds());
        }

        // Window1 numbers extra quick notes 2, 3...: a small id goes right after the one before it.
        [Fact]
        public void QuickNoteIdGoesAfterItsPredecessor()
        {
            long a = NewBook("A"), b = NewBook("B");
            // Given id 2, the quick note lands right after book 1 and ahead of a and b, not at the
            // end.
            BookshelfUtilitis.CreateBook(new BookConfig { title = "Quick Note2", booklx = 1 }, 2);
            Assert.Equal(new long[] { 1, 2, a, b }, BookIds());
        }

        [Fact]
        public void BookWithUnreadableInfoIsLeftOffTheShelf()
        {
            long a = NewBook("A"), b = NewBook("B");
            // Three bytes in infox.bin make book a's info unreadable. Only a is dropped; book 1
            // and b stay.
            File.WriteAllBytes(Path.Combine(BookshelfUtilitis.GetBookPath(a), "infox.bin"), new byte[] { 1, 2, 3 });
            Assert.Equal(new long[] { 1, b }, BookIds());
        }

        [Fact]
        public void PageWithoutSavedInfoLoadsBlank()
        {
            long id = NewBook("B");
            var page = BookClass.CreatPage(id);
            page.pagebackgound = 4;
            BookClass.SavePage(id, Dir, 1, page);
            // With the page folder gone, the page is still listed. It loads with background 0 and
            // no images instead of the saved 4.
            Directory.Delete(page.pagepath, true);
            var loaded = Assert.Single(BookClass.LoadBook(id));
            Assert.Equal(page.pageid, loaded.pageid);
            Assert.Equal(0, loaded.pagebackgound);
            Assert.Empty(loaded.PImgInfo);
        }
    }
}
