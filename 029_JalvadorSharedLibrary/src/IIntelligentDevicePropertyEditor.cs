/*
 * Describes one edit command for a device property: label, description, icon key, an action run
 * with the main window and a UI element, and a check that returns a string.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace Jalvador.SharedLibrary
{
    public interface IIntelligentDevicePropertyEditor : INotifyPropertyChanged, IDisposable
    {
        string DisplayName { get; }
        string Description { get; }
        ResourceKey IconKey { get; }
        Action<IMainWindow, FrameworkElement> EditAction { get; }
        Func<string> CanEditAction { get; }
    }
}
