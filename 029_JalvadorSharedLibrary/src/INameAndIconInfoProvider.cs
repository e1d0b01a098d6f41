/*
 * A display name and icon resource key with change notification, released through Dispose.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace Jalvador.SharedLibrary
{
    public interface INameAndIconInfoProvider : INotifyPropertyChanged, IDisposable
    {
        string DisplayName { get; }
        ResourceKey Icon { get; }
    }
}
