/*
 * Holds a legend entry's type string together with an optional title that starts out null.
 */
using System;

namespace NodeLinkChart.Model.ClusterChart
{
    public class LegendEntryDefinition
    {
        public string Title { get; set; }
        public string Type { get; set; }

        public LegendEntryDefinition(string type)
        {
            this.Type = type;
            this.Title = null;
        }
    }
}
