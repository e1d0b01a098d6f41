/*
 * Hosts an editor for a program's local variables that shows either a grid or a text editor inside
 * `__editorContainer`. A change of DataContext or of `IsTextEditor` runs `UpdateContent`, which
 * disposes the current adaptor and builds a new editor for the project group whose name matches
 * the program's display name. Each editor is wrapped in an adaptor, and every edit command's
 * can-execute and execute handlers go through that adaptor. When there is no adaptor, because the
 * DataContext is not a program or no group matches, every command is disabled and nothing is
 * saved.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Jalvador.PlugIns.IECProjectProvider.IEC61331;
using Jalvador.PlugIns.IECProjectProvider.Properties;
using Jalvador.PlugIns.IECProjectProvider.Controls;

namespace Jalvador.PlugIns.IECProjectProvider.Windows
{
	public partial class LocalVariablesEditor : UserControl, INotifyPropertyChanged, IDisposable
    {
        #region Declarations

        /// <summary>
        /// Starts false, so the first content built is the grid editor.
        /// </summary>
        private bool _isTextEditor = false;
        private VariablesEditorContent _gridEditor = null;
        private IK5Control _textEditor = null;
        /// <summary>
        /// The one object the commands, saving and modification state go through; null whenever no
        /// editable content is shown.
        /// </summary>
        private ILocalVariablesEditorAdaptor _adaptor = null;

        #endregion

        #region Commands

		public static RoutedUICommand Cmd_ToggleTextMode = new RoutedUICommand("Toggle", "Cmd_ToggleTextMode", typeof(LocalVariablesEditor));
		/// <summary>
		/// The label comes from the localized resources, unlike the toggle command's fixed "Toggle"
		/// text.
		/// </summary>
		public static RoutedUICommand Cmd_Insert = new RoutedUICommand(Properties.Localizable.TLInsertNewVar, "Cmd_Insert", typeof(LocalVariablesEditor));

		#endregion

		#region Construction and Destruction

		public LocalVariablesEditor()
		{
			// Subscribed before `InitializeComponent`, so a DataContext set while the XAML loads
			// still builds content.
			this.DataContextChanged += new DependencyPropertyChangedEventHandler(OnDataContextChanged);
			InitializeComponent();
			// A WPF context menu sits outside the visual tree and does not inherit DataContext, so
			// it is pointed at this control for its bindings to resolve here.
			__editorContainer.ContextMenu.DataContext = this;
		}

        #endregion

        #region Event Handlers

        private void OnDataContextChanged(Object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateContent();
        }

        #endregion

        #region Public Accessors

        public bool IsTextEditor
        {
            get { return _isTextEditor; }
            // Setting the same value does nothing; a real change notifies bindings and rebuilds
            // the editor in the new mode.
            set
            {
                if (_isTextEditor != value)
                {
                    _isTextEditor = value;
                    NotifyPropertyChanged("IsTextEditor");
                    UpdateContent();
                }
            }
        }

        public bool IsContentModified
        {
            // Reports false when no editor is loaded rather than failing.
            get { return _adaptor != null ? _adaptor.IsModified : false; }
        }

        #endregion

        #region Public Methods

        public void SaveContents()
        {
            if (_adaptor != null)
            {
                _adaptor.SaveContents();
            }
        }

        #endregion

        #region Private Methods

        private void UpdateContent()
        {
			// Releases the previous adaptor first, so an old editor never keeps receiving commands
			// after the content is replaced.
			Dispose();

			ProjectItemProgram program = this.DataContext as ProjectItemProgram;
			if (program != null)
			{
				// The group is looked up by the program's display name; if none matches, the
				// container is emptied and the adaptor stays null from the `Dispose` above.
				ProjectItemGroup group = program.IECProject.FindGroup(program.DisplayName); 
				if (group != null)
				{
					if (IsTextEditor) // TEXT MODE
					{
						_textEditor = ControlFactory.CreateVariables(group);
						UIElement _control = _textEditor.CreateControl(__editorContainer);
						_adaptor = new LocalVariablesEditorAdaptorForText(_textEditor);
						__editorContainer.Content = _control;
						// Contents are loaded only after the control has been created against the
						// container and placed in it.
						_textEditor.LoadContents();
					}
					else // GRID MODE
					{
						VariablesEditorContent ve = new VariablesEditorContent();
						// The grid is filled before it is wrapped and shown.
						ve.ShowVariablesFor(group);
						_adaptor = new LocalVariablesEditorAdaptorForGrid(ve);
						_gridEditor = ve;
						__editorContainer.Content = ve;
					}
				}
                else
                {
                    __editorContainer.Content = null;
                }
			}
            else
            {
                __editorContainer.Content = null;
            }
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is read from the event field and checked for null, so raising with no
        /// subscribers is skipped.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region Command Event Handlers

        private void Cmd_ToggleTextMode_Execute(object sender, ExecutedRoutedEventArgs e)
        {
			if (_adaptor != null)
			{
				// The mode flips only when the adaptor agrees to leave the current mode; flipping
				// `IsTextEditor` then rebuilds the content in the other editor through its setter.
				if (_adaptor.ToggleMode())
				{
					IsTextEditor = !IsTextEditor;
				}
			}
        }

        private void Cmd_Cut_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // This and the other can-execute handlers fall back to false with no adaptor, so menu
            // items and shortcuts are greyed out rather than acting on nothing.
            e.CanExecute = _adaptor != null ? _adaptor.CanCut : false;
        }

        private void Cmd_Cut_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (_adaptor != null)
            {
                _adaptor.Cut();
            }
        }

        private void Cmd_Copy_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _adaptor != null ? _adaptor.CanCopy : false;
        }

        private void Cmd_Copy_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (_adaptor != null)
            {
                _adaptor.Copy();
            }
        }

        private void Cmd_Paste_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _adaptor != null ? _adaptor.CanPaste : false;
        }

        private void Cmd_Paste_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (_adaptor != null)
            {
                _adaptor.Paste();
            }
        }

        private void Cmd_Undo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _adaptor != null ? _adaptor.CanUndo : false;
        }

        private void Cmd_Undo_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (_adaptor != null)
            {
                _adaptor.Undo();
            }
        }

        private void Cmd_Redo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _adaptor != null ? _adaptor.CanRedo : false;
        }

        private void Cmd_Redo_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (_adaptor != null)
            {
                _adaptor.Redo();
            }
        }

        private void Cmd_Delete_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _adaptor != null ? _adaptor.CanDelete : false;
        }

        private void Cmd_Delete_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (_adaptor != null)
            {
                _adaptor.Delete();
            }
        }


        private void Cmd_Insert_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _adaptor != null ? _adaptor.CanInsert : false;
        }

        private void Cmd_Insert_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (_adaptor != null)
            {
                _adaptor.Insert();
            }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Only the adaptor is released and cleared; a second call finds it null and does
            // nothing.
            if (_adaptor != null)
            {
                _adaptor.Dispose();
                _adaptor = null;
            }
        }

        #endregion
    }
}
