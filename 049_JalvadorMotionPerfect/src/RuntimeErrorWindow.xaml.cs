/*
 * Keeps a list of runtime errors, each tied to a program name and a process number, and shows them
 * in a tool window owned by the main window. AddError replaces earlier entries for the same
 * process before adding. It can show the window when the failing program's editor is not the
 * active document. RemoveError drops matching entries and hides the window once the list is empty.
 * Closing only hides the window, so the same instance and its list are reused. Going to an entry
 * opens or finds the program editor and marks the error there.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.TextEditing;
using ICSharpCode.AvalonEdit;

namespace Jalvador.MotionPerfect
{
	public partial class RuntimeErrorWindow : Jalvador.Themes.TWindow, IHelp
	{
        public string HelpKeyword
        {
            get
            {
                return "MotionPerfect";
            }
        }

        /// <summary>
        /// A ProgramError that also carries the program name and process number. RemoveError
        /// matches entries on these, and the editor lookup finds the program by its name.
        /// </summary>
        private class ErrorDescr : ProgramError
        {
            public ErrorDescr( string program, int process, int line, int errorNumber, string error ) : base( line, error, errorNumber )
            {
                ProgramName = program;
                Process = process;
            }

            public string ProgramName { get; set; }
            public int Process { get; set; }
        }

        /// <summary>
        /// Set as the list's ItemsSource in the constructor, so adding or removing entries updates
        /// the view without further calls.
        /// </summary>
        ObservableCollection<ErrorDescr> _errors = new ObservableCollection<ErrorDescr>();
        MainWindow _mainWindow;

        public RuntimeErrorWindow(MainWindow mainWindow)
        {
            _mainWindow = mainWindow;

            Loaded += (s, a) =>
            {
                HideMinimizeAndMaximizeButtons();
            };

            Closing += (s, a) =>
            {
                // Cancelling the close keeps the window and its error list alive;
                // ShowIfNotCurrentEditor can show the same instance again later.
                a.Cancel = true;
                Hide();
            };

            Owner = mainWindow;
            InitializeComponent();
            __ErrorList.ItemsSource = _errors;
            // Any state below ConnDirect hides the window. The collected errors are not
            // cleared. IsLoaded keeps Hide from running before the window was ever shown.
            _mainWindow.Controller.ConnectionStateChanged += delegate (object c, ConnectionStateChangeArgs e)
            {
                if (IsLoaded && e.NewState < ConnectionState.Connected)
                {
                    Hide();
                }
            };
        }

        public void AddError(string program, int process, int line, int errorNumber, string error, bool showWindowIfNotCurrentEditor)
        {
            // Clearing first means a new error for a non-negative process replaces any earlier
            // entry with that process number, whatever program it came from.
            RemoveError( program, process );

            ErrorDescr err = new ErrorDescr( program, process, line, errorNumber, error );
            _errors.Add(err);
            if (showWindowIfNotCurrentEditor)
            {
                ShowIfNotCurrentEditor(err);
            }
        }

        public void RemoveError(string program, int process)
        {
            int i = 0;
            while (i < _errors.Count)
            {
                ErrorDescr err = _errors[i];
                // A non-negative process removes every entry with that process number, even
                // entries from other programs. The `continue` skips `++i` because RemoveAt moves
                // the next entry into slot i. Example: entries (A,1),(B,2),(A,3) with
                // RemoveError("A",1) leave (B,2),(A,3).
                if (process >= 0 && process == err.Process)
                {
                    _errors.RemoveAt(i);
                    continue;
                }
                // Program names are compared case-insensitively. A negative process removes every
                // entry of that program: RemoveError("a",-1) on (A,1),(B,2),(A,3) leaves only
                // (B,2).
                if  (string.Compare( err.ProgramName, program, true )==0)
                {
                    if (process < 0 || process == err.Process)
                    {
                        _errors.RemoveAt(i);
                        continue;
                    }
                }
                ++i;
            }
            if (_errors.Count == 0)
            {
                // IsLoaded keeps Hide from running on a window that has never been shown.
                if (IsLoaded)
                {
                    Hide();
                }
            }
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        private void ButtonGoTo_Click(object sender, RoutedEventArgs e)
        {
            ErrorDescr r = __ErrorList.SelectedItem as ErrorDescr;
            if (r != null)
            {
                OpenEditorForItem( r );
            }
        }

        private void OnItemDoubleClick(object sender, RoutedEventArgs e)
        {
            FrameworkElement fe = sender as FrameworkElement;
            if (fe != null)
            {
                ErrorDescr r = fe.DataContext as ErrorDescr;
                if (r != null)
                {
                    OpenEditorForItem( r );
                }
            }
        }

        void OpenEditorForItem( ErrorDescr item )
        {
            // Exceptions from the lookup are handled by the main window's RunTryCatchBlock, which
            // gets the StrError caption and an IsCancel-based predicate.
            _mainWindow.RunTryCatchBlock(delegate
            {
                Controller c = _mainWindow.Controller;
                // Programs that the controller has no remote state for are not opened.
                if (c.FindRemoteStateByName(item.ProgramName) != null)
                {
                    Program p = c.FindItemByName<Program>(item.ProgramName);
                    if (p != null)
                    {
                        ProgramEditorControl ed = _mainWindow.OpenProgramEditor(p, null, null) as ProgramEditorControl;
                        // If OpenProgramEditor does not return a ProgramEditorControl, the editor
                        // is taken from the document container already open for the program.
                        if (ed == null)
                        {
                            IDocumentContainer cont = _mainWindow.HasOpenedDocumentFor(p);
                            if (cont != null)
                            {
                                ed = cont.Content as ProgramEditorControl;
                            }
                        }
                        if (ed != null)
                        {
                            // SetRuntimeError is queued at Background priority on the editor's
                            // dispatcher, so it runs after that dispatcher's pending work of
                            // higher priority.
                            ed.Dispatcher.BeginInvoke(new Action(delegate
                                {
                                    ed.__Editor.SetRuntimeError( item );
                                }
                                ), System.Windows.Threading.DispatcherPriority.Background);
                        }
                    }
                }
            }, Localizable.StrError, ex => ex.IsCancel());
        }

        public Brush ItemBackgroundBrush
        {
            get
            {
                // Uses the same brush as the runtime-error line decoration in the text editor.
                return LineBackgroundDecorator.BrushLineRuntimeError.BackgroundBrush();
            }
        }

        void ShowIfNotCurrentEditor(ErrorDescr err)
        {
            Controller c = _mainWindow.Controller;
            if (c.FindRemoteStateByName(err.ProgramName) != null)
            {
                Program prog = c.FindItemByName<Program>( err.ProgramName );
                IDocumentContainer cont = _mainWindow.HasOpenedDocumentFor( prog );
                // The window is shown only when the program's document is not open or is not the
                // active content.
                if (cont == null || !cont.IsActiveContent )
                {
                    _mainWindow.ShowChildWindow(this);
                }
            }
        }
    }
}
