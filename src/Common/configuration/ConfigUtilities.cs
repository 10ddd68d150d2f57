/*
 * Turns configuration strings into WPF values: colors, booleans, dash styles and horizontal
 * alignments. A color comes from a fixed palette of 19 entries, chosen by index or by name, or
 * else from a packed integer read as alpha, blue, green and red bytes from high to low. The nested
 * classes hold the lowercase names that parseLineStyle and parseHorizontalAlignment match exactly.
 * Both of those parsers return def when no name matches.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Common.configuration
{
    public class ConfigUtilities
    {
        public sealed class LineStyleNames
        {
            public const string Solid = "solid";
            public const string Dash = "dash";
            public const string Dot = "dot";
            public const string DashDot = "dashdot";
            public const string DashDotDot = "dashdotdot";
            public const string ShortDash = "shortdash";
            public const string LongDash = "longdash";
            public const string SparseDot = "sparsedot";
        }

        public sealed class HorizontalAlignmentNames
        {
            public const string Left = "left";
            public const string Right = "right";
            public const string Center = "center";
        }


        /// <summary>
        /// Indexes the palette tables: each value from 0 to 18 is a position in c_BLPColorStrings
        /// and c_BlpRGBColor. BLPMAXCOLORS (19) is their length and the bound parseColor checks
        /// before indexing.
        /// </summary>
        private enum eBlpColor
        {
            BLPCOLOR_NONE = -1,
            BLPCOLOR_BLACK,
            BLPCOLOR_DKBLUE,
            BLPCOLOR_AMBER,
            BLPCOLOR_BLUEFLASH,
            BLPCOLOR_WHITE,
            BLPCOLOR_REDFLASH,
            BLPCOLOR_YELLOW,
            BLPCOLOR_VIOLET,
            BLPCOLOR_GREY,
            BLPCOLOR_ORANGE,
            BLPCOLOR_PINK,
            BLPCOLOR_LTGREEN,
            BLPCOLOR_LTBLUE,
            BLPCOLOR_RED,
            BLPCOLOR_DKGREEN,
            BLPCOLOR_DKBLUE2,
            BLPCOLOR_BLACKREV,
            BLPCOLOR_VDKGREEN,
            BLPCOLOR_DKRED,
            BLPMAXCOLORS
        }

        /// <summary>
        /// Palette names, in the same order as c_BlpRGBColor. Black and Blue each occur twice;
        /// parseColor's name search stops at the first match, so they resolve to indexes 0 and 3.
        /// </summary>
        private static string[] c_BLPColorStrings = new string[]
                                                        {
                                                            "Black", "Dark Blue", "Amber", "Blue", "White", "Pink",  "Yellow",
                                                            "Magenta", "Grey", "Orange", "Light Red", "Light Green", "Light Blue",
                                                            "Dark Red", "Green", "Blue", "Black", "Very Dark Green", "Very Dark Red"
                                                        };

        private static Color[] c_BlpRGBColor = new Color[]
                                                   {
                                                       Color.FromArgb(255, 0x00, 0x00, 0x00),
                                                       Color.FromArgb(255, 0x10, 0x10, 0x40),
                                                       Color.FromArgb(255, 0xF0, 0x90, 0x00),
                                                       Color.FromArgb(255, 0x10, 0x80, 0xC0),
                                                       Color.FromArgb(255, 0xFF, 0xFF, 0xFF),
                                                       Color.FromArgb(255, 0xFF, 0x80, 0x80),
                                                       Color.FromArgb(255, 0xE0, 0xC0, 0x10),
                                                       Color.FromArgb(255, 0xFF, 0x00, 0xFF),
                                                       Color.FromArgb(255, 0x90, 0x90, 0x90),
                                                       Color.FromArgb(255, 0xF0, 0x60, 0x00),
                                                       Color.FromArgb(255, 0xF0, 0x40, 0x40),
                                                       Color.FromArgb(255, 0x30, 0xC0, 0x30),
                                                       Color.FromArgb(255, 0x10, 0x80, 0xC0),
                                                       Color.FromArgb(255, 0xA0, 0x10, 0x20),
                                                       Color.FromArgb(255, 0x00, 0xA0, 0x00),
                                                       Color.FromArgb(255, 0x00, 0x00, 0xF0),
                                                       Color.FromArgb(255, 0x00, 0x00, 0x00),
                                                       Color.FromArgb(255, 0x00, 0x40, 0x00),
                                                       Color.FromArgb(255, 0x80, 0x00, 0x00),
                                                   };

        private static Color[] c_DefaultColors = new Color[]
                                                     {
                                                         Color.FromArgb(255, 0xFF, 0xFF, 0xFF),
                                                         Color.FromArgb(255, 0xFF, 0x00, 0x00),
                                                         Color.FromArgb(255, 0x00, 0xFF, 0x00),
                                                         Color.FromArgb(255, 0x8F, 0xBC, 0x8F),
                                                         Color.FromArgb(255, 0xC0, 0x5F, 0xBE),
                                                         Color.FromArgb(255, 0xEE, 0xE8, 0xAA),
                                                         Color.FromArgb(255, 0x00, 0xFF, 0xFF),
                                                         Color.FromArgb(255, 0x64, 0x95, 0xED),
                                                         Color.FromArgb(255, 0xFF, 0xFF, 0x00),
                                                         Color.FromArgb(255, 0x3C, 0xB3, 0x71),
                                                         Color.FromArgb(255, 0xFF, 0x00, 0xFF),
                                                         Color.FromArgb(255, 0xFF, 0xD7, 0x00),
                                                         Color.FromArgb(255, 0xC0, 0x32, 0x32),
														 Color.FromArgb(255, 0xDB, 0x70, 0x93),
														 Color.FromArgb(255, 0x32, 0xC0, 0x32),
														 Color.FromArgb(255, 0x5F, 0x5F, 0xC0),
														 Color.FromArgb(255, 0x98, 0xFB, 0x98),
														 Color.FromArgb(255, 0xB8, 0x86, 0x0B),
														 Color.FromArgb(255, 0xC0, 0x32, 0xC0),
														 Color.FromArgb(255, 0x48, 0xD1, 0xCC),
														 Color.FromArgb(255, 0xFA, 0x80, 0x72),
														 Color.FromArgb(255, 0x32, 0xC0, 0xC0),
														 Color.FromArgb(255, 0xC0, 0xC0, 0x32),
														 Color.FromArgb(255, 0xFF, 0x8C, 0x00),
														 Color.FromArgb(255, 0x00, 0x00, 0x00)
                                                    };

        #region Color Parsing
        /// <summary>
        /// Accepts three forms: "0x" hex, plain decimal, or a palette name. A number below 19 is a
        /// palette index unless it was written with 8 or more hex digits; any other number is
        /// unpacked by ColorFromABGRInt. For example, "0x3" gives palette entry 3, "0xFF0000FF"
        /// gives opaque red, and "dark blue" matches a name. The string must be non-empty, since
        /// its first character is read.
        /// </summary>
        public static Color parseColor(string str)
        {
            Color color = Colors.White;

            str = str.ToLower();
            // Int32.Parse with HexNumber reads up to 8 digits as raw bits, so "0xFF0000FF" becomes
            // a negative int whose top byte is still the alpha. With 8 digits the palette is
            // skipped: "0x00000003" is unpacked with alpha 0 rather than taken as entry 3.
            if (str.Length > 1 && str[0] == '0' && str[1] == 'x')
            {
                str = str.Substring(2);
                int icolor = Int32.Parse(str, System.Globalization.NumberStyles.HexNumber);
                if (str.Length < 8 && icolor < (int)eBlpColor.BLPMAXCOLORS)
                {
                    color = c_BlpRGBColor[icolor];
                }
                else
                {
                    // With fewer than 8 digits this branch is reached only for values of 19 or
                    // more, whose alpha byte is 0; "0xFF" gives red 255 with alpha 0.
                    color = ColorFromABGRInt(icolor);
                }
            }
            else if (str[0] >= '0' && str[0] <= '9')
            {
                // A decimal value of 19 or more is unpacked the same way, so "255" gives red 255
                // with alpha 0. A leading minus sign fails the digit test above and falls through
                // to the name search.
                int icolor = Int32.Parse(str);
                if (icolor < (int)eBlpColor.BLPMAXCOLORS)
                {
                    color = c_BlpRGBColor[icolor];
                }
                else
                {
                    color = ColorFromABGRInt(icolor);
                }
            }
            else
            {
                // Case-insensitive search of the palette names. Text that matches no name, such as
                // "-1", leaves the color White.
                for (int i = 0; i < (int)eBlpColor.BLPMAXCOLORS; ++i)
                {
                    if (String.Compare(str, c_BLPColorStrings[i], StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        color = c_BlpRGBColor[i];
                        break;
                    }
                }
            }

            return color;
        }


        /// <summary>
        /// Unpacks the int low byte first: bits 0-7 red, 8-15 green, 16-23 blue, 24-31 alpha. The
        /// bits 0x80FF0000 give red 0, green 0, blue 255 and alpha 128. A negative input still
        /// works, because each byte is masked after the shift.
        /// </summary>
        public static Color ColorFromABGRInt(Int32 intColor)
        {
            byte red = (byte)(intColor & 0xFF);
            byte green = (byte)((intColor >> 8) & 0xFF);
            byte blue = (byte)((intColor >> 16) & 0xFF);
            byte alpha = (byte)((intColor >> 24) & 0xFF);

            Color c = System.Windows.Media.Color.FromArgb(alpha, red, green, blue);
            return c;
        }
        #endregion

        #region Boolean Parsing
        /// <summary>
        /// Null or empty text returns def. Text starting with a digit is read as an integer where
        /// any non-zero value means true, so "2" is true and "0" is false. Anything else goes to
        /// Boolean.Parse, which accepts true or false in any case and throws FormatException
        /// otherwise, including for "-1".
        /// </summary>
        public static bool parseBoolean(string str, bool def)
        {
            if (str == null || str.Length == 0) return def;

            if (str[0] >= '0' && str[0] <= '9')
            {
                return Int32.Parse(str) != 0;
            }
            return Boolean.Parse(str);
        }
        #endregion

        #region Line Style Parsing
        public static DashStyle parseLineStyle(string str, DashStyle def)
        {
            float[] customPattern;
            return parseLineStyle(str, def, out customPattern);
        }

        /// <summary>
        /// Names match exactly and case-sensitively, so "Dash" returns def, and a null str also
        /// returns def. The three extra styles return DashStyles.Solid and put their dash lengths
        /// in customPattern for the caller; for every other name customPattern is null.
        /// </summary>
        public static DashStyle parseLineStyle(string str, DashStyle def, out float[] customPattern)
        {
            customPattern = null;
			switch (str)
			{
				case LineStyleNames.Solid: return DashStyles.Solid;
                case LineStyleNames.Dash: return DashStyles.Dash;
                case LineStyleNames.Dot: return DashStyles.Dot;
                case LineStyleNames.DashDot: return DashStyles.DashDot;
                case LineStyleNames.DashDotDot: return DashStyles.DashDotDot;

				case LineStyleNames.ShortDash:
						customPattern = new float[]{6, 10};
						return DashStyles.Solid;
                case LineStyleNames.LongDash:
						customPattern = new float[]{10, 6};
						return DashStyles.Solid;
                case LineStyleNames.SparseDot:
						customPattern = new float[]{2, 6};
						return DashStyles.Solid;

				default: return def;
            }
        }

		public static HorizontalAlignment parseHorizontalAlignment(string str, HorizontalAlignment def)
		{
			float[] customPattern;
			return parseHorizontalAlignment(str, def, out customPattern);
		}

		/// <summary>
		/// Matches the three lowercase names exactly; any other text, including null, returns def.
		/// customPattern is always null here.
		/// </summary>
		public static HorizontalAlignment parseHorizontalAlignment(string str, HorizontalAlignment def, out float[] customPattern)
		{
			customPattern = null;
			switch (str)
			{
				case HorizontalAlignmentNames.Left: return HorizontalAlignment.Left;
				case HorizontalAlignmentNames.Right: return HorizontalAlignment.Right;
				case HorizontalAlignmentNames.Center: return HorizontalAlignment.Center;

				default: return def;
			}
		}
		#endregion

    }
}
