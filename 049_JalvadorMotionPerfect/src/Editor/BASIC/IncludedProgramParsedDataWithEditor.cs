using System;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.TextEditing;

namespace Jalvador.MotionPerfect.Editor.BASIC
{
    /// <summary>
    /// Implements the the object used to assign the IEditorService in IUsedInIncludedProgram
    /// </summary>
    class IncludedProgramParsedDataWithEditor : IParsedData, IDisposable
    {
        ProgramEditorContext_BAS_base _context;

        /// <summary>
        /// Constructor
        /// </summary>
        public IncludedProgramParsedDataWithEditor(ProgramEditorControl document, EventHandler closedHandler)
        {
            _document = document;
            // _context is null when the editor's context is not a ProgramEditorContext_BAS_base.
            _context = document.__Editor.Context as ProgramEditorContext_BAS_base;
            _closedHandler = closedHandler;

            _container = document.Container;
            // Removing before adding keeps the handler attached once, even if it was already
            // subscribed.
            _container.Closed -= closedHandler;
            _container.Closed += closedHandler;
        }

        /// <summary>
        /// ParsedData VariableHits, used for Logging purposes
        /// </summary>
        public VariableRegister VariableHits { get { return _context.ParsedData.VariableHits; } }
        /// <summary>
        /// ParsedData VRHits used for Logging purposes
        /// </summary>
        public VariableRegister VRHits { get { return _context.ParsedData.VRHits; } }
        public IDocumentControl Document { get { return _document; } }

        ProgramEditorControl _document;
        IDocumentContainer _container;
        EventHandler _closedHandler;
        /// <summary>
        /// Disposes the object clearing data
        /// </summary>
        public void Dispose()
        {
            // Runs only once. Afterwards Document returns null, and VariableHits and VRHits throw
            // because _context is null.
            if (_document != null)
            {
                _container.Closed -= _closedHandler;
                _document = null;
                _container = null;
                _closedHandler = null;
                _context = null;
            }
        }
    }
}
