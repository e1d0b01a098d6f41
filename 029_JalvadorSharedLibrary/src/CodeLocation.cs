/*
 * Keeps debugger bookmarks for program code. CodeLocation adds a column and an owning item to the
 * line that CodeLineElement already carries. CodeLabel adds a name to that. ProgramCodeLabels
 * holds the labels for one program and keys them by line. Column and Name raise a change
 * notification only when the value actually changes, so writing the same value again triggers
 * nothing.
 */
using System.ComponentModel;
using System.Linq;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Code locations and labels (debugger bookmarks)
    /// </summary>
    public class CodeLocation : CodeLineElement
    {
        public CodeLocation( IItemBase location )
        {
            // The location is fixed at construction because the setter is private.
            Location = location;
        }

        //────────────────────────────────────────────────────────────────────────────────
        public virtual int Column
        {
            get { return _column; }
            set
            {
                if ( _column != value )
                {
                    _column = value;
                    NotifyPropertyChanged( "Column" );
                }
            }
        }

        public virtual IItemBase Location { get; private set; }

        private int _column;
    }

    /// <summary>
    /// Unlike its base class, a label can only be attached to an IProjectItem.
    /// </summary>
    public class CodeLabel : CodeLocation
    {
        //────────────────────────────────────────────────────────────────────────────────
        public CodeLabel( IProjectItem location )
            : base( location )
        {
        }

        //────────────────────────────────────────────────────────────────────────────────
        public virtual string Name
        {
            get { return _name; }
            set
            {
                if ( _name != value )
                {
                    _name = value;
                    NotifyPropertyChanged( "Name" );
                }
            }
        }

        /// <summary>
        /// Description is a read-only alias of Name, so it changes whenever Name does.
        /// </summary>
        public virtual string Description
        {
            get { return Name; }
        }

        private string _name;
    }

    /// <summary>
    /// SetAtLine keeps this collection to one label per line, and each label it creates belongs to
    /// the program given to the constructor.
    /// </summary>
    public class ProgramCodeLabels : CodeLineElementCollection<CodeLabel>, System.IDisposable
    {
        //────────────────────────────────────────────────────────────────────────────────
        public ProgramCodeLabels( IProjectItem program )
        {
            _program = program;
        }

        //────────────────────────────────────────────────────────────────────────────────
        public bool SetAtLine( int line, string name )
        {
            // Setting a label on a line that already has one renames that label instead of adding
            // another; it returns true only when the name actually differed.
            foreach ( CodeLabel existing in this )
            {
                if ( existing.Line == line )
                {
                    if ( existing.Name != name )
                    {
                        existing.Name = name;
                        return true;
                    }
                    return false;
                }
            }

            // A new label is inserted through AddSorted rather than appended, so the collection
            // stays ordered.
            var label = new CodeLabel( _program );
            label.Line = line;
            label.Name = name;

            AddSorted( label );
            return true;
        }
        
        //────────────────────────────────────────────────────────────────────────────────
        public bool RemoveAtLine( int startLine, int lineCount )
        {
            int endLine = startLine + lineCount;
            foreach ( CodeLabel existing in this )
            {
                if ( existing.Line >= startLine && existing.Line < endLine )
                {
                    // Only the first label in range is removed, and the method returns straight
                    // away, so the loop never continues after the collection has been modified.
                    this.Remove( existing );
                    return true;
                }
            }
            return false;
        }

        //────────────────────────────────────────────────────────────────────────────────
        public CodeLabel FindLabel( string name, System.Func<CodeLabel, bool> filter )
        {
            // Names are compared ordinally, so the match is case-sensitive, and the filter runs
            // only on labels whose name already matches.
            return this.FirstOrDefault( label => string.CompareOrdinal( label.Name, name ) == 0 && filter.Invoke( label ) );
        }

        //────────────────────────────────────────────────────────────────────────────────
        public void Dispose()
        {
            _program = null;
            Clear();
        }

        private IProjectItem _program;
    }
}
