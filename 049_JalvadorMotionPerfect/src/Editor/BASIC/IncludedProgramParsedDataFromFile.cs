using System.Linq;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect.Editor.BASIC
{
    /// <summary>
    /// Implements the IUsedInIncludedProgram used to build parsed data for the program from a file
    /// </summary>
    class IncludedProgramParsedDataFromFile : IParsedData
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public IncludedProgramParsedDataFromFile(Program program)
        {
            _parsedData = new ParsedData();
            _program = program;
            // The source is read once here, so later edits to the program are not reflected.
            Jalvador.SharedLibrary.LineIteratorText iterator = new LineIteratorText(program.LoadSourceCode());
            // Lines are counted first so ParsedData can be sized. The iterator is then reset, and
            // each line is fed with its zero-based index.
            int count = 0;
            while (iterator.MoveNext())
                count++;
            iterator.Reset();
            _parsedData.Initialize(count, count);
            count = 0;
            while (iterator.MoveNext())
            {
                _parsedData.UpdateLine(iterator.Text, count);
                count++;
            }
        }

        /// <summary>
        /// Gets the Program attached to this object
        /// </summary>
        public Program Program { get { return _program; } }
        /// <summary>
        /// ParsedData VariableHits, used for Logging purposes
        /// </summary>
        public VariableRegister VariableHits { get { return _parsedData.VariableHits; } }
        /// <summary>
        /// ParsedData VRHits used for Logging purposes
        /// </summary>
        public VariableRegister VRHits { get { return _parsedData.VRHits; } }

        Program _program;
        ParsedData _parsedData;
    }
}
