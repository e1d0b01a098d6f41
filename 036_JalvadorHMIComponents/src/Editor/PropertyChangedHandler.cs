namespace Jalvador.HMIComponents.Editor
{
    using System.ComponentModel;

    /// <summary>
    /// Represents the method that will handle a PropertyChanged event.
    /// </summary>
    /// <param name="sender">The element that holds the property.</param>
    /// <param name="propertyInfo">The information about the property.</param>
    /// <param name="oldValue">The old value of the property.</param>
    /// <param name="newValue">The new value of the property.</param>
    public delegate void PropertyChangedHandler(object sender, PropertyDescriptor propertyInfo, object oldValue, object newValue);
}
