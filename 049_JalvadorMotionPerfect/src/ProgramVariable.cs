using System;
using System.Linq;
using Jalvador.SharedLibrary;
using System.ComponentModel;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.SharedLibrary.Text;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// A variable found in a program; IsFunctionArgument changes only how Description is written,
    /// for example "x as INTEGER" versus "DIM x as INTEGER".
    /// </summary>
    public class ProgramVariable : CodeLabel 
    {
        public ProgramVariable(IProjectItem program, string type, bool isFunctionArgument)
            : base(program)
        {
            Type = type;
            IsFunctionArgument = isFunctionArgument;
        }

        /// <summary>
        /// Gets a string containing the variable type.
        /// </summary>
        public string Type { get; private set; }

        /// <summary>
        /// Gets a value indicating that this variable is a function argument.
        /// </summary>
        public bool IsFunctionArgument { get; private set; }

        public override string Description
        {
            get 
            {
                return IsFunctionArgument ? string.Format("{0} as {1}", Name, Type) : string.Format("DIM {0} as {1}", Name, Type); 
            }
        }
    }

    public class ProgramVariables : CodeLineElementCollection<ProgramVariable>
    {        
        private IProjectItem _program;

        public ProgramVariables(IProjectItem program)
        {
            _program = program;
        }

        /// <summary>
        /// Of the variables named exactly name, favors the one declared on or before location.Line
        /// that is nearest to it. Returns null when no variable has that name.
        /// </summary>
        internal ProgramVariable Closest(string name, CodeLocation location)
        {
            ProgramVariable result = null;

            foreach (ProgramVariable v in this.Where(x => string.CompareOrdinal(x.Name, name) == 0))
            {
                // the first variable is the one to compare with, set result, but don't compare it with itself
                if (result == null ||
                       (
                          // if the variable is defined before the location, then it's closer than a variable declared after the location
                          (v.Line <= location.Line && location.Line - result.Line > location.Line - v.Line)
                       ))
                {
                    result = v;
                }
                
            }
            return result;
        }

        private bool AddAtLine(int line, int column, string name, string type, bool isFunctionArgument)
        {
            ProgramVariable v = new ProgramVariable(_program, type, isFunctionArgument);
            v.Line = line;
            v.Column = column;
            v.Name = name;
            // Kept in sorted order, so Closest goes through variables in that order.
            this.AddSorted(v);
            return true;
        }

        internal void Parse(ITextLineControl editor)
        {
            // Parse rebuilds the whole list on every call.
            this.Clear();

            // parse program for variables
            using (ILineIterator iterator = editor != null ? editor.CreateLineIterator() : new LineIteratorFile(_program.FileNameAndPath))
            {
                // process variables
                VariableCreator variableCreator = new VariableCreator(this);

                // process lines in the file
                while (iterator.MoveNext())
                {
                    var lineChars = iterator.Text;
                    if (!string.IsNullOrEmpty(lineChars))
                    {
                        variableCreator.Line = iterator.LineIndex;
                        string[] splitLine = Jalvador.SharedLibrary.Parser_BAS.GetSplitLineText(iterator);
                        // Lines with no variable definition are checked for a function definition,
                        // whose arguments are added as variables.
                        if (!Parser_BAS.IsVariableDefinition(splitLine, variableCreator.OnVariableDetected))
                        {
                            // function arguments have been moved into the variables collection
                             Parser_BAS.IsFunctionDefinition(splitLine, null, variableCreator.OnVariableDetected);
                        }
                    }
                    // end if there is no more text in the file
                    if (iterator.LineIndex < 0)
                    {
                        break;
                    }
                }
            }
        }

        private class VariableCreator
        {
            private ProgramVariables _collection;

            public VariableCreator(ProgramVariables collection)
            {
                _collection = collection;
            }

            public bool OnVariableDetected(int line, int offset, string name, string type)
            {                
                // Every variable is added with isFunctionArgument false, function arguments
                // included, so Description always starts with "DIM".
                _collection.AddAtLine(this.Line + line, offset, name, type, false);
                return true;
            }

            public int Line { get; set; }
        }

    }
}
