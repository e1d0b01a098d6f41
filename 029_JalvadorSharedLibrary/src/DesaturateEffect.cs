/*
 * Wraps a compiled pixel shader as a WPF effect. The rendered element is its Input sampler, and
 * Saturation goes to shader constant register 0; the class summary says 0.0 gives grey. One frozen
 * shader is loaded per type and shared by every instance.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Effect to convert a color brush to grey-scale. Specify saturation=0.0 for grey.
    /// </summary>
    public class DesaturateEffect : ShaderEffect
    {
        public static readonly DependencyProperty InputProperty = ShaderEffect.RegisterPixelShaderSamplerProperty("Input", typeof(DesaturateEffect), 0);
        /// <summary>
        /// Default 1.0; the constant callback copies each change to register c0.
        /// </summary>
        public static readonly DependencyProperty SaturationProperty = DependencyProperty.Register("Saturation", typeof(double), typeof(DesaturateEffect), new UIPropertyMetadata(1.0, ShaderEffect.PixelShaderConstantCallback(0)));

        private static readonly PixelShader _pixelShader;

        public Brush Input
        {
            get => (Brush)GetValue(InputProperty);
            set => SetValue(InputProperty, value);
        }
        public double Saturation
        {
            get => (double)GetValue(SaturationProperty);
            set => SetValue(SaturationProperty, value);
        }

        static DesaturateEffect()
        {
            _pixelShader = new PixelShader { UriSource = new Uri("/JalvadorSharedLibrary;component/ShaderEffects/DesaturateEffect.ps", UriKind.Relative) };
            // Freezing makes the shared shader immutable, so every instance can point at the same
            // object.
            _pixelShader.Freeze();
        }


        public DesaturateEffect()
        {
            PixelShader = _pixelShader;

            // Pushes the current values to the shader so the defaults reach it before any property
            // is set.
            UpdateShaderValue(InputProperty);
            UpdateShaderValue(SaturationProperty);
        }
    }
}
