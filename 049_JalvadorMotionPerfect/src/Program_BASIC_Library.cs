/*
 * A BASIC library program that registers with LibraryManager when built and unregisters on an
 * explicit dispose. Breakpoint and watch support also depend on controller features.
 */
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    public class Program_BASIC_Library : Program
    {
        public Program_BASIC_Library(Project p, FixedSuffixItemDescriptor descriptor, string name)
            : base(p, descriptor, name)
        {
            LibraryManager.Register(this);
        }

        protected override void OnDispose(bool isDisposing)
        {
            if (isDisposing)
                LibraryManager.Unregister(this);
            base.OnDispose(isDisposing);
        }

        public override bool BreakpointsSupported
        {
            // Breakpoints also need the base support, while watches need only the controller
            // feature; with no controller, both are false.
            get { return base.BreakpointsSupported && Controller != null && Controller.SupportsFeature("BASIC_Library_Breakpoints"); }
        }

        public override bool WatchVariablesSupported
        {
            get { return Controller != null && Controller.SupportsFeature("BASIC_Library_WatchVariables"); }
        }
    }
}
