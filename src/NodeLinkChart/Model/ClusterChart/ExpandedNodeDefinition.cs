namespace NodeLinkChart.Model.ClusterChart
{
    using System.Collections.Generic;
    using System.Diagnostics;

    using Common.configuration;
    using NodeLinkChart.configuration;
    using NodeLinkChart.configuration.ClusterChart;

    /// <summary>
    /// Provides information for the detail of an expanded node.
    /// </summary>
    public class ExpandedNodeDefinition
    {
        // table with details for the expanded node
        public string ExpandedTable { get; set; }
        // list of columns with details for the expanded node
        public List<ExpandedColumnDefinition> ExpandedColumns { get; private set; }

        /// <summary>
        /// Creates the instance of ExpandedNodeDefinition.
        /// </summary>
        public ExpandedNodeDefinition()
        {
            ExpandedTable = null;
            ExpandedColumns = new List<ExpandedColumnDefinition>();
        }

        /// <summary>
        /// Loads information from configuration.
        /// </summary>
        /// <param name="config">Configuration object to load from</param>
        public void load(ExpandedNodeConfig config)
        {
            if (config == null)
            {
                Trace.WriteLine("Loading null expanded node configuration", "WARN");
                return;
            }

            // get table
            string expandedTable;
            if (config.getConfigurationValue<string>("expandedtable", out expandedTable))
            {
                ExpandedTable = expandedTable;
            }

            // get columns
            NamedItemListConfig<BareNamedItemConfig> columns;
            if (config.getConfigurationValue<NamedItemListConfig<BareNamedItemConfig>>("expandedcolumns", out columns))
            {
                // Cleared only when expandedcolumns is present, so a config without the key keeps
                // the previous columns.
                ExpandedColumns.Clear();

                ExpandedColumnDefinition columnDef;
                foreach (KeyValuePair<string, object> pair in columns.getProperties())
                {
                    // false enables reading displayname and fullrow. The list keeps config order
                    // and any duplicates.
                    columnDef = new ExpandedColumnDefinition(false, pair.Key);
                    columnDef.load(pair.Value as BareNamedItemConfig);
                    ExpandedColumns.Add(columnDef);
                }
            }
        }
    }
}
