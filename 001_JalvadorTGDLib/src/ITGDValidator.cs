using System.Collections.Generic;

namespace Jalvador.TGDLib
{
    /// <summary>
    /// ITGDValidator represents a validator of TGD components, and therefore acts as the container of such components.
    /// </summary>
    public interface ITGDValidator
    {
        /// <summary>
        /// Converts a TGDAction of the form COMPONENT-NAME/ACTION-NAME(PARAM_1, PARAM_2, ..., PARAM_k) to a valid
        /// Sharepy expression.
        /// Output is null if there is a syntax error in tgdAction, or if some component, action, or parameter does not 
        /// exist.
        /// </summary>
        /// <param name="tgdAction">the action to be converted</param>
        /// <returns>a valid Sharepy expression corresponding to this TGD action</returns>
        string TGDActionToExpression(string tgdAction);

        /// <summary>
        /// Converts an expression in Sharepy of the form:
        ///     action(MC/ECUName/property, $LV1, $LV21, ..., "val", 1, ...);
        /// into a TGDAction of the form:
        ///     COMPONENT-NAME/ACTION-NAME(PARAM_1, PARAM_2, ..., PARAM_k)
        /// </summary>
        /// <param name="expr">the Sharepy expression to convert</param>
        /// <returns>the converted TGD NAL command</returns>
        string ExpressionToTGDAction(string expr);

        /// <summary>
        /// Converts the source of a Module Configuration property into a valid Sharepy expression.
        /// </summary>
        /// <param name="tgdBinding">the source to convert</param>
        /// <returns>the converted Sharepy expression</returns>
        string MCSourceToExpression(string tgdBinding);

        /// <summary>
        /// Converts a valid Sharepy expression into a MC Source tag.
        /// </summary>
        /// <param name="expr">the Sharepy expression to convert</param>
        /// <returns>the converted MC Source tag</returns>
        string ExpressionToMCSource(string expr);

        /// <summary>
        /// Returns the names of registered TGD components.
        /// </summary>
        IEnumerable<string> ComponentNames { get; }

        /// <summary>
        /// Returns the list of variables of the specified TGD component.
        /// </summary>
        /// <param name="componentName">the name of the TGD component to query</param>
        /// <returns>the corresponding list of variables</returns>
        IEnumerable<string> GetVariablesOf(string componentName);
    }
}
