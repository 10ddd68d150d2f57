/*
 * Adds overlapping and wrapping arcs on a circle from 0 to 10, then checks containment, arc bounds
 * and the nearest edges around a point.
 */
using NodeLinkChart.Layout;
using Xunit;

public class LayoutIntervalsTests
{
    [Fact]
    public void TakenArcsJoinWrapRoundAndBoundTheFreeArcs()
    {
        LayoutIntervals taken = new LayoutIntervals(0, 10);
        taken.addInterval(1, 2);
        taken.addInterval(5, 6);
        // This arc overlaps both earlier ones, so the test expects a single arc from 1 to 6.
        taken.addInterval(1.5, 5.5);
        taken.addInterval(9, 11);

        double min = 0, max = 0;
        Assert.True(taken.inInterval(3, true, ref min, ref max));
        Assert.Equal(new[] { 1.0, 6.0 }, new[] { min, max });
        // 10.5 wraps to 0.5, inside the piece 0 to 1 that 9 to 11 leaves.
        Assert.True(taken.inInterval(10.5, false, ref min, ref max));
        Assert.Equal(new[] { 0.0, 1.0 }, new[] { min, max });
        Assert.False(taken.inInterval(7, false));

        Assert.Equal(6, taken.biggestSmallerThan(7));
        Assert.Equal(9, taken.smallestBiggerThan(7));
    }
}
