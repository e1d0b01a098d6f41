/*
 * Base for terms that act, namely function calls and assignments, adding nothing to Term.
 */
namespace Jalvador.SharedLibrary.Scripting.Models
{
    public abstract class Instruction : Term
    {
        protected Instruction(int offset, int length, string text) 
            : base(offset, length, text)
        {
        }
    }
}
