/*
 * A branch whose children run first for their side effects, such as assignments. Its own result is
 * the value of the math expression provider converted to text, and the children's results are
 * discarded.
 */
using System.Collections.Generic;
using Jalvador.MathLib.Expressions;

namespace Jalvador.SharedLibrary.Scripting.Models
{
    public class Expression : Branch
    {
        private IValueProvider _expressionValue;

        public Expression(IValueProvider expressionValue, IEnumerable<Term> terms, int offset, int length, string text) 
            : base(offset, length, text)
        {
            foreach (Term term in terms)
            {
                AddTerm(term);
            }
            _expressionValue = expressionValue;
        }

        protected override string ExecuteCore(Context context)
        {
            base.ExecuteCore(context);
            return _expressionValue.ProvideValue().Value.ToString();
        }
    }
}
