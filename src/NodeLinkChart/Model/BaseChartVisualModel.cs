/*
 * BaseChartVisualModel holds the layout-wide visual settings for a node-link chart and a set of
 * visual models that supply per-type node and link properties. updateConfig reads a
 * BaseChartLayoutConfig and copies its scalar settings. It then replaces or updates the
 * layout-strategy model and reloads the default node, default link and center-node models. Along
 * the way it records in changedAspects which kinds of change the update implies. Property lookups
 * fall back from the model for an element's type, to a "default" entry, to a supplied default
 * model. Subclasses can change the recognised property lists through the virtual getters and plug
 * in their own model factory via updateConfigurationList.
 */
using NodeLinkChart.configuration;
using Common.configuration;
using NodeLinkChart.Layout;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace NodeLinkChart.Model
{
    public abstract class BaseChartVisualModel : IVisualModel
    {
        /* Default names for base visual models that are used when the layout has no specific model for a node or link. */
        public const string DEFAULT_TYPE_NAME = "default";
        /// <summary>
        /// Built in the constructor with no parent model. defaultNodeModel is also the fallback
        /// every center-node model is created with.
        /// </summary>
        public BaseVisualModel defaultNodeModel;
        public BaseVisualModel defaultLinkModel;

        // Delegate methods for visual model creation
        protected delegate BaseVisualModel BaseVisualModelProvider(string id, BaseChartVisualModel parent, BaseVisualModel defaultModel, List<string> props);
        /// <summary>
        /// Supplies the list of property names a newly created model recognises.
        /// </summary>
        protected delegate List<string> PropertyProvider();

        public string Name { get; private set; }
        public LayoutTypes LayoutType { get; private set; }
        public RootModel MainModel { get; private set; }

        /* Params */
        public ILayoutStrategyModel LayoutStrategyModel { get; protected set; }
        public string CenterNodeId { get; private set; }
        public string ConextMenu { get; private set; }
        public string NodeHintColumn { get; private set; }
        public double MoreAnimationMS { get; private set; }
        public string MoreTooltipLabel { get; private set; }

        public Color? DefaultTooltipBackground { get; private set; }
        public Color? DefaultTooltipTextColor { get; private set; }

        public bool SendMoreDataOnResize { get; private set; }

        /*PropertyModels Map from ConfigItemName to Value CustomnNodeInfo/CustomlLinkInfo.
        * These custom visual models can be init/overridden with the linktype/nodetype configuration params.*/

        public Dictionary<string, BaseVisualModel> centerNodeModels = new Dictionary<string, BaseVisualModel>();

        /// <summary>
        /// Property names the default node model accepts, returned by getDefaultNodeProperties
        /// unless a subclass overrides it. Unlike BaseNodeProperties and CenterNodeProperties, it
        /// has no "nodetype".
        /// </summary>
        private static List<string> DefaultNodeProperties = new List<string>() {"nodetable",
            "nodetitle", "nodesubtitle", "leftcolumntext", "rightcolumntext", "backgroundramp", "backgroundrampvalue", "borderramp",
            "borderrampvalue", "borderthickness", "tooltip", "contextmenu", "negativetextcolor", "positivetextcolor", "novaltextcolor",
            "unchangedtextcolor", "background", "bordercolor", "dynamicbordercolor", "titletextcolor", "subtitletextcolor", "lefttextcolor",
            "righttextcolor", "nodeclickstring", "hintoverride", "allowclickablehighlight", "clickablehighlightcolor", "alertglowcolorramp",
            "alertglowcolorvalue", "titlehorizontalalignment", "subtitlehorizontalalignment", "alertglowcoloroverride", "tooltipbackground",
            "tooltiptextcolor", "shownodecontrols", "lefttable", "leftitem", "newstable", "newsitem", "bottomtable", "bottomitem",
            "leftlayout", "rightlayout", "bottomlayout", "maxitemsinlist", "newsperiod", "tablelistitemstartstring", "showdividerline", "dividerlinecolor", "nodelabel",
            "nodesize", "showlabel", "minnormleafsize"
        };

        private static List<string> DefaultLinkProperties = new List<string>() {
            "linethickness", "linecolor", "linestyle"
        };

        /// <summary>
        /// Protected lists for subclasses. Unlike the default lists, they include the "linktype"
        /// and "nodetype" keys.
        /// </summary>
        protected static List<string> BaseLinkProperties = new List<string>() {
            "linktype" , "linethickness", "linecolor", "linestyle", "orderoverride"
        };

        protected static List<string> BaseNodeProperties = new List<string>() {
            "nodetype", "nodetable", "borderthickness", "tooltip", "contextmenu", "background", "bordercolor", "dynamicbordercolor", "allowclickablehighlight",
            "clickablehighlightcolor", "alertglowcolorramp", "alertglowcolorvalue", "alertglowcoloroverride", "tooltipbackground",
            "tooltiptextcolor"
        };

        private static List<string> CenterNodeProperties = new List<string>() {
            "nodetype", "nodetable", "nodetitle", "nodesubtitle", "leftcolumntext" , "rightcolumntext" , "bottomtext", "lefttextratio", "backgroundramp",
            "backgroundrampvalue" , "borderramp", "borderrampvalue", "borderthickness", "tooltip", "contextmenu",
            "negativetextcolor", "positivetextcolor", "novaltextcolor", "unchangedtextcolor", "background",
            "bordercolor", "dynamicbordercolor", "titletextcolor", "subtitletextcolor", "lefttextcolor" , "righttextcolor",
            "allowclickablehighlight", "clickablehighlightcolor", "alertglowcolorramp",
            "alertglowcolorvalue", "titlehorizontalalignment", "subtitlehorizontalalignment", "alertglowcoloroverride", "bottomtextcolor",
            "tooltipbackground", "tooltiptextcolor", "shownodecontrols", "lefttable", "leftitem", "newstable", "newsitem", "bottomtable",
            "bottomitem", "leftlayout", "rightlayout", "bottomlayout", "maxitemsinlist", "newsperiod", "tablelistitemstartstring", "showdividerline", "dividerlinecolor"
        };

        /// <summary>
        /// The default models are built from virtual getters inside this constructor, so a subclass
        /// override runs before the subclass's own constructor body. Such an override must not rely
        /// on fields that body sets.
        /// </summary>
        public BaseChartVisualModel(string name, RootModel model, LayoutTypes type)
        {
            LayoutType = type;
            MainModel = model;
            Name = name;

            // The default node and link has no type 
            defaultNodeModel = new BaseVisualModel(DEFAULT_TYPE_NAME, this, null, getDefaultNodeProperties());
            defaultLinkModel = new BaseVisualModel(DEFAULT_TYPE_NAME, this, null, getDefaultLinkProperties());

            MoreAnimationMS = 100;
            MoreTooltipLabel = "{~nhidden} more";
            SendMoreDataOnResize = false;
            DefaultTooltipBackground = null;
            DefaultTooltipTextColor = null;
        }

        protected virtual List<string> getDefaultNodeProperties()
        {
            return DefaultNodeProperties;
        }

        protected virtual List<string> getDefaultLinkProperties()
        {
            return DefaultLinkProperties;
        }

        protected virtual List<string> getCenterNodeProperties()
        {
            return CenterNodeProperties;
        }

        /**
        * Update the visual and layout configuration for the given layout.
        * @param config - Has the layout configuration.
        * @param changedAspects - Place any change types that make this configuration
        *                       update nescessary.
        */
        public virtual void updateConfig(IConfigurationItem configItem, HashSet<ModelChangeTypes> changedAspects)
        {
            // Any item that is not a BaseChartLayoutConfig is ignored, and changedAspects is left
            // untouched.
            BaseChartLayoutConfig config = configItem as BaseChartLayoutConfig;
            if (config == null) { return; }

            string val;
            // Only the center node ID and the hint column are compared with their previous values.
            // A new center records Structure, and a new hint column records Data. The other
            // scalars below are overwritten without recording any aspect.
            if (config.getConfigurationValue<string>("centernodeid", out val))
            {
                if (CenterNodeId != val)
                {
                    CenterNodeId = val;
                    changedAspects.Add(ModelChangeTypes.Structure);
                }
            }

            if (config.getConfigurationValue<string>("contextmenu", out val))
            {
                ConextMenu = val;
            }

            if (config.getConfigurationValue<string>("nodehintcolumn", out val))
            {
                if (NodeHintColumn != val)
                {
                    NodeHintColumn = val;
                    changedAspects.Add(ModelChangeTypes.Data);
                }
            }

            if (config.getConfigurationValue<string>("moretooltiplabel", out val))
            {
                MoreTooltipLabel = val;
            }

            double dbl;
            if (config.getConfigurationValue<double>("moreanimationms", out dbl))
            {
                MoreAnimationMS = dbl;
            }

            Color c;
            if(config.getConfigurationValue<Color>("defaulttooltipbackground", out c))
            {
                DefaultTooltipBackground = c;
            }

            if (config.getConfigurationValue<Color>("defaulttooltiptextcolor", out c))
            {
                DefaultTooltipTextColor = c;
            }

            bool boolval;
            if (config.getConfigurationValue<bool>("sendmoredatasignalonresize", out boolval))
            {
                SendMoreDataOnResize = boolval;
            }
            bool changeVisualModels = false;

            IConfigurationItem item;
            // A new strategy model is made only when none exists yet or the configured strategy
            // kind differs. If the kind is the same, the existing model is kept with its state and
            // receives the new config in place.
            if (config.getConfigurationValue<Common.configuration.IConfigurationItem>("layoutstrategy", out item))
            {
                LayoutStrategyConfig stratConfig = item as LayoutStrategyConfig;
                if (stratConfig != null)
                {
                    if (LayoutStrategyModel == null || stratConfig.Strategy != LayoutStrategyModel.LayoutStrategy)
                    {
                        ILayoutStrategyModel model = LayoutStrategyModelFactory.createLayoutStrategyModel(stratConfig.Strategy);
                        LayoutStrategyModel = model as ILayoutStrategyModel;
                    }
                }
                LayoutStrategyModel.updateConfig(stratConfig, changedAspects);
            }

            // Reloading either default model marks visual models as changed, which later records
            // Appearance and Data.
            if (config.getConfigurationValue<Common.configuration.IConfigurationItem>("defaultnode", out item))
            {
                defaultNodeModel.loadProperties(item);
                changeVisualModels = true;
            }

            if (config.getConfigurationValue<Common.configuration.IConfigurationItem>("defaultlink", out item))
            {
                defaultLinkModel.loadProperties(item);
                changeVisualModels = true;
            }


            // Counts as a change whenever the section exists, even if it holds no entries.
            if (updateConfigurationList(config, "centerconfigurations", new PropertyProvider(getCenterNodeProperties),  defaultNodeModel, centerNodeModels))
            {
                changeVisualModels = true;
            }

            // Any visual-model reload reports both Appearance and Data.
            if (changeVisualModels)
            {
                changedAspects.Add(ModelChangeTypes.Appearance);
                changedAspects.Add(ModelChangeTypes.Data);
            }
        }

        /*
         * Update the given property models based on the corresponding configuration section.
         */
        protected bool updateConfigurationList(BaseChartLayoutConfig config, string key, PropertyProvider provider,  BaseVisualModel defaultModel, Dictionary<string, BaseVisualModel> models, BaseVisualModelProvider modelProvider = null)
        {
            // Each entry in the section is reloaded into the model stored under the same key. A
            // missing model is first created with defaultModel as its fallback and the provider's
            // property list. The new model takes its ID from item.getId(), so the dictionary key
            // and the model ID can differ. Models whose keys no longer appear in the section stay
            // in the dictionary.
            Common.configuration.IConfigurationItem nodeConfigs;
            if (config.getConfigurationValue<Common.configuration.IConfigurationItem>(key, out nodeConfigs))
            {
                NamedItemConfig item;
                BaseVisualModel model;

                foreach (KeyValuePair<string, object> pair in nodeConfigs.getProperties())
                {
                    item = pair.Value as NamedItemConfig;

                    if (!models.TryGetValue(pair.Key, out model))
                    {
                        if (modelProvider == null)
                        {
                            model = new BaseVisualModel(item.getId(), this, defaultModel, provider());
                        }
                        else
                        {
                            model = modelProvider(item.getId(), this, defaultModel, provider());
                        }
                        models[pair.Key] = model;
                    }

                    // Applied to new and existing models alike, so a reused model is updated in
                    // place.
                    model.loadProperties(item);
                }
                // True means only that the section was present, not that any value changed.
                return true;
            }

            return false;
        }



        /**
        * Return a model by type, allowing a default if not found
        */
        public static BaseVisualModel getVisualModel(INodeLinkElement element, Dictionary<string, BaseVisualModel> modelList, BaseVisualModel defaultModel)
        {
            // Resolution order: the element's type if modelList has it, then the "default" entry,
            // then defaultModel. For example, type "bank" with no "bank" key but a "default" key
            // gives the "default" entry, and with neither key it gives defaultModel. A null
            // element or an empty type is treated as unknown.
            string name = "";
            if (element != null)
            {
                name = element.Type;
            }
            if (name == null || name.Length == 0 || !modelList.ContainsKey(name))
            {
                name = DEFAULT_TYPE_NAME;
            }

            BaseVisualModel vModel;
            if (modelList.TryGetValue(name, out vModel))
            {
                return vModel;
            }
            return defaultModel;
        }

        /*
        * Get's a property for a node, allows you to pass a list of sources to check first
        */
        protected bool getProp(Dictionary<string, BaseVisualModel> models, string property, string type, out object value, BaseVisualModel defaultModel)
        {
            // A null type is looked up as "default", and models may be null. If the type model is
            // missing, or lacks the property, the search goes straight to defaultModel, which must
            // not be null. Unlike getVisualModel, an unknown type does not try the "default"
            // entry. value stays null when both lookups fail.
            value = null;
            // Check type map and then base
            if (type == null)
            {
                type = DEFAULT_TYPE_NAME;
            }

            BaseVisualModel model;

            if ((models != null) && models.TryGetValue(type, out model))
            {
                if (model.getPropertyValue<object>(property, out value))
                {
                    return true;
                }
            }

            if (defaultModel.getPropertyValue<object>(property, out value))
            {
                return true;
            }

            return false;
        }
    }
}
