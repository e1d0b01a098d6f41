/*
 * Describes a variable that can be bound to controller memory. It exposes the variable's identity,
 * type shape, owning manager and controller, and current binding. It also offers operations to
 * apply a profile to a binding, clear the binding, check it, and test for free space. Through
 * INotifyPropertyChanged, implementers also raise property change notifications.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Global.Binding;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.SharedLibrary.Global
{
  public interface IBindingTarget : IHasTypeDefinition, INotifyPropertyChanged
  {
    GlobalDataManager Manager { get; }
    string ProfileName { get; }
    string EmbeddedProfile { get; }
    string DisplayName { get; }
    string VariablePath { get; }
    string GroupName { get; }
    string VariableType { get; }
    string Dimensions { get; set; }
    string StringLength { get; set; }
    bool IsArray { get; }
    bool IsAutoBinding { get; }
    IController Controller { get; }
    VariableBinding Binding { get; }
    bool CanHaveBinding { get; }
    bool HasBinding { get; }
    bool IsGlobal { get; }
    bool IsReadOnly { get; }
    string Comment { get; }
    bool IsRetain { get; set; }
    apiaccess_t APIAccess { get; set; }
    int Size { get; }
    /// <summary>
    /// When sharedMemory is omitted it is false.
    /// </summary>
    VariableBinding ApplyProfile(VariableBinding binding, string profileName, string profile, bool sharedMemory = false);
    VariableBinding ClearBinding(bool dispose);
    void RaiseBindingChanged();
    /// <summary>
    /// Returns a sequence of string and flag pairs, one per finding. The BindingIndexes kinds
    /// listed in excludeCollection are passed so the check can leave them out.
    /// </summary>
    IEnumerable<Tuple<string, bool>> CheckBinding(VariableBinding binding, IController controller, IEnumerable<BindingIndexes> excludeCollection);
    ISupportedBy BindingIsSupported { get; }
    /// <summary>
    /// Returns a flag paired with a message, and takes both the new and the old size.
    /// </summary>
    Tuple<bool, string> HasFreeBindingSpace(int newSize, int oldSize, string errorMessage, bool showMessage);
  }
}
