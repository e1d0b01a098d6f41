using System.Collections.Generic;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.BasicSetup;

namespace Jalvador.DrivesLib.Views.BasicSetup.UIBuilders
{
    /// <summary>
    /// IUIBuilder for Basic setup view
    /// </summary>
    internal interface IUIBuilder
    {
        /// <summary>
        /// Builds  the Control/Window to be added to basic setup parameter panel as a child
        /// </summary>
        /// <param name="panel">The parent panel to which the windows will be added</param>
        /// <param name="module">The module to build the UI for</param>
        void Build(System.Windows.Markup.IAddChild panel, Module module);

        /// <summary>
        /// Gets the builder specific parameters of given drive
        /// </summary>
        /// <returns>The builder specific parameters of given drive</returns>
        IEnumerable<BasicSetupParameter> GetBuilderParameters();

        /// <summary>
        /// Validates for the given module
        /// </summary>
        /// <param name="module">The module to validate</param>
        void Validate(Module module);
    }
}
