/*
 * Provides the side panel for the association-editing mode; it binds to itself and reaches the
 * mode through Mode. Apply and Discard end the mode, keeping or restoring parents. List-item
 * buttons find their association through the clicked element's data context to exclude it or
 * toggle its visibility.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Jalvador.PlugIns.Visualization3D.Themes;
using Jalvador.SharedLibrary;
using Jalvador.Lib3D;

namespace Jalvador.PlugIns.Visualization3D.Modes
{
    partial class EditAssociationsPanel : ModePanel
    {
        EditAssociations _mode;        

        public EditAssociationsPanel(EditAssociations mode)
        {
            // Set before InitializeComponent so markup bindings resolve against the panel from the
            // start.
            DataContext = this;
            _mode = mode;
            InitializeComponent();
        }

        public EditAssociations Mode => _mode;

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

        /// <summary>
        /// Returns null when the sender is not a FrameworkElement or its data context is not an
        /// association; both handlers then do nothing.
        /// </summary>
        JointModifier.Assoc ItemFromDataContext(Object sender)
        {
            var fe = sender as FrameworkElement;
            if (fe != null)
                return fe.DataContext as JointModifier.Assoc;
            return null;
        }

        void OnEntityRemove(object sender, RoutedEventArgs e)
        {
            var entity = ItemFromDataContext(sender);
            if (entity != null)
                _mode.ExcludeEntity(entity);
        }

        void OnEntityShowHide(object o, EventArgs e)
        {            
            var entity = ItemFromDataContext(o);
            if(entity != null)
                entity.IsVisible = !entity.IsVisible;
        }

        internal void Select(JointModifier.Assoc a)
        {
            __ItemList.SelectedItem = a;
            __ItemList.ScrollIntoView(a);            
        }
    }
}
