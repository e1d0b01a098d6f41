/*
 * Interfaces shared by IEC models and views: binding entries with path, size and offset; drag and
 * drop on virtual folders; holders of initial values; runtime objects with an online ID and
 * forcing; library items tied to a LibraryManager; binding synchronization; and a factory that
 * builds process variables from path tokens.
 */
using System.ComponentModel;
using Jalvador.SharedLibrary.Global;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    public interface IBindingEntry
    {
        string FullPath { get; set; }
        int Size { get; }
        int Offset { get; }
        BindingClass Target { get; }
    }

    public interface IFolderDropDownManager
    {
        /// <summary>
        /// DoDragOver runs while the drag hovers over the target folder, and DoDrop runs when the
        /// drag is released on it.
        /// </summary>
        void DoDragOver(System.Windows.DragEventArgs e, VirtualFolder target);
        void DoDrop(System.Windows.DragEventArgs e, VirtualFolder target);
    }
    public interface IInitialValueHolder : INotifyPropertyChanged, Jalvador.SharedLibrary.IHasTypeDefinition
    {
        bool CanHaveInitialValue { get; }
        string InitialValue { get; set; }
        bool IsInitialValueEditable { get; }
        IECContainer Container { get; }
        string VariableType { get; }
        string VariablePath { get; }
        IECObjectVariable Instance { get; }       
    }

    /// <summary>
    /// Combines process variable access, runtime value updates, disposal and reference counting in
    /// one runtime object contract.
    /// </summary>
    public interface IK5RuntimeObject : Jalvador.SharedLibrary.IProcessVariable, Jalvador.SharedLibrary.IRuntimeObject, Jalvador.SharedLibrary.IUpdatableRuntimeValue, System.IDisposable, Jalvador.BaseLib.IRefCountedObject
    {
        uint OnlineID { get; set; }
        bool IsArray { get; }
        bool CanForceRuntimeValue(string value, IECContainer project);
        void ForceRuntimeValue(string value, IECContainer project);
        void NotifyRuntimeValueChanged();
        string GetVariablePath(string instanceName);
    }

    public interface ILibraryItem
    {
        /// <summary>
        /// Register, Unregister and Update all act against the manager that is passed in, not a
        /// stored one.
        /// </summary>
        void Register(LibraryManager manager);
        void Unregister(LibraryManager manager);
        void Update(LibraryManager manager);
    }

    public interface IObjectBindings
    {
        void Synchronize(bool reload);
    }

    public interface IProcessVariableFactory
    {
        Jalvador.SharedLibrary.IProcessVariable CreateVariableFor(System.Collections.Generic.IEnumerable<ProcessVariablePathElement> tokens);
    }
}
