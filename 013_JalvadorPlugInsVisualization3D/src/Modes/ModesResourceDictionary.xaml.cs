/*
 * Keeps one instance per thread of a XAML resource dictionary and holds the click handlers for its
 * menus: choosing which joint a part is attached to, and changing a joint's type. The handlers
 * learn what to change in two steps. The clicked item's DataContext is the chosen value. A search
 * up the visual tree finds the owning ContextMenu, whose DataContext is the object to modify.
 * GetJointMenuItemSource builds the item list these menus show, with a leading "not attached"
 * entry whose DataContext is the robot visual.
 */
namespace Jalvador.PlugIns.Visualization3D.Modes {
    using System;
    using System.Collections;
    using System.Windows;
    using System.Windows.Controls;
    using static Jalvador.Lib3D.Model.Joint;
    using Jalvador.Lib3D.Render;
    using Jalvador.PlugIns.Visualization3D.Properties;
    using Jalvador.SharedLibrary;

    internal partial class ModesResourceDictionary {
        /// <summary>
        /// ThreadStatic gives each thread its own instance, so the dictionary belongs to the thread
        /// that first read Instance, and the unlocked lazy creation below cannot race.
        /// </summary>
        [ThreadStatic]
        static ModesResourceDictionary _instance;

        #region Constructor and Singletone

        public ModesResourceDictionary() {
            InitializeComponent();
        }

        public static ModesResourceDictionary Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ModesResourceDictionary();
                }

                return _instance;
            }
        }

        private void OnRequestBringIntoViewHandleForVerticalToggleButton(object sender, RequestBringIntoViewEventArgs e) {
            // Marking the request handled stops it from reaching ancestors that would otherwise
            // act on it.
            e.Handled = true;
        }

        private void OnAssocTargetContextMenuItem_Click(object sender, EventArgs e) {
            // The "not attached" entry carries the robot visual as its DataContext, so choosing it
            // attaches the part to that visual instead of to a joint.
            var submenu = sender.GetDataContext<IRenderTarget>();
            if (submenu != null) {
                var menu = UIExtensions.FindVisualParent<ContextMenu>(sender as DependencyObject, int.MaxValue);
                if (menu != null) {
                    var part = menu.GetDataContext<JointModifier.Assoc>();
                    // If the part is already attached to the chosen target, nothing changes,
                    // including the suggestion.
                    if (part != null && part.ParentVisual != submenu) {
                        part.AssociateTo(submenu);
                        // The part's visibility follows the new target: a joint modifier's
                        // IsVisible, or otherwise the inverse of Hidden.
                        part.IsVisible = submenu is JointModifier 
                            ? ((JointModifier)submenu).IsVisible 
                            : !submenu.Hidden;
                        var jm = submenu as JointModifier;
                        if (jm != null) {
                            // The chosen joint becomes the suggestion used later for Ctrl-click
                            // fast attach and for "assign to suggested".
                            jm.Context.SetSuggestedJointModifier(jm);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The array has one more slot than there are joints: for 3 joints it has 4 items, with the
        /// "not attached" MenuItem at index 0. An empty list yields only that item.
        /// </summary>
        internal static IEnumerable GetJointMenuItemSource(IList joints, IRenderTarget cadRobo) {
            var items = new object[joints.Count + 1];
            items[0] = new MenuItem() { Header = Localizable.StrNotAttached, DataContext = cadRobo };
            int i = 1;
            foreach (var j in joints) {
                items[i++] = j;
            }
            return items;
        }

        private void OnJointTypeChange_Click(object sender, RoutedEventArgs e) {
            var jType = sender.GetDataContext<JointType>();
            var menu = UIExtensions.FindVisualParent<ContextMenu>(sender as DependencyObject, int.MaxValue);
            // The menu's DataContext is tried as three kinds of target in this order, and the
            // first match takes the type. If none matches, nothing changes.
            if (menu != null) {
                var jModifier = menu.GetDataContext<JointModifier>();
                if (jModifier != null) {
                    jModifier.JointType = jType;
                    return;
                }

                var deltaRobot = menu.GetDataContext<PickDelta3AxisRobot>();
                if (deltaRobot != null) {
                    deltaRobot.ActiveAxisType = jType;
                    return;
                }

                var univJoint = menu.GetDataContext<PickUniversalJoint>();
                if (univJoint != null) {
                    univJoint.ActiveAxisType = jType;
                    return;
                }
            }
        }

        #endregion
    }
}
