using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Common.configuration;
using Common.utilities;

namespace NodeLinkChart.configuration
{
    /// <summary>
    /// Parsing helpers for the center node layout configuration
    /// </summary>
    [Serializable]
    [RuntimeConfigurationComment("Center Node Layout configuration, used to confiugre the center node layout style")]
    internal class CenterNodeLayoutConfig
    {
        /// <summary>
        /// Parse a string as a center node layout style
        /// </summary>
        /// <param name="str">String to parse</param>
        /// <returns>The parsed layout style</returns>
        public static CenterNodeLayout parseCenterNodeLayout(string str)
        {
            // Any value other than "list_all", including null or an unknown string, falls back to
            // the fade layout.
            switch (str)
            {
                case CenterNodeLayoutNames.ListAll:
                    return CenterNodeLayout.List;
                case CenterNodeLayoutNames.FadeScroll:
                default:
                    return CenterNodeLayout.Fade;
            }
        }
    }
}
