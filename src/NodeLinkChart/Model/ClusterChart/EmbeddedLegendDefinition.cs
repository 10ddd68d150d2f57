/*
 * Builds the list of embedded legend entries from configuration. load reads the
 * "embeddedlegendentries" list and, for each item, reads its "legendtype" and creates an entry of
 * the matching kind, which then fills its own settings from that item. Items without a readable
 * type are skipped. If the list is absent, the existing entries are left as they were.
 */
namespace NodeLinkChart.Model.ClusterChart
{
    using System.Collections.Generic;
    using System.Diagnostics;

    using Common.configuration;
    using NodeLinkChart.configuration;

    /// <summary>
    /// Wrapper for embedded legend configuration.
    /// </summary>
    public class EmbeddedLegendDefinition
    {
        #region properties
        // properties for the embedded legend object
        public List<EmbeddedLegendEntryDefinition> EmbeddedLegendEntries { get; private set; }
        #endregion

        #region constructors
        /// <summary>
        /// Creates the instance of EmbeddedLegendDefinition.
        /// </summary>
        public EmbeddedLegendDefinition()
        {
            // Created here so load can Clear and Add without a null check; the private setter
            // keeps this list object for the instance's lifetime.
            EmbeddedLegendEntries = new List<EmbeddedLegendEntryDefinition>();
        }
        #endregion

        /// <summary>
        /// Loads information from configuration.
        /// </summary>
        /// <param name="config">Configuration object to load from</param>
        public void load(EmbeddedLegendConfig config)
        {
            if (config == null)
            {
                Trace.WriteLine("Loading null embedded legend configuration", "WARN");
                return;
            }

            // get entries
            NamedItemListConfig<ListItemConfig> embeddedLegendEntries;
            if (config.getConfigurationValue<NamedItemListConfig<ListItemConfig>>("embeddedlegendentries", out embeddedLegendEntries))
            {
                // Cleared only after the list is found, so a reload replaces entries instead of
                // appending to them.
                EmbeddedLegendEntries.Clear();

                EmbeddedLegendEntryType legendType;
                EmbeddedCategoricalLegendEntryDefinition categoricalLegend;
                EmbeddedLegendEntryDefinition colorLegend;

                foreach (KeyValuePair<string, object> pair in embeddedLegendEntries.getProperties())
                {
                    // Items whose legend type cannot be read add nothing.
                    if ((pair.Value as ListItemConfig).getConfigurationValue<EmbeddedLegendEntryType>("legendtype", out legendType))
                    {
                        switch (legendType)
                        {
                            // Size legends are recognised but produce no entry.
                            case EmbeddedLegendEntryType.SizeLegend: 
                                break;
                            case EmbeddedLegendEntryType.CategoricalLegend: 
                                categoricalLegend = new EmbeddedCategoricalLegendEntryDefinition(EmbeddedLegendEntryType.CategoricalLegend);
                                categoricalLegend.load(pair.Value as ListItemConfig);
                                EmbeddedLegendEntries.Add(categoricalLegend);
                                break;
                            // Every other configured type becomes a plain entry whose Type is
                            // ColorLegend, whatever value was configured.
                            default: 
                                colorLegend = new EmbeddedLegendEntryDefinition(EmbeddedLegendEntryType.ColorLegend);
                                colorLegend.load(pair.Value as ListItemConfig);
                                EmbeddedLegendEntries.Add(colorLegend);
                                break;
                        }
                    }
                }
            }
        }
    }
}
