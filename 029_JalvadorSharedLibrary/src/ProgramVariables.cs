namespace Jalvador.SharedLibrary
{
    using System;
    using System.Linq;
    using Jalvador.SharedLibrary.Interfaces;
    using Jalvador.SharedLibrary.Text;


    /// <summary>
    /// Represents a program variable.
    /// </summary>
    public class ProgramVariable : CodeLabel
    {
        /// <summary>
        /// Constructs the variable.
        /// </summary>
        /// <param name="program"></param>
        /// <param name="type"></param>
        /// <param name="scope"></param>
        /// <param name="attributes"></param>
        /// <param name="valueExpression"></param>
        public ProgramVariable(IProjectItem program,
                               string type, string scope,
                               ProgramVariableAttributes attributes = ProgramVariableAttributes.None,
                               string valueExpression = null)
            : base(program)
        {
            Type = type;
            Scope = scope;
            Attributes = attributes;
            ValueExpression = valueExpression;
        }

        /// <summary>
        /// Gets variable type.
        /// </summary>
        public string Type { get; private set; }

        /// <summary>
        /// Gets the scope in which the variable is defined.
        /// </summary>
        public string Scope { get; private set; }

        /// <summary>
        /// Gets the variable value for program constants.
        /// </summary>
        public string ValueExpression { get; private set; }

        /// <summary>
        /// Gets additional variable attributes.
        /// </summary>
        public ProgramVariableAttributes Attributes { get; private set; }

        /// <summary>
        /// Gets the flag showing whether the variable is an array or not.
        /// </summary>
        public bool IsArray 
        { 
            get 
            {
                // Array types end with a bracketed suffix, for example "INTEGER(10)"; a "(" after
                // the last ")" or text after it means not an array.
                int indStart = Type.LastIndexOf('(');
                int indEnd = Type.LastIndexOf(')');
                // STRING types also carry a bracketed length, as in "STRING(20)", so they are
                // excluded.
                return indStart < indEnd && indEnd == Type.Length - 1 &&
                    !Type.StartsWith("STRING", System.StringComparison.InvariantCultureIgnoreCase);
            }
        }

        /// <inheritdoc/>
        public override string Description
        {
            get
            {
                // Function arguments have no declaring keyword; constants show their value instead
                // of a type.
                if (!this.HasAttribute(ProgramVariableAttributes.FunctionArgument))
                {
                    if (!this.HasAttribute(ProgramVariableAttributes.ProgramConst))
                        return string.Format("{0} {1} as {2}", this.HasAttribute(ProgramVariableAttributes.Static) ? "STATIC" : "DIM", Name, Type);
                    else
                        return string.Format("DEFCONST {0} {1}", Name, ValueExpression);
                }
                else
                {
                    return string.Format("{0} as {1}", Name, Type);
                }
            }
        }

    }

    /// <summary>
    /// Extends program variable definitions.
    /// </summary>
    public static class ProgramVariableExtensions
    {
        /// <summary>
        /// Checks if the programs variable has an attribute.
        /// </summary>
        /// <param name="programVariable"></param>
        /// <param name="attributes"></param>
        /// <returns></returns>
        public static bool HasAttribute(this ProgramVariable programVariable, ProgramVariableAttributes attributes)
        {
            // All requested flags must be set; passing None always returns true.
            return (programVariable.Attributes & attributes) == attributes;
        }
    }

    /// <summary>
    /// Represents a collection of variables in a program.
    /// </summary>
    public class ProgramVariables : CodeLineElementCollection<ProgramVariable>, IDisposable
    {
        /// <summary>
        /// Helper class that incapsulates variable set operation.
        /// </summary>
        private class VariableCreator
        {
            private ProgramVariables _collection;

            /// <summary>
            /// Constructs parser.
            /// </summary>
            /// <param name="collection"></param>
            public VariableCreator(ProgramVariables collection)
            {
                // Declarations outside any function belong to the main scope, keyed by the empty
                // string.
                Scope = string.Empty;  // BASIC default key for the main scope
                _collection = collection;
            }

            /// <summary>
            /// Handles detected variable definition.
            /// </summary>
            /// <param name="line"></param>
            /// <param name="offset"></param>
            /// <param name="name"></param>
            /// <param name="type"></param>
            /// <param name="isStatic"></param>
            /// <returns></returns>
            public bool OnVariableDetected(int line, int offset, string name, string type, bool isStatic)
            {
                // Cast relies on the static flag having value 1 in ProgramVariableAttributes.
                ProgramVariableAttributes attr = (ProgramVariableAttributes)(isStatic ? 1 : 0);
                // The parser reports lines relative to the current text, so the iterator line is
                // added to get the absolute line.
                _collection.AddAtLine(Line + line, offset, name, type, Scope, attr);
                return true;
            }

            /// <summary>
            /// Handles detected function definition.
            /// </summary>
            /// <param name="line"></param>
            /// <param name="offset"></param>
            /// <param name="name"></param>
            /// <param name="arguments"></param>
            /// <param name="returnType"></param>
            /// <returns></returns>
            public bool OnFunctionDetected(int line, int offset, string name, string arguments, string returnType)
            {
                // Every following declaration belongs to this function until Parse sees a function
                // end and resets the scope.
                Scope = name;
                return true;
            }

            /// <summary>
            /// Handles detected program constant definition.
            /// </summary>
            /// <param name="line"></param>
            /// <param name="offset"></param>
            /// <param name="name"></param>
            /// <param name="valueExpresion"></param>
            /// <returns></returns>
            public bool OnProgramConstDetected(int line, int offset, string name, string valueExpresion)
            {
                // Program constants are always recorded with type FLOAT.
                _collection.AddAtLine(Line + line, offset, name, "FLOAT",
                    Scope, ProgramVariableAttributes.ProgramConst, valueExpresion);
                return true;
            }


            /// <summary>
            /// Gets and sets current parse line.
            /// </summary>
            public int Line { get; set; }

            /// <summary>
            /// Gets current variable scope.
            /// </summary>
            public string Scope { get; set; }
        }

        private IProjectItem _program;
        /// <summary>
        /// Lets repeated non-forced Parse calls skip the work after the first.
        /// </summary>
        private bool _parsedOnce;


        public ProgramVariables(IProjectItem program)
        {
            _program = program;
        }

        /// <summary>
        /// Finds a variable closest to a specified line and column.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="location"></param>
        /// <returns></returns>
        public ProgramVariable Closest(string name, CodeLocation location)
        {
            ProgramVariable found = null;
            // Names are matched case-sensitively here.
            foreach (var variable in this.Where(x => string.CompareOrdinal(x.Name, name) == 0))
            {
                // A later candidate replaces the current one only if it lies at or above the
                // location and nearer to it; the first match is kept even when it lies below.
                if (found == null || (variable.Line <= location.Line &&
                    location.Line - found.Line > location.Line - variable.Line))
                {
                    found = variable;
                }
            }
            return found;
        }



        /// <summary>
        /// A handler for <see cref="IVariableCollector.OnVariableDetected"/>.
        /// </summary>
        /// <param name="line"></param>
        /// <param name="column"></param>
        /// <param name="name"></param>
        /// <param name="type"></param>
        /// <param name="local"></param>
        /// <returns></returns>
        private bool AddAtLine(int line, int column, string name, string type, string scope, ProgramVariableAttributes attributes, string valueExpressoin = null)
        {
            ProgramVariable variable = new ProgramVariable(_program, type, scope, attributes, valueExpressoin)
            {
                Line = line,
                Column = column,
                Name = name
            };
            AddSorted(variable);
            return true;
        }

        /// <summary>
        /// Parses the program and fills internal collection.
        /// </summary>
        /// <param name="editor"></param>
        /// <param name="force"></param>
        public void Parse(ITextLineControl editor, bool force)
        {
            // Without force, parsing happens once per instance even if the text changed.
            if (!force && _parsedOnce)
                return;

            _parsedOnce = true;

            // Clearing first means a failing read leaves the collection empty or partly filled.
            Clear();

            // An open editor is preferred so unsaved text is parsed; otherwise the file on disk is
            // read.
            ILineIterator lineIter = editor != null ? editor.CreateLineIterator() : 
                new Jalvador.SharedLibrary.Text.LineIteratorFile(_program.FileNameAndPath, true);

            using (lineIter as IDisposable)
            {
                VariableCreator vc = new VariableCreator(this);
                while (lineIter.MoveNext())
                {
                    if (!string.IsNullOrEmpty(lineIter.Text))
                    {
                        vc.Line = lineIter.LineIndex;
                        // Checked before the line's own definitions so a function end returns
                        // later lines to the main scope.
                        if (Parser_BAS.IsFunctionEnd(lineIter.Text))
                            vc.Scope = string.Empty;
                        var values = Parser_BAS.GetSplitLineText(lineIter);
                        for (int i = 0; i < values.Length; ++i)
                        {
                            values[i] = Parser_BAS.ToSingleLineNoComments(values[i]);
                        }

                        // The checks are tried in order and stop at the first that matches, so a
                        // line counts as one kind of definition at most.
                        if (!Parser_BAS.IsVariableDefinition(values, vc.OnVariableDetected))
                            if (!Parser_BAS.IsFunctionDefinition(values, vc.OnFunctionDetected, vc.OnVariableDetected))
                                Parser_BAS.IsProgramConstant(values, vc.OnProgramConstDetected);
                    }
                    // A negative line index from the iterator ends the parse.
                    if (lineIter.LineIndex < 0)
                        break; // terminate
                }
            }
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            _program = null;
        }
    }
}
