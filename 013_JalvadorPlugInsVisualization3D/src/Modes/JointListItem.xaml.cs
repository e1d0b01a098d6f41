/*
 * A list-item control that exposes an IsExpanded dependency property, defaulting to false, and
 * binds its inner expander to it. When the expander opens, the item's JointModifier reports itself
 * to its context as the suggested joint. When it closes, the child modes of the joint-properties
 * panel are ended.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Jalvador.PlugIns.Visualization3D.Modes
{
    /// <summary>
    /// Interaction logic for JointListItem.xaml
    /// </summary>
    partial class JointListItem : UserControl
    {
        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register(
            "IsExpanded", typeof(bool), typeof(JointListItem), new PropertyMetadata(false));

        public JointListItem()
        {
            InitializeComponent();
            // Source = this makes the binding read this control rather than the DataContext, which
            // holds the joint.
            System.Windows.Data.BindingOperations.SetBinding(__Expander, System.Windows.Controls.Expander.IsExpandedProperty,
                new System.Windows.Data.Binding("IsExpanded") { Source = this });
        }

        private void OnShowContextMenu_Click(object sender, RoutedEventArgs e)
        {
            __Expander.IsExpanded = !__Expander.IsExpanded;
        }

        private void OnJointPanel_Collapsed(object sender, RoutedEventArgs e)
        {
            __JointProperties.EndChildModes();
        }

        private void OnJointPanel_Expanded(object sender, RoutedEventArgs e)
        {
            // If the DataContext is null or anything other than a JointModifier, expanding leaves
            // the suggested joint unchanged.
            JointModifier _joint = DataContext as JointModifier;
            if (_joint != null)
            {
                _joint.Context.SetSuggestedJointModifier(_joint);
            }
        }

        public bool IsExpanded
        {
            get { return (Boolean)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }
    }
}
