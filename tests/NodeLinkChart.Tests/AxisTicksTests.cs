using CommonWPF;
using Xunit;

public class AxisTicksTests
{
    [Fact]
    public void AxisBoundsAreRoundedForEveryRangeAndBeforeTheAxisHasALength()
    {
        RoundedTickFormat ticks = new RoundedTickFormat();
        ticks.SetMinMax(0, 73);
        Assert.Equal(new[] { 0.0, 80.0 }, new[] { ticks.GetMinRange(), ticks.GetMaxRange() });
        // A raw bin of 1.5 rounds down to 1 and the bounds follow the new range.
        ticks.SetMinMax(0, 15);
        Assert.Equal(new[] { 0.0, 20.0 }, new[] { ticks.GetMinRange(), ticks.GetMaxRange() });
        // An axis not laid out yet has no length, and the bounds are rounded by the range alone.
        ticks.SetMinMaxLength(-3, 12, 0, true, false);
        Assert.Equal(new[] { -5.0, 15.0 }, new[] { ticks.GetMinRange(), ticks.GetMaxRange() });
    }

    [Fact]
    public void AReversedRangeScalesAValueInsideItAsTheRangeInOrderDoes()
    {
        TickFormat reversed = new TickFormat();
        reversed.SetMinMax(20, 10);
        Assert.Equal(0.2, reversed.GetScaledValue(12), 9);
    }
}
