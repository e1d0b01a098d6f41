/*
 * Puts localized text on a basic-setup configuration tree: its groups, parameters, tooltips, value
 * entries and graphics. For each object it builds a resource key and looks the key up through the
 * inherited GetString. An object with a non-blank LocalizationId is keyed by that id under an
 * "_LI_" prefix. Otherwise the key comes from the group id, or from the owning parameter's Id and
 * Index. LocalizeBasicSetupItem overwrites Text only when the lookup returns non-blank text, so
 * objects with no resource entry keep the text they already have.
 */
using System.Resources;
using Jalvador.DrivesLib.Models.BasicSetup;
using Jalvador.SharedLibrary.UIBuilder.Configuration;


namespace Jalvador.DrivesLib.Views.BasicSetup
{
    /// <summary>
    /// The resource managers are handed to the base class, which does the actual key lookups in
    /// GetString.
    /// </summary>
    public class BasicSetupConfigurationLocalizer : ConfigurationLocalizer<BasicSetupConfiguration>
    {
        public BasicSetupConfigurationLocalizer(params ResourceManager[] resourceManagers) : base(resourceManagers)
        {
        }

        public override void Localize(BasicSetupConfiguration configuration)
        {
            // A configuration without groups skips straight to the parameters.
            if (configuration.Groups != null)
            {
                foreach (UISetupParameterGroup bsGroup in configuration.Groups)
                {
                    if (string.IsNullOrWhiteSpace(bsGroup.LocalizationId))
                    {
                        // Groups with no LocalizationId are keyed by GroupId, so group "5" looks
                        // up "BS_G_5".
                        LocalizeBasicSetupItem(bsGroup, "BS_G_" + bsGroup.GroupId);
                    }
                    else
                    {
                        LocalizeBasicSetupItem(bsGroup, "BS_G_LI_" + bsGroup.LocalizationId);
                    }
                }
            }

            // Null entries in the parameter list are skipped rather than localized.
            foreach (UISetupParameter bsParameter in configuration.Parameters)
            {
                if (bsParameter == null)
                {
                    continue;
                }

                UISetupParameter uiSetupParameter = bsParameter;
                if (uiSetupParameter.Presentation.ToolTip != null)
                {
                    // A tooltip without its own LocalizationId is keyed by the parameter, e.g.
                    // parameter "12" index 3 gives "BS_PN_TT_12_3"; else by the tooltip's id.
                    if (string.IsNullOrWhiteSpace(bsParameter.Presentation.ToolTip.LocalizationId))
                    {
                        LocalizeBasicSetupItem(bsParameter.Presentation.ToolTip,
                            string.Format("BS_PN_TT_{0}_{1}", bsParameter.Id, bsParameter.Index));
                    }
                    else
                    {
                        LocalizeBasicSetupItem(bsParameter.Presentation.ToolTip,
                            "BS_PN_TT_LI_" + bsParameter.Presentation.ToolTip.LocalizationId);
                    }
                }

                // The tooltip is done before the parameter itself, but the two use separate keys,
                // so the order does not affect the result.
                if (string.IsNullOrWhiteSpace(bsParameter.LocalizationId))
                {
                    // A negative Index marks a parameter without a sub-index. Id "7" with Index -1
                    // gives "BS_PN_D_7", and Index 2 gives "BS_PN_D_7_2".
                    LocalizeBasicSetupItem(bsParameter, bsParameter.Index >= 0
                        ? string.Format("BS_PN_D_{0}_{1}", bsParameter.Id, bsParameter.Index)
                        : "BS_PN_D_" + bsParameter.Id);
                }
                else
                {
                    LocalizeBasicSetupItem(bsParameter, "BS_PN_D_LI_" + bsParameter.LocalizationId);
                }

                if (bsParameter.Values != null)
                {
                    foreach (UISetupParameterValue bsParameterValue in bsParameter.Values)
                    {
                        if (string.IsNullOrWhiteSpace(bsParameterValue.LocalizationId))
                        {
                            // Unlike the description key, value keys always include Index, even a
                            // negative one. Id "7", Index -1 and value Id "3" give
                            // "BS_PN_V_7_-1_3".
                            LocalizeBasicSetupItem(bsParameterValue,
                                string.Format("BS_PN_V_{0}_{1}_{2}", bsParameter.Id, bsParameter.Index, bsParameterValue.Id));
                        }
                        else
                        {
                            LocalizeBasicSetupItem(bsParameterValue, "BS_PN_V_LI_" + bsParameterValue.LocalizationId);
                        }
                    }
                }

                if (bsParameter.Presentation.Presentation ==
                    UISetupParameterPresentation.PresentationType.Graphic)
                {
                    // One header resource per parameter Id takes the place of per-graphic text.
                    // Only when no header is found is each graphic localized, with the key
                    // "BS_PN_G_{Id}_{graphic LocalizationId}".
                    string graphicsHeader = GetString("BS_PN_GR_H_" + bsParameter.Id);
                    if (!string.IsNullOrWhiteSpace(graphicsHeader))
                    {
                        bsParameter.GraphicsHeader = graphicsHeader;
                    }
                    else
                    {
                        foreach (UISetupGraphic bsGraphic in bsParameter.Graphics)
                        {
                            LocalizeBasicSetupItem(bsGraphic,
                                "BS_PN_G_" + bsParameter.Id + "_" + bsGraphic.LocalizationId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Empty or whitespace resources count as missing, so they never blank out existing text.
        /// </summary>
        private void LocalizeBasicSetupItem(UISetupObject bsObject, string key)
        {
            string localizedString = GetString(key);
            if (!string.IsNullOrWhiteSpace(localizedString))
            {
                bsObject.Text = localizedString;
            }
        }
    }
}
