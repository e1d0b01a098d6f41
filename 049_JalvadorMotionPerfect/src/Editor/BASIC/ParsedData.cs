/*
 * Keeps one ParsedLine per document line together with two registers of variable and VR names that
 * follow every edit. Initialize creates empty lines, and UpdateLine swaps a line's old names out
 * of the registers for its freshly parsed ones. RemoveLine unregisters a line's names before
 * dropping it. After Disable, every mutator except Clear returns without effect.
 */
using System.Collections.Generic;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.TextEditing;

namespace Jalvador.MotionPerfect.Editor.BASIC
{
    internal class ParsedData : IParsedData
    {
        private readonly VariableRegister _variableHits = new VariableRegister();
        public VariableRegister VariableHits => _variableHits;
        private readonly VariableRegister _VRHits = new VariableRegister();
        public VariableRegister VRHits => _VRHits;
        private List<ParsedLine> _parsedLines = new List<ParsedLine>();
        private bool _isDisabled = false;
        public bool IsDisabled => _isDisabled;

        internal void Disable()
        {
            Clear();
            _isDisabled = true;
        }

        internal void UpdateLine(string lineText, int lineNumber)
        {
            if (_isDisabled)
                return;

            // lineNumber is a zero-based index into _parsedLines, and an out-of-range value throws
            // from the List indexer.
            var pl = _parsedLines[lineNumber];
            // Unregistering must come before Update, because Update clears the line's lists and
            // the old names would otherwise stay in the registers.
            VariableHits.UregisterVariables(pl.Variables);
            VRHits.UregisterVariables(pl.VR);
            pl.Update(lineText);
            VariableHits.RegisterVariables(pl.Variables);
            VRHits.RegisterVariables(pl.VR);
        }

        internal void Initialize(int capacity, int count)
        {
            if (_isDisabled)
                return;

            VariableHits.Clear();
            VRHits.Clear();
            _parsedLines.Clear();
            // Capacity only grows; for example, with capacity 10 and existing capacity 16, the
            // list keeps 16.
            if (_parsedLines.Capacity < capacity)
                _parsedLines.Capacity = capacity;
            for (int i = 0; i < count; i++)
                _parsedLines.Add(new ParsedLine());
        }

        internal void InsertLine(int lineNumber)
        {
            if (_isDisabled)
                return;

            // The new line starts empty, so nothing is registered until UpdateLine parses it.
            _parsedLines.Insert(lineNumber, new ParsedLine());
        }

        internal void RemoveLine(int lineNumber)
        {
            if (_isDisabled)
                return;

            var pl = _parsedLines[lineNumber];
            VariableHits.UregisterVariables(pl.Variables);
            VRHits.UregisterVariables(pl.VR);
            _parsedLines.RemoveAt(lineNumber);
        }

        /// <summary>
        /// The number of lines is kept and only their contents are emptied, so existing line
        /// indexes stay valid.
        /// </summary>
        internal void Clear()
        {
            VariableHits.Clear();
            VRHits.Clear();
            foreach (var pl in _parsedLines)
                pl.Clear();
        }
    }
}
