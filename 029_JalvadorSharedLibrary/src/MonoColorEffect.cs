/*
 * Applies a pixel shader loaded from a component resource to an element, feeding it the rendered
 * input as sampler 0 and a Color in shader constant register 1. One frozen PixelShader is shared
 * by all instances. The static constructor creates a ready-made Instance once the shader is set
 * up.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Jalvador.SharedLibrary
{
    public class MonoColorEffect : ShaderEffect
    {
        public static readonly DependencyProperty InputProperty = ShaderEffect.RegisterPixelShaderSamplerProperty("Input", typeof(MonoColorEffect), 0);

        /// <summary>
        /// Default is Black; PixelShaderConstantCallback(1) copies each change into register c1,
        /// which must match the shader's constant layout.
        /// </summary>
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(Color), typeof(MonoColorEffect), 
            new UIPropertyMetadata(Colors.Black, ShaderEffect.PixelShaderConstantCallback(1)));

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

        public Color Color
        {
            get 
            {
                return (Color)GetValue(ColorProperty); 
            }
            set 
            {
                SetValue(ColorProperty, value);
            }
        }

        private static readonly PixelShader _pixelShader = new PixelShader();
        static MonoColorEffect()
        {
            _pixelShader.UriSource = new System.Uri("JalvadorSharedLibrary;component/ShaderEffects/MonoColorEffect.ps", System.UriKind.Relative);
            // Freezing makes the shared shader read-only, so every instance can use it, including
            // instances on other threads.
            _pixelShader.Freeze();

            // Instance is built after the shader source is set and frozen, so it starts with a
            // usable shader.
            Instance = new MonoColorEffect();
        }

        public static MonoColorEffect Instance;
        public MonoColorEffect()
        {
			this.PixelShader = _pixelShader;

			// Change callbacks run only when a value changes, so these calls push the starting
			// values, such as Black for Color, into the shader at construction.
			this.UpdateShaderValue(InputProperty);
			this.UpdateShaderValue(ColorProperty);
        }
    }
}
