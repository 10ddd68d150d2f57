using Common.utilities;
using NodeLinkChart.Model;
using Xunit;

/// <summary>
/// Under Mono only templates filled without a span list run: TextFormat holds a LinkStringModel,
/// whose alignment is a WPF type, so colour spans, links and images can't be followed here.
/// </summary>
public class TextTemplateTests
{
    [Fact]
    public void ATemplateIsFilledFromTheNodesRow()
    {
        INodeModel beta = new PearlExample().Node("B");

        Assert.Equal("Beta, Inc 4.0 4.00 {nope} then, with comma",
            StringUtils.ReplaceColumnText("{name} {chg~d1} {chg~c} {nope} {~if:ntype=company,\"then, with comma\",\"else\"}", beta, null, null));
        Assert.Equal("else 4.0 4.0",
            StringUtils.ReplaceColumnText("{~if:ntype=sector,\"then\",\"else\"} {chg~c~d1} {chg~d1~c}", beta, null, null));
        Assert.Equal("Beta", StringUtils.ReplaceColumnText("Beta", beta, null, null));
        // A specifier -1nmm shows n decimals, then the rest of the last decimal in m-ths.
        Assert.Equal("1.23 1/2", StringUtils.formatFloat(1.2345, -1208, true));
    }

    [Fact]
    public void NumbersAreAbbreviatedOnlyAboveTheThreshold()
    {
        Assert.Equal("100000.00", StringUtils.FormatNumber(100000, true));
        Assert.Equal("150.00k", StringUtils.FormatNumber(150000, true));
        Assert.Equal("-2.50m", StringUtils.FormatNumber(-2500000, true));
        Assert.Equal("3.00BLN", StringUtils.FormatNumber(3e9, false));
        Assert.Equal("5.0k", StringUtils.FormatNumber(5000, true, 1, true, 1000));
        Assert.Equal("1000.0", StringUtils.FormatNumber(1000, true, 1, true, 1000));
    }
}
