/*
 * Holds the string keys used to look up chart layout, node and link settings, plus default node
 * and link configuration types built from two of those keys. Every key is a lowercase literal, and
 * no two constants share a value, so each name resolves to its own setting.
 */
namespace NodeLinkChart.configuration
{
    /// <summary>
    /// The class is sealed and holds only const strings, so callers compile the literal values in.
    /// Changing a value changes the key that callers compare against, not just a name.
    /// </summary>
    public sealed class BaseChartLayoutProperties
    {
        // Common properties shared between all charts.
        public const string LayoutName = "layoutname";
        public const string CenterNodeId = "centernodeid";
        public const string ContextMenu = "contextmenu";
        public const string NodeHintColumn = "nodehintcolumn";
        public const string MoreAnimationMS = "moreanimationms";
        public const string MoreTooltipLabel = "moretooltiplabel";
        public const string DefaultTooltipBackground = "defaulttooltipbackground";
        public const string DefaultTooltipTextColor = "defaulttooltiptextcolor";
        /// <summary>
        /// The key text differs from the constant name: it is sendmoredatasignalonresize, and
        /// configuration must use that spelling.
        /// </summary>
        public const string SendMoreDataOnResize = "sendmoredatasignalonresize";
        public const string LayoutStrategy = "layoutstrategy";

        // Nodes/Links.
        public const string DefaultNode = "defaultnode";
        /// <summary>
        /// DefaultNode and DefaultLink are keys of their own, separate from the nodetype and
        /// linktype keys that BaseNodeConfig and BaseLinkConfig pass below.
        /// </summary>
        public const string DefaultLink = "defaultlink";

        // Config and display control definitions.
        public const string CenterConfigurations = "centerconfigurations";

        // Common Node/link properties.
        public const string Background = "background";
        public const string BorderColor = "bordercolor";
        public const string DynamicBorderColor = "dynamicbordercolor";
        public const string BorderLineStyle = "borderlinestyle";
        public const string BorderThickness = "borderthickness";
        public const string TitleTextColor = "titletextcolor";
        public const string SubtitleTextColor = "subtitletextcolor";
        public const string NodeClickString = "nodeclickstring";
        public const string NodeClickable = "nodeclickable";
        public const string HintOverride = "hintoverride";
        public const string AllowClickableHighlight = "allowclickablehighlight";
        public const string ClickableHighlightColor = "clickablehighlightcolor";
        public const string AlertGlowColorRamp = "alertglowcolorramp";
        public const string AlertGlowColorValue = "alertglowcolorvalue";
        public const string AlertGlowColorOverride = "alertglowcoloroverride";
        /// <summary>
        /// These are separate keys from the defaulttooltip pair above and from the plain tooltip
        /// key further down; the three share only a prefix.
        /// </summary>
        public const string TooltipBackground = "tooltipbackground";
        public const string TooltipTextColor = "tooltiptextcolor";
        public const string ShowNodeControls = "shownodecontrols";
        
        // Line Properties.
        public const string LineColor = "linecolor";
        public const string LineStyle = "linestyle";
        public const string LineThickness = "linethickness";
        public const string OrderOverride = "orderoverride";

        // Node Properties
        public const string NodeType = "nodetype";
        public const string NodeTable = "nodetable";
        public const string NodeTitle = "nodetitle";
        public const string NodeSubtitle = "nodesubtitle";
        public const string LeftColumnText = "leftcolumntext";
        public const string RightColumnText = "rightcolumntext";
        public const string BottomText = "bottomtext";
        public const string LeftTextRatio = "lefttextratio";
        /// <summary>
        /// Each ramp key pairs with a value key spelled as the same string plus value:
        /// backgroundramp with backgroundrampvalue, and borderramp with borderrampvalue.
        /// </summary>
        public const string BackgroundRamp = "backgroundramp";
        public const string BackgroundRampValue = "backgroundrampvalue";
        public const string BorderRamp = "borderramp";
        public const string BorderRampValue = "borderrampvalue";
        public const string Tooltip = "tooltip";

        // Node Text colors
        public const string NegativeTextColor = "negativetextcolor";
        public const string PositiveTextColor = "positivetextcolor";
        public const string NoValTextColor = "novaltextcolor";
        public const string UnchangedTextColor = "unchangedtextcolor";
        public const string LeftTextColor = "lefttextcolor";
        public const string RightTextColor = "righttextcolor";

        // Text alignments
        public const string TitleHorizontalAlignment = "titlehorizontalalignment";
        public const string SubtitleHorizontalAlignment = "subtitlehorizontalalignment";

        public const string BottomTextColor = "bottomtextcolor";

        // Orientation payload configuration for sunburst node types (expand arrows mostly).
        public const string LeftTable = "lefttable";
        public const string LeftItem = "leftitem";
        public const string NewsTable = "newstable";
        public const string NewsItem = "newsitem";
        public const string BottomTable = "bottomtable";
        public const string BottomItem = "bottomitem";
        public const string LeftLayout = "leftlayout";
        public const string RightLayout = "rightlayout";
        public const string BottomLayout = "bottomlayout";
        public const string NewsPeriod = "newsperiod";
        public const string MaxItemsInList = "maxitemsinlist";
        public const string TableListItemStartString = "tablelistitemstartstring";
        public const string ShowDividerLine = "showdividerline";
        public const string DividerLineColor = "dividerlinecolor";

        // For Cluster Chart.
        public const string LinkType = "linktype";
        public const string NodeLabel = "nodelabel";
        public const string NodeSize = "nodesize";
        public const string ShowLabel = "showlabel";
        public const string MinNormLeafSize = "minnormleafsize";

        public const string EmbeddedLegendConfig = "embeddedlegendconfig";

    } // End class BaseChartLayoutProperties

    /// <summary>
    /// Default node configuration.
    /// </summary>
    public class BaseNodeConfig : Common.configuration.NamedItemConfig
    {
        /// <summary>
        /// Passes the name default and the nodetype key to NamedItemConfig and adds nothing beyond
        /// those two constructor arguments.
        /// </summary>
        public BaseNodeConfig() : base("default", BaseChartLayoutProperties.NodeType) { }
    } // End class BaseNodeConfig

    /// <summary>
    /// Default link configuration.
    /// </summary>
    public class BaseLinkConfig : Common.configuration.NamedItemConfig
    {
        /// <summary>
        /// Mirrors BaseNodeConfig with the linktype key, so the two defaults differ only in the key
        /// the base receives.
        /// </summary>
        public BaseLinkConfig() : base("default", BaseChartLayoutProperties.LinkType) { }
    } // End class BaseLinkConfig
} // End namespace NodeLinkChart.configuration
