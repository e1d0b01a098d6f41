/*
 * A Freezable holder for one object value in its Data dependency property. It can sit in a
 * resource dictionary and carry a bound value to places outside the visual tree that cannot reach
 * a DataContext themselves.
 */
using System.Windows;

namespace Jalvador.SharedLibrary
{
#pragma warning disable S3881 // "IDisposable" should be implemented correctly
    public class BindingProxy : Freezable
#pragma warning restore S3881 // "IDisposable" should be implemented correctly
    {
        /// <summary>
        /// Freezable requires this override, which returns a new instance of the same type for
        /// cloning and freezing.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new BindingProxy();
        }

        public object Data
        {
            get => GetValue(DataProperty);
            set => SetValue(DataProperty, value);
        }

        /// <summary>
        /// Registered as type object with a default of null, so any value can be bound or stored.
        /// </summary>
        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), new UIPropertyMetadata(null));
    }
}
