using System.Collections.Generic;
using KTCore;
using Xunit;

namespace LeNote.Tests
{
    public class KTCoreTests
    {
        [Fact]
        public void AddRangeAddsEveryItemInOrder()
        {
            ICollection<int> list = new List<int> { 1 };
            list.AddRange(new[] { 2, 3 });
            Assert.Equal(new[] { 1, 2, 3 }, list);
        }
    }
}
