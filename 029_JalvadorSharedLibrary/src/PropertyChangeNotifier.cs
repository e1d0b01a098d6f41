using System;
using System.Windows;
using System.Windows.Data;
using System.ComponentModel;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Used to observe a property and notifies of any changes to the <see cref="ValueProperty"/>
    /// </summary>
    public sealed class PropertyChangeNotifier : DependencyObject, IDisposable
    {
        /// <summary>
        /// This reference alone does not keep the source alive. However, the binding set in the
        /// constructor holds its own Source until Dispose clears it.
        /// </summary>
        private WeakReference _propertySource;

        /// <summary>
        ///	Identifies the Value dependency property
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value",
                typeof(object),
                typeof(PropertyChangeNotifier),
                new FrameworkPropertyMetadata(null,new PropertyChangedCallback(OnPropertyChanged)));

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="propertySource">The <see cref="DependencyObject"/> containing the property to observe</param>
        /// <param name="path">The property path to observe</param>
        public PropertyChangeNotifier(DependencyObject propertySource, string path) 
            : this(propertySource, new PropertyPath(path))
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="propertySource">The <see cref="DependencyObject"/> containing the property to observe</param>
        /// <param name="property">The <see cref="DependencyProperty"/> to observe</param>
        public PropertyChangeNotifier(DependencyObject propertySource, DependencyProperty property) 
            : this(propertySource, new PropertyPath(property))
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="propertySource">The <see cref="DependencyObject"/> containing the property to observe</param>
        /// <param name="property">The <see cref="PropertyPath"/> to observe</param>
        public PropertyChangeNotifier(DependencyObject propertySource, PropertyPath property)
        {
            if (propertySource == null)
                throw new ArgumentNullException("propertySource");
            if (property == null)
                throw new ArgumentNullException("property");

            _propertySource = new WeakReference(propertySource);

            Binding binding = new Binding();
            binding.Path = property;
            // With OneWay, setting Value never writes back to the observed property.
            binding.Mode = BindingMode.OneWay;
            binding.Source = propertySource;
            // The binding sets Value right away, so ValueChanged can fire here before any handler
            // is attached.
            BindingOperations.SetBinding(this, ValueProperty, binding);
        }

        /// <summary>
        /// Gets the <see cref="DependencyObject"/> containing the property being observed by this <see cref="PropertyChangeNotifier"/>
        /// </summary>
        public DependencyObject PropertySource
        {
            get
            {
                try
                {
                    // Returns null once the source has been collected, when it is not a
                    // DependencyObject, or when reading the reference throws.
                    return _propertySource.IsAlive ? _propertySource.Target as DependencyObject : null;
                }
                catch
                {
                    return null;
                }
            }
        }

        // Event raised when the value of the target property changes.
        /// <summary>
        /// Occurs when the value of the target property changes
        /// </summary>
        public event EventHandler ValueChanged;

        // Called when the value of the target property changes.
        private static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Called for every change of Value, whether it comes from the binding or from a direct
            // set. The property system skips the call when the new value equals the old one.
            PropertyChangeNotifier notifier = (PropertyChangeNotifier)d;

            // Raise the ValueChanged event.
            if (notifier.ValueChanged != null)
            {
                notifier.ValueChanged(notifier, EventArgs.Empty);
            }
        }

        #region IDisposable methods and implementation

        /// <summary>
        /// Value of the observed property
        /// </summary>
        [Category("Behavior")]
        [Bindable(true)]
        [Description("Returns/sets the value of the property")]
        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Disconnects the binding being used to observe changes in the property being observed.
        /// </summary>
        public void Dispose()
        {
            // After this, changes to the source no longer reach Value or ValueChanged.
            BindingOperations.ClearBinding(this, ValueProperty);
        }

        #endregion
    }
}
