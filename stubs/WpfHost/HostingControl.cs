// Stand-in for the host program's WpfHost assembly, which can't be had here: the base control
// that the host puts on screen, its print colour schemes and the printing interface it calls.
using System.Windows.Controls;

namespace Bloomberg.SmartClient.WpfHost
{
    /// <summary>A control that holds the one child its XAML gives it.</summary>
    public class HostingControl : UserControl
    {
    }

    /// <summary>The colour schemes under both spellings the chart uses.</summary>
    public enum PrintColorScheme { Color, Grayscale, InvertedGrayscale, Mono, Greyscale, BlackAndWhite, ColorBar256 }

    /// <summary>What the host calls to print a control: first the print settings, then the bitmap.</summary>
    public interface IBitmapProvider
    {
        void SetPrintInfo(float xResolution, float yResolution, PrintColorScheme printColorScheme);
        System.Drawing.Bitmap GetBitmap(System.Drawing.Size size);
    }
}
