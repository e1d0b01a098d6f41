/*
 * The root term of a parsed script: a branch spanning the whole text from offset 0, whose result
 * is its last term's result.
 */
using System.Collections.Generic;

namespace Jalvador.SharedLibrary.Scripting.Models
{
    public class Script : Branch
    {
        public Script(string text, IEnumerable<Term> terms) 
            : base(0, text.Length, text)
        {
            foreach (Term term in terms)
            {
                AddTerm(term);
            }
        }
    }
}
