/*
 * Declares the contracts expressions rely on: parsing text into a value, supplying a typed value
 * on demand, and creating a value provider for a token.
 */
using System;
using System.Numerics;

namespace Jalvador.MathLib.Expressions
{
    #region Value interfaces
    public interface IValueParser
    {
        bool TryParse(string value, out IValue result);
    }

    public interface IValueProvider
    {
        string Type { get; }
        IValue ProvideValue();
    }

    public interface IExternalValueProvider
    {
        IValueProvider CreateProvider(string token);
    }
    #endregion

}
