/*
 * Search or replace hit inside a project, carrying the matched text segments, a text offset and a
 * status; Matches and Status raise change notifications only when the value actually changes.
 */
using System;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// Represents the result of IECProject further search/replace operations
    /// </summary>
    public class FindReplaceResult : CodeElement, IFindReplaceResult, ILocationPresentation
    {
        private TextSegment[] _matches;
        private FindReplaceResultStatus _status;
        /// <summary>
        /// Overwritten by every constructor; the shorter one passes 0.
        /// </summary>
        int _offset = -1;

        /// <summary>
        /// A result with no text offset whose lines count from 0 (a spy list's rows).
        /// </summary>
        public FindReplaceResult(string searchString, IProject project)
            : this(searchString, project, 0, 0)
        {
        }

        public FindReplaceResult(string searchString, IProject project, int offset, int lineBase)
            : base(project, lineBase)
        {
            _offset = offset;
            // Starts with one segment spanning the whole search string from position 0, e.g. "abc"
            // gives ("abc", 0, 3); searchString must not be null.
            _matches = new TextSegment[] { new TextSegment(searchString, 0, searchString.Length) };
        }
        
        public int Offset
        {
            get { return _offset; }
        }

        public TextSegment[] Matches
        {
            get { return _matches; }
            set
            {
                // Arrays are compared by reference, so setting an equal but separate array still
                // notifies.
                if (_matches != value)
                {
                    _matches = value;
                    NotifyPropertyChanged("Matches");
                }
            }
        }

        public bool CanReplace
        {
            get
            {
                // Hits on variables or types cannot be replaced.
                return (ElementTarget != Target.Variable) && (ElementTarget != Target.Type);
            }
        }

        public FindReplaceResultStatus Status
        {
            get { return _status; }
            set
            {
                if (_status != value)
                {
                    _status = value;
                    NotifyPropertyChanged("Status");
                }
            }
        }
    }
}
