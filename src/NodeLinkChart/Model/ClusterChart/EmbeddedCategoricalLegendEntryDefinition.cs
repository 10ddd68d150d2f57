/*
 * A categorical legend entry that, after the base load, reads "cat_showvalues" and
 * "cat_numcolumns" from a list item config.
 */
namespace NodeLinkChart.Model.ClusterChart {
    public class EmbeddedCategoricalLegendEntryDefinition : EmbeddedLegendEntryDefinition {
        public bool ShowValues { get; set; }
        public int NumberOfColumns { get; set; }


        public EmbeddedCategoricalLegendEntryDefinition(EmbeddedLegendEntryType type)
            : base(type) {
            this.ShowValues = false;
        }


        public override void load(Common.configuration.ListItemConfig config) {
            // A null config leaves every value unchanged; missing keys keep ShowValues false and
            // NumberOfColumns 0.
            if (config == null)
                return;

            base.load(config);

            bool showValues;
            if (config.getConfigurationValue<bool>("cat_showvalues", out showValues))
                this.ShowValues = showValues;

            int numColumns;
            if (config.getConfigurationValue<int>("cat_numcolumns", out numColumns))
                this.NumberOfColumns = numColumns;
        }
    }
}
