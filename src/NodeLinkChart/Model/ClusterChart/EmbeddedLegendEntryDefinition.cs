namespace NodeLinkChart.Model.ClusterChart
{
    using Common.configuration;
    using NodeLinkChart.configuration;

    /// <summary>
    /// Defines an entry to appear in the embedded legend.
    /// </summary>
    public class EmbeddedLegendEntryDefinition
    {
        #region properties
        // show this entry of the legend in the expanded mode?
        public bool ShowInExpandedMode { get; set; }
        // title for this entry of the legenda
        public string Title { get; set; }
        // ramp to use to normalize values to color
        public string RampId { get; set; }
        // type of embedded legend entry
        public EmbeddedLegendEntryType Type { get; private set; }
        #endregion

        #region constructors
        /// <summary>
        /// Creates the instance of EmbeddedLegendEntryDefinition.
        /// </summary>
        /// <param name="type">Type of entry</param>
        public EmbeddedLegendEntryDefinition(EmbeddedLegendEntryType type)
        {
            Type = type;

            Title = null;
            RampId = null;
            // Shown in expanded mode unless the config turns it off.
            ShowInExpandedMode = true;
        }
        #endregion

        /// <summary>
        /// Loads information from configuration.
        /// </summary>
        /// <param name="config">Configuration object to load from</param>
        public virtual void load(ListItemConfig config)
        {
            // With a null config, the constructor defaults stay in place.
            if (config == null)
            {
                return;
            }

            string title;
            if (config.getConfigurationValue<string>("legendtitle", out title))
            {
                Title = title;
            }

            string rampId;
            if (config.getConfigurationValue<string>("legendrampid", out rampId))
            {
                RampId = rampId;
            }

            bool showInExpandedMode;
            if (config.getConfigurationValue<bool>("showinexpandedmode", out showInExpandedMode))
            {
                ShowInExpandedMode = showInExpandedMode;
            }
        }
    }
}
