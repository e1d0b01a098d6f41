/*
 * Contract for a controller module shown in the module tree and diagram. Modules form a hierarchy,
 * with a read-only Parent and a settable Children list. A module reports communication problems
 * overall or for one port and holds an error message. It is initialized with remote and force
 * flags over a communications context and creates its own diagram view model. It keeps a list of
 * wiring interconnections that callers add and remove. Selection, diagnostics and hidden flags are
 * settable, and a tooltip and context menu are exposed for display.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    public interface IModuleControl :
        IDisposable, IBaseModule, INotifyPropertyChanged, IErrorLog, IHelp
    {
        bool HasCommsIssues { get; }
        bool HasCommsIssuesOnPort(int port);
        string ErrorMessage { get; }
        void Initialize(bool remote, bool force, ICommunicationsContext context);
        IToolControl OpenToolWindow(System.Windows.FrameworkElement sender);
        IModuleControl Parent { get; }
        IEnumerable<IModuleControl> Children { get; set; }
        IDiagramModuleViewModel CreateDiagramViewModel(IDiagramViewModel diagramViewModel);
        IEnumerable<DiagramWiringAdorner.InterconnectionInfo> InterconnectionInfos { get; }
        void AddInterconnectionInfo(DiagramWiringAdorner.InterconnectionInfo interconnectionInfo);
        void RemoveInterconnectionInfo(DiagramWiringAdorner.InterconnectionInfo interconnectionInfo);
        bool IsSelected { get; set; }
        bool IsDiagnosticsEnabled { get; set; }
        bool IsHidden { get; set; }
        object ToolTip { get; }
        object ContextMenu { get; }
        /// <summary>
        /// With only source and message, this raises an error of type Error that can be cleared,
        /// with no description.
        /// </summary>
        void RaiseError(string source, string errorMessage, string description = null, LogMessageType messageType = LogMessageType.Error, bool canBeCleared = true);
        void ClearErrors(bool force);
        /// <summary>
        /// remoteReset chooses whether counters are also reset on the remote side, using the given
        /// context.
        /// </summary>
        void ResetErrorCounters(bool remoteReset, ICommunicationsContext oc);
    }
}
