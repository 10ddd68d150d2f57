/*
 * Visual model for the pearl chart layout, set up with the zone layout strategy. It keeps four
 * dictionaries of per-item models, for level-one nodes, level-one links, level-two links and leaf
 * nodes. updateConfig refreshes them from the matching sections of a PearlChartLayoutConfig. The
 * Get...Property methods look a property up in one of these dictionaries, or in the center-node
 * models, and also pass a default model.
 */
using System.Collections.Generic;
using NodeLinkChart.configuration.PearlChart;

namespace NodeLinkChart.Model.PearlChart {
    public class PearlChartVisualModel : BaseChartVisualModel {
        /// <summary>
        /// Property names accepted for level-one node entries.
        /// </summary>
        private static List<string> LevelOneNodeProperties = new List<string>
        { "nodetype", "nodetable", "nodelabel", "nodesize", "borderthickness", "tooltip", "contextmenu", "background", "dynamicbordercolor", "bordercolor", 
        "showlabel", "titletextcolor", "subtitletextcolor", "nodeclickstring", "nodeclickable", "showarrow"};

        /// <summary>
        /// Property names accepted for leaf node entries; unlike level-one nodes they include
        /// title, subtitle, background ramp and border ramp settings.
        /// </summary>
        private static List<string> LeafNodeProperties = new List<string>
        { "nodetype", "nodetable", "nodetitle", "nodesubtitle", "backgroundramp", "backgroundrampvalue", "borderramp", "borderrampvalue", "borderthickness", "tooltip", "contextmenu", 
            "background", "dynamicbordercolor", "bordercolor", "titletextcolor", "subtitletextcolor", "nodeclickstring", "nodeclickable", 
            "leaftallaspect" };
        
        public Dictionary<string, BaseVisualModel> levelOneNodesModels = new Dictionary<string, BaseVisualModel>();
        public Dictionary<string, BaseVisualModel> levelOneLinksModels = new Dictionary<string, BaseVisualModel>();
        public Dictionary<string, BaseVisualModel> levelTwoLinksModels = new Dictionary<string, BaseVisualModel>();
        public Dictionary<string, BaseVisualModel> leafNodesModels = new Dictionary<string, BaseVisualModel>();

        public PearlChartVisualModel(string name, RootModel model)
            : base(name, model, NodeLinkChart.Layout.LayoutTypes.PearlChartLayout) {
            LayoutStrategyModel = NodeLinkChart.Layout.LayoutStrategyModelFactory.createLayoutStrategyModel(
                NodeLinkChart.Layout.LayoutStrategies.Zone);
        }

        public override void updateConfig(Common.configuration.IConfigurationItem configItem, HashSet<ModelChangeTypes> changedAspects) {
            PearlChartLayoutConfig config = configItem as PearlChartLayoutConfig;
            if (configItem == null) { return; }
            // The base update runs first, then each of the four sections is refreshed.
            base.updateConfig(configItem, changedAspects);
            bool chg = false;

            // Separate ifs, rather than one chained condition, make sure every section is
            // refreshed even after an earlier one reports a change.
            if (updateConfigurationList(config, "levelonenodes", getLevelOneNodeProperties, defaultNodeModel, levelOneNodesModels, null))
                chg = true;
            if (updateConfigurationList(config, "levelonelinks", getLevelOneLinkNodeProperties, defaultLinkModel, levelOneLinksModels, null))
                chg = true;
            if (updateConfigurationList(config, "leveltwolinks", getLevelTwoLinkNodeProperties,  defaultLinkModel, levelTwoLinksModels, null))
                chg = true;
            if (updateConfigurationList(config, "leafconfigurations", getLeafNodeProperties, defaultNodeModel, leafNodesModels, null))
                chg = true;

            // A change in any section marks both appearance and data as changed.
            if (chg) {
                changedAspects.Add(ModelChangeTypes.Appearance);
                changedAspects.Add(ModelChangeTypes.Data);
            }
        }
        
        protected List<string> getLevelOneNodeProperties() { return LevelOneNodeProperties; }
        /// <summary>
        /// Both link levels use the shared base link property list.
        /// </summary>
        protected List<string> getLevelOneLinkNodeProperties() { return BaseChartVisualModel.BaseLinkProperties; }
        protected List<string> getLevelTwoLinkNodeProperties() { return BaseChartVisualModel.BaseLinkProperties; }
        protected List<string> getLeafNodeProperties() { return LeafNodeProperties; }

        /// <summary>
        /// Each getter returns the helper's result with the value in the out parameter. Node
        /// getters pass defaultNodeModel and link getters pass defaultLinkModel.
        /// </summary>
        public bool GetCenterNodeProperty(string property, string type, out object value) {
            return getProp(centerNodeModels, property, type, out value, defaultNodeModel);
        }
        public bool GetLevelOneNodeProperty(string property, string type, out object value) {
            return getProp(levelOneNodesModels, property, type, out value, defaultNodeModel);
        }
        public bool GetLeafNodeProperty(string property, string type, out object value) {
            return getProp(leafNodesModels, property, type, out value, defaultNodeModel);
        }

        public bool GetLevelOneLinkProperty(string property, string type, out object value) {
            return getProp(levelOneLinksModels, property, type, out value, defaultLinkModel);
        }
        public bool GetLevelTwoLinkProperty(string property, string type, out object value) {
            return getProp(levelTwoLinksModels, property, type, out value, defaultLinkModel);
        }
    }
}
