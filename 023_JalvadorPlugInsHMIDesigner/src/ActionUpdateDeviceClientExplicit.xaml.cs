/*
 * Shows the prompt for an explicit client update. It compares the update version with the current
 * client version and shows either an upgrade or a downgrade button, each titled with the versions
 * involved. Both of those buttons report ApplyDefaultVersion, and the load-from-file button
 * reports LoadFromFile. Every button sets the parent window's DialogResult to true. Closing the
 * window without a button leaves Cancel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Jalvador.PlugIns.HMIDesigner.Properties;
using Pelrorix.Windows.Controls;
namespace Jalvador.PlugIns.HMIDesigner;

public partial class ActionUpdateDeviceClientExplicit : UserControl
{
	public enum UserChoice
	{
		ApplyDefaultVersion,
		LoadFromFile,
		Cancel
	}

	public enum DialogMode
	{
		Upgrade,
		Downgrade
	}

	private readonly TaskDialogWindow _parentWindow;

	public UserChoice Action { get; private set; }

	public ActionUpdateDeviceClientExplicit(TaskDialogWindow parentWindow, System.Version clientVersion, System.Version updateVersion)
	{
		_parentWindow = parentWindow;
		Action = UserChoice.Cancel;
		InitializeComponent();
		// Only a Greater result, which uses the VersionFieldCheck setting, shows the upgrade
		// button. Any other result, including equal versions, shows the downgrade button.
		if (VersionCheck.Compare(updateVersion, clientVersion, Settings.Default.VersionFieldCheck) == VersionCheck.VersionCompare.Greater)
		{
			__buttonUpgradeHeader.Title = string.Format(Localizable.StrUpgradeToX, updateVersion);
			__buttonUpgradeHeader.Details = string.Format(Localizable.StrUpgradeFromVersionXToVersionY, clientVersion, updateVersion);
			((UIElement)__buttonUpgrade).Visibility = Visibility.Visible;
		}
		else
		{
			__buttonDowngradeHeader.Title = string.Format(Localizable.StrDowngradeToX, updateVersion);
			__buttonDowngradeHeader.Details = string.Format(Localizable.StrDowngradeFromVersionXToVersionY, clientVersion, updateVersion);
			((UIElement)__buttonDowngrade).Visibility = Visibility.Visible;
		}
		((ButtonBase)__buttonUpgrade).Click += delegate
		{
			Action = UserChoice.ApplyDefaultVersion;
			_parentWindow.DialogResult = true;
		};
		((ButtonBase)__buttonLoadFromFile).Click += delegate
		{
			Action = UserChoice.LoadFromFile;
			_parentWindow.DialogResult = true;
		};
		((ButtonBase)__buttonDowngrade).Click += delegate
		{
			Action = UserChoice.ApplyDefaultVersion;
			_parentWindow.DialogResult = true;
		};
	}
}
