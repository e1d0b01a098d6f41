namespace Jalvador.SharedLibrary.UIBuilder.Expressions
{
    using System.Windows.Controls;

    /// <summary>
    /// Interface helps to get expression value.
    /// </summary>
    /// <typeparam name="T">The calculation result type.</typeparam>
    public interface IExpressionContainer<out T>
    {
        /// <summary>
        /// The calculated value.
        /// </summary>
        T Value { get; }

        /// <summary>
        /// Occurs when the value is changed.
        /// </summary>
        event System.EventHandler ValueChanged;
    }
}
