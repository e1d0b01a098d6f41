/*
 * Tracks a program's include directives as a collection of Include entries. Each entry holds the
 * included program name, its source line and a weak link back to the including program. Entries
 * are changed by SetAtLine and RemoveAtLine, or rebuilt from the file on disk by
 * UpdateFromSourceFile. Every collection change is passed on to the owning project when the
 * program has one.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    public class Include : CodeLineElement
    {
        private string _includedProgram;
        /// <summary>
        /// Held weakly so that an Include does not keep its program alive; Includer returns null
        /// once the program has been collected.
        /// </summary>
        private WeakReference _includer;

        public string IncludedProgram
        {
            get { return _includedProgram; }
            set
            {
                if (value != _includedProgram)
                {
                    _includedProgram = value;
                    NotifyPropertyChanged("IncludedProgram");
                }
            }
        }

        public Include(Program p, string includedProgram, int line)
        {
            _includedProgram = includedProgram;
            this.Line = line;
            if (p == null)
                throw new ArgumentNullException("p");
            _includer = new WeakReference(p);
        }

        public Program Includer
        {
            get
            {
                if (!_includer.IsAlive)
                    return null;
                else
                    return (Program)_includer.Target;
            }
        }
    }

    public class ProgramIncludes : CodeLineElementCollection<Include>
    {
        private Program _program;

        public ProgramIncludes(Program program)
        {
            if (program == null)
                throw new ArgumentNullException("program");
            _program = program;
        }

        /// <summary>
        /// Replaces the entry on this line when its name differs, keeps it when the name is equal,
        /// or adds a new entry when no entry is on that line. Returns true only when the collection
        /// changed.
        /// </summary>
        public bool SetAtLine(int line, string includedProgram)
        {
            int index = 0;
            foreach (var i in this)
            {
                if (i.Line == line)
                {
                    if (i.IncludedProgram != includedProgram)
                    {
                        // The element is replaced rather than its IncludedProgram being set, so
                        // the collection itself changes. The method returns at once, so
                        // enumeration does not continue.
                        this[index] = new Include(_program, includedProgram, line);
                        return true;
                    }
                    return false;
                }
                index++;
            }

            Include inc = new Include(_program, includedProgram, line);
            AddSorted(inc);
            return true;
        }

        public bool RemoveAtLine(int startLine, int lineCount)
        {
            int endLine = startLine + lineCount;
            foreach (var i in this)
            {
                if (i.Line >= startLine && i.Line < endLine)
                {
                    // Returns right after removing, so enumeration does not continue over the
                    // changed collection.
                    this.Remove(i);
                    return true;
                }
            }
            return false;
        }

        public void UpdateFromSourceFile()
        {
            // Reads the file and counts lines from zero, collecting includes until the first line
            // that the BASIC parser says generates code, so only the part before any code is
            // scanned.
            CancelableOperation.ExecuteInUIContext(oc =>
            {
                int lineFromZero = 0;
                List<Include> incs = null;
                using (StreamReader sr = new StreamReader(_program.FileNameAndPath))
                {
                    string line = sr.ReadLine();
                    while (line != null)
                    {
                        string includedProgram = Parser_BAS.ParseInclude(line);
                        if (includedProgram != null)
                        {
                            if (incs == null)
                                incs = new List<Include>();
                            incs.Add(new Include(_program, includedProgram, lineFromZero));
                        }
                        else if (Parser_BAS.BasWillGenerateCode(line))
                            break;
                        line = sr.ReadLine();
                        lineFromZero++;
                    }
                }

                // When no includes were found, the collection is emptied.
                if (incs == null)
                {
                    Clear();
                    return;
                }

                int i = 0;
                while (i < Count)
                {
                    var oldInc = this[i];
                    var newInc = incs.FirstOrDefault(inc => inc.Line == oldInc.Line);
                    if (newInc != null)
                    {
                        this[i] = newInc;
                        incs.Remove(newInc);
                    }
                    else
                    {
                        this.RemoveAt(i);
                        continue;
                    }
                    i++;
                }

                foreach (var inc in incs)
                    AddSorted(inc);
            }
            , 500);
        }

        public bool IsProgramIncluded(Program included)
        {
            // Names are compared case-insensitively with the program's item name.
            return this.FirstOrDefault(i => String.Compare(i.IncludedProgram, included.ItemName, true) == 0) != null;
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);
            // A program outside any project only gets the base notification.
            if (_program.Project != null)
                _program.Project.FireIncludesChanged(e);
        }
    }
}
