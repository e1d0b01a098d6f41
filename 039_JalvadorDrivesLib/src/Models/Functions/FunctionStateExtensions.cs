namespace Jalvador.DrivesLib.Models.Functions
{
    /// <summary>
    /// Lets a FunctionBuilder link states held as IFunctionState.
    /// </summary>
    public static class FunctionStateExtensions
    {
        /// <summary>
        /// Links the state to its previous state, its next state (null ends the function) and the
        /// state an abort goes to.
        /// </summary>
        public static void Connect(this IFunctionState state, IFunctionState previous, IFunctionState next, IFunctionState abort)
        {
            dynamic target = state;
            target.Connect(previous, next, abort);
        }
    }
}
