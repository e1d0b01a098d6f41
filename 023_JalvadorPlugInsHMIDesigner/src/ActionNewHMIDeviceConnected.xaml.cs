/*
 * Shows the prompt that appears when a new HMI device connects, and records whether the caller
 * should ignore the device, add it, or bind it to an existing item. Each visible button stores its
 * choice in Action and sets the parent TaskDialogWindow's DialogResult to true, and the caller
 * reads Action afterwards. When the window closes, the device-event message setting is saved and
 * propagated only if its value changed while the dialog was open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Pelrorix.Windows.Controls;
using Jalvador.BaseLib;
using Jalvador.HMIComponents;
using Jalvador.PlugIns.HMIDesigner.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.HMIDesigner;

public partial class ActionNewHMIDeviceConnected : UserControl
{
	public enum UserChoice
	{
		Ignore,
		Add,
		Bind
	}

	private readonly TaskDialogWindow _parentWindow;
	private bool _canDisableWizard;
	/// <summary>
	/// Snapshot of the setting taken at construction. On close it is compared with the current
	/// value so that an unchanged setting is neither saved nor propagated.
	/// </summary>
	private bool _originalEnableDeviceEventUIMessages = Settings.Default.EnableDeviceEventUIMessages;

	public UserChoice Action { get; private set; }

	public ActionNewHMIDeviceConnected(TaskDialogWindow parentWindow, DesignItem.ConnectionInfo device, bool allowBindButton, bool canDisableWizard)
	{
		_canDisableWizard = canDisableWizard;
		_parentWindow = parentWindow;
		// Add is the default, so closing the window without pressing a button still reports Add.
		Action = UserChoice.Add;
		// DataContext is set before InitializeComponent so that markup bindings resolve against
		// the connecting device.
		base.DataContext = device;
		InitializeComponent();
		__checkBoxDisableMessage.Visibility = (canDisableWizard ? Visibility.Visible : Visibility.Collapsed);
		((ButtonBase)__buttonIgnore).Click += delegate
		{
			Action = UserChoice.Ignore;
			_parentWindow.DialogResult = true;
		};
		((ButtonBase)__buttonAdd).Click += delegate
		{
			Action = UserChoice.Add;
			_parentWindow.DialogResult = true;
		};
		// Without allowBindButton no click handler is attached, so Bind cannot be chosen. Hidden,
		// unlike Collapsed, keeps the button's layout space.
		if (allowBindButton)
		{
			((ButtonBase)__buttonBindToExisting).Click += delegate
			{
				Action = UserChoice.Bind;
				_parentWindow.DialogResult = true;
			};
		}
		else
		{
			((UIElement)__buttonBindToExisting).Visibility = Visibility.Hidden;
		}
		_parentWindow.Closed += delegate
		{
			if (_originalEnableDeviceEventUIMessages != Settings.Default.EnableDeviceEventUIMessages)
			{
				Settings.Default.Save();
				MPSingletons.App.PropagateSettingsChangesCrossDomains<Settings>();
			}
		};
	}

	private void DoNotDisplayThisMessage_Checked(object sender, RoutedEventArgs e)
	{
		// The hint tooltip opens only when disabling is allowed. StaysOpen false lets it close on
		// the next click elsewhere.
		if (_canDisableWizard && sender is UIElement element)
		{
			new ToolTip
			{
				Content = Jalvador.SharedLibrary.Properties.Localizable.StrYouCanReenableThisOptionFromSettingsPageLater,
				PlacementTarget = element,
				Placement = PlacementMode.Bottom,
				IsOpen = true,
				StaysOpen = false
			};
		}
	}
}
