/*
 * Declares providers of property and event descriptor delegates, each with its own change event,
 * and a property descriptor whose value can be read, written and, when allowed, reset.
 */
using System;
using System.Windows;       // For ResourceKey

namespace Jalvador.SharedLibrary
{
    public interface IPropertyGridDescriptorsProvider
    {
        PropertyItemDescriptorsProviderDelegate PropertyDescriptorsProvider
        { get; }

        EventItemDescriptorsProviderDelegate EventDescriptorsProvider
        { get; }

        event EventHandler PropertyDescriptorsChanged;
        event EventHandler EventDescriptorsChanged;
    }

    public interface IPropertyItemDescriptor : IMemberItemDescriptor, System.ComponentModel.INotifyPropertyChanged, IDisposable
    {
        bool IsReadOnly
        {
            get;
        }

        System.Object Value
        {
            get;
            set;
        }

        bool CanResetValue
        {
            get;
        }

        /// <summary>
        /// Paired with CanResetValue, which tells whether a reset applies.
        /// </summary>
        void ResetValue();
    }
}
