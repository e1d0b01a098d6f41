/*
 * Describes the window that hosts a single document control. It opens, activates and closes that
 * control, and holds its title, data context and lock state. It raises events when it closes, when
 * its content is swapped and when it becomes active or selected. Its content can also be held as
 * hibernated content.
 */
using System;

using System.ComponentModel;
using System.Windows;
using System.Windows.Data;

using System.Xml.Serialization;

using Jalvador.SharedLibrary;
using Jalvador.CommunicationsLibrary;

using System.Windows.Controls;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Provides interface for user to interact with editors.
    /// </summary>
    public interface IDocumentContainer : IHelp
    {
        /// <summary>
        /// Gets container that can contain this wasp item.
        /// </summary>
        IMainWindow MainWindow { get; }

        bool CanClose { get; set; }

        /// <summary>
        /// The CancelEventArgs lets a handler ask for the close to be stopped.
        /// </summary>
        event EventHandler<CancelEventArgs> Closing;
        event EventHandler Closed;
        void Install();
        void Close();
        void Activate();

        object DataContext { get; set; }
        IDocumentControl Content { get; set; }
        event EventHandler ContentChanged;

        IHibernatedContent HibernatedContent { get; }

        string Title { get; set; }
        void SetTitleBinding(BindingBase binding);

        event EventHandler IsActiveContentChanged;
        event EventHandler IsSelectedChanged;

        bool IsActiveContent { get; }
        bool IsSelected { get; }
        bool IsLocked { get; set; }
    }
}
