/*
 * Function state for an owner of type T that passes null as its second base argument.
 */
namespace Jalvador.DrivesLib.Models.Functions
{
    public class EmptyInitialState<T> : FunctionState<T> where T : Function
    {
        public EmptyInitialState(T owner) : base(owner, null)
        {
        }
    }
}
