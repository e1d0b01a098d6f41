/*
 * A Button that opens its ContextMenu as a drop-down. The menu opens when the button is clicked
 * and has no Command, or when the templated "__arrow" button is clicked. On each template change,
 * TemplateInserter splices markup from an embedded resource into the ContentPresenter.
 * OnApplyTemplate then attaches the arrow's click handler. To show the menu, the control first
 * asks the framework's non-public popup service, through reflection, to raise the context-menu
 * opening at the mouse position. Only if that returns false does it place the menu below the
 * button itself.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Reflection;
using System.Windows.Input;
using System.Windows.Controls.Primitives; //PlacementMode

namespace Jalvador.SharedLibrary
{
	public class DropDownButton : System.Windows.Controls.Button
	{
		private static readonly Type _myType;

		/// <summary>
		/// Defaults: ArrowVisibility is Visible and ArrowDock is Right.
		/// </summary>
		public static readonly DependencyProperty ArrowVisibilityProperty; //Visibility property
		public static readonly DependencyProperty ArrowDockProperty; //Position Arrow

		static DropDownButton()
		{
			_myType = typeof(DropDownButton);

			ArrowVisibilityProperty = DependencyProperty.Register("ArrowVisibility", typeof(Visibility), _myType,
					new UIPropertyMetadata(Visibility.Visible));
			ArrowDockProperty = DependencyProperty.Register("ArrowDock", typeof(Dock), _myType,
					new PropertyMetadata(Dock.Right));

			DefaultStyleKeyProperty.OverrideMetadata(typeof(DropDownButton),
					new FrameworkPropertyMetadata(typeof(DropDownButton)));
		}

		public Visibility ArrowVisibility
		{
			get
			{
				return (Visibility)GetValue(ArrowVisibilityProperty);
			}
			set
			{
				SetValue(ArrowVisibilityProperty, value);
			}
		}

		public Dock ArrowDock
		{
			get
			{
				return (Dock)GetValue(ArrowDockProperty);
			}
			set
			{
				SetValue(ArrowDockProperty, value);
			}
		}

		protected override void OnTemplateChanged(ControlTemplate oldTemplate, ControlTemplate newTemplate)
		{
			base.OnTemplateChanged(oldTemplate, newTemplate);

			// Runs whenever the Template property changes, so a replaced template also receives
			// the inserted markup.
			TemplateInserter.InsertTemplateFromResource(this, typeof(ContentPresenter),
					"/JalvadorSharedLibrary;component/Resources/DropDownButtonCTI.xml");
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// If the template has no Button named "__arrow", nothing is wired up, and only a click
			// on the main button opens the menu.
			var arrow = Template.FindName("__arrow", this) as Button;

			if (arrow != null)
			{
				arrow.Click += OnArrowClick;
			}
		}

		protected override void OnClick()
		{
			// Any menu opened earlier is closed first. With no Command, it is reopened below. With
			// a Command set, the click only runs the command and leaves the menu closed.
			if (ContextMenu != null)
			{
				//close the ContextMenu if it was oppened by the Arrow button
				ContextMenu.IsOpen = false;
			}
			base.OnClick();
			if (Command != null)
				return;
			DisplayContextMenu();
		}

		protected void DisplayContextMenu()
		{
			if (this.ContextMenu == null)
			{
				return;
			}
			this.Focus();
			// Fallback when reflection fails: anchors the menu under the button and opens it only
			// if it is not already open.
			if (!this.ShowContextMenuUsingReflection())
			{
				this.ContextMenu.PlacementTarget = this;
				this.ContextMenu.Placement = PlacementMode.Bottom;
				if (!ContextMenu.IsOpen)
					this.ContextMenu.IsOpen = true;
			}
		}

		private bool ShowContextMenuUsingReflection()
		{
			// context menu placement is top/left by default and pops up at the mouse position
			Point point = Mouse.PrimaryDevice.GetPosition(this);

			// we bounce through the assembly loader since the target framework might be WPF 4.0 and not WPF4.5
			// using reflection like this will not work on older WPF framework versions (only on WPF 4.0 and theoretically 4.5)

			Assembly asm = Assembly.GetAssembly(typeof(FrameworkElement));

			if (asm == null)
			{
				return false;
			}

			Type classType = asm.GetType("System.Windows.Controls.PopupControlService");

			if (classType == null)
			{
				return false;
			}

			// Reads the non-public static Current property. A null service makes the method return
			// false, which triggers the fallback placement.
			object popupControlService = classType.InvokeMember(
					"Current",
					BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.GetProperty,
					null,
					null,
					null
					);

			if (popupControlService == null)
			{
				return false;
			}

			// Passes this button, the mouse coordinates relative to it, and true. The bool
			// returned decides whether DisplayContextMenu still places the menu by hand.
			return (bool)classType.InvokeMember(
					"RaiseContextMenuOpeningEvent",
					BindingFlags.InvokeMethod | BindingFlags.NonPublic | BindingFlags.Instance,
					null,
					popupControlService,
					new object[] { this, point.X, point.Y, true }
					);
		}

		private void OnArrowClick(object sender, RoutedEventArgs e)
		{
			// Marks the arrow's Click as handled so it does not keep bubbling to Click listeners
			// further up the tree. The menu is opened directly instead.
			e.Handled = true;
			DisplayContextMenu();
		}
	}
}
