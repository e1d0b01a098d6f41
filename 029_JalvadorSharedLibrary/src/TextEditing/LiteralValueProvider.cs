namespace Jalvador.SharedLibrary.TextEditing
{
  using System;

  using Jalvador.MathLib.Expressions;

  /// <summary>
  /// Provides access to a literal value (represented by IValue objects).
  /// </summary>
  class LiteralValueProvider : IValueProvider
  {
    private IValue _literal;

    public LiteralValueProvider(IValue literal)
    {
      _literal = literal;
    }

    public string Type
    {
      get { return _literal.Type; }
    }

    public IValue ProvideValue()
    {
      return _literal;
    }
  }
}
