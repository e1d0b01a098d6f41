namespace Jalvador.SharedLibrary.UIBuilder.Configuration
{
    using System.Windows;

    /// <summary>
    /// Interface to provide items access.
    /// </summary>
    public interface IConditionsContainer
    {
        /// <summary>
        /// Returns conditions with given name.
        /// </summary>
        /// <param name="id">Condition group identifier.</param>
        /// <returns>Found item or <c>null</c>.</returns>
        ConditionsGroup GetConditions(string id);
    }
}
