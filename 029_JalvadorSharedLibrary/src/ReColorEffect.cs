/*
 * Applies a pixel shader loaded from a component resource, passing it the rendered input as
 * sampler 0 plus a tolerance and two colours in constant registers c0 to c2. One frozen
 * PixelShader is shared by all instances. The static constructor builds a ready Instance with its
 * own settings.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Jalvador.SharedLibrary
{
    public class ReColorEffect : ShaderEffect
    {
        public static readonly DependencyProperty InputProperty = ShaderEffect.RegisterPixelShaderSamplerProperty("Input", typeof(ReColorEffect), 0);

        /// <summary>
        /// Tolerance goes to c0 with a default of 0.01; SourceColor and DestColor below go to c1
        /// and c2 with defaults Black and Blue. These register numbers must match the shader's
        /// constant layout.
        /// </summary>
        public static readonly DependencyProperty ToleranceProperty = DependencyProperty.Register("Tolerance", typeof(double), typeof(ReColorEffect), 
            new UIPropertyMetadata(0.01d, ShaderEffect.PixelShaderConstantCallback(0)));

        public static readonly DependencyProperty SourceColorProperty = DependencyProperty.Register("SourceColor", typeof(Color), typeof(ReColorEffect), 
            new UIPropertyMetadata(Colors.Black, ShaderEffect.PixelShaderConstantCallback(1)));

        public static readonly DependencyProperty DestColorProperty = DependencyProperty.Register("DestColor", typeof(Color), typeof(ReColorEffect), 
            new UIPropertyMetadata(Colors.Blue, ShaderEffect.PixelShaderConstantCallback(2)));

        public Brush Input
        {
            get
            {
                return (Brush)GetValue(InputProperty);
            }
            set
            {
                SetValue(InputProperty, value);
            }
        }

        public double Tolerance
        {
            get { return (double)GetValue(ToleranceProperty); }
            set { SetValue(ToleranceProperty, value); }
        }

        public Color SourceColor
        {
            get { return (Color)GetValue(SourceColorProperty); }
            set { SetValue(SourceColorProperty, value); }
        }

        public Color DestColor
        {
            get { return (Color)GetValue(DestColorProperty); }
            set { SetValue(DestColorProperty, value); }
        }

        private static readonly PixelShader _pixelShader = new PixelShader();
        static ReColorEffect()
        {
            _pixelShader.UriSource = new Uri("JalvadorSharedLibrary;component/ShaderEffects/ReColorEffect.ps", UriKind.Relative);
            _pixelShader.Freeze();

            // The object initializer runs after the constructor, so its setters fire the change
            // callbacks. The shader gets a Tolerance of 0.0001 instead of the 0.01 default, while
            // the two colours equal their defaults and change nothing.
            Instance = new ReColorEffect()
            {
                Tolerance = 0.0001,
                SourceColor = System.Windows.Media.Colors.Black,
                DestColor = System.Windows.Media.Colors.Blue
            };
        }

        /// <summary>
        /// Shared ready-made effect set up by the static constructor; it is a plain public field,
        /// so callers can replace it.
        /// </summary>
        public static ReColorEffect Instance;
        public ReColorEffect()
        {
			this.PixelShader = _pixelShader;

			// Starting values reach the shader only through these explicit updates, because change
			// callbacks do not fire for unchanged defaults.
			this.UpdateShaderValue(InputProperty);
			this.UpdateShaderValue(ToleranceProperty);
			this.UpdateShaderValue(SourceColorProperty);
			this.UpdateShaderValue(DestColorProperty);
        }
    }
}
