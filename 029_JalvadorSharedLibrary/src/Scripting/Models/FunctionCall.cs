/*
 * Runs a registered handler. Each argument term is executed left to right in the shared context,
 * so variables set by an earlier argument are seen by later ones. The resulting strings, together
 * with the context's feedback, go to the handler, whose return value is the call's result.
 */
using System.Collections.Generic;
using System.Linq;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary.Scripting.Models
{
    public class FunctionCall : Instruction
    {
        private IEnumerable<Term> _arguments;
        private Parsers.FunctionCallHandler _func;

        public FunctionCall(Parsers.FunctionCallHandler func, IEnumerable<Term> arguments, int offset, int length, string text) 
            : base(offset, length, text)
        {
            _func = func;
            _arguments = arguments;
        }

        protected override string ExecuteCore(Context context)
        {
            List<string> arguments = new List<string>();
            foreach (Term term in _arguments)
            {
                arguments.Add(term.Execute(context));
            }
            return _func(arguments.ToArray(), context.Feedback);
        }
    }
}
