using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Xml.Serialization;

namespace Jalvador.DrivesLib.Models.BasicSetup
{
  /// <summary>
  /// Loads the basic setup xml configuration
  /// </summary>
  public static class BasicSetupConfigurationLoader
  {
    /// <summary>
    /// Gets the basic setup configuration
    /// </summary>
    /// <param name="assembly">The assembly containing the basic setup configuration file</param>
    /// <param name="configurationFilePathName">The configuration file path name starting from within the given assembly</param>
    /// <param name="resourceManagers">Optional list of resource managers</param>
    /// <returns>Basic setup configuration structure</returns>
    public static BasicSetupConfiguration GetBasicSetupConfiguration(Assembly assembly, string configurationFilePathName, params ResourceManager[] resourceManagers)
    {
      BasicSetupConfiguration bsc = null;

      // The stream comes back null when no resource has this exact name, and deserializing it then
      // throws; the name is the assembly's manifest name, usually namespace-qualified, not a file
      // path.
      using (Stream stream = assembly.GetManifestResourceStream(configurationFilePathName))
      {
        XmlSerializer serializer = new XmlSerializer(typeof(BasicSetupConfiguration));
        bsc = serializer.Deserialize(stream) as BasicSetupConfiguration;
      }

      // Localization runs only after a successful deserialize; a null result is returned to the
      // caller as is.
      if (bsc != null)
      {
        LocalizeBasicSetupConfiguration(bsc, resourceManagers);
      }

      return bsc;
    }

    /// <summary>
    /// Gets the basic setup configuration
    /// </summary>
    /// <param name="xmlConfiguration">Xml configuration</param>
    /// <param name="resourceManagers">Optional list of resource managers</param>
    /// <returns>Basic setup configuration structure</returns>
    public static BasicSetupConfiguration GetBasicSetupConfiguration(string xmlConfiguration, params ResourceManager[] resourceManagers)
    {
      BasicSetupConfiguration bsc = null;

      using (StringReader reader = new StringReader(xmlConfiguration))
      {
        XmlSerializer serializer = new XmlSerializer(typeof(BasicSetupConfiguration));
        // An empty or malformed string makes Deserialize throw rather than return null.
        bsc = serializer.Deserialize(reader) as BasicSetupConfiguration;
      }

      if (bsc != null)
      {
        LocalizeBasicSetupConfiguration(bsc, resourceManagers);
      }

      return bsc;
    }

    /// <summary>
    /// Loops through the configuration parameter collection and calls LoadResources on each parameter to 
    /// load the localized values
    /// </summary>
    /// <param name="configuration">Basic setup configuration</param>
    /// <param name="resourceManagers">List of resource managers</param>
    private static void LocalizeBasicSetupConfiguration(BasicSetupConfiguration configuration, params ResourceManager[] resourceManagers)
    {
      // Localize the groups
      if (configuration.Groups != null)
      {
        foreach (var group in configuration.Groups)
        {
          // A group with no LocalizationId is keyed by its GroupId, so two groups sharing a
          // LocalizationId get the same text.
          if (string.IsNullOrWhiteSpace(group.LocalizationId))
          {
            LocalizeBasicSetupItem(group, "BS_G_" + group.GroupId, resourceManagers);
          }
          else
          {
            LocalizeBasicSetupItem(group, "BS_G_LI_" + group.LocalizationId, resourceManagers);
          }
        }
      }
      
      // Parameters is not null-checked like Groups, so a configuration without parameters throws
      // here.
      foreach ( var parameter in configuration.Parameters )
      {
        // Localize the parameter tool tips
        if (parameter is { Presentation.ToolTip: not null })
        {
          if (string.IsNullOrWhiteSpace(parameter.Presentation.ToolTip.LocalizationId))
          {
            // Index goes into this key even when negative, unlike the description key below, so a
            // parameter with Index -1 is looked up as "BS_PN_TT_{Id}_-1".
            LocalizeBasicSetupItem(parameter.Presentation.ToolTip, string.Format("BS_PN_TT_{0}_{1}", parameter.Id, parameter.Index), resourceManagers);
          }
          else
          {
            // The branch is chosen by the tooltip's LocalizationId and the key uses the same
            // tooltip LocalizationId.
            LocalizeBasicSetupItem(parameter.Presentation.ToolTip, "BS_PN_TT_LI_" + parameter.Presentation.ToolTip.LocalizationId, resourceManagers);
          }
        }
        
        // Localize the parameter description
        if (string.IsNullOrWhiteSpace(parameter.LocalizationId))
        {
          // A negative Index drops the index part, e.g. Id 12 with Index -1 gives "BS_PN_D_12",
          // with Index 3 gives "BS_PN_D_12_3".
          LocalizeBasicSetupItem(parameter, parameter.Index >= 0 ? string.Format("BS_PN_D_{0}_{1}", parameter.Id, parameter.Index) : "BS_PN_D_" + parameter.Id , resourceManagers);
        }
        else
        {
          LocalizeBasicSetupItem(parameter, "BS_PN_D_LI_" + parameter.LocalizationId, resourceManagers);
        }

        // Localize the values
        if (parameter.Values != null)
        {
          foreach (var value in parameter.Values)
          {
            if (string.IsNullOrWhiteSpace(value.LocalizationId))
            {
              LocalizeBasicSetupItem(value, string.Format("BS_PN_V_{0}_{1}_{2}", parameter.Id, parameter.Index, value.Id), resourceManagers);
            }
            else
            {
              LocalizeBasicSetupItem(value, "BS_PN_V_LI_" + value.LocalizationId, resourceManagers);
            }
          }
        }
        
        // Localize the graphics
        if (parameter.Presentation.Presentation == BasicSetupParameterPresentation.PresentationType.Graphic)
        {
          // First localize the optional operation specific graphic header
          if (resourceManagers.Any(rm =>
          {
            string localizedHeader = rm.GetString("BS_PN_GR_H_" + parameter.Id);
            
            if (!string.IsNullOrWhiteSpace(localizedHeader))
            {
              parameter.GraphicsHeader = localizedHeader;
              return true;
            }
        
            return false;
          }));

          // Localize the graphic axes labels
          foreach (var graphic in parameter.Graphics)
          {
            // Graphic keys combine the parameter Id with the graphic's LocalizationId, so each
            // graphic needs one to be told apart.
            LocalizeBasicSetupItem(graphic, "BS_PN_G_" + parameter.Id + "_" + graphic.LocalizationId, resourceManagers);
          }
        }
      }

    }

    /// <summary>
    /// Loads the resources by key from the given list of resource managers
    /// </summary>
    /// <param name="bsObject">Basic setup parameter or value</param>
    /// <param name="key">Resource dictionary key to find the localized values</param>
    /// <param name="resourceManagers">List of resource managers</param>
    private static void LocalizeBasicSetupItem(BasicSetupObject bsObject, string key, params ResourceManager[] resourceManagers)
    {
      // Managers are tried in order and the first non-blank text wins; if none has the key, Text
      // keeps its deserialized value, so XML text acts as the fallback.
      if (resourceManagers.Any(rm =>
      {
        string localizedText = rm.GetString(key);
            
        if (!string.IsNullOrWhiteSpace(localizedText))
        {
          bsObject.Text = localizedText;
          return true;
        }

        return false;
      }))
      {
        // Returning here has no effect beyond ending the method; both outcomes leave the item as
        // already set.
        return;
      }
    }
  }
}
