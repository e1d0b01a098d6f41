using System.Windows;
using System.Windows.Input;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.Visualization3D.Modes
{
    /// <summary>
    /// A ViewMode that allows for interaction with a <seealso cref="ViewNavigator3D"/>
    /// Allows for hierarchization to be performed
    /// </summary>
    public class ViewModeBase3D : ViewModeBase<ViewNavigator3D>
    {
        /// <summary>
        /// Base for 3D view modes; Escape is set as the cancel key for every derived mode unless it
        /// overrides it.
        /// </summary>
        public ViewModeBase3D(ViewNavigator3D nav,ComponentResourceKey cursorKey, MouseButton defaultTrackBtn)
            : base(nav, cursorKey, defaultTrackBtn)
        {
            this.CancelKey = Key.Escape;
        }

        /// <summary>
        /// Ends only the child modes started under this one, leaving this mode running.
        /// </summary>
        public bool EndChildModes() { return _nav.ModeManager.EndChildModesOf(this, true, false); }
    }
}
