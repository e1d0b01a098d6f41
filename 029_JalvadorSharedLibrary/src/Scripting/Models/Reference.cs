/*
 * A bare token that evaluates to the value of the variable named by its text, matched ignoring
 * case, or to the text itself when no such variable exists. So 5 yields "5", and a quoted string
 * keeps its quotes.
 */
namespace Jalvador.SharedLibrary.Scripting.Models
{
    public class Reference : Term
    {
        public Reference(string value, int offset, int length)
            : base (offset, length, value)
        {
        }

        protected override string ExecuteCore(Context context)
        {
            string name = this.ToString();
            Variable v = context.FindVariable(name);
            if (v != null)
            {
                return v.Value;
            }
            else
            {
                return name;
            }
        }
    }
}
