/*
 * Defines a UI command that extends ICommand with change notification, disposal, display text, an
 * image, a shortcut gesture, an optional check state and context menu placement.
 */
using System;
using System.Windows.Input;
using System.ComponentModel;


namespace Jalvador.PlugIns.IECProjectProvider.Controls
{
    public interface IControlCommand : ICommand, System.ComponentModel.INotifyPropertyChanged, IDisposable
    {
        bool IsEnabled { get; }
        bool IsCheckable { get; }
        bool IsChecked { get; set; }
        string Text { get; }
        Uri ImageUri { get; }
        KeyGesture Shortcut { get; }
        bool AppearsInContextMenu { get; }
        string ContextMenuPath { get; }
    }
}
