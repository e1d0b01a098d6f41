/*
 * Shows a floating toolbar beside a picked part and binds it to that part's association through
 * DataContext. From the toolbar the user can toggle the part's visibility, re-attach it through a
 * joint context menu, or attach it to the suggested joint modifier. Activate must run before any
 * handler, because it stores the edit context the menu handlers read, and Deactivate clears both
 * that context and the binding. Opening the assignment menu releases mouse capture and stops the
 * toolbar from closing on mouse leave; the menu's Closed handler restores both.
 */
namespace Jalvador.PlugIns.Visualization3D.Modes
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using Jalvador.PlugIns.Visualization3D.Themes;
    using Jalvador.SharedLibrary;
    using Windows.Native;
    
    internal partial class PartInfoInPlaceToolBar: InPlaceToolBar {
        /// <summary>
        /// Null between Deactivate and the next Activate, and dereferenced by the menu handlers.
        /// </summary>
        ICadRoboEditContext _context;

        public PartInfoInPlaceToolBar() {
            this.InitializeComponent();
        }

        internal void Activate(JointModifier.Assoc part, ICadRoboEditContext context, double x, double y, Canvas host) {
            part.ThrowOnNull(nameof(part));
            context.ThrowOnNull(nameof(context));

            // The suggestion is read only here, so it is a snapshot taken when the toolbar opens.
            SuggestedAssoc = context.GetSuggestedJointModifier();

            this.DataContext = part;
            _context = context;

            Activate(x, y, host);
        }

        private static Type MyType = typeof(PartInfoInPlaceToolBar);

        public static readonly DependencyProperty SuggestedAssocProperty = DependencyProperty.Register(
                nameof(SuggestedAssoc), typeof(JointModifier), MyType, new PropertyMetadata(null));

        protected override void Deactivate() {
            base.Deactivate();
            this.DataContext = null;
            _context = null;
        }

        private void OnHidePart_Click(object sender, EventArgs e) {
            var ass = this.DataContext as JointModifier.Assoc;
            if (ass != null) {
                ass.IsVisible = !ass.IsVisible;
            }
        }

        private void OnAssocTargetContextMenuItem_Click(object sender, EventArgs e) {
            var ass = this.DataContext as JointModifier.Assoc;
            if (ass != null) {
                var model = ((FrameworkElement)sender).DataContext as JointModifier;
                ass.AssociateTo(model);
                // When the clicked item's data is not a JointModifier, model is null, so the part
                // becomes visible and the suggestion is set to null.
                ass.IsVisible = model?.IsVisible ?? true;
                _context.SetSuggestedJointModifier(model);
            }
        }

        private void OnOpenAssignmentContextMenu_Click(object sender, RoutedEventArgs e) {
            var menu = this.TryFindResource("AssocContextMenu") as ContextMenu;
            if (menu != null) {
                // Mouse capture is released so the menu can take mouse input; the Closed handler
                // captures the mouse again.
                UnhookMouseCapture();

                menu.PlacementTarget = (UIElement)sender;
                menu.Placement = PlacementMode.Bottom;
                // The items are rebuilt on every opening from the context's current joints.
                menu.ItemsSource = ModesResourceDictionary.GetJointMenuItemSource(_context.AllJoints, _context.CadRoboVisual);
                // Keeps the toolbar open while the pointer is over the menu outside it.
                DeactivateOnMouseLeave = false;

                // ModesResourceDictionary's handlers find this association by walking up to the
                // ContextMenu and reading its DataContext.
                menu.DataContext = this.DataContext;
                menu.IsOpen = true;
            }
        }

        private void OnAssocTargetContextMenu_Closed(object sender, RoutedEventArgs e) {
            this.CaptureMouse();
            DeactivateOnMouseLeave = true;
            var menu = sender as ContextMenu;
            if (menu != null) {
                // Clearing the DataContext keeps the shared menu resource from holding on to the
                // part after it closes.
                menu.DataContext = null;
            }
        }

        public JointModifier SuggestedAssoc {
            get { return (JointModifier)GetValue(SuggestedAssocProperty); }
            set { SetValue(SuggestedAssocProperty, value); }
        }

        private void OnAssignToSuggested_Click(object sender, RoutedEventArgs e) {
            // Acts only when there is both a suggestion and a bound association.
            if (SuggestedAssoc != null && this.DataContext is JointModifier.Assoc) {
                ((JointModifier.Assoc)this.DataContext).AssociateTo(SuggestedAssoc);
            }
        }
    }
}
