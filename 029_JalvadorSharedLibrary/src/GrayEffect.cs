/*
 * Wraps a compiled pixel shader as a WPF effect. It samples the rendered element as Input and
 * passes Opacity to shader constant register 0. One frozen shader is shared by every instance, and
 * the static constructor also builds one shared instance with Opacity 0.6.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Adds a fade effect to a brush.
    /// </summary>
    public class GrayEffect : ShaderEffect
    {
        public static readonly DependencyProperty InputProperty = ShaderEffect.RegisterPixelShaderSamplerProperty("Input", typeof(GrayEffect), 0);
        /// <summary>
        /// Default 1; the constant callback copies each change to register c0. This is a shader
        /// value, separate from any element's own opacity.
        /// </summary>
        public static readonly DependencyProperty OpacityProperty = DependencyProperty.Register("Opacity", typeof(double), typeof(GrayEffect), new UIPropertyMetadata(1d, ShaderEffect.PixelShaderConstantCallback(0)));

        private static readonly PixelShader _pixelShader;
        // Efficient version of this effect to use for ICON graphics
        public static GrayEffect IconGreyEffect;

        public Brush Input
        {
            get => (Brush)GetValue(InputProperty);
            set => SetValue(InputProperty, value);
        }

        public double Opacity
        {
            get => (double)GetValue(OpacityProperty);
            set => SetValue(OpacityProperty, value);
        }

        static GrayEffect()
        {
            _pixelShader = new PixelShader { UriSource = new Uri("/JalvadorSharedLibrary;component/ShaderEffects/GrayEffect.ps", UriKind.Relative) };
            _pixelShader.Freeze();

            // This is created after _pixelShader is set because the instance constructor copies
            // that field. Any change to this shared object's Opacity is seen everywhere it is
            // applied.
            IconGreyEffect = new GrayEffect() { Opacity = .6 };
        }

        public GrayEffect()
        {
            PixelShader = _pixelShader;

            UpdateShaderValue(InputProperty);
            UpdateShaderValue(OpacityProperty);
        }
    }
}
