namespace NodeLinkChart.Model.ClusterChart
{
    using System.Windows.Media;

    using NodeLinkChart.configuration;

    /// <summary>
    /// Used in the process of parsing information edcoded in model for a watermark
    /// </summary>
    public class WatermarkDefinition
    {
        /// <summary>
        /// Used as the watermark dictionary key, so only one watermark per location is allowed.
        /// </summary>
        public WatermarkLocation Location { get; set; }
        public string Value { get; set; }
        public Color WmColor { get; set; }
    }
}
