/*
 * Abstract factory whose Build method creates the states for a given function owner.
 */
namespace Jalvador.DrivesLib.Models.Functions
{
    public abstract class FunctionBuilder
    {
        public abstract IFunctionState Build(Function owner);
    }
}
