/*
 * Holds the inputs for adding a joint: a joint type picked from a context menu and a parent joint
 * picked from a selector. Both are stored in dependency properties so the XAML can bind to them.
 * The constructor makes the control its own data context, so those bindings and Context resolve
 * against this instance.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Jalvador.Lib3D.Model;
using Jalvador.PlugIns.Visualization3D.Modes;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.Visualization3D
{
	internal partial class AddNewJointControl : UserControl
	{
		internal AddNewJointControl(ICadRoboEditContext context)
		{
			context.ThrowOnNull("context");

			this.Context = context;
			// Set before InitializeComponent so bindings created while the markup loads already
			// see this control as their source.
			this.DataContext = this;

			this.InitializeComponent();
		}

		private void OnJointType_Click(object sender, RoutedEventArgs e)
		{
			// Opens the menu stored under "JointTypeContextMenu" and passes it this control and
			// the clicked element.
			Visualization3DResourceDictionary.OpenDynamicContextMenu(this,
				"JointTypeContextMenu",
				this,
				(UIElement)sender);
		}

		public object Context { get; private set; }

		public bool ExpandOnCreate { get; set; }

		/// <summary>
		/// A dependency property so the picked menu entry can be bound; it starts at the enum's
		/// default value.
		/// </summary>
		public Joint.JointType JointType
		{
			get	{ return (Joint.JointType)this.GetValue(JointTypeProperty); }
			set { this.SetValue(JointTypeProperty, value); }
		}

		internal JointModifier ParentJoint
		{
			get { return (JointModifier)this.GetValue(ParentJointProperty); }
			set { this.SetValue(ParentJointProperty, value); }
		}

		public static readonly DependencyProperty JointTypeProperty =
			DependencyProperty.Register("JointType",
				typeof(Joint.JointType),
				typeof(AddNewJointControl),
				new PropertyMetadata(default(Joint.JointType)));

		public static readonly DependencyProperty ParentJointProperty =
			DependencyProperty.Register("ParentJoint",
				typeof(JointModifier),
				typeof(AddNewJointControl));

		[SuppressMessage("Microsoft.Design", "CA1007:UseGenericsWhereAppropriate")]
		private void OnParent_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Only a newly added item changes the parent. A change with nothing added leaves it as
			// it is, and an added item that is not a JointModifier sets it to null.
			if (e.AddedItems != null && e.AddedItems.Count > 0)
			{
				this.ParentJoint = e.AddedItems[0] as JointModifier;
			}
		}
	}
}
