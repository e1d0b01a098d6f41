namespace Jalvador.SharedLibrary
{
    using System;
    using System.Collections.Specialized;
    using System.IO;
    using System.Linq;
    using Jalvador.CommunicationsLibrary;
    using Jalvador.SharedLibrary.Interfaces;


    /// <summary>
    /// Implements list of includes in a program.
    /// </summary>
    public class ProgramIncludes : CodeLineElementCollection<Include>, IDisposable
    {
        /// <summary>
        /// Owning program; every Include created here is bound to it. Dispose sets it to null, so
        /// collection changes after disposal will throw in OnCollectionChanged.
        /// </summary>
        private Program _program;


        /// <summary>
        /// Constructs program includes object.
        /// </summary>
        /// <param name="program"></param>
        public ProgramIncludes(Program program)
        {
            if (program == null)
                throw new ArgumentNullException("program");
            _program = program;
        }

        /// <summary>
        /// Handles <see cref="IIncludeCollector.OnIncludeDetected"/> call.
        /// </summary>
        /// <param name="line"></param>
        /// <param name="includedProgram"></param>
        /// <returns></returns>
        public bool SetAtLine(int line, string includedProgram)
        {
            // Index kept alongside the foreach so the matching entry can be replaced in place;
            // replacing rather than mutating raises a collection Replace notification.
            int i = 0;
            foreach (Include inc in this)
            {
                if (inc.Line == line)
                {
                    // Same line and same target means nothing changed, so no notification fires
                    // and false is returned.
                    if (inc.IncludedProgram != includedProgram)
                    {
                        this[i] = new Include(_program, includedProgram, line);
                        return true;
                    }
                    return false;
                }
                ++i;
            }
            // No include at this line yet, so it is inserted in line order rather than appended.
            Include include = new Include(_program, includedProgram, line);
            AddSorted(include);
            return true;
        }

        /// <summary>
        /// Handles <see cref="IIncludeCollector.OnIncludeDeleted"/> call.
        /// </summary>
        /// <param name="startLine"></param>
        /// <param name="lineCount"></param>
        /// <returns></returns>
        public bool RemoveAtLine(int startLine, int lineCount)
        {
            // End is exclusive: startLine 10 with lineCount 3 covers lines 10, 11 and 12.
            int endLine = startLine + lineCount;
            foreach (Include inc in this)
            {
                if (inc.Line >= startLine && inc.Line < endLine)
                {
                    // Only the first include in the range is removed and the loop exits at once,
                    // which also avoids enumerating a collection after modifying it.
                    Remove(inc);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Updates includes after a user updated the source file manually.
        /// This method updates/removes existing includes and adds new found includes.
        /// </summary>
        /// <remarks>
        /// This method operats in a collection context.
        /// It collects all includes from source file, and if found it's done in a proper context.
        /// </remarks>
        public void UpdateFromSourceFile()
        {
            // Runs on the UI thread because the collection changes raise notifications that bound
            // views and project listeners react to.
            CancelableOperation.ExecuteInUIContext((oc) =>
            {
                var newLines = GetIncludesFromSource(_program);
                // A null result means the file has no includes at all, so every existing entry
                // goes.
                if (newLines == null)
                {
                    Clear();
                    return;
                }

                // modify existing collection
                for (int i = 0; i < Count;)
                {
                    var include = this[i];
                    // Matching is by line only; a kept line gets the freshly parsed include even
                    // if its target is unchanged.
                    var newInclude = newLines.Find(inc => inc.Line == include.Line);
                    if (newInclude != null)
                    {
                        this[i] = newInclude;
                        // Matched entries are taken out of newLines so that only lines not yet in
                        // the collection remain to be added below.
                        newLines.Remove(newInclude);
                    }
                    else
                    {
                        RemoveAt(i);
                        continue;
                    }
                    ++i;
                }
                foreach (var inc in newLines)
                {
                    AddSorted(inc);
                }
            }, 500);
        }

        /// <summary>
        /// Returns null rather than an empty list when the file holds no include; callers must test
        /// for null.
        /// </summary>
        internal static System.Collections.Generic.List<Include> GetIncludesFromSource(Program program)
        {
            // Line numbers are zero based, counting every physical line including blank ones.
            int line = 0;
            System.Collections.Generic.List<Include> ret = null;
            using (StreamReader s = new StreamReader(program.FileNameAndPath))
            {
                string lineText = s.ReadLine();
                while (lineText != null)
                {
                    string include = Parser_BAS.ParseInclude(lineText);
                    if (include != null)
                    {
                        if (ret == null)
                            ret = new System.Collections.Generic.List<Include>();
                        ret.Add(new Include(program, include, line));
                    }

                    lineText = s.ReadLine();
                    ++line;
                }
            } // end using

            return ret;
        }

        /// <summary>
        /// Checks if a program is alreafy included.
        /// </summary>
        /// <param name="included"></param>
        /// <returns></returns>
        public bool IsProgramIncluded(Program included)
        {
            return IsProgramIncluded(included.ItemName);
        }

        /// <summary>
        /// Checks if a program is alreafy included.
        /// </summary>
        /// <param name="included"></param>
        /// <returns></returns>
        public bool IsProgramIncluded(string included)
        {
            // Program names are compared case-insensitively.
            return this.FirstOrDefault(i => string.Compare(i.IncludedProgram, included, true) == 0) != null;
        }

        /// <inheritdoc/>
        /// <remarks>Fires <see cref="IProject.IncludesChanged"/> event.</remarks>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);
            // A program not yet attached to a project still updates its own collection but
            // notifies no project.
            if (_program.Project != null) _program.Project.FireIncludesChanged(e);
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            _program = null;
        }

    }
}
