/*
 * Builds a boolean runtime value provider from a slice of text. It tokenizes with the shared
 * builder, opens a variable frame, builds the boolean expression with the builder as operand
 * source, and closes the frame. The expression is then wrapped together with the variables it
 * reads.
 */
using System.Collections.Generic;
using Jalvador.MathLib.Expressions;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    class BooleanExpressionRuntimeValueProviderBuilder
    {
        /// <summary>
        /// The variables list is taken before ReleaseVariables pops its frame. The list object
        /// survives the pop and holds every variable that the expression's operands created.
        /// </summary>
        public static IProcessVariable BuildSimpleExpression(string text, int start, int length,
            ArrayIndexProviderBuilder arrayIndecesProvider,
            IValueParser valueParser)
        {
            string[] tokens = arrayIndecesProvider.Tokenize(text.Substring(start, length));
            IEnumerable<IProcessVariable> variables = arrayIndecesProvider.RequestVariables();
            var valueProvider = BooleanExpressionBuilder.BuildExpression(tokens, 0, tokens.Length - 1, arrayIndecesProvider,
                valueParser);
            arrayIndecesProvider.ReleaseVariables();

            return new BooleanExpressionRuntimeValueProvider(valueProvider, variables);
        }
    }
}
