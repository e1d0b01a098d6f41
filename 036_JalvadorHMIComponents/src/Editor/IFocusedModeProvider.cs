namespace Jalvador.HMIComponents.Editor
{
    using System.Windows;
    using Jalvador.HMIComponents;
    using Jalvador.TGDLib;

    /// <summary>
    /// Provides a generic way for a HMI control to provide a focusd edit mode.
    /// </summary>
    public interface IFocusedModeProvider
    {
        /// <summary>
        /// Full type name of the control this provider is for.
        /// </summary>
        string ControlTypeFullName { get; }

        /// <summary>
        /// Called prior to asking for <c>ExtendUI</c>, to build
        /// UI objects that may be needed to display.
        /// </summary>
        void PrepareForDisplay();

        /// <summary>
        /// The control host in which we enter focused mode.
        /// </summary>
        ControlHost ControlHost { get; }

        /// <summary>
        /// Tool tip to be displayed on hover.
        /// </summary>
        string ToolTip { get; }

        /// <summary>
        /// Returns an element that is to be added to the focused edit overlay.
        /// </summary>
        /// <param name="mode">Mode instance that is calling this.</param>
        /// <returns>UI element which can be null if there is no UI or
        /// no changes of the UI.</returns>
        FrameworkElement ExtendUI(IMode_FocusedEdit mode);

        /// <summary>
        /// Path the canvas element to show in the focused mode.
        /// </summary>
        string ControlIconPath { get; }
    }

}
