/*
 * Steps between the four sides of a rectangle and parses side names into OutCodes values. pred and
 * succ rotate through Top, Right, Bottom and Left in opposite directions, so each undoes the other
 * for the four sides, while None maps to None. convertHint matches names regardless of case and
 * returns None for null, empty or unrecognized text.
 */
using System;

namespace NodeLinkChart.Layout
{
    public class OutCodesHelper
    {
        /// <summary>
        /// Previous side, going counter-clockwise.
        /// </summary>
        public static OutCodes pred(OutCodes outCode)
        {
            switch (outCode)
            {
                case OutCodes.Top:
                    return OutCodes.Left;
                case OutCodes.Right:
                    return OutCodes.Top;
                case OutCodes.Bottom:
                    return OutCodes.Right;
                case OutCodes.Left:
                    return OutCodes.Bottom;
                case OutCodes.None:
                    return OutCodes.None;
                // Any other value falls through to None as well.
                default:
                    return OutCodes.None;
            }
        }

        /// <summary>
        /// Next side, going clockwise.
        /// </summary>
        public static OutCodes succ(OutCodes outCode)
        {
            switch (outCode)
            {
                case OutCodes.Top:
                    return OutCodes.Right;
                case OutCodes.Right:
                    return OutCodes.Bottom;
                case OutCodes.Bottom:
                    return OutCodes.Left;
                case OutCodes.Left:
                    return OutCodes.Top;
                case OutCodes.None:
                    return OutCodes.None;
                default:
                    return OutCodes.None;
            }
        }

        public static OutCodes convertHint(string hint)
        {
            if (hint == null || hint.Length == 0)
                return OutCodes.None;
            // Case is folded with the invariant culture, so "TOP" and "Top" both give
            // OutCodes.Top. Surrounding spaces are not trimmed, so " top" gives None.
            switch (hint.ToLowerInvariant())
            {
                case "top":
                    return OutCodes.Top;
                case "left":
                    return OutCodes.Left;
                case "right":
                    return OutCodes.Right;
                case "bottom":
                    return OutCodes.Bottom;
            }
            return OutCodes.None;
        }
    }
}
