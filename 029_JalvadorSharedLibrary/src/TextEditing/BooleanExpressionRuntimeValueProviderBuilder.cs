namespace Jalvador.SharedLibrary.TextEditing
{
  using System.Collections.Generic;
  using System.Diagnostics.CodeAnalysis;

  using Jalvador.BaseLib;
  using Jalvador.MathLib.Expressions;

  /// <summary>
  /// Provides builds for IRuntimeObject interface implementing objects that are able to evaluate simple boolean expressions.
  /// </summary>
  [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Module", Justification = "The name Module is actually often used in the realm of math libraries where this class is used, so that we stick to the conventions of this domain here.")]
  public class BooleanExpressionRuntimeValueProviderBuilder
  {
    /// <summary>
    /// Builds a boolean condition over live values. The returned object keeps the variables the
    /// condition reads so they can be subscribed together.
    /// </summary>
    public static IProcessVariable BuildSimpleExpression
    (
      string text,
      int lineIndex,
      int start,
      int length,
      ArrayIndexProviderBuilder arrayIndecesProvider
    )
    {
      string[] tokens = ArrayIndexProviderBuilder.Tokenize(text.Substring(start, length));

      // we wrap the linktokens to be global process variables in this subscription request
      IEnumerable<IProcessVariable> requestedVariables = arrayIndecesProvider.RequestVariables(lineIndex);

      IValueProvider module = BooleanExpressionBuilder.BuildExpression(tokens, 0, tokens.Length - 1, arrayIndecesProvider, Singleton<MinoLinLiteralParser>.Instance);

      // The frame is released before the provider is wrapped. The requestedVariables list was
      // captured beforehand and stays valid.
      arrayIndecesProvider.ReleaseVariables();

      return new BooleanExpressionRuntimeValueProvider(module, requestedVariables);
    }
  }
}
