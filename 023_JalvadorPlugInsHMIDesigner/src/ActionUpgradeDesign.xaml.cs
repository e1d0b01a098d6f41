/*
 * Shows the prompt that offers to upgrade a design from its compatibility version to the current
 * version. It displays both versions and an optional header, then lists feature notes from
 * localized resources for each version that the repository reports between the two. The upgrade,
 * keep-current and do-not-suggest buttons each store their choice in Action and set the parent
 * window's DialogResult to true. KeepCurrent is reported if the window closes otherwise.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Jalvador.PlugIns.HMIDesigner.Properties;
using Jalvador.SharedLibrary;
using Jalvador.TGDLib;
using Pelrorix.Windows.Controls;
namespace Jalvador.PlugIns.HMIDesigner;

public partial class ActionUpgradeDesign : UserControl
{
	public enum UserChoice
	{
		Upgrade,
		KeepCurrent,
		NoUpgrades
	}

	private readonly TaskDialogWindow _parentWindow;

	public UserChoice Action { get; private set; }

	public ActionUpgradeDesign(TaskDialogWindow parentWindow, string headerMsg, System.Version uniplayVersion, System.Version designCompatibility)
	{
		_parentWindow = parentWindow;
		Action = UserChoice.KeepCurrent;
		string uniplayVersionText = VersionCheck.FormatSmart(uniplayVersion);
		string designVersionText = VersionCheck.FormatSmart(designCompatibility);
		InitializeComponent();
		__clientVersion.Text = uniplayVersionText;
		__designVersion.Text = designVersionText;
		__headerMsg.Text = headerMsg;
		// The header element is made visible only when a message is given.
		if (!string.IsNullOrEmpty(headerMsg))
		{
			__headerMsg.Visibility = Visibility.Visible;
		}
		__upgradeBtnDetails.Details = string.Format(Localizable.StrUpgradeDesignToXDetails, uniplayVersionText);
		System.Version[] versionsBetween = TGTRepository.GetVersionsBetween(designCompatibility, uniplayVersion);
		// A null or empty result leaves the feature text untouched.
		if (versionsBetween != null && versionsBetween.Length != 0)
		{
			StringBuilder stringBuilder = new StringBuilder(256);
			// The loop walks the array from last to first, so the notes appear in the reverse of
			// the order returned.
			for (int i = versionsBetween.Length - 1; i >= 0; i--)
			{
				try
				{
					string features = Localizable.ResourceManager.GetString("Uniplay_" + versionsBetween[i].ToString(4), Localizable.Culture);
					if (features != null)
					{
						// A blank line separates feature blocks and is added only after the first
						// block.
						if (stringBuilder.Length > 0)
						{
							stringBuilder.AppendLine();
						}
						stringBuilder.AppendLine(features);
					}
				}
				catch (Exception)
				{
				}
			}
			__newFeatures.Text = stringBuilder.ToString();
		}
		((ButtonBase)__buttonUpgrade).Click += delegate
		{
			Action = UserChoice.Upgrade;
			_parentWindow.DialogResult = true;
		};
		((ButtonBase)__buttonKeepCurrent).Click += delegate
		{
			Action = UserChoice.KeepCurrent;
			_parentWindow.DialogResult = true;
		};
		((ButtonBase)__buttonDoNotSuggestUpgrades).Click += delegate
		{
			Action = UserChoice.NoUpgrades;
			_parentWindow.DialogResult = true;
		};
	}
}
