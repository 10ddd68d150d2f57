using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Common.configuration;
using Common.utilities;

namespace NodeLinkChart.configuration
{
    /// <summary>
    /// Supported center node layout styles.
    /// </summary>
    public sealed class CenterNodeLayoutNames
    {
        /// <summary>
        /// All cluster heads are shown in a list from the center.
        /// </summary>
        [RuntimeConfigurationComment("List all cluster heads in from the center.")]
        public const string ListAll = "list_all";

        /// <summary>
        /// Only list items within the cool zone are rendered.
        /// Otherwise they are faded away, unless they are a new addition to the view.
        /// Cluster heads that are rendered are elastically scrolled into view.
        /// </summary>
        [RuntimeConfigurationComment("Only cluster heads that are actually shown are displayed fully. " +
            "Other heads are faded towards the center. " +
            "Cluster heads that move into view are animated from the off screen position towards the proper position.")]
        public const string FadeScroll = "fade_scroll";
    }
}
