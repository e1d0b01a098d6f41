/*
 * Runs one interactive direction pick. The constructor seeds a PickDirection view mode from the
 * given getters, collapses the parent panel and starts the mode. When the mode ends, the handler
 * writes the picked values back through the setters and expands the panel again.
 */
using SharpDX;
using System;
using System.Windows.Input;

namespace Jalvador.PlugIns.Visualization3D.Modes
{
    internal class PickDirectionHelper
    {
        private ICadRoboEditContext _context;
        private ModePanel _parentPanel;
        private Action<Vector3> _setterDir;
        private Action<Vector3> _setterOrg;

        /// <summary>
        /// The origin getter and setter are optional and independent: one seeds the origin, the
        /// other writes it back, so either may be passed without the other.
        /// </summary>
        public PickDirectionHelper(ICadRoboEditContext context, ModePanel parentPanel, string title, Func<Vector3> getterDir, Action<Vector3> setterDir, Func<Vector3> getterOrg = null, Action<Vector3> setterOrg = null)
        {
            _context = context ?? throw new ArgumentNullException("context");
            _parentPanel = parentPanel ?? throw new ArgumentNullException("parentPanel");
            // getterDir is validated but not stored, because it is read only once, below, to seed
            // the mode.
            if (getterDir == null) throw new ArgumentNullException("getterDir");
            _setterDir = setterDir ?? throw new ArgumentNullException("setterDir");
            _setterOrg = setterOrg;

            PickDirection modeImpl = new PickDirection(context.Navigator, MouseButton.Left, context.CadRoboVisual)
            {
                CancelKey = Key.Escape,
                Title = title,
                Behaviour = Jalvador.SharedLibrary.ViewModeBehaviour.IgnoreTerminating
            };

            if (getterOrg != null)
                modeImpl.Origin = getterOrg();

            modeImpl.Direction = getterDir();

            parentPanel.IsExpanded = false;

            // The end handler is attached before StartMode, so the result is delivered even if the
            // mode ends at once.
            modeImpl.Ended += OnPickAxisDirectionModeEnded;
            context.Navigator.ModeManager.StartMode(modeImpl);
        }

        private void OnPickAxisDirectionModeEnded(object sender, EventArgs e)
        {
            PickDirection modeObj = sender as PickDirection;
            if (modeObj != null)
            {
                // A cancelled pick leaves every target value unchanged.
                if (!modeObj.IsCanceled)
                {
                    Vector3 normalDir = modeObj.Direction;
                    // The direction is scaled to unit length before it is stored, so (0, 0, 2) is
                    // written as (0, 0, 1).
                    normalDir.Normalize();

                    if (_setterOrg != null)
                        _setterOrg(modeObj.Origin);
                    _setterDir(normalDir);
                }
                // The panel is expanded again whether or not the pick was cancelled.
                _parentPanel.IsExpanded = true;
            }
        }
    }
}
