using System.Collections.Generic;
using System.Diagnostics;

namespace Jalvador.SharedLibrary.TextEditing
{
    /// <summary>
    ///   Saves edits. IsLineChanger when something changes the document lines, data is saved in terms of document line edits.
    ///          
    ///   Note: it is not a goal to minimize number of modifications
    /// </summary>
    public class EditAccumulator
    {
        /// <summary>
        ///   There are subtle difference between each type:
        ///   
        ///      Change add: line at position, _a is meaningless. If immediatly following a Remove line then they are a Change line instead!
        ///      Change remove: line at position, _a is meaningless
        ///
        ///      Add add: line at position, _a is insert position. If immediatly following a Rmove then they are a Change line at _a position instead!
        ///      Add remove: line at position, _a is a removed line below that position
        ///      Add change: line at position, _a is a change at _a position
        ///
        ///      Remove remove: line at position, _a is insert position
        ///      Remove add: line at position, _a is a position of new line. 
        ///                  If Remove follows a Change the Remove becomes a change instead!
        ///      Remove change: line at position, _a is a change at position below an insert position (same as add)
        /// 
        /// </summary>
        public enum EditType : ushort
        {
            /// <summary>
            /// Add and Remove share this bit, which IsLineChanger tests; Change and DocumentReplace
            /// do not.
            /// </summary>
            _category_LineChanger = 0x0100,
            None = 0x0000, // invalid
            Change = 0x0001,
            Add = _category_LineChanger | 0x0001, // add a line
            Remove = _category_LineChanger | 0x0002, // remove a line
            DocumentReplace = 0x0003, // sent when editor setting auto-indent is turned off, and new lines are inserted
        }
        public static bool IsLineChanger(EditType x)
        {
            return (x & EditType._category_LineChanger) != 0;
        }

        [DebuggerDisplay("{_type} {_lineEditor} _a:{_a}")]
        public class EditEntry
        {
            public EditType _type;
            public int _lineEditor;
            // _a is:
            //   -1 if it doesn't mean anything
            //   line or added/removed line for Add and Remove respectively
            public int _a;

            public EditEntry(EditType editType, int line)
            {
                _lineEditor = line;
                _type = editType;
                _a = -1;
            }
        }

        List<EditEntry> _edits = new List<EditEntry>();

        public EditAccumulator()
        {
        }

        public void Reset()
        {
            _edits.Clear();
            LineCountChanged = false;
        }

        public bool IsEmpty { get { return _edits.Count == 0; } }

        /// <summary>
        /// List layout: line changers (Add/Remove) come first, then Change entries from index
        /// changeEndPos on. New Add/Remove entries go at the front of the Change block; new Change
        /// entries go at the end.
        /// </summary>
        private void InsertChanger(EditType editType, int line)
        {
            int changeEndPos = 0;
            // start above the line that is changed (skip Change and Remove entries a tthe end of the list)
            changeEndPos = 0;
            // Finds the first Change entry; everything before it is an Add or Remove.
            while (changeEndPos < _edits.Count && _edits[changeEndPos]._type != EditType.Change)
                changeEndPos++;

            if (editType == EditType.Add)
            {
                // for every change/line above the new line: Adjust _a and change line index:  _a >= line then _a++;
                for (int i = changeEndPos; i < _edits.Count; i++)
                {
                    // Change entries at or below the inserted line move down by one line.
                    if (_edits[i]._lineEditor >= line)
                        _edits[i]._lineEditor++;
                }
                for (int i = 0; i < changeEndPos; i++)
                {
                    if (_edits[i]._a >= line)
                        _edits[i]._a++;
                }

                /////////////////////////////////////////
                // NEW:
                if (changeEndPos > 0 && _edits[changeEndPos - 1]._lineEditor == line && _edits[changeEndPos - 1]._type == EditType.Remove)
                {
                    // new it to be a need to reindent
                    _edits.RemoveAt(changeEndPos - 1);
                    InsertChanger(EditType.Change, line);
                    return;
                }
                /////////////////////////////////////////

                // prepend new line!
                _edits.Insert(changeEndPos, new EditEntry(editType, line));
                // For an Add, _a starts as its own line, so later removes can find and cancel it.
                _edits[changeEndPos]._a = line;
            }
            else if (editType == EditType.Remove)
            {
                // - remove all changes on line:
                int changePos = changeEndPos;
                while (changePos < _edits.Count)
                {
                    // Changes on a removed line are dropped; changes below it move up by one line.
                    if (_edits[changePos]._lineEditor == line)
                        _edits.RemoveAt(changePos); //   remove change
                    else
                    {
                        // - for rest of the changes change line and maybe _a
                        if (_edits[changePos]._lineEditor > line)
                            _edits[changePos]._lineEditor--; //   if change.line > line, --
                                                             // continue
                        changePos++;
                    }
                }

                // - for every line above the removed line: Adjust _a and change line index:  _a >= line then _a.line--;
                changePos = 0;
                for (; changePos < changeEndPos; changePos++)
                {
                    // A changer whose _a is the removed line is cleared; every _a below that line
                    // moves up by one.
                    if (_edits[changePos]._a == line)
                    {
                        // an inserted line is now removed
                        _edits[changePos]._a = -1;
                    }
                    else if (_edits[changePos]._a > line)
                        _edits[changePos]._a--;
                }

                /////////////////////////////////////////
                // NEW:
                if (changeEndPos > 0 && _edits[changeEndPos - 1]._lineEditor == line && _edits[changeEndPos - 1]._type == EditType.Add)
                {
                    // just remove it, its the same as a need to reindent
                    _edits.RemoveAt(changeEndPos - 1);
                    return; // no need to register the removal of a new unseen line
                }
                /////////////////////////////////////////

                // prepend new line!
                _edits.Insert(changeEndPos, new EditEntry(editType, line));
            }
            else if (editType == EditType.Change)
            {
                //    - check that we don't have an existing change entry at line index, o too else we don't need to add this entry
                for (int i = _edits.Count - 1; i >= changeEndPos; i--)
                {
                    if (_edits[i]._lineEditor == line)
                        return; // no need to add
                }
                //    - check there is no entry for _a...
                for (int i = 0; i < changeEndPos; i++)
                {
                    if (_edits[i]._a == line)
                        return; // no need to add
                }
                // - append last
                _edits.Add(new EditEntry(editType, line));
            }
        }

        public void Add(EditType editType, int line)
        {
            // DocumentReplace is only added by owner document
            if (editType == EditType.DocumentReplace)
            {
                _edits.Clear();
                _edits.Add(new EditEntry(editType, line));
            }
            else InsertChanger(editType, line);
            // LineCountChanged only ever becomes true here; UpdateState works it out again from
            // the list.
            if (IsLineChanger(editType))
                LineCountChanged = true;
        }

        public bool LineCountChanged { get; private set; }

        public List<EditEntry> Edits { get { return _edits; } }

        public void UpdateState()
        {
            bool lineChanged = false;
            foreach (var e in _edits)
            {
                if (IsLineChanger(e._type))
                {
                    lineChanged = true;
                    break;
                }
            }
            LineCountChanged = lineChanged;
        }
    }
}
