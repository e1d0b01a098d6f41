using System.Windows;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.SharedLibrary.TextEditing;
using ICSharpCode.AvalonEdit;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// A line of a program where a process is executing (an entry of a call stack). Selecting it
    /// opens the program's editor with that line selected.
    /// </summary>
    public class ProgramExecutionLocation : ILocationPresentation
    {
        private readonly string _programName;
        private readonly int _processNumber;
        private readonly int _lineNumber;

        /// <summary>
        /// lineNumber is 1-based; a null icon key or template leaves the default presentation.
        /// </summary>
        public ProgramExecutionLocation(string programName, int processNumber, int lineNumber, ResourceKey documentIconKey, DataTemplate documentLocationTemplate)
        {
            _programName = programName;
            _processNumber = processNumber;
            _lineNumber = lineNumber;
            DocumentIconKey = documentIconKey;
            DocumentLocationTemplate = documentLocationTemplate;
        }

        public ResourceKey DocumentIconKey { get; private set; }

        public string DocumentName => _programName;

        public object DocumentLocation => string.Format("{0}: {1}", _processNumber, _lineNumber);

        public DataTemplate DocumentLocationTemplate { get; private set; }

        public bool Select()
        {
            IMainWindow mainWindow = MPSingletons.MainWindow;
            var item = mainWindow?.Project?.FindItemByName<IProjectItem>(_programName);
            if (item == null)
                return false;
            var documentControl = mainWindow.OpenDefaultEditor(item, true);
            if (documentControl == null)
                return false;
            AttemptTarget(documentControl);
            return true;
        }

        public void AttemptTarget(IDocumentControl dc)
        {
            if (dc is ITextEditorControl textEditor && textEditor.TextEditor != null && _lineNumber > 0 && _lineNumber <= textEditor.TextEditor.Document.LineCount)
            {
                var line = textEditor.TextEditor.Document.GetLineByNumber(_lineNumber);
                textEditor.TextEditor.Select(line.Offset, line.Length);
                textEditor.TextEditor.EnsurePositionVisible(_lineNumber, 1);
            }
        }
    }
}
