/*
 * Tests how a RootConfiguration takes XML updates in turn. The first test loads the pearl
 * example's chart section together with a context menu, then sends a menus-only update, and checks
 * which sections each ConfigUpdated event names and that the chart object is left as it was. The
 * second test checks where self-closing contexts and items end.
 */
using System.Collections.Generic;
using Common.configuration;
using NodeLinkChart.configuration;
using Xunit;

public class ConfigurationTests
{
    private const string Menus = "<contexts><context menuid=\"nodemenu\"><item talkback=\"OPEN\" label=\"Open\"></item></context></contexts>";

    [Fact]
    public void EachUpdateReportsOnlyTheSectionsItChanged()
    {
        RootConfiguration configuration = new RootConfiguration();
        List<List<string>> reports = new List<List<string>>();
        // Each event's ChangedItems is copied into a new list, so reports[i] holds the sections
        // that the i-th update changed.
        configuration.ConfigUpdated += (sender, e) => reports.Add(new List<string>(e.ChangedItems));

        // Menus goes right after the opening bworld tag, so the first update holds both the menus
        // and the chart's graphdata.
        configuration.updateConfiguration(PearlExample.GraphConfiguration.Replace("<bworld>", "<bworld>" + Menus));
        NodeLinkConfig chart = (NodeLinkConfig)configuration.getConfigurationItems()[RootProperties.NodeLinkChart];
        // This update holds only the menus, with OPEN turned into SHOW, so a report naming the
        // chart here would mean the chart was reread.
        configuration.updateConfiguration("<bworld>" + Menus.Replace("OPEN", "SHOW") + "</bworld>");

        Assert.Equal(new[] { RootProperties.ContextMenus, RootProperties.NodeLinkChart }, reports[0]);
        Assert.Equal(new[] { RootProperties.ContextMenus }, reports[1]);
        Assert.Empty(chart.getUpdates());
        Assert.Same(chart, configuration.getConfigurationItems()[RootProperties.NodeLinkChart]);
        ContextMenuDefinition menu = (ContextMenuDefinition)configuration.getConfigurationItems()[RootProperties.ContextMenus].getProperties()["nodemenu"];
        Assert.Equal("SHOW", menu.items[0].ClickTalkBack);
    }

    [Fact]
    public void SelfClosingMenusAndItemsEndWhereTheyClose()
    {
        RootConfiguration configuration = new RootConfiguration();
        // Context b is self-closing and c follows it, so c keeping its own SHOW item shows that b
        // ended at its own tag.
        configuration.updateConfiguration("<bworld><contexts><context menuid=\"a\"><item talkback=\"OPEN\" label=\"Open\"/>"
            + "<item talkback=\"DES\" label=\"Description\"/></context><context menuid=\"b\"/>"
            + "<context menuid=\"c\"><item talkback=\"SHOW\" label=\"Show\"/></context></contexts></bworld>");

        Dictionary<string, object> menus = configuration.getConfigurationItems()[RootProperties.ContextMenus].getProperties();
        Assert.Equal(new[] { "OPEN", "DES" }, ((ContextMenuDefinition)menus["a"]).items.ConvertAll(item => item.ClickTalkBack));
        Assert.Empty(((ContextMenuDefinition)menus["b"]).items);
        Assert.Equal("SHOW", ((ContextMenuDefinition)menus["c"]).items[0].ClickTalkBack);
    }
}
