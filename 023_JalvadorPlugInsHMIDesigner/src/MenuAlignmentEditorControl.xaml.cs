/*
 * Exposes two anchor values and an image by taking ownership of SelectMenuAlignmentControl's
 * dependency properties, with a change callback that raises Modified. A host sets the initial
 * values and then subscribes, so it is notified only of later edits.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Jalvador.PlugIns.HMIDesigner
{
	public partial class MenuAlignmentEditorControl : UserControl
	{
		static MenuAlignmentEditorControl()
		{
			// AddOwner lets this control share the same properties, each given OnPropertyChanged
			// as its change callback.
			SelectMenuAlignmentControl.Anchor1Property.AddOwner(typeof(MenuAlignmentEditorControl), new PropertyMetadata(OnPropertyChanged));
			SelectMenuAlignmentControl.Anchor2Property.AddOwner(typeof(MenuAlignmentEditorControl), new PropertyMetadata(OnPropertyChanged));
			SelectMenuAlignmentControl.AnchorImageProperty.AddOwner(typeof(MenuAlignmentEditorControl), new PropertyMetadata(OnPropertyChanged));
		}

		private static void OnPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Changes on any other sender type are ignored, and nothing is raised when there are
			// no subscribers.
			MenuAlignmentEditorControl c = sender as MenuAlignmentEditorControl;
			if (c != null)
			{
				if (c.Modified != null)
				{
					c.Modified(c, EventArgs.Empty);
				}
			}
		}

		public event EventHandler Modified;

		/// <summary>
		/// Constructor for the control
		/// </summary>
		public MenuAlignmentEditorControl()
		{
			InitializeComponent();
		}

		public System.Windows.Forms.AnchorStyles Anchor1
		{
			// The getter casts the stored value back to the Windows Forms AnchorStyles enum.
			get { return (System.Windows.Forms.AnchorStyles)GetValue(SelectMenuAlignmentControl.Anchor1Property); }
			set { SetValue(SelectMenuAlignmentControl.Anchor1Property, value); }
		}

		public System.Windows.Forms.AnchorStyles Anchor2
		{
			get { return (System.Windows.Forms.AnchorStyles)GetValue(SelectMenuAlignmentControl.Anchor2Property); }
			set { SetValue(SelectMenuAlignmentControl.Anchor2Property, value); }
		}

		public System.Windows.Media.ImageSource AnchorImage
		{
			// Changing the image also raises Modified, just as the two anchors do.
			get { return (System.Windows.Media.ImageSource) GetValue(SelectMenuAlignmentControl.AnchorImageProperty); }
			set { SetValue(SelectMenuAlignmentControl.AnchorImageProperty, value); }
		}
	}
}
