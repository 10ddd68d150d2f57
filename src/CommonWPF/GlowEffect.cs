/*
 * A WPF shader effect that draws a glow around its input with a pixel shader loaded once from the
 * NodeLinkChart assembly and shared by every instance. GlowColor and AspectXPower go to shader
 * constant registers 0 and 1. GlowSize is not sent to the shader; its callback only sets equal
 * padding on all four sides, which lets the effect draw beyond the element's bounds.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace CommonWPF{
    public class GlowEffect: ShaderEffect   {

        private static PixelShader _pixelShader = new PixelShader() {
            UriSource = new System.Uri(@"pack://application:,,,/NodeLinkChart;component/GlowEffect.ps")
        };

        /// <summary>
        /// Sampler register 0 takes the Input brush, which WPF fills with the element the effect is
        /// applied to unless it is set.
        /// </summary>
        public static readonly DependencyProperty InputProperty =
                ShaderEffect.RegisterPixelShaderSamplerProperty(
                "Input", typeof(GlowEffect), 0);

        public static readonly DependencyProperty GlowColorProperty =
                  DependencyProperty.Register("GlowColor", typeof(Color), typeof(GlowEffect),
                  new UIPropertyMetadata(Colors.White, PixelShaderConstantCallback(0)));
       
        public static readonly DependencyProperty AspectXPowerProperty =
                    DependencyProperty.Register("AspectXPower", typeof(double), typeof(GlowEffect),
                    new UIPropertyMetadata(2.0, PixelShaderConstantCallback(1)));
        
        public static readonly DependencyProperty GlowSizeProperty =
                    DependencyProperty.Register("GlowSize", typeof(double), typeof(GlowEffect),
                    new UIPropertyMetadata(0.0, new PropertyChangedCallback(SetSize)));

        /// <summary>
        /// Runs when GlowSize changes and copies the new value into all four padding sides.
        /// </summary>
        private static void SetSize(DependencyObject o, DependencyPropertyChangedEventArgs e) {
            GlowEffect effect = (GlowEffect)o;
            double size = (double)e.NewValue;
            effect.PaddingBottom = size;
            effect.PaddingRight = size;
            effect.PaddingTop = size;
            effect.PaddingLeft = size;
        }

        /// <summary>
        /// The UpdateShaderValue calls push the registered defaults into the shader, white and an
        /// aspect power of 2, before any property is set. Padding is then copied from GlowSize,
        /// which starts at 0.
        /// </summary>
        public GlowEffect() {
            PixelShader = _pixelShader;
            UpdateShaderValue(InputProperty);
            UpdateShaderValue(GlowColorProperty);
            UpdateShaderValue(AspectXPowerProperty);
            UpdateShaderValue(GlowSizeProperty);

            PaddingBottom = GlowSize;
            PaddingRight = GlowSize;
            PaddingTop = GlowSize;
            PaddingLeft = GlowSize;
        }

        public Brush Input {
            get { return (Brush)GetValue(InputProperty); }
            set { SetValue(InputProperty, value); }
        }

        public Color GlowColor {
            get { return (Color)GetValue(GlowColorProperty); }
            set { SetValue(GlowColorProperty, value); }
        }

        public double AspectXPower {
            get { return (double)GetValue(AspectXPowerProperty); }
            set { SetValue(AspectXPowerProperty, value); }
        }

        public double GlowSize {
            get { return (double)GetValue(GlowSizeProperty); }
            set { SetValue(GlowSizeProperty, value); }
        }
    }
}
