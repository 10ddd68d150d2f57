namespace NodeLinkChart.Model.ClusterChart
{
    using Common.configuration;
    using NodeLinkChart.configuration.ClusterChart;

    /// <summary>
    /// Describes a mapping between a column in the original node table and a column in the expanded node
    /// table.
    /// </summary>
    public class ExpandedColumnDefinition
    {
        // determines if an instance of ExpandedColumnDefinition is being used for ExpandedNodeConfig or ExpandedNodeMapping configurations
        private bool _isMapping;
        
        public string ColumnId { get; set; }
        public string DisplayName { get; set; }
        public string Content { get; set; }
        public string SortColumn { get; set; }
        public bool DataVisible { get; set; }
        public bool FullRow { get; set; }

        /// <summary>
        /// Creates the instance of ExpandedColumnDefinition.
        /// </summary>
        /// <param name="isMapping">Determines if an instance of ExpandedColumnDefinition is being used for ExpandedNodeConfig or ExpandedNodeMapping configurations</param>
        /// <param name="columnId">Key value of the associated column</param>
        public ExpandedColumnDefinition(bool isMapping, string columnId)
        {
            _isMapping = isMapping;
            ColumnId = columnId;
            DisplayName = null;
            Content = null;
            SortColumn = null;
            // Visible by default; load never changes this.
            DataVisible = true;
            FullRow = false;
        }

        /// <summary>
        /// Loads configuration specific to an instance of NodeMapping or ExpandedNodeConfig
        /// </summary>
        /// <param name="config">BareNamedItemConfig configuration to load</param>
        public void load(BareNamedItemConfig config)
        {
            // With a null config, the constructor defaults remain and ColumnId stays the config
            // key.
            if (config == null)
            {
                return;
            }

            string nodeCol;
            // A configured columnid replaces the key passed to the constructor.
            if (config.getConfigurationValue<string>("columnid", out nodeCol))
            {
                ColumnId = nodeCol;
            }

            string columnContent;
            if (config.getConfigurationValue<string>("content", out columnContent))
            {
                Content = columnContent;
            }

            string sortCol;
            if (config.getConfigurationValue<string>("sortcolumn", out sortCol))
            {
                SortColumn = sortCol;
            }            

            // displayname and fullrow apply only to expanded-node columns, not to mappings. For
            // mappings they keep their defaults.
            if (_isMapping == false)
            {
                string displayName;
                if (config.getConfigurationValue<string>("displayname", out displayName))
                {
                    DisplayName = displayName;
                }

                bool fullRow;
                if (config.getConfigurationValue<bool>("fullrow", out fullRow))
                {
                    FullRow = fullRow;
                }
            }
        }
    }

} // ns
