/*
 * Describes one member for display and editing: name, description, category, type, and WPF data
 * templates for its name and its editor.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace Jalvador.SharedLibrary
{
    public interface IMemberItemDescriptor : INotifyPropertyChanged, IDisposable
    {
        string DisplayName { get; }
        DataTemplate DisplayNameTemplate { get; }
        string Description { get; }
        string Category { get; }
        Type Type { get; }
        DataTemplate EditorTemplate { get; }
    }
}
