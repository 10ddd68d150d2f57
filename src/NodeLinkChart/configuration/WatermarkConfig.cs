/*
 * Holds watermark settings keyed by the property names below and parses their text forms.
 * parseWatermark stores each recognized key with a typed value on the config object, and
 * parseWatermarkLocation maps location text to a WatermarkLocation.
 */
using System.Windows.Media;
using Common.configuration;

namespace NodeLinkChart.configuration
{
    public sealed class WatermarkProperties
    {
        public const string Location = "location";
        public const string Value = "value";
        public const string Color = "color";
        public const string Size = "size";
    }

    public class WatermarkConfig : NamedItemConfig
    {
        public WatermarkConfig() : base("Center", WatermarkProperties.Location)
        {
        }

        /// <summary>
        /// Returns true only for the four known keys, so a caller can route other names elsewhere.
        /// Size goes through int.Parse, so text such as "12px" throws FormatException instead of
        /// returning false.
        /// </summary>
        public static bool parseWatermark(string name, string val, WatermarkConfig obj, object parent)
        {
            switch (name)
            {
                // Location and value are stored as raw strings; parseWatermarkLocation is the
                // separate step that maps location text to an enum.
                case WatermarkProperties.Location:
                case WatermarkProperties.Value:
                    obj.setConfigurationValue(name, val);
                    return true;

                case WatermarkProperties.Color:
                    obj.setConfigurationValue(name, ConfigUtilities.parseColor(val));
                    return true;

                case WatermarkProperties.Size:
                    obj.setConfigurationValue(name, int.Parse(val));
                    return true;
            }

            return false;
        }

        public static WatermarkLocation parseWatermarkLocation(string val)
        {
            if (val == null || val.Length == 0)
            {
                return WatermarkLocation.Center;
            }

            // Matching ignores case, so "HalfLeft" gives HalfLeft. Unknown text such as "middle",
            // like null or empty input, falls back to Center.
            switch (val.ToLowerInvariant())
            {
                case "quad1":
                    return WatermarkLocation.Quad1;

                case "quad2":
                    return WatermarkLocation.Quad2;

                case "quad3":
                    return WatermarkLocation.Quad3;

                case "quad4":
                    return WatermarkLocation.Quad4;

                case "halfleft":
                    return WatermarkLocation.HalfLeft;

                case "halfright":
                    return WatermarkLocation.HalfRight;

                case "halftop":
                    return WatermarkLocation.HalfTop;

                case "halfbottom":
                    return WatermarkLocation.HalfBottom;

                default:
                    return WatermarkLocation.Center;
            }
        }
    }
}
