/*
 * Extension helpers for numeric and colour blending. normalize maps a value onto a 0-to-1 scale of
 * a range, and lerp blends linearly between two values. The colour overloads reuse the numeric
 * lerp per channel, with darker and lighter blending toward black or white. isLight judges
 * brightness from a weighted channel sum.
 */
using System.Windows.Media;

namespace Common.utilities
{
    public static class ColourUtilities
    {
        public static double normalize(this double val, double min, double max)
        {
            // Example: 15 in the range 10..20 gives (15 - 10) / 10 = 0.5. Equal min and max divide
            // by zero in doubles, which gives NaN or infinity instead of an exception.
            return (val - min) / (max - min);
        }

        public static double lerp(this double start, double end, double amount)
        {
            var delta = end - start;
            var amountApplied = delta * amount;
            var newValue = start + amountApplied;
            return newValue;
        }

        public static Color lerp(this Color colour, Color to, double amount)
        {
            double r1 = colour.R;
            double g1 = colour.G;
            double b1 = colour.B;

            double r2 = to.R;
            double g2 = to.G;
            double b2 = to.B;
            // The byte cast truncates each channel, so 255 to 0 at 0.5 gives 127.5, stored as 127.
            // Alpha comes from the first colour only.
            byte red = (byte)lerp(r1, r2, amount);
            byte green = (byte)lerp(g1, g2, amount);
            byte blue = (byte)lerp(b1, b2, amount);
            Color finalColor = Color.FromArgb(colour.A, red, green, blue);
            return finalColor;
        }

        public static Color darker(this Color orig, double amountDarker)
        {
            // Example: a channel of 200 darkened by 0.25 becomes 200 + (0 - 200) * 0.25 = 150.
            return orig.lerp(Colors.Black, amountDarker);
        }

        public static Color lighter(this Color orig, double amountLighter)
        {
            return orig.lerp(Colors.White, amountLighter);
        }



        public static bool isLight(this Color col, int threshold)
        {
            // The weights 0.30, 0.59 and 0.11 sum to 1, so the score stays within 0..255. For
            // example, (200, 200, 200) scores about 200 and counts as light against the default
            // threshold of 127.
            var val = (int)(.30 * col.R + .59 * col.G + .11 * col.B);
            return val > threshold;
        }
        public static bool isLight(this Color col)
        {
            return isLight(col, 127);
        }
    }
}
