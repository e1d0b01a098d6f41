namespace Jalvador.SharedLibrary.UIBuilder.View.UIBuilders
{
    using System.Collections.Generic;
    using System.Windows.Markup;
    using Configuration;

    /// <summary>
    /// Defines UI building methods.
    /// </summary>
    /// <typeparam name="T">Type of an item to build on UI.</typeparam>
    public interface IUIBuilder<T> where T : class
    {
        /// <summary>
        /// Builds the UI content.
        /// </summary>
        /// <param name="panel">The element where UI is built.</param>
        /// <param name="dataContext">The data context of an item.</param>
        /// <param name="sizeMonitor">The size monitor.</param>
        void Build(IAddChild panel, IUIBuilderDataContext<T> dataContext, IElementsSizeMonitor sizeMonitor);

        /// <summary>
        /// Gets the builder parameters.
        /// </summary>
        /// <returns>Parameters used by specific builder.</returns>
        IEnumerable<UISetupParameter> GetBuilderParameters();

        /// <summary>
        /// Validates all known parameters.
        /// </summary>
        /// <param name="dataContext">The data context to get items.</param>
        void Validate(IUIBuilderDataContext<T> dataContext);
    }
}
