/*
 * Base for terms that hold child terms and run them one after another in the order they were
 * added.
 */
using System.Collections.Generic;

namespace Jalvador.SharedLibrary.Scripting.Models
{
    public abstract class Branch : Term
    {
        private List<Term> _terms = new List<Term>();

        protected Branch(int offset, int length, string text)
            : base(offset, length, text)
        {
        }

        protected void AddTerm(Term term)
        {
            _terms.Add(term);
        }

        protected override string ExecuteCore(Context context)
        {
            foreach (Term term in _terms)
            {
                term.Execute(context);
            }
            // The result is the last child's result, read through LastResult. With no children it
            // is whatever the context held before, which is null in a fresh context.
            return context.LastResult;
        }
    }
}
