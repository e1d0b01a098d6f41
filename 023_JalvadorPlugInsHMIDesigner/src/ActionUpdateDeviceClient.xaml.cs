/*
 * Shows the prompt that asks whether to update the client on a connected device, in one of three
 * modes: forced upgrade, forced downgrade or optional upgrade. The constructor formats the client
 * and device versions, shows only the action button and message that match the mode, and wires
 * every button to store a choice in Action and set the parent window's DialogResult to true. The
 * forced-upgrade, forced-downgrade and optional-upgrade buttons all report Update. Keep-current
 * and no-updates report their own choices.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Jalvador.BaseLib;
using Jalvador.HMIComponents;
using Jalvador.PlugIns.HMIDesigner.Properties;
using Jalvador.SharedLibrary;
using Pelrorix.Windows.Controls;
namespace Jalvador.PlugIns.HMIDesigner;

public partial class ActionUpdateDeviceClient : UserControl
{
	public enum DialogMode
	{
		MustUpgrade,
		MustDowngrade,
		UpgradeOptional
	}

	public enum UserChoice
	{
		Update,
		KeepCurrent,
		NoUpdates
	}

	private readonly TaskDialogWindow _parentWindow;

	public UserChoice Action { get; private set; }

	public ActionUpdateDeviceClient(TaskDialogWindow parentWindow, string titleMessage, DesignItem.ConnectionInfo con, System.Version deviceVersion, DialogMode mode)
	{
		_parentWindow = parentWindow;
		// KeepCurrent is the default result when the window closes without a button press.
		Action = UserChoice.KeepCurrent;
		base.DataContext = con;
		string clientVersionText = ((Settings.Default.VersionFieldCheck > 3) ? con.ClientVer.ToString() : VersionCheck.FormatSmart(con.ClientVer));
		string deviceVersionText = ((Settings.Default.VersionFieldCheck > 3) ? deviceVersion.ToString() : VersionCheck.FormatSmart(deviceVersion));
		// Named elements exist only after InitializeComponent, so the texts computed above are
		// assigned from this point on.
		InitializeComponent();
		__textTitle.Text = titleMessage;
		__clientVersion.Text = clientVersionText;
		if (mode == DialogMode.MustUpgrade)
		{
			((UIElement)__buttonMustUpgrade).Visibility = Visibility.Visible;
			// The device version is placed into the localized message, and the result is set as
			// formatted inlines on the message element.
			StringToInlinesConverterExtensions.SetFormattedText(__message, string.Format(Localizable.StrUpgradeMsg, deviceVersionText));
		}
		else if (mode == DialogMode.MustDowngrade)
		{
			((UIElement)__buttonMustDowngrade).Visibility = Visibility.Visible;
			StringToInlinesConverterExtensions.SetFormattedText(__message, string.Format(Localizable.StrDowngradeMsg, deviceVersionText));
		}
		else
		{
			((UIElement)__buttonUpgradeOptional).Visibility = Visibility.Visible;
			StringToInlinesConverterExtensions.SetFormattedText(__message, string.Format(Localizable.StrUpgradeOptionalMsg, deviceVersionText));
		}
		((ButtonBase)__buttonNoUpdates).Click += delegate
		{
			Action = UserChoice.NoUpdates;
			_parentWindow.DialogResult = true;
		};
		((ButtonBase)__buttonMustUpgrade).Click += delegate
		{
			Action = UserChoice.Update;
			_parentWindow.DialogResult = true;
		};
		((ButtonBase)__buttonMustDowngrade).Click += delegate
		{
			Action = UserChoice.Update;
			_parentWindow.DialogResult = true;
		};
		// The optional-upgrade details are filled in for every mode, even when that button stays
		// hidden.
		__buttonHeaderUpgradeOptional.Details = string.Format(Localizable.StrUpgradeOptionalToXDetails, deviceVersionText);
		((ButtonBase)__buttonUpgradeOptional).Click += delegate
		{
			Action = UserChoice.Update;
			_parentWindow.DialogResult = true;
		};
		((ButtonBase)__buttonKeepCurrent).Click += delegate
		{
			Action = UserChoice.KeepCurrent;
			_parentWindow.DialogResult = true;
		};
	}
}
