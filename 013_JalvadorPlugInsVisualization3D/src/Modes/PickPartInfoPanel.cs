/*
 * Provides the side panel for the part-picking mode; it binds to that mode and lists every part of
 * its context. Apply and Discard end the mode without or with cancelling. Each list item offers a
 * visibility toggle and a context menu whose items are built from the context's joints and root
 * visual.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Jalvador.Lib3D;
using Jalvador.Lib3D.Render;
using Jalvador.PlugIns.Visualization3D.Properties;
using Jalvador.PlugIns.Visualization3D.Themes;
using Jalvador.SharedLibrary;
using static Jalvador.SharedLibrary.ColorPalette;

namespace Jalvador.PlugIns.Visualization3D.Modes
{
    partial class PickPartInfoPanel : ModePanel
    {
        PickPartInfo _mode;

        public PickPartInfoPanel(PickPartInfo mode)
        {
            // Checked before the mode is used as data context or as the list source.
            mode.ThrowOnNull(nameof(mode));

            _mode = mode;
            DataContext = mode;

            InitializeComponent();
            // Set after InitializeComponent, once the named list exists.
            __lstAssociation.ItemsSource = _mode.Context.AllParts;
        }

        public PickPartInfo Mode => _mode;

        protected override bool OnApply()
        {
            _mode.End(false);
            return true;
        }

        protected override bool OnDiscard()
        {
            _mode.End(true);
            return true;
        }
        
        void OnListVisuals_SelectionChanged(object sender, EventArgs e)
        {
            // Scrolls a newly selected part into view; a cleared selection is ignored.
            if (__lstAssociation.SelectedItem != null)
                __lstAssociation.ScrollIntoView(__lstAssociation.SelectedItem);
        }

        void OnAssocVisibilityExtra_Click(object sender, RoutedEventArgs e)
        {
            var assoc = sender.GetDataContext<JointModifier.Assoc>();
            if (assoc != null)
            {
                // Opens the menu named AssocContextMenu for the clicked part, anchored at the
                // clicked element, with items built from all joints and the root visual.
                Visualization3DResourceDictionary.OpenDynamicContextMenu(this, "AssocContextMenu", assoc, (UIElement)sender,
                    ModesResourceDictionary.GetJointMenuItemSource(
                        _mode.Context.AllJoints, _mode.Context.CadRoboVisual));
            }
        }

        void OnAlternateAssocVisibility_Click(object sender, RoutedEventArgs e)
        {            
            var assoc = sender.GetDataContext<JointModifier.Assoc>();
            // Toggles the part's visibility; a sender without an association data context does
            // nothing.
            if(assoc != null)
                assoc.IsVisible = !assoc.IsVisible;
        }
    }
}
