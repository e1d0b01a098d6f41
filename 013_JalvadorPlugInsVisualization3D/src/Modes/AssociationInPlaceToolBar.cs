/*
 * Binds one render target to an in-place toolbar. Activate rejects a null target, makes it the
 * data context, then lets the base class place, show and capture the mouse. Deactivate clears the
 * data context only after the base has detached and hidden the toolbar.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using Jalvador.PlugIns.Visualization3D.Themes;
using Jalvador.Lib3D.Render;

namespace Jalvador.PlugIns.Visualization3D.Modes
{
    /// <summary>
    /// Interaction logic for AssociationInPlaceToolBar.xaml
    /// </summary>
    public partial class AssociationInPlaceToolBar : InPlaceToolBar
    {
        public AssociationInPlaceToolBar()
        {
            InitializeComponent();
        }

        internal void Activate(IRenderTarget assoc, double x, double y, Canvas host)
        {
            if (assoc == null)
            {
                throw new ArgumentNullException(nameof(assoc));
            }

            // Set before the base Activate measures the control, so bound content is in place when
            // its height is taken.
            DataContext = assoc;
            Activate(x, y, host);
        }

        protected override void Deactivate()
        {
            base.Deactivate();
            DataContext = null;
        }
    }
}
