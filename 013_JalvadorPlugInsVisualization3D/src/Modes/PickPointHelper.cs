/*
 * Lets the user pick one 3D point in the viewport, seeded from the getter, and hands the picked
 * point to the setter. Constructing the helper starts the pick mode at once. The parent panel
 * stays collapsed until the mode ends, and a cancelled pick leaves the value untouched.
 */
using SharpDX;
using System;
using System.Windows.Input;
using Jalvador.SharedLibrary;


namespace Jalvador.PlugIns.Visualization3D.Modes
{
    internal class PickPointHelper
    {
        private ICadRoboEditContext _context;
        private ModePanel _parentPanel;
        private Action<Vector3> _setter;

        public PickPointHelper(
            ICadRoboEditContext context,
            ModePanel parentPanel,
            string title,
            Func<Vector3> getter,
            Action<Vector3> setter)
        {
            _context = context ?? throw new ArgumentNullException(nameof(context));
            _parentPanel = parentPanel ?? throw new ArgumentNullException(nameof(parentPanel));
            // The getter is checked but not stored, because it is read only once below to seed the
            // mode's starting point.
            if (getter == null)
            {
                throw new ArgumentNullException(nameof(getter));
            }

            _setter = setter ?? throw new ArgumentNullException(nameof(setter));
            PickPoint pickPoint = new PickPoint(
                context.Navigator,
                MouseButton.Left,
                0,
                context.CadRoboVisual)
            {
                CancelKey = Key.Escape,
                Title = title,
                Behaviour = ViewModeBehaviour.LocalModeData
            };
            pickPoint.Point = getter();
            // The parent panel is collapsed for the length of the pick and expanded again only in
            // the Ended handler.
            _parentPanel.IsExpanded = false;
            // Subscribing before StartMode means the handler is in place however soon the mode
            // ends.
            pickPoint.Ended += this.OnPickAxisOriginModeEnded;
            context.Navigator.ModeManager.StartMode(pickPoint, null);
        }

        public void OnPickAxisOriginModeEnded(object sender, EventArgs e)
        {
            // Other senders are ignored, and in that case the panel is not re-expanded.
            if (sender is PickPoint pickPoint)
            {
                if (!pickPoint.IsCanceled)
                {
                    _setter(pickPoint.Point);
                }
                _parentPanel.IsExpanded = true;
            }
        }
    }
}
