/*
 * Describes editor commands as WPF ICommand objects that also carry display data for context menus
 * and toolbars, along with shortcuts and nested sub-commands. A provider builds the set of
 * commands for a given item view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Jalvador.PlugIns.IEC61131_3.Views;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    public interface IControlCommand : ICommand, INotifyPropertyChanged, IDisposable
    {
        bool IsEnabled { get; }
        bool IsCheckable { get; }
        bool IsChecked { get; set; }
        string Text { get; }
        string Description { get; }
        ResourceKey ImageKey { get; }
        IEnumerable<InputGesture> Shortcuts { get; }
        bool AppearsInContextMenu { get; }
        bool AppearsInToolBar { get; }
        string ContextMenuPath { get; }
        IEnumerable<IControlCommand> SubCommands { get; }
        /// <summary>
        /// Works alongside ICommand.Execute(object) and also receives the input event that
        /// triggered the command.
        /// </summary>
        void Execute(object parameter, InputEventArgs inputEventArgs);
    }
    public interface IControlCommandProvider
    {
        IEnumerable<IControlCommand> BuildCommands(IItemView control);
    }
}
