using System.Collections.ObjectModel;
using System.ComponentModel;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
  /// <summary>
  /// One address space of watch variables. It reads and writes values through a communications
  /// context and keeps entries alive by reference counting.
  /// </summary>
  public interface IWatchVariableContext : INotifyPropertyChanged
  {
    bool IsReadOnly { get; }
    string Description { get; }
    string Identifier { get; }
    /// <summary>
    /// Set when values must be fetched again on the next update cycle.
    /// </summary>
    bool NeedsUpdate { get; set; }
    bool IsMatch(string contextString);
    /// <summary>
    /// When it returns false, reason holds text explaining why no update is possible.
    /// </summary>
    bool CanBeUpdated(out string reason);
    /// <summary>
    /// Must succeed before GetValues or SetValue are used with the same context.
    /// </summary>
    bool Initialise(ICommunicationsContext context);
    void Reset(ICommunicationsContext context);
    /// <summary>
    /// When allValues is false, only the entries that need refreshing are fetched.
    /// </summary>
    void GetValues(bool allValues, ICommunicationsContext context);
    void ParseChildren(string baseName, WatchVariableEntry parent, ObservableCollection<WatchVariableEntry> children);
    /// <summary>
    /// The return value reports whether the new value was accepted. newValue is passed as text and
    /// parsed by the context.
    /// </summary>
    bool SetValue(WatchVariableEntry variableEntry, string newValue, ICommunicationsContext context);
    string GenerateComposedVariableName(string baseName);
    /// <summary>
    /// This is a convenience routine to increment ref count of the variable entry
    /// </summary>
    /// <param name="variableEntry"></param>
    void Allocate(WatchVariableEntry variableEntry);
    /// <summary>
    /// This is a convenience routine to decrement ref count of the variable entry.
    /// When the refcount goes to zero the entry is destroyed
    /// </summary>
    /// <param name="variableEntry"></param>
    void Release(WatchVariableEntry variableEntry);
    void SyncUpdate();
    void UpdateVariableType(WatchVariableEntry variable, ICommunicationsContext oc);
    void UpdateVariableIsReadOnly(WatchVariableEntry variable, ICommunicationsContext oc);
    string UpdateVariableValue(WatchVariableEntry variable);
    /// <summary>
    /// Returns the variable part of the expression, and baseName receives its base name.
    /// </summary>
    string GetVariableFromExpression(string expression, out string baseName);
  }
}
