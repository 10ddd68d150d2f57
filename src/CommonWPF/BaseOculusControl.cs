using System.Windows.Controls;
using System.Windows;
using Bloomberg.SmartClient.WpfHost;
using Common.utilities;
using System.Windows.Media.Animation;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.IO;
using BloombergLP.BDE;
using Size = System.Windows.Size;
using Point = System.Windows.Point;
using PixelFormat = System.Windows.Media.PixelFormat;

namespace CommonWPF
{
	/// <summary>
	/// Base chart control. Settings and table data arrive as string properties, are handled by
	/// virtual callbacks, and are then cleared.
	/// </summary>
	public class BaseOculusControl : UserControl, IOculusControl, IBitmapProvider, IRenderContextProvider
	{
		public static readonly DependencyProperty ConfigurationProperty = DependencyProperty.Register("Configuration", typeof(string), typeof(BaseOculusControl), new FrameworkPropertyMetadata(default(string), FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender, configurationChanged));
		public string Configuration
		{
			get { return (string)GetValue(ConfigurationProperty); }
			set { SetValue(ConfigurationProperty, value); }
		}

		public bool InConfigurationChange { get; set; }

		private static void configurationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			BaseOculusControl control = d as BaseOculusControl;

			// The flag stops re-entry when Configuration is set to null below, since that change
			// calls this handler again.
			if (control == null || control.InConfigurationChange)
				return;

			control.InConfigurationChange = true;

			try
			{
				control.onConfigurationChanged();
				// Clearing the value means that setting the same string again still counts as a
				// change and fires the callback.
				control.Configuration = null;
			}
			finally
			{
				control.InConfigurationChange = false;
			}
		}

		/// <summary>
		/// Callback method invoked internally when the Configuration property changes.
		/// Once handled, the Configuration string is cleared.  This is a blocking method -
		/// no other foreground or background activity can occur until this method returns.
		/// </summary>
		public virtual void onConfigurationChanged()
		{
		}

		/// <summary>
		/// Configures this control based on the given bdem data that represents the Element
		/// </summary>
		public void setConfigurationFromData(bdemSchema schema, string name, Encoding encoding, byte[] data)
		{
			bcemAggregate libConfig = new bcemAggregate(schema, name);

			// BER-encoded data is decoded and re-encoded as XML; anything else is taken as UTF-8 text
			if (encoding == Encoding.Ber)
			{
				libConfig.BerDecode(data);
				Configuration = libConfig.XmlEncode();
				return;
			}

			// Anything that is not BER encoded is taken as UTF-8 XML text.
			Configuration = System.Text.Encoding.UTF8.GetString(data);
		}
		public static readonly DependencyProperty TableDataProperty = DependencyProperty.Register("TableData", typeof(string), typeof(BaseOculusControl), new FrameworkPropertyMetadata(default(string), FrameworkPropertyMetadataOptions.AffectsRender, tableDataChanged));
		public string TableData
		{
			get { return (string)GetValue(TableDataProperty); }
			set { SetValue(TableDataProperty, value); }
		}
		public bool InTableDataChange { get; set; }

		private static void tableDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			BaseOculusControl control = d as BaseOculusControl;

			if (control == null || control.InTableDataChange)
				return;

			control.InTableDataChange = true;

			try
			{
				control.onTableDataChanged();
				// Cleared for the same reason as Configuration, so that identical data sent again
				// is still processed.
				control.TableData = null;
			}
			finally
			{
				control.InTableDataChange = false;
			}
		}

		private FontManager _fontManager = new FontManager();
		private ColorManager _colorManager = new ColorManager();

		public BaseOculusControl()
		{
			InConfigurationChange = false;
			InTableDataChange = false;
		}

		private void BaseOculusControl_SizeChanged(object sender, SizeChangedEventArgs e)
		{
		    FontManager.NewScreenSize((int)e.NewSize.Width, (int)e.NewSize.Height);
		}

		protected override Size MeasureOverride(Size constraint)
		{
			FontManager.NewScreenSize((int)constraint.Width, (int)constraint.Height);
			return base.MeasureOverride(constraint);
		}


		/// <summary>
		/// Callback method invoked internally when a new TableData string is set.
		/// This data is used to create the underlying NodeLinkData structure
		/// being charted.  Once the string is copied to an internal object, its
		/// async string property is cleared.  This event is called only when the
		/// current TableData is new (not reset).
		/// </summary>
		public virtual void onTableDataChanged()
		{
		}



		/// <summary>
		/// Printing support: the chart creates a bitmap which it returns.  We set the size
		/// of the drawing area (which assumes a DPI of 96), render it with a brush made from
		/// the current visual contents, and convert the result to a pixel format matching
		/// the current print color scheme.
		/// </summary>

		private float _printXDpi;
		private float _printYDpi;

		public void SetPrintInfo(float xResolution, float yResolution, PrintColorScheme printColorScheme)
		{
			_printXDpi = xResolution;
			_printYDpi = yResolution;
			ColorManager.PrintColorScheme = printColorScheme;
		}

		public Bitmap GetBitmap(System.Drawing.Size size)
		{
			Bitmap bitmap = null;
			// IsPrinting stays true if anything before it is reset throws, since no finally block
			// resets it.
			ColorManager.IsPrinting = true;
			prePrint();

            // Update and measure to the appropriate size for printing
			var originalWidth = ActualWidth;
			var originalHeight = ActualHeight;
			// WPF layout works in 96-DPI units. For example, 960 px at 192 DPI gives 480 units.
			Measure(new Size(size.Width * 96 / _printXDpi, size.Height * 96 / _printYDpi));
			Arrange(new Rect(new Size(size.Width * 96 / _printXDpi, size.Height * 96 / _printYDpi)));
			UpdateLayout();

		    Rect visualBounds = VisualTreeHelper.GetDescendantBounds(this);
		    // Back to device pixels: 480 units at 192 DPI gives 960 px.
		    var renderTargetBitmap = new RenderTargetBitmap((int)(visualBounds.Width * _printXDpi / 96),
		                                                   (int)(visualBounds.Height * _printYDpi / 96), _printXDpi,
		                                                   _printYDpi, PixelFormats.Pbgra32);
            
            // The DrawingVisual is used to draw the VisualBrush that is rendered
            var drawingVisual = new DrawingVisual();
		    using (DrawingContext drawingContext = drawingVisual.RenderOpen())
		    {
		        // Create a VisualBrush using the current visual (chart) to draw the control
                var vb = new VisualBrush(this);
                // Drawing through a VisualBrush at the origin ignores the control's offset within
                // its parent.
                drawingContext.DrawRectangle(vb, null, new Rect(new Point(), visualBounds.Size));
		    }
		    renderTargetBitmap.Render(drawingVisual);

            // Revert back to control size
            var parent = VisualParent as FrameworkElement;
            // With a parent, the original size is restored by a later layout pass. Without one,
            // the control is laid out again at once.
            if (parent != null)
            {
                parent.InvalidateMeasure();
            }
            else
            {
                Measure(new Size(originalWidth, originalHeight));
		        Arrange(new Rect(new Size(originalWidth, originalHeight)));
		        UpdateLayout();
            }

		    ColorManager.IsPrinting = false;

			postPrint();
		    var convertedBitmap = new FormatConvertedBitmap();
            convertedBitmap.BeginInit();
		    convertedBitmap.Source = renderTargetBitmap;
		    convertedBitmap.DestinationFormat = getWpfPixelFormat();
		    convertedBitmap.DestinationPalette = getWpfBitmapPalette();
		    convertedBitmap.EndInit();
		    bitmap = convertBitmapSourceToBitmap(convertedBitmap);
			return bitmap;
		}

	    private PixelFormat getWpfPixelFormat()
	    {
	        PixelFormat pixelFormat = PixelFormats.Indexed1;
	        switch (ColorManager.PrintColorScheme)
	        {
                // Using System.Drawing.Bitmap after convertion the bitmap will be handled in the correct color scheme.
	            case PrintColorScheme.BlackAndWhite:
	            // Greyscale also maps to 1-bit black and white, so no grey levels survive.
	            case PrintColorScheme.Greyscale:
	                pixelFormat = PixelFormats.BlackWhite;
	                break;
	            case PrintColorScheme.Color:
	                pixelFormat = PixelFormats.Pbgra32;
	                break;
	            case PrintColorScheme.ColorBar256:
	                pixelFormat = PixelFormats.Indexed8;
	                break;
	            default:
	                pixelFormat = PixelFormats.Pbgra32;
	                break;
	        }
	        return pixelFormat;
	    }

	    private BitmapPalette getWpfBitmapPalette()
	    {
	        BitmapPalette bitmapPalette = null;
	        switch (ColorManager.PrintColorScheme)
	        {
                // Using System.Drawing.Bitmap after convertion the bitmap will be handled in the correct color scheme.
                case PrintColorScheme.BlackAndWhite:
                case PrintColorScheme.Greyscale:
                    bitmapPalette = BitmapPalettes.BlackAndWhite;
                    break;
                case PrintColorScheme.Color:
                    bitmapPalette = null;
                    break;
                case PrintColorScheme.ColorBar256:
                    bitmapPalette = BitmapPalettes.Halftone256;
                    break;
                default:
                    bitmapPalette = null;
                    break;
            }
	        return bitmapPalette;
	    }

	    protected Bitmap convertBitmapSourceToBitmap(BitmapSource bmpSrc)
		{
			Bitmap bmp;
			using (MemoryStream outStream = new MemoryStream())
			{
				BitmapEncoder enc = new BmpBitmapEncoder();
				enc.Frames.Add(BitmapFrame.Create(bmpSrc));
				enc.Save(outStream);
				// The copy removes the bitmap's link to the stream, which is disposed at the end
				// of the using block. tmpBmp itself is not disposed.
				Bitmap tmpBmp = new Bitmap(outStream);
				bmp = new Bitmap(tmpBmp);
			}
			return bmp;
		}

		protected virtual void prePrint()
		{
		}

		protected virtual void postPrint()
		{
		}

		public FontManager FontManager
		{
			get
		    {
		        return _fontManager;
		    }
		} 

		public ColorManager ColorManager
		{
			get
		    {
		        return _colorManager;
		    }
		} 
	}
}
