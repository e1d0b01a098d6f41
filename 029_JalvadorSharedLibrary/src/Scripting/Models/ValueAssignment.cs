/*
 * Runs either a case-insensitive comparison that returns TRUE or FALSE, or an assignment that
 * stores the right side's result under the left side's name and returns that result.
 */
namespace Jalvador.SharedLibrary.Scripting.Models
{
    public class ValueAssignment : Instruction
    {
        private bool _isComparison;
        private Term _left;
        private Term _right;

        public ValueAssignment(Term left, Term right, int offset, int length, string text, bool isComparison)
            : base(offset, length, text)
        {
            _left = left;
            _right = right;
            _isComparison = isComparison;
        }

        protected override string ExecuteCore(Context context)
        {
            // The right side runs before the left.
            string right = _right.Execute(context);
            string left = _left.Execute(context);
            if (_isComparison)
            {
                if (string.Compare(left, right, true) != 0)
                {
                    return "FALSE";
                }
                else
                {
                    return "TRUE";
                }
            }
            else
            {
                // A Reference on the left supplies its raw text as the name. After x = 1, running
                // x would give "1", so without this x = 2 would define a variable named 1.
                if (_left is Reference)
                {
                    left = _left.ToString();
                }
                context.DefineVariable(left, right);
                return right;
            }
        }
    }
}
