/*
 * Keeps the visual models for a cluster chart in four string-keyed dictionaries: intermediate
 * nodes, positioned leaves, cluster leaves and links. updateConfig refills each one from the
 * matching list in a ClusterChartLayoutConfig. Intermediate and cluster-leaf models are built by
 * provider methods that give BaseVisualModel a list of complex property names and a loader that
 * turns nested configuration into definition objects. Lookups go through getModelList, which picks
 * the dictionary and default model for a ClusterChartNodeConfigClass, and getProperty, which
 * passes both to the base getProp. The static lists at the end name the plain properties each
 * category reads.
 */
using System;
using System.Collections.Generic;
using Common.configuration;
using NodeLinkChart.configuration.ClusterChart;
using System.Windows.Media;

namespace NodeLinkChart.Model.ClusterChart {
    public class ClusterChartVisualModel : BaseChartVisualModel {
        /// <summary>
        /// Set to null in the constructor; nothing in this class assigns it otherwise.
        /// </summary>
        public String ExpandedNodeId { get; set; }

        /// <summary>
        /// Filled by updateConfig from "intermediateconfigurations" and returned by getModelList
        /// for the Intermediate class.
        /// </summary>
        public Dictionary<string, BaseVisualModel> intermediateNodesModels =
            new Dictionary<string, BaseVisualModel>();

        /// <summary>
        /// Filled from "positionedleafconfigurations"; returned for the PositionedLeaf class.
        /// </summary>
        public Dictionary<string, BaseVisualModel> positionedLeafModels =
            new Dictionary<string, BaseVisualModel>();

        /// <summary>
        /// Filled from "clusterleafconfigurations"; returned for the ClusterLeaf class.
        /// </summary>
        public Dictionary<string, BaseVisualModel> clusterLeafModels =
            new Dictionary<string, BaseVisualModel>();

        /// <summary>
        /// Filled from "links"; returned for the Link class together with defaultLinkModel.
        /// </summary>
        public Dictionary<string, BaseVisualModel> linkModels =
            new Dictionary<string, BaseVisualModel>();

        public ClusterChartVisualModel(string name, RootModel model)
            : base(name, model, NodeLinkChart.Layout.LayoutTypes.ClusterChart) {
            // Every instance uses the ZoneClusters layout strategy model, whatever the
            // configuration says.
            this.LayoutStrategyModel =
                Layout.LayoutStrategyModelFactory.createLayoutStrategyModel(NodeLinkChart.Layout.LayoutStrategies.ZoneClusters);
            this.ExpandedNodeId = null;
        }

        /// <summary>
        /// Runs the base update first, then refreshes each of the four lists. The separate if
        /// statements mean every list update runs even after an earlier one reports a change. If
        /// any list changed, both Appearance and Data are added to the caller's set, next to
        /// whatever the base added.
        /// </summary>
        public override void updateConfig(IConfigurationItem configItem, HashSet<ModelChangeTypes> changedAspects) {
            ClusterChartLayoutConfig itemConfig = configItem as ClusterChartLayoutConfig;

            // Returning here leaves changedAspects untouched.
            if (configItem == null)
                return;

            base.updateConfig(configItem, changedAspects);
            bool anyDataChange = false;

            if (updateConfigurationList(itemConfig, "intermediateconfigurations",
                    getIntermediateNodeProperties, this.defaultNodeModel, intermediateNodesModels, 
                    intermediateModelProvider))
                anyDataChange = true;

            // Positioned leaves and links pass null as the provider, while the intermediate and
            // cluster-leaf lists pass methods that attach a complex-property loader.
            if (updateConfigurationList(itemConfig, "positionedleafconfigurations",
                    getPositionedLeafNodeProperties, this.defaultNodeModel, positionedLeafModels, null))
                anyDataChange = true;
            
            if (updateConfigurationList(itemConfig, "clusterleafconfigurations",
                    getClusterLeafNodeProperties, this.defaultNodeModel, clusterLeafModels,
                    clusterLeafModelProvider))
                anyDataChange = true;
            
            // Links are read against defaultLinkModel and the base class's link property list
            // rather than the node defaults.
            if (updateConfigurationList(itemConfig, "links",
                    getLinkProperties, this.defaultLinkModel, linkModels, null))
                anyDataChange = true;

            if (anyDataChange) {
                changedAspects.Add(ModelChangeTypes.Appearance);
                changedAspects.Add(ModelChangeTypes.Data);
            }
        }


        /// <summary>
        /// Builds an intermediate node model that pairs IntermediateComplexProperties with
        /// loadComplexProperties as its loader.
        /// </summary>
        protected BaseVisualModel intermediateModelProvider(
                string id, BaseChartVisualModel parent, BaseVisualModel defaultModel, List<string> props) {
            return new BaseVisualModel(id, parent, defaultModel, props, 
                IntermediateComplexProperties, loadComplexProperties);
        }

        /// <summary>
        /// Turns one complex property into a definition object, matching the name with
        /// case-sensitive Equals. "watermarks" always returns a list, which is empty when the value
        /// is missing. The other three names return a definition only when their nested config is
        /// found, and every other path ends in null.
        /// </summary>
        private object loadComplexProperties(string property, IConfigurationItem itemConfig) {

            if (property.Equals("watermarks")) {
                BaseConfigurationItem watermarksConfig;
                List<WatermarkDefinition> wmDefs = new List<WatermarkDefinition>();

                if (itemConfig.getConfigurationValue<BaseConfigurationItem>(property, out watermarksConfig)) {
                    // Each key of the watermarks item is both the position text parsed into
                    // Location and the key of that watermark's own WatermarkConfig; for example,
                    // two keys give a two-element list.
                    foreach (string wmPosition in watermarksConfig.getProperties().Keys) {
                        WatermarkDefinition wmDef = new WatermarkDefinition();
                        wmDef.Location = configuration.WatermarkConfig
                            .parseWatermarkLocation(wmPosition);

                        configuration.WatermarkConfig wmConfig;
                        watermarksConfig.getConfigurationValue<configuration.WatermarkConfig>(
                            wmPosition, out wmConfig);

                        string wmValue;
                        wmConfig.getConfigurationValue<string>("value", out wmValue);
                        wmDef.Value = wmValue;

                        System.Windows.Media.Color wmColor;
                        // The color is set only when present, so otherwise the WatermarkDefinition
                        // default remains.
                        if (wmConfig.getConfigurationValue<System.Windows.Media.Color>(
                                "color", out wmColor))
                            wmDef.WmColor = wmColor;

                        wmDefs.Add(wmDef);
                    }
                }

                return wmDefs;
            }

            if (property.Equals("axisconfig")) {
                BaseConfigurationItem axisConfig;

                if (itemConfig.getConfigurationValue<BaseConfigurationItem>(property, out axisConfig)) {
                    // Each axis field below is assigned only when its key exists, so absent keys
                    // keep the AxisDefinition defaults.
                    AxisDefinition axisDef = new AxisDefinition();

                    System.Windows.Media.Color labelColor;
                    if (axisConfig.getConfigurationValue<System.Windows.Media.Color>(
                            "axislabelcolor", out labelColor))
                        axisDef.LabelColor = labelColor;

                    string xLabelTable;
                    if (axisConfig.getConfigurationValue<string>(
                            "xaxislabeltable", out xLabelTable))
                        axisDef.XLabelTable = xLabelTable;

                    string yLabelTable;
                    if (axisConfig.getConfigurationValue<string>(
                            "yaxislabeltable", out yLabelTable))
                        axisDef.YLabelTable = yLabelTable;

                    string xLabelIndex;
                    if (axisConfig.getConfigurationValue<string>(
                            "xaxislabelindexcolumn", out xLabelIndex))
                        axisDef.XLabelIndex = xLabelIndex;

                    string yLabelIndex;
                    if (axisConfig.getConfigurationValue<string>(
                            "yaxislabelindexcolumn", out yLabelIndex))
                        axisDef.YLabelIndex = yLabelIndex;

                    string xLabelValue;
                    if (axisConfig.getConfigurationValue<string>(
                            "xaxislabelcolumn", out xLabelValue))
                        axisDef.XLabelValue = xLabelValue;

                    string yLabelValue;
                    if (axisConfig.getConfigurationValue<string>(
                            "yaxislabelcolumn", out yLabelValue))
                        axisDef.YLabelValue = yLabelValue;

                    string xAxisTitle;
                    if (axisConfig.getConfigurationValue<string>(
                            "xaxistitle", out xAxisTitle))
                        axisDef.XAxisTitle = xAxisTitle;

                    string yAxisTitle;
                    if (axisConfig.getConfigurationValue<string>(
                            "yaxistitle", out yAxisTitle))
                        axisDef.YAxisTitle = yAxisTitle;

                    string xAxisSideTitle;
                    if (axisConfig.getConfigurationValue<string>(
                            "xsidetitle", out xAxisSideTitle))
                        axisDef.XSideTitle = xAxisSideTitle;

                    string yAxisSideTitle;
                    if (axisConfig.getConfigurationValue<string>(
                            "ysidetitle", out yAxisSideTitle))
                        axisDef.YSideTitle = yAxisSideTitle;

                    // The ddkk values are read as strings and converted with Convert.ToInt32, and
                    // any conversion error is swallowed. The Has flag is set only after a
                    // successful conversion. For example, "12" gives 12 and sets the flag to true,
                    // while "abc" throws a FormatException that is caught, leaving the flag as it
                    // was.
                    string needCastingPlease;
                    if (axisConfig.getConfigurationValue<string>(
                            "xaxisddkk", out needCastingPlease)) {
                        try {
                            axisDef.XAxisDDKK = Convert.ToInt32(needCastingPlease);
                            axisDef.HasXAxisDDKK = true;
                        }
                        catch (Exception) { }
                    }

                    // Reuses needCastingPlease as the out target for the y value.
                    if (axisConfig.getConfigurationValue<string>(
                            "yaxisddkk", out needCastingPlease)) {
                        try {
                            axisDef.YAxisDDKK = Convert.ToInt32(needCastingPlease);
                            axisDef.HasYAxisDDKK = true;
                        }
                        catch (Exception) { }
                    }

                    bool rotateLabels;
                    if(axisConfig.getConfigurationValue<bool>(
                            "rotatexlabels", out rotateLabels))
                        axisDef.RotateXLabels = rotateLabels;

                    // Returned only when the axisconfig item exists; otherwise control falls
                    // through to the later checks.
                    return axisDef;
                }
            }

            if (property.Equals("expandednodeconfig")) {
                ExpandedNodeConfig expandedNodeConfig;

                if (itemConfig.getConfigurationValue<ExpandedNodeConfig>(
                        property, out expandedNodeConfig)) {
                    ExpandedNodeDefinition expandedNodeDef = new ExpandedNodeDefinition();
                    // The definition fills its own fields from the ExpandedNodeConfig.
                    expandedNodeDef.load(expandedNodeConfig);
                    return expandedNodeDef;
                }
            }

            if (property.Equals("embeddedlegendconfig")) {
                configuration.EmbeddedLegendConfig embed;

                if (itemConfig.getConfigurationValue<configuration.EmbeddedLegendConfig>(
                        property, out embed)) {
                    EmbeddedLegendDefinition embeddedDef = new EmbeddedLegendDefinition();
                    embeddedDef.load(embed);
                    return embeddedDef;
                }
            }

            // Reached for names not handled above, or when the nested config was not found.
            return null;
        }

        /// <summary>
        /// Same pattern as intermediateModelProvider, but cluster leaves get only the
        /// expandednodemapping complex property and their own loader.
        /// </summary>
        protected BaseVisualModel clusterLeafModelProvider(
                string id, BaseChartVisualModel parent, BaseVisualModel defaultModel, List<string> props) {
            return new BaseVisualModel(id, parent, defaultModel, props,
                ClusterLeafComplexProperties, loadClusterLeafComplexProperties);
        }

        /// <summary>
        /// Only "expandednodemapping" is recognized; any other name, or a missing value, returns
        /// null.
        /// </summary>
        private object loadClusterLeafComplexProperties(string property, IConfigurationItem itemConfig) {
            if (property.Equals("expandednodemapping")) {
                ExpandedNodeMappingConfig config;

                if (itemConfig.getConfigurationValue<ExpandedNodeMappingConfig>(
                        property, out config)) {
                    ExpandedNodeMapping mapping = new ExpandedNodeMapping();
                    mapping.load(config);
                    return mapping;
                }
            }

            return null;
        }

        /// <summary>
        /// Builds a new list on each call: the base defaults, then the cluster-chart size,
        /// position, short-title, label-table and position-limit keys. Callers may change the
        /// result without affecting later calls.
        /// </summary>
        protected override List<String> getDefaultNodeProperties() {
            List<String> props = new List<String>();
            props.AddRange(base.getDefaultNodeProperties());
            props.Add("nodechildstrategy");
            props.Add("nodesizevalue");
            props.Add("nodexpositionvalue");
            props.Add("nodeypositionvalue");
            props.Add("nodeshorttitle");
            props.Add("nodexlabeltable");
            props.Add("nodeylabeltable");
            props.Add("maxxposition");
            props.Add("minxposition");
            props.Add("maxyposition");
            props.Add("minyposition");
            props.Add("maxleafsizefactor");
            return props;
        }

        /// <summary>
        /// These getters return the shared static lists themselves, so a change made through one
        /// affects every instance; links use the base class's BaseLinkProperties.
        /// </summary>
        protected List<string> getIntermediateNodeProperties() {
            return IntermediateProperties;
        }
        protected List<string> getClusterLeafNodeProperties() {
            return ClusterLeafProperties;
        }
        protected List<string> getPositionedLeafNodeProperties() {
            return PositionedLeafProperties;
        }
        protected List<string> getLinkProperties() {
            return BaseChartVisualModel.BaseLinkProperties;
        }

        /// <summary>
        /// Maps a config class to its dictionary and default model. Center uses the base
        /// centerNodeModels and Link uses defaultLinkModel. Any unlisted value returns a null
        /// dictionary with defaultNodeModel.
        /// </summary>
        public Dictionary<string, BaseVisualModel> getModelList(
                    ClusterChartNodeConfigClass configClass, out BaseVisualModel defaultModel) {
            Dictionary<string, BaseVisualModel> modelList = null;
            switch (configClass) {
                case ClusterChartNodeConfigClass.Center:
                    modelList = this.centerNodeModels;
                    defaultModel = defaultNodeModel;
                    break;
                case ClusterChartNodeConfigClass.Intermediate:
                    modelList = this.intermediateNodesModels;
                    defaultModel = defaultNodeModel;
                    break;
                case ClusterChartNodeConfigClass.PositionedLeaf:
                    modelList = this.positionedLeafModels;
                    defaultModel = defaultNodeModel;
                    break;
                case ClusterChartNodeConfigClass.ClusterLeaf:
                    modelList = this.clusterLeafModels;
                    defaultModel = defaultNodeModel;
                    break;
                case ClusterChartNodeConfigClass.Link:
                    modelList = this.linkModels;
                    defaultModel = defaultLinkModel;
                    break;
                default:
                    defaultModel = this.defaultNodeModel;
                    break;
            }
            return modelList;
        }

        /// <summary>
        /// Hands the chosen dictionary and default model to the base getProp and returns its result
        /// unchanged.
        /// </summary>
        public bool getProperty(ClusterChartNodeConfigClass configClass,
                                    string property, string type, out object value) {
            BaseVisualModel defaultModel;
            Dictionary<string, BaseVisualModel> modelList = getModelList(configClass, out defaultModel);
            return base.getProp(modelList, property, type, out value, defaultModel);
        }

        #region Default Properties Lists
        /// <summary>
        /// Plain property names read for intermediate nodes; nodechildstrategy appears both here
        /// and in getDefaultNodeProperties.
        /// </summary>
        private static List<String> IntermediateProperties = new List<string>()
            {
                "nodetype", "nodetable", "nodelabel",
                "nodesize", "showlabel", "background",
                "dynamicbordercolor", "bordercolor",
                "borderthickness", "tooltip", "contextmenu",
                "titletextcolor", "nodeclickstring", "hintoverride",
                "minnormleafsize", "allowclickablehighlight",
                "clickablehighlightcolor",
                "alertglowcolorramp", "alertglowcolorvalue",
                "alertglowcoloroverride",
                "tooltipbackground", "tooltiptextcolor",
                "nodechildstrategy"
            };

        /// <summary>
        /// After the shared appearance names, positioned leaves add the size value, x and y
        /// position, label-table and min/max position keys, which match entries in
        /// getDefaultNodeProperties.
        /// </summary>
        private static List<String> PositionedLeafProperties = new List<string>()
            {
                "nodetype", "nodetable",
                "background", "backgroundramp",
                "backgroundrampvalue",
                "dynamicbordercolor", "bordercolor",
                "borderramp", "borderrampvalue",
                "borderthickness", "tooltip", "contextmenu",
                "nodeclickstring",
                "allowclickablehighlight",
                "clickablehighlightcolor",
                "alertglowcolorramp", "alertglowcolorvalue",
                "alertglowcoloroverride",
                "tooltipbackground", "tooltiptextcolor",

                "nodesizevalue",
                "nodexpositionvalue", "nodeypositionvalue",
                "nodexlabeltable", "nodeylabeltable",
                "maxxposition", "minxposition",
                "maxyposition", "minyposition"
            };

        /// <summary>
        /// Cluster leaves add title and subtitle text and colors, nodeclickable, short title, size
        /// value and maxleafsizefactor to the shared appearance names.
        /// </summary>
        private static List<String> ClusterLeafProperties = new List<string>()
            {
                "nodetype", "nodetable",
                "nodetitle", "nodesubtitle",
                "background", "backgroundramp",
                "backgroundrampvalue",
                "dynamicbordercolor", "bordercolor",
                "borderramp", "borderrampvalue",
                "borderthickness", "tooltip", "contextmenu",
                "titletextcolor", "subtitletextcolor",
                "nodeclickstring", "nodeclickable",
                "allowclickablehighlight",
                "clickablehighlightcolor",
                "alertglowcolorramp", "alertglowcolorvalue",
                "alertglowcoloroverride",
                "tooltipbackground", "tooltiptextcolor",

                "nodeshorttitle",
                "nodesizevalue", "maxleafsizefactor"
            };

        /// <summary>
        /// These must match the exact strings tested in loadComplexProperties, which returns null
        /// for any other name.
        /// </summary>
        private static List<string> IntermediateComplexProperties = new List<string>() {
            "watermarks", "axisconfig", "expandednodeconfig",
            "embeddedlegendconfig"
        };

        /// <summary>
        /// Must match the name tested in loadClusterLeafComplexProperties.
        /// </summary>
        private static List<string> ClusterLeafComplexProperties = new List<string>() {
            "expandednodemapping"
        };
        #endregion
    }
}
