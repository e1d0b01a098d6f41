using Jalvador.SharedLibrary;

namespace Jalvador.ProfilesLib.Views
{
    /// <summary>
    /// Interface that allows creating instances of modes used for
    /// navigating and editing a 2d profile preview.
    /// </summary>
    public interface IViewerModeFactory<TView>
    where TView : ICurvesView
    {
        /// <summary>
        /// ToEnum and FromEnum convert between ViewerModes values and IViewMode instances; FromEnum
        /// needs the navigator for the mode it creates.
        /// </summary>
        ViewerModes ToEnum( IViewMode viewMode );

        IViewMode FromEnum( ViewerModes viewMode, CurveViewNavigator<TView> navigator );
    }
}
