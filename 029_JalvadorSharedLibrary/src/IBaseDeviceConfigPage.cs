/*
 * Contract for one page of a device's configuration; pages form a tree through Parent. A page
 * builds its view for a given host and exposes optional data interfaces.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Jalvador.SharedLibrary.Modules.Views;

namespace Jalvador.SharedLibrary
{
    public interface IBaseDeviceConfigPage : IHelp, INameAndIconInfoProvider, INotifyPropertyChanged, IDisposable
    {
        IBaseDevice Device { get; }
        bool IsAdvanced { get; }
        UIElement CreateView(IDevicePageHostControl host);
        IBaseDeviceConfigPage Parent { get; }       // null if this is the device top node
        /// <summary>
        /// The class constraint limits T to reference types, and the bool result goes with the out
        /// value.
        /// </summary>
        bool QueryDataInterface<T>(out T desiredInterface) where T : class;
    }
}
