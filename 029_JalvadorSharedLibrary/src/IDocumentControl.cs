using System.Collections.Generic;

using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using Jalvador.SharedLibrary;

using Jalvador.CommunicationsLibrary;
using ICSharpCode.AvalonEdit.Folding;
using System.Collections;
using System.Xml.Serialization;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// View document control for displaying various controller objects; programs, watch expressions, etc
    /// </summary>
    public interface IDocumentControl : IHelp
    {
        /// <summary>
        /// Container (could be docking\floating window) for this document.
        /// </summary>
        IDocumentContainer Container { get; }

        /// <summary>
        /// Element that receives focus when the document is activated.
        /// </summary>
        IInputElement DefaultFocusedElement { get; }

        /// <summary>
        /// A set of tool bars associated with the document control.
        /// </summary>
        IToolBarContainer ToolBars { get; }
        /// <summary>
        /// Settings split into a project part and a per-user part, serialized separately.
        /// </summary>
        IDocumentControlSettings Settings { get; }
        /// <summary>
        /// Path of objects leading to the displayed data.
        /// </summary>
        IEnumerable DataPath { get; }
    }

    /// <summary>
    /// ProjectSettings are saved with the project and UserSettings with the user profile.
    /// </summary>
    public interface IDocumentControlSettings
    {
        IXmlSerializable ProjectSettings { get; }
        IXmlSerializable UserSettings { get; }
    }

    /// <summary>
    /// Editor for one project item. SaveDocument returns false on failure and shows a message only
    /// when messageOnError is set.
    /// </summary>
    public interface IDocumentEditor
    {
        bool SaveDocument(bool messageOnError);

        bool IsModified { get; }
        bool IsLocked { get; }
        bool IsIncludedByRunningProgram { get; }
        IProjectItem Document { get; }
    }

}
