namespace Jalvador.HMIComponents.Editor
{
    using System.Collections.Generic;
    using System.Windows.Controls;
    using Jalvador.HMIComponents;

    /// <summary>
    /// Interface for a focused edit mode object.
    /// </summary>
    public interface IMode_FocusedEdit : IMode
    {
        /// <summary>
        /// A collection of <c>ControlHost</c> that are highlighted during mode.
        /// </summary>
        IEnumerable<ControlHost> HighlightedControls { get; set; }
    }
}
