/*
 * Owns the single instances of the four term parsers and exposes them as an ordered list. It also
 * routes function registrations to the function call parser.
 */
using System.Collections.Generic;

namespace Jalvador.SharedLibrary.Scripting.Models.Parsers
{
    public class TermParserRegistry
    {
        private List<ITermParser> _parsers = new List<ITermParser>();
        private CommentParser _commentParser = new CommentParser();
        private FunctionCallParser _functionCallParser = new FunctionCallParser();
        private VariableAssignmentParser _assignmentParser = new VariableAssignmentParser();
        private LiteralParser _literalParser = new LiteralParser();

        public TermParserRegistry()
        {
            // The order decides which parser wins: comments first, then calls, then assignments,
            // and the literal parser last because it accepts any non-blank token. This is why x =
            // 1 is read as an assignment instead of a literal x.
            _parsers.Add(_commentParser);
            _parsers.Add(_functionCallParser);
            _parsers.Add(_assignmentParser);
            _parsers.Add(_literalParser);
        }

        public IEnumerable<ITermParser> Parsers
        {
            get { return _parsers; }
        }

        public void RegisterFunctionCallHandler(string functionName, FunctionCallHandler function)
        {
            // The parser list holds this same instance, so handlers registered after construction
            // are available to later parses.
            _functionCallParser.Register(functionName, function);
        }
        public void UnregisterFunctionCallHandler(string functionName)
        {
            _functionCallParser.Unregister(functionName);
        }
    }
}
