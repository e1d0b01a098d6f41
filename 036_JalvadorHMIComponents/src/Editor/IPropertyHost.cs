namespace Jalvador.HMIComponents.Editor
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using Jalvador.BaseLib;
    using Jalvador.TGDLib;

    /// <summary>
    /// Interface for a property host instance.
    /// </summary>
    [SuppressMessage("StyleCopPlus.StyleCopPlusRules", "SP2002:InterfaceMembersShouldBeCorrectlyDocumented", Justification = "Documented.")]
    public interface IPropertyHost : IMemberHost, IBindingHolder
    {
        /// <summary>
        /// ValueHost, which is set after calling SetFromValueHolder, if called.
        /// </summary>
        IValueHost ValueHost { get; }

        /// <summary>
        /// Type name of the value.
        /// </summary>
        string TypeName { get; }

        /// <summary>
        /// Descriptor.
        /// </summary>
        PropertyDescriptor Descriptor { get; }

        /// <summary>
        /// Jalvador TGT instance.
        /// </summary>
        Property TGTInfo { get; }

        /// <summary>
        /// True if this is a styled property.
        /// </summary>
        bool IsStyled { get; }

        /// <summary>
        /// Initializes this object with values from a value holder, used for both style properties and UIC properties.
        /// </summary>
        /// <param name="valueHolder">Value holder that holds the property value.</param>
        /// <param name="context">Context used for both getting (constructing instances) and also setting paths if
        /// paths are used for setting parameters).</param>
        void SetFromValueHolder(ITGDValueHolder valueHolder, IControlContext context);

        /// <summary>
        /// Creates a value holder from this PropertyHost. Only used by UIC property hosts (binging inspector etc).
        /// </summary>
        /// <returns>A new instance of a value holder, dependent upon the value.</returns>
        ITGDValueHolder CreateValueHolder();

        /// <summary>
        /// Loads the current architectural default value from the TGD file. Not for style properties.
        /// </summary>
        /// <param name="context">The context is needed for the object default values, which are constant, not default constructed.</param>
        void LoadDefaultValue(IControlContext context);

        /// <summary>
        /// See if it makes sense to call <see cref="LoadDefaultValue"/> and set the property back to
        /// a constructor or static default value again. (UIC properties only.)
        /// </summary>
        /// <param name="ignoreValue">Used to give a quick answer. If not null and if this parameter equals
        /// the value of this.Value, then ignore the input text and does a more in-depth check. If null, then a more
        /// in-depth check is made to see if the property's value is/can be set to its architectural default. Giving
        /// this parameter a value is just an optimization attempt.</param>
        /// <returns>True if the current value could be discareded.</returns>
        bool CanLoadDefaultValue(object ignoreValue);

        /// <summary>
        /// Get or set value of value host. Style properties only.
        /// </summary>
        object Value { get; set; }
    }
}
