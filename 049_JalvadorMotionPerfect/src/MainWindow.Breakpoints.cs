using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    public partial class MainWindow
    {
        /// <summary>
        /// True when one of the breakpoint navigators (installed under
        /// "MainWindow.Navigator.Breakpoints") shows the breakpoint in the container.
        /// </summary>
        public bool IsTarget(object container, IBreakpoint target)
        {
            foreach (INavigator<IBreakpoint> navigator in _breakpointNavigators)
            {
                if (navigator.IsTarget(container, target))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Shows the breakpoint's source through the first breakpoint navigator that can; false
        /// when none can (a null breakpoint included).
        /// </summary>
        public bool NavigateTo(IBreakpoint target)
        {
            if (target == null)
            {
                return false;
            }
            foreach (INavigator<IBreakpoint> navigator in _breakpointNavigators)
            {
                if (navigator.NavigateTo(target))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
