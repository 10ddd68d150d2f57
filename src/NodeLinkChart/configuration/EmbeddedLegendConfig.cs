/*
 * Parses an embedded legend section of the configuration. The constants give the XML names
 * involved. EmbeddedLegendConfig recognises one child element, embeddedlegendentries, and turns it
 * into a list of ListItemConfig entries, each filled with typed values by parseLegendEntry.
 * Attributes on the legend element itself are all ignored.
 */
using System;
using System.Xml;
using Common.configuration;
using NodeLinkChart.Model.ClusterChart;

namespace NodeLinkChart.configuration {
    /// <summary>
    /// Text values of the legendtype setting, mapped to EmbeddedLegendEntryType by
    /// parseLegendEntryType.
    /// </summary>
    public sealed class EmbeddedLegendEntryTypeNames {
        public const string ColorLegend = "colorramp";
        public const string CategoricalLegend = "categoricalramp";
        public const string SizeLegend = "sizeramp";
    }

    public sealed class EmbeddedLegendConfigProperties {
        public const string EmbeddedLegendEntries = "embeddedlegendentries";
        public const string EmbeddedLegendEntry = "embeddedlegendentry";
    }

    public sealed class EmbeddedLegendEntryConfigProperties {
        public const string Title = "legendtitle";
        public const string Type = "legendtype";
        public const string RampId = "legendrampid";
        public const string ShowInExpandedMode = "showinexpandedmode";
    }

    /// <summary>
    /// Categorical-legend settings, which parseLegendEntry accepts for any entry whatever its type.
    /// </summary>
    public sealed class EmbeddedCategoricalLegendEntryConfigProperties {
        public const string ShowValues = "cat_showvalues";
        public const string NumberOfColumns = "cat_numcolumns";
    }

    public class EmbeddedLegendConfig : SimpleConfigItem {
        public EmbeddedLegendConfig(string root)
            : base(root, parseLegendEntryConfigChildren, parseLegendEntryConfigAttributes) {
        }

        /// <summary>
        /// Returns true only for the entries element, after parsing its fragment and storing the
        /// list under the same name. Any other element returns false.
        /// </summary>
        private static bool parseLegendEntryConfigChildren(XmlTextReader xmlDoc, SimpleConfigItem obj) {
            IConfigurationItem child = null;
            string key = null;
            switch (xmlDoc.Name) {
                case EmbeddedLegendConfigProperties.EmbeddedLegendEntries:
                child = new NamedItemListConfig<ListItemConfig>(obj, xmlDoc.Name,
                EmbeddedLegendConfigProperties.EmbeddedLegendEntry, parseLegendEntry);
                key = EmbeddedLegendConfigProperties.EmbeddedLegendEntries;
                break;
            }

            if (child != null) {
                child.parseFrag(xmlDoc);
                obj.setConfigurationValue(key, child);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Every attribute is reported as unhandled.
        /// </summary>
        private static bool parseLegendEntryConfigAttributes(String name, String value, SimpleConfigItem obj) {
             return false;
        }

        /// <summary>
        /// Stores a typed value and returns true when the setting name is known; unknown names
        /// return false.
        /// </summary>
        private static bool parseLegendEntry(String name, String val, ListItemConfig obj, Object parent) {
            switch (name) {
                case EmbeddedLegendEntryConfigProperties.Title: obj.setConfigurationValue(name, val); return true;
                case EmbeddedLegendEntryConfigProperties.RampId: obj.setConfigurationValue(name, val); return true;
                case EmbeddedLegendEntryConfigProperties.ShowInExpandedMode: 
                    // false is passed as the fallback value for the boolean parse.
                    obj.setConfigurationValue(name, ConfigUtilities.parseBoolean(val, false)); 
                    return true;
                case EmbeddedLegendEntryConfigProperties.Type:
                    obj.setConfigurationValue(name, parseLegendEntryType(val, EmbeddedLegendEntryType.ColorLegend)); return true;

                // categorical legend properties
                case EmbeddedCategoricalLegendEntryConfigProperties.ShowValues: 
                    obj.setConfigurationValue(name, ConfigUtilities.parseBoolean(val, false)); 
                    return true;
                case EmbeddedCategoricalLegendEntryConfigProperties.NumberOfColumns: 
                    // Int32.Parse throws on empty or non-numeric text, and the exception leaves
                    // this method.
                    obj.setConfigurationValue(name, Int32.Parse(val)); 
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Matching is exact and case-sensitive, and anything else, including null, returns def. So
        /// "sizeramp" gives SizeLegend, while "SizeRamp" gives ColorLegend, the default
        /// parseLegendEntry passes.
        /// </summary>
        private static EmbeddedLegendEntryType parseLegendEntryType(string str, EmbeddedLegendEntryType def) {
            switch(str) {
                case EmbeddedLegendEntryTypeNames.ColorLegend: return EmbeddedLegendEntryType.ColorLegend;
                case EmbeddedLegendEntryTypeNames.CategoricalLegend: return EmbeddedLegendEntryType.CategoricalLegend;
                case EmbeddedLegendEntryTypeNames.SizeLegend: return EmbeddedLegendEntryType.SizeLegend;
            }
            return def;
        }
    }
}
