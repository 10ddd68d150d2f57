/*
 * Checks the graph PearlExample builds from its node and link tables: the targets of C, S1 and S2,
 * in-links, link rows added after a rebuild, and a root that has run cleanUp.
 */
using System.Linq;
using Xunit;

public class GraphTests
{
    [Fact]
    public void TheGraphRunsFromTheCentreThroughIntermediatesToLeavesInLinkOrder()
    {
        PearlExample chart = new PearlExample(linksInReverse: true);

        Assert.Equal(new[] { "S1", "S2" }, PearlExample.Targets(chart.Node("C")));
        Assert.Equal(new[] { "A", "B" }, PearlExample.Targets(chart.Node("S1")));
        Assert.Equal(new[] { "D" }, PearlExample.Targets(chart.Node("S2")));
        // B's first in-link points back to S1, the node that lists B as a target.
        Assert.Equal("S1", chart.Node("B").getInLinks()[0].getSourceNode().getKey());
    }

    [Fact]
    public void AMoreDataReplyAfterASecondBuildAddsItsLeafOnce()
    {
        PearlExample chart = new PearlExample();
        // A link to a node with no data pending is a new structure: the graph is built again
        // on the same link table.
        chart.Add(PearlExample.Links, "L7,S2,A,2,own");
        // The new link from S2 to A comes after S2's existing target D.
        Assert.Equal(new[] { "D", "A" }, PearlExample.Targets(chart.Node("S2")));

        chart.Add(PearlExample.Nodes, PearlExample.Rows(PearlExample.ExampleXml("example_more_data.xml"), "nodes").ToArray());
        chart.Add(PearlExample.Links, PearlExample.Rows(PearlExample.ExampleXml("example_more_data.xml"), "links").ToArray());

        // A and B stay in place, and E from the more-data rows is added once.
        Assert.Equal(new[] { "A", "B", "E" }, PearlExample.Targets(chart.Node("S1")));
        Assert.Equal(2, chart.Node("S1").GetDataValue("more"));
    }

    [Fact]
    public void ACleanedUpRootNoLongerFollowsTheLinkTable()
    {
        PearlExample chart = new PearlExample();
        int changes = 0;
        chart.Root.Changed += (sender, e) => changes++;

        chart.Root.cleanUp();
        chart.Add(PearlExample.Links, "L7,S2,A,2,own");

        // No Changed event fires once cleanUp has run.
        Assert.Equal(0, changes);
    }
}
