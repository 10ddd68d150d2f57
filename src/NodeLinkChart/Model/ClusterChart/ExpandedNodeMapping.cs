namespace NodeLinkChart.Model.ClusterChart
{
    using System.Collections.Generic;
    using System.Diagnostics;
    
    using Common.configuration;
    using NodeLinkChart.configuration;
    using NodeLinkChart.configuration.ClusterChart;

    /// <summary>
    /// Provides a way of associating fields of a tabular data node with fields of an expanded-mode data
    /// node.
    /// </summary>
    public class ExpandedNodeMapping
    {
        // name of the table to use for expanded data
        public string ExpandedTable { get; set; }
        // association between the name of the field name in the tabular data and the name of the
        // column in the expanded table from where information will be extracted.
        public Dictionary<string, ExpandedColumnDefinition> ExpandedColumns { get; private set; }

        /// <summary>
        /// Creates the instance of the mapping.
        /// </summary>
        public ExpandedNodeMapping()
        {
            ExpandedTable = null;
            ExpandedColumns = new Dictionary<string, ExpandedColumnDefinition>();
        }

        /// <summary>
        /// Loads information from configuration.
        /// </summary>
        /// <param name="config">Configuration object to load from</param>
        public void load(ExpandedNodeMappingConfig config)
        {
            if (config == null)
            {
                Trace.WriteLine("Loading null expanded node configuration", "WARN");
                return;
            }

            // table with details for the expanded node
            string table;
            if (config.getConfigurationValue<string>("expandedtable", out table))
            {
                ExpandedTable = table;
            }

            // list of columns with details for the expanded node
            NamedItemListConfig<BareNamedItemConfig> columns;
            if (config.getConfigurationValue<NamedItemListConfig<BareNamedItemConfig>>("columnmappings", out columns))
            {
                // Existing mappings are cleared only when the config supplies columnmappings.
                // Otherwise earlier entries are kept.
                ExpandedColumns.Clear();
                ExpandedColumnDefinition columnDef;

                foreach (KeyValuePair<string, object> pair in columns.getProperties ())
                {                    
                    // true marks this as a mapping, so displayname and fullrow are not read.
                    columnDef = new ExpandedColumnDefinition (true, pair.Key);
                    columnDef.load (pair.Value as BareNamedItemConfig);

                    // Keyed by the config item name. A repeated name overwrites the earlier entry.
                    ExpandedColumns[pair.Key] = columnDef;
                }
            }
        }
    }

} // ns
