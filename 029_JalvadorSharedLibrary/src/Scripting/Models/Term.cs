/*
 * Base of every script node. It records the node's span in the source and its text, which ToString
 * returns.
 */
namespace Jalvador.SharedLibrary.Scripting.Models
{
    public abstract class Term
    {
        protected Term(int offset, int length, string text)
        {
            Offset = offset;
            Length = length;
            Text = text;
        }
        public int Offset { get; private set; }
        public int Length { get; private set; }
        public string Text { get; private set; }
        public string Execute(Context context)
        {
            // BeginExecution and EndExecution bracket the subclass's work. If ExecuteCore throws,
            // EndExecution is skipped, so the term stays on the stack and the step handler isn't
            // called for it.
            context.BeginExecution(this);
            string result = ExecuteCore(context);
            context.EndExecution(result);
            return result;
        }
        public override string ToString()
        {
            return Text;
        }
        protected abstract string ExecuteCore(Context context);
    }
}
