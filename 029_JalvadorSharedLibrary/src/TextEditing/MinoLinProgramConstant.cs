using System;
using System.Collections.Generic;
using System.Globalization;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.LOOKUP;
using Jalvador.MathLib.Expressions;

namespace Jalvador.SharedLibrary.TextEditing
{
    /// <summary>
    /// An instance of this class is used to represent a constant declared within a Jalvador Basic program.
    /// </summary>
    public class MinoLinProgramConstant : MinoLinProcessVariable
    {
        /// <summary>
        /// An instance of this class is used to represent a constant declared within a Jalvador Basic program.
        /// </summary>
        /// <param name="controller"/>
        /// <param name="process"/>
        /// <param name="programName"/>
        /// <param name="functionName"/>
        /// <param name="varName"/>
        /// <param name="value"/>
        /// <param name="offset"/>
        /// <param name="owner"/>
        public MinoLinProgramConstant(IController controller, IRunningProcess process, string programName, string functionName,
                                        string varName, string value, int offset, IList<MinoLinProcessVariable> owner)
            : base(controller, process, programName, functionName, varName, offset, SymbolType_t.NAN, false, owner)
        {
            // Only a whole-number literal is typed INT; anything else that parses as a number
            // under invariant culture becomes FLOAT, so "1.5" is read the same on every locale.
            int intValue;

            // Preset the runtime value, so that it can be displayed in debuggers etc.
            if (int.TryParse(value, out intValue))
            {
                _variableValue = value;
                SymbolType = SymbolType_t.INT;
            }
            else
            {
                double floatValue;

                if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out floatValue))
                {
                    _variableValue = value;
                    SymbolType = SymbolType_t.FLOAT;
                }
                else
                {
                    // We might have got a constant expression, like '&h0020+&h0001'.
                    // In this case, we evaluate the value and pre-set a runtime value.
                    try
                    {
                        // An expression such as '&h0020+&h0001' goes through the arithmetic
                        // builder; any parse or evaluation exception is swallowed and the constant
                        // keeps no preset value.
                        string[] tokens = ArrayIndexProviderBuilder.Tokenize(value);

                        if (tokens.Length > 0)
                        {
                            IValueProvider valueProvider = ArithmeticExpressionBuilder.BuildExpression(tokens, 0, tokens.Length - 1, null, Singleton<MinoLinLiteralParser>.Instance);

                            if (valueProvider != null)
                            {
                                // A null result leaves the value null, so HasRuntimeValue stays
                                // false and UpdateRuntimeValue falls through to the base read.
                                _variableValue = valueProvider.ProvideValue()?.Value?.ToString();
                                SymbolType = SymbolType_t.FLOAT;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // do nothing
                    }
                }
            }
        }

        /// <summary>
        /// Updates the runtime value, unless a preset value is already held.
        /// </summary>
        /// <param name="context"/>
        /// <param name="force">True to force an update, even if already subscribed.</param>
        /// <param name="variableInstanceName">The fully qualified outermost variable, eg "/MyTask/MyFun/MyStructVar in "/MyTask/MyFun/MyStructVar.MyDoubleField".</param>
        /// <returns>True if succeeded in updating the value.</returns>
        public override bool UpdateRuntimeValue(ICommunicationsContext context, bool force, string variableInstanceName)
        {
            // A preset value never changes at runtime, so no controller read is made once one is
            // held.
            if (HasRuntimeValue)
            {
                return true;
            }

            // The variable instance name is dropped here; the base call always gets null.
            return base.UpdateRuntimeValue(context, force, null);
        }

        /// <summary>
        /// Unsubscribe (Always retain our variable value from the preset).
        /// </summary>
        public override void Unsubscribe()
        {
            // The base unsubscribe may clear the value, but the preset from the constructor must
            // survive so debuggers can still show it.
            string valueAnyway = _variableValue;

            base.Unsubscribe();

            _variableValue = valueAnyway;
        }
    }
}
