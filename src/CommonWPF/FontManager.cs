/*
 * Holds the shared font family, language and seven font sizes as dependency properties, so UI
 * elements can bind to them. The constructor sets each size to its nominal point value.
 * NewScreenSize reclassifies the window from its dimensions and, when the class changes, rewrites
 * every size as its default plus one offset. The setters are private, so only this class changes
 * the values while bound elements watch them.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Markup;

namespace CommonWPF {
    /// <summary>
    /// Central repository of fonts for this application and instance
    /// </summary>
    public class FontManager: DependencyObject {

        /// <summary>
        /// Starts as Normal to match the constructor's sizes, so a first call for a tall window
        /// changes nothing.
        /// </summary>
        private WindowSize _windowSize = WindowSize.Normal;
        public static readonly DependencyProperty StandardFontProperty =
            DependencyProperty.Register("StandardFont", typeof(FontFamily), typeof(FontManager));

        public static readonly DependencyProperty Font8ptProperty =
            DependencyProperty.Register("Font8pt", typeof(double), typeof(FontManager));

        public static readonly DependencyProperty Font9ptProperty =
            DependencyProperty.Register("Font9pt", typeof(double), typeof(FontManager));

        public static readonly DependencyProperty Font10ptProperty =
            DependencyProperty.Register("Font10pt", typeof(double), typeof(FontManager));

        public static readonly DependencyProperty Font11ptProperty =
            DependencyProperty.Register("Font11pt", typeof(double), typeof(FontManager));

        public static readonly DependencyProperty Font12ptProperty =
            DependencyProperty.Register("Font12pt", typeof(double), typeof(FontManager));

        public static readonly DependencyProperty Font14ptProperty =
            DependencyProperty.Register("Font14pt", typeof(double), typeof(FontManager));

        public static readonly DependencyProperty Font18ptProperty =
            DependencyProperty.Register("Font18pt", typeof(double), typeof(FontManager));

        /// <summary>
        /// It is registered on FontManager itself, which derives only from DependencyObject, so the
        /// name does not clash with FrameworkElement.Language.
        /// </summary>
        public static readonly DependencyProperty LanguageProperty =
            DependencyProperty.Register("Language", typeof(XmlLanguage),
                                        typeof(FontManager));

        public FontFamily StandardFont {
            get { return (FontFamily)GetValue(StandardFontProperty); }
            private set { SetValue(StandardFontProperty, value); }
        }

        public double Font8pt {
            get { return (double)GetValue(Font8ptProperty); }
            private set { SetValue(Font8ptProperty, value); }
        }
        public double Font9pt {
            get { return (double)GetValue(Font9ptProperty); }
            private set { SetValue(Font9ptProperty, value); }
        }
        public double Font10pt {
            get { return (double)GetValue(Font10ptProperty); }
            private set { SetValue(Font10ptProperty, value); }
        }
        public double Font11pt {
            get { return (double)GetValue(Font11ptProperty); }
            private set { SetValue(Font11ptProperty, value); }
        }
        public double Font12pt {
            get { return (double)GetValue(Font12ptProperty); }
            private set { SetValue(Font12ptProperty, value); }
        }
        public double Font14pt {
            get { return (double)GetValue(Font14ptProperty); }
            private set { SetValue(Font14ptProperty, value); }
        }
        public double Font18pt {
            get { return (double)GetValue(Font18ptProperty); }
            private set { SetValue(Font18ptProperty, value); }
        }
        public XmlLanguage Language {
            get { return (XmlLanguage)GetValue(LanguageProperty); }
            private set { SetValue(LanguageProperty, value); }
        }

        public FontManager() {
            // GlobalUserInterface.composite is WPF's built-in composite user-interface font.
            StandardFont = new FontFamily("GlobalUserInterface.composite");
            Language = XmlLanguage.GetLanguage("en-us");
            Font8pt = 8.0;
            Font9pt = 9.0;
            Font10pt = 10.0;
            Font11pt = 11.0;
            Font12pt = 12.0;
            Font14pt = 14.0;
            Font18pt = 18.0;
        }

        /// <summary>
        /// Sizes are rewritten only when the size class changes. Example: height 300 gives Small,
        /// so Font12pt becomes 11. A later height of 600 gives Normal and restores 12, because
        /// offsets are applied to the defaults and not to the current values.
        /// </summary>
        public void NewScreenSize(int width, int height) {
            var newWindowSize = getWindowSize(width, height);
            if(_windowSize == newWindowSize) return;
            
            _windowSize = newWindowSize;
            switch(_windowSize){
                case WindowSize.Tiny: adjustFontHeights(-4); break;
                case WindowSize.Small: adjustFontHeights(-1); break;
                case WindowSize.Normal: adjustFontHeights(0); break;
                case WindowSize.Large: adjustFontHeights(1); break;
                case WindowSize.VLarge: adjustFontHeights(4); break;
            }
        }

        private enum WindowSize { Tiny, Small, Normal, Large, VLarge }
        static int SmallHeight = 390;
        /// <summary>
        /// Width is ignored. Heights up to and including 390 give Small and taller ones give
        /// Normal, so this method yields only those two classes.
        /// </summary>
        private WindowSize getWindowSize(int width, int height) {
            if(height <= SmallHeight) 
                return WindowSize.Small;

            return WindowSize.Normal;
        }

        /// <summary>
        /// Each size becomes its nominal value plus the offset, so -4 turns the 8 and 18 sizes into
        /// 4 and 14.
        /// </summary>
        private void adjustFontHeights(double adjustmentFromDefault) {
            Font8pt = 8+ adjustmentFromDefault;
            Font9pt = 9+ adjustmentFromDefault;
            Font10pt = 10+ adjustmentFromDefault;
            Font11pt = 11+ adjustmentFromDefault;
            Font12pt = 12 + adjustmentFromDefault;
            Font14pt = 14+ adjustmentFromDefault;
            Font18pt = 18 + adjustmentFromDefault;
        }
    }
}
