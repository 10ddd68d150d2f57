/*
 * Maps colors for printing: while IsPrinting is false every input color is returned as is;
 * otherwise the PrintColorScheme decides, keeping the color for Color and Grayscale and forcing
 * black or white for InvertedGrayscale and Mono.
 */
using System.Windows.Media;
using Bloomberg.SmartClient.WpfHost;

namespace CommonWPF
{
	public class ColorManager
	{
		public ColorManager()
		{
		}
		public PrintColorScheme PrintColorScheme
		{
			get { return _printColorScheme; }
			set { _printColorScheme = value; }
		}

		public bool IsPrinting
		{
			get { return _isPrinting; }
			set { _isPrinting = value; }
		}

		public Color GetForegroundColor(Color inColor)
		{
			if (!IsPrinting)
				return inColor;

			switch (_printColorScheme)
			{
				case PrintColorScheme.Color:
				case PrintColorScheme.Grayscale:
					return inColor;
				case PrintColorScheme.InvertedGrayscale:
					return System.Windows.Media.Colors.White;
				case PrintColorScheme.Mono:
					return System.Windows.Media.Colors.Black;
                // Any other scheme value falls back to the input color.
                default:
                    return inColor;
			}
		}

		/// <summary>
		/// Same pattern as GetForegroundColor, with the black and white choices swapped for
		/// InvertedGrayscale and Mono.
		/// </summary>
		public Color GetMidForegroundColor(Color inColor)
		{
			if (!IsPrinting)
				return inColor;

			switch (_printColorScheme)
			{
				case PrintColorScheme.Color:
				case PrintColorScheme.Grayscale:
					return inColor;
				case PrintColorScheme.InvertedGrayscale:
					return System.Windows.Media.Colors.Black;
				case PrintColorScheme.Mono:
					return System.Windows.Media.Colors.White;
			    default:
			        return inColor;
			}
		}

		public Color GetBackgroundColor(Color inColor)
		{
			if (!IsPrinting)
				return inColor;

			switch (_printColorScheme)
			{
				case PrintColorScheme.Color:
				case PrintColorScheme.Grayscale:
					return inColor;
				// The background is the opposite of the foreground, so printed text stays visible.
				case PrintColorScheme.InvertedGrayscale:
					return System.Windows.Media.Colors.Black;
				case PrintColorScheme.Mono:
					return System.Windows.Media.Colors.White;
			    default:
			        return inColor;
			}
		}

		/// <summary>
		/// With these defaults a new instance returns colors unchanged until IsPrinting is set
		/// true.
		/// </summary>
		private PrintColorScheme _printColorScheme = PrintColorScheme.Color;
		private bool _isPrinting = false;
	}
}
