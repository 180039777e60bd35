/*
 * Checks that FRandom.Next, with seed 7 over 1000 draws, covers a span of four billion, wider than
 * an Int32 holds, and stays inside it.
 */
using Xunit;

namespace MeoMotion.Tests
{
    public class FRandomTests
    {
        [Fact]
        public void Next_spreads_over_a_span_wider_than_Int32()
        {
            FRandom r = new FRandom(7);
            int lowest = int.MaxValue, highest = int.MinValue;
            for (int i = 0; i < 1000; i++)
            {
                // The upper bound is exclusive, so 1999999999 is the highest value allowed.
                int n = r.Next(-2000000000, 2000000000);
                Assert.InRange(n, -2000000000, 1999999999);
                lowest = System.Math.Min(lowest, n);
                highest = System.Math.Max(highest, n);
            }
            // Both ends of the span are reached, not only its lower half.
            Assert.True(lowest < -1000000000 && highest > 1000000000);
        }
    }
}
