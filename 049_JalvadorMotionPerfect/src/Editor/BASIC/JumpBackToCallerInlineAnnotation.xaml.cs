/*
 * A WPF control placed as an inline annotation in a program editor, showing where the current code
 * was called from and offering a button to go there. Display stores the editor and caller, raises
 * change notifications so bound properties refresh, and adds the control to the editor's
 * annotation layer. The button opens the caller's program through the main window and navigates to
 * the caller line.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.TextEditing;

namespace Jalvador.MotionPerfect.Editor.BASIC
{
    /// <summary>
    /// Interaction logic for JumpBackToCallerInlineAnnotation.xaml
    /// </summary>
    public partial class JumpBackToCallerInlineAnnotation : UserControl, INotifyPropertyChanged
    {
        ProgramEditor _editor;
        CodeLocation _callerLine;

        public JumpBackToCallerInlineAnnotation()
        {
            // Set before InitializeComponent so the XAML bindings resolve against this control's
            // own properties.
            DataContext = this;
            InitializeComponent();
        }

        private void ButtonJumpBackToCaller_Click(object sender, RoutedEventArgs e)
        {
            // The open args carry the running process ID, or -1 with no running process. If the
            // returned editor is not an INavigator<CodeLocation>, nothing more happens.
            var editor = MainWindow.Instance.OpenProgramEditor(_callerLine.Location, new DebuggerEditorOpenArgs(_editor.RunningProcess != null ? _editor.RunningProcess.ProcessID : -1), null) as INavigator<CodeLocation>;
            if(editor != null)
            {
                editor.NavigateTo(_callerLine);
            }
        }


        public int CallerLine
        {
            get
            {
                if (_callerLine == null)
                    return -1;
                return _callerLine.Line;
            }
        }

        public string CallerLocation
        {
            get
            {
                if (_callerLine == null)
                    return string.Empty;

                return _callerLine.Location.DisplayName;
            }
        }

        public bool IsSameLocation
        {
            get
            {
                // True only when the caller is in the program this editor shows.
                return _callerLine != null && _editor != null && _editor.Program == _callerLine.Location;
            }
        }

        public int DisplayAtLine
        {
            get;
            private set;
        }

        #region Display and Hide Methods

        public void Display(ProgramEditor editor, CodeLocation location, CodeLocation callerLine)
        {
            if (editor == null)
                throw new ArgumentNullException("editor");

            _editor = editor;
            _callerLine = callerLine;
            // The display line comes from location, not from the caller, and raises no change
            // notification.
            DisplayAtLine = location.Line;
            NotifyPropertyChanged("CallerLine");
            NotifyPropertyChanged("CallerLocation");
            NotifyPropertyChanged("IsSameLocation");
            _editor.Annotations.AddAnnotation(location.Line, location.Column, this, AnnotationLayer.AnnotationBehaviour.Default);
        }

        public void Hide()
        {
            // Nothing is removed unless Display gave an editor and the control is visible.
            if (_editor != null && Visibility == System.Windows.Visibility.Visible)
                _editor.Annotations.RemoveAnnotation(this);
        }

        #endregion
        #region INotifyPropertyChanged Members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
