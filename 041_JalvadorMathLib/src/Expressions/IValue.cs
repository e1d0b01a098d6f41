/*
 * Common contract for typed evaluation results: a type name, a boxed value and a validity flag.
 */
using System;

namespace Jalvador.MathLib.Expressions
{
    public interface IValue
    {
        string Type { get; }
        object Value { get; }
        bool HasValidValue { get; set; }
    }
}
