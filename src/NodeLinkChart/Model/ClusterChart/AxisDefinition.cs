namespace NodeLinkChart.Model.ClusterChart
{
    using System.Windows.Media;

    /// <summary>
    /// Used in the process of parsing information encoded in model for axis information
    /// </summary>
    public class AxisDefinition
    {
        public Color LabelColor { get; set; }
        public string XLabelTable { get; set; }
        public string YLabelTable { get; set; }
        public string XLabelIndex { get; set; }
        public string YLabelIndex { get; set; }
        public string XLabelValue { get; set; }
        public string YLabelValue { get; set; }
        public string XSideTitle { get; set; }
        public string YSideTitle { get; set; }
        public string XAxisTitle { get; set; }
        public string YAxisTitle { get; set; }
        public bool RotateXLabels { get; set; }

        /// <summary>
        /// The Has flags default to false, so a value of 0 can be told apart from an unset one.
        /// </summary>
        public int XAxisDDKK { get; set; }
        public bool HasXAxisDDKK { get; set; }
        public int YAxisDDKK { get; set; }
        public bool HasYAxisDDKK { get; set; }

        /// <summary>
        /// Creates the instance of AxisDefinition.
        /// </summary>
        public AxisDefinition()
        {
            HasXAxisDDKK = false;
            HasYAxisDDKK = false;
        }
    }

} // ns
