using KTPenEngine;
using Xunit;

namespace LeNote.Tests
{
    public class MoveNumEngineTests
    {
        // Pushes counts of 3, 2 and 1 touch points, then asks whether three-point moves dominate.
        [Theory]
        [InlineData(1, 0, 9, false, true)]    // 10% of pushes are 3s: enough
        [InlineData(1, 0, 10, false, false)]  // just under 10%
        [InlineData(1, 9, 1, true, true)]     // some 3s and >= 80% 2s, when 2s count
        [InlineData(1, 9, 1, false, false)]   // same data, 2s not counted
        [InlineData(0, 10, 0, true, false)]   // 2s alone never make it
        public void Is3Thresholds(int threes, int twos, int ones, bool use2, bool expected)
        {
            var engine = new MoveNumEngine();
            for (int i = 0; i < threes; i++) engine.Push(3);
            for (int i = 0; i < twos; i++) engine.Push(2);
            for (int i = 0; i < ones; i++) engine.Push(1);
            Assert.Equal(expected, engine.IsThreeTouch(10, use2, 80));
        }
    }
}
