/*
 * Manages which application features are switched on in each profile and which XML settings each
 * feature receives. FunctionalitiesConfiguration holds named profiles, each with
 * FunctionalityConfiguration entries keyed by feature key, and reads and writes them under a
 * "Functionalities" XML root. FunctionalitiesManager builds or loads that configuration, makes
 * sure profiles "1" to "4" exist, binds registered IFunctionality objects to matching entries and
 * answers availability queries. Applying a profile passes each entry's FunctionalitySettings
 * snapshot first to its feature and then to every subscribed handler. The extension methods
 * register buttons and menu items as UI components of a feature description.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Windows.Controls;
using System.Windows;
using Jalvador.SharedLibrary;

using Jalvador.SharedLibrary.Functionalities;
using System.Windows.Automation;
using Jalvador.SharedLibrary.Properties;
using System.Collections;

namespace Jalvador.SharedLibrary.Functionalities
{
  /// <summary>
  /// One feature's entry within a profile: its key, display text, on/off flag, optional XML
  /// "Configuration" child, the live feature it controls and the handlers called when it is
  /// applied. Subscriptions belong to this instance only and are neither cloned nor serialized.
  /// </summary>
  [DebuggerDisplay("Functionality {Key},{Name},{Enable}")]
  public class FunctionalityConfiguration : FunctionalitiesConfigurationBase, ICloneable
  {
    /// <summary>
    /// Apply calls these handlers in insertion order. A handler added twice runs twice, and
    /// Unsubscribe removes only its first occurrence.
    /// </summary>
    readonly List<FunctionalityConfigurationChange> _subscribtions = new List<FunctionalityConfigurationChange>();

    bool _enable;
    XElement _configuration;

    const string XmlAttribute_Key = "Key";
    const string XmlAttribute_Name = "Name";
    const string XmlAttribute_Description = "Description";
    const string XmlAttribute_Enable = "Enable";
    public const string XmlName_Configuration = "Configuration";

    public string Key { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }

    public XElement Configuration
    {
      get
      {
        return _configuration;
      }
      set
      {
        // The comparison is by reference, so editing the current element in place raises no
        // notification; only assigning a different instance or null does.
        if (_configuration != value)
        {
          _configuration = value;
          NotifyPropertyChanged(XmlName_Configuration);
        }
      }
    }

    public IFunctionality Functionality { get; set; }

    public bool Enable
    {
      get
      {
        return _enable;
      }
      set
      {
        if (value != _enable)
        {
          _enable = value;
          NotifyPropertyChanged(XmlAttribute_Enable);
        }
      }
    }

    /// <summary>
    /// Copies the XML configuration into a new element, so edits to the clone leave this entry
    /// untouched. Functionality stays a shared reference, and subscriptions are not carried over.
    /// </summary>
    public FunctionalityConfiguration Clone()
    {
      var item = new FunctionalityConfiguration
      {
        Name = Name,
        Key = Key,
        Description = Description,
        Enable = Enable,
        Functionality = Functionality
      };
      if (Configuration != null)
      {
        item.Configuration = new XElement(Configuration);
      }

      return item;
    }

    object ICloneable.Clone()
    {
      return Clone();
    }

    /// <summary>
    /// Missing attributes fall back to empty strings, and Enable falls back to false. A missing
    /// "Configuration" child leaves Configuration null, which ToXml then skips.
    /// </summary>
    public override void FromXml(XElement element)
    {
      Key = element.GetAttributeValueOrDefault(XmlAttribute_Key, string.Empty);
      Name = element.GetAttributeValueOrDefault(XmlAttribute_Name, string.Empty);
      Description = element.GetAttributeValueOrDefault(XmlAttribute_Description, string.Empty);
      Enable = element.GetAttributeValueOrDefault(XmlAttribute_Enable, false);
      Configuration = element.Element(XName.Get(XmlName_Configuration));
    }

    public override XElement ToXml(string elementName)
    {
      return ToXml(elementName, false);
    }

    /// <summary>
    /// Key and Enable are always written, plus the Configuration child when present. Name and
    /// Description are written only when onlySettings is false, so a settings-only file keeps the
    /// state but not the display text.
    /// </summary>
    public override XElement ToXml(string elementName, bool onlySettings)
    {
      var element = new XElement(XName.Get(elementName),
              new XAttribute(XName.Get(XmlAttribute_Key), Key),
              new XAttribute(XName.Get(XmlAttribute_Enable), Enable)
      );

      if (Configuration != null)
      {
        element.Add(Configuration);
      }

      if (!onlySettings)
      {
        element.Add(new XAttribute(XName.Get(XmlAttribute_Name), Name),
                    new XAttribute(XName.Get(XmlAttribute_Description), Description));
      }

      return element;
    }

    /// <summary>
    /// Takes only Enable and the Configuration reference. Key, Name, Description, Functionality and
    /// subscriptions stay as they are, and afterwards both entries share one XElement.
    /// </summary>
    public void UpdateSettings(FunctionalityConfiguration sourceConfiguration)
    {
      Enable = sourceConfiguration.Enable;
      Configuration = sourceConfiguration.Configuration;
    }

    public void Subscribe(FunctionalityConfigurationChange handler)
    {
      _subscribtions.Add(handler);
    }

    public void Unsubscribe(FunctionalityConfigurationChange handler)
    {
      _subscribtions.Remove(handler);
    }

    /// <summary>
    /// Does nothing when no feature and no handler are attached. Otherwise it builds one
    /// FunctionalitySettings snapshot for both, so the feature and every handler see the same key,
    /// flag, XML and useDefault value.
    /// </summary>
    public void Apply(bool useDefault)
    {
      if (Functionality != null || _subscribtions.Count > 0)
      {
        var settings = new FunctionalitySettings(Key, Enable, Configuration, useDefault);
        // Stays null when no feature is attached or ApplyConfiguration throws; handlers then
        // receive a null accessibility check.
        IFunctionalityAccessibilityCheck accessbilityCheck = null;
        if (Functionality != null)
        {
          try
          {
            accessbilityCheck = Functionality.ApplyConfiguration(settings);
          }
          catch (Exception ex)
          {
            // A failing feature is logged as a warning, and the subscribers are still notified
            // afterwards.
            Logger.LogMessage(LogMessageType.Warning,
                ex.Message,
                ex,
                LogMessageSystemInfo.None);
          }
        }

        if (_subscribtions.Count > 0)
        {
          foreach (FunctionalityConfigurationChange h in _subscribtions)
          {
            try
            {
              h(this, new FunctionalityConfigurationEventArgs(settings, accessbilityCheck));
            }
            catch (Exception ex)
            {
              // Each handler's exception is logged separately, so the remaining handlers still
              // run.
              Logger.LogMessage(LogMessageType.Warning,
                ex.Message,
                ex,
                LogMessageSystemInfo.None);
            }
          }
        }
      }
    }
  }

  /// <summary>
  /// A keyed accessibility flag for one setting, serialized as Key and Accessible attributes with
  /// optional Name and Description.
  /// </summary>
  public class FunctionalitySettingItem : FunctionalitiesConfigurationBase, IFunctionalitySettings, ICloneable
  {
    const string XmlAttribute_Key = "Key";
    const string XmlAttribute_Name = "Name";
    const string XmlAttribute_Description = "Description";
    const string XmlAttribute_Accessible = "Accessible";

    /// <summary>
    /// Items built in code start as accessible. FromXml instead falls back to false when the
    /// Accessible attribute is absent.
    /// </summary>
    bool _isAccessible = true;

    public FunctionalitySettingItem()
    {
    }

    public FunctionalitySettingItem(string key, bool isAccessibleDefault)
    {
      Key = key;
      _isAccessible = isAccessibleDefault;
    }

    public FunctionalitySettingItem(string key, string name, string description)
    {
      Key = key;
      Name = name;
      Description = description;
    }

    public string Key { get; private set; }
    public string Name { get; private set; }
    public string Description { get; private set; }

    public bool IsAccessible
    {
      get
      {
        return _isAccessible;
      }
      set
      {
        if (value != _isAccessible)
        {
          _isAccessible = value;
          NotifyPropertyChanged("IsAccessible");
        }
      }
    }

    public FunctionalitySettingItem Clone()
    {
      return new FunctionalitySettingItem(Key, Name, Description)
      {
        IsAccessible = IsAccessible
      };
    }

    object ICloneable.Clone()
    {
      return Clone();
    }

    public override void FromXml(XElement element)
    {
      // A null element leaves the item unchanged.
      if (element != null)
      {
        Key = element.GetAttributeValueOrDefault(XmlAttribute_Key, string.Empty);
        Name = element.GetAttributeValueOrDefault(XmlAttribute_Name, string.Empty);
        Description = element.GetAttributeValueOrDefault(XmlAttribute_Description, string.Empty);
        // Unlike the field initializer, a missing Accessible attribute yields false, so an item
        // read from XML without it is not accessible.
        IsAccessible = element.GetAttributeValueOrDefault(XmlAttribute_Accessible, false);
      }
    }

    public override XElement ToXml(string elementName)
    {
      return ToXml(elementName, false);
    }

    public override XElement ToXml(string elementName, bool onlySettings)
    {
      var element = new XElement(XName.Get(elementName),
              new XAttribute(XName.Get(XmlAttribute_Key), Key),
              new XAttribute(XName.Get(XmlAttribute_Accessible), IsAccessible));

      if (!onlySettings)
      {
        // A null Name or Description is written as an empty string, because XAttribute does not
        // accept a null value.
        element.Add(
                    new XAttribute(XName.Get(XmlAttribute_Name), Name ?? string.Empty),
                    new XAttribute(XName.Get(XmlAttribute_Description), Description ?? string.Empty)
                    );
      }

      return element;
    }
  }

  public static class FunctionalityConfigurationExtensions
  {
    /// <summary>
    /// Uses the button's string Content as the text when none is given. Non-string content, such as
    /// an image, leaves the text blank.
    /// </summary>
    public static FunctionalityUIComponentItem AddUIComponent(this FunctionalityItem description, string key, string text, Button btn, string target, IEnumerable<string> functionalities = null, bool isAccessible = true)
    {
      if (string.IsNullOrWhiteSpace(text) && btn.Content is string)
      {
        text = btn.Content.ToString();
      }
      return AddUIComponentImpl(description, key, text, btn, target, functionalities, isAccessible);
    }

    /// <summary>
    /// Uses the menu item's string Header and removes every underscore, since WPF marks access keys
    /// with underscores; "_Open" becomes "Open".
    /// </summary>
    public static FunctionalityUIComponentItem AddUIComponent(this FunctionalityItem description, string key, string text, MenuItem menuItem, string target, IEnumerable<string> functionalities = null, bool isAccessible = true)
    {
      if (string.IsNullOrWhiteSpace(text) && menuItem.Header != null && menuItem.Header is string)
      {
        text = menuItem.Header.ToString();
        text = text.Replace("_", string.Empty);
      }
      return AddUIComponentImpl(description, key, text, menuItem, target, functionalities, isAccessible);
    }

    /// <summary>
    /// Takes the tooltip only when it is a plain string and builds the component with the given
    /// accessibility. It copies the visual group and order from the element's UIExtensions values,
    /// adds the component to the feature description and returns it for further adjustment.
    /// </summary>
    private static FunctionalityUIComponentItem AddUIComponentImpl(FunctionalityItem description, string key, string text, FrameworkElement element, string target, IEnumerable<string> functionalities, bool isAccessible)
    {
      string toolTip = null;
      if (element.ToolTip != null && element.ToolTip is string)
      {
        toolTip = element.ToolTip.ToString();
      }
      var item = new FunctionalityUIComponentItem(key, text, target, toolTip, element, functionalities);
      item.IsAccessible = isAccessible;
      TrySetVisualOrderInfo(item, element);
      description.AddUIComponent(item);

      return item;
    }

    /// <summary>
    /// Only FunctionalityUIComponentItem instances receive a group and order; other
    /// IFunctionalityUIComponent types are left as they are.
    /// </summary>
    private static void TrySetVisualOrderInfo(IFunctionalityUIComponent uiComponent, UIElement element)
    {
      var item = uiComponent as FunctionalityUIComponentItem;
      if (null != item)
      {
        item.VisualGroup = UIExtensions.GetVisualGroup(element);
        item.OrderId = UIExtensions.GetOrder(element);
      }
    }
  }

  /// <summary>
  /// The complete feature configuration: a list of profiles and the name of the profile used at
  /// startup, stored under a "Functionalities" root with a "Profiles" collection of "Profile"
  /// elements.
  /// </summary>
  public class FunctionalitiesConfiguration : FunctionalitiesConfigurationBase, ICloneable
  {
    private List<FunctionalitiesConfigurationProfile> _profiles = new List<FunctionalitiesConfigurationProfile>();
    private string _startupProfile;

    const string XmlAttribute_StartupProfile = "StartupProfile";
    const string XmlName_Functionalities = "Functionalities";
    const string XmlName_Profiles = "Profiles";
    const string XmlName_Profile = "Profile";

    /// <summary>
    /// Starts on DefaultProfile ("1"), so a new instance has a startup profile name even before any
    /// XML is read.
    /// </summary>
    public FunctionalitiesConfiguration()
    {
      StartupProfile = FunctionalitiesManager.DefaultProfile;
    }

    public FunctionalitiesConfiguration(IEnumerable<FunctionalitiesConfigurationProfile> profiles)
        : this()
    {
      _profiles.AddRange(profiles);
    }

    public IEnumerable<FunctionalitiesConfigurationProfile> Profiles
    {
      get
      {
        return _profiles;
      }
    }

    public string StartupProfile
    {
      get
      {
        return _startupProfile;
      }
      set
      {
        if (_startupProfile != value)
        {
          _startupProfile = value;
          NotifyPropertyChanged(XmlAttribute_StartupProfile);
        }
      }
    }

    public FunctionalitiesConfiguration Clone()
    {
      // Clones each profile; AddRange enumerates the lazy Select immediately. StartupProfile is
      // set after construction to replace the constructor's default.
      return new FunctionalitiesConfiguration(_profiles.Select(item => item.Clone()))
      {
        StartupProfile = StartupProfile
      };
    }

    internal void AddProfile(FunctionalitiesConfigurationProfile profile)
    {
      _profiles.Add(profile);
    }

    object ICloneable.Clone()
    {
      return Clone();
    }

    public override void FromXml(XElement element)
    {
      // Profiles are cleared before the name check. An element with any other root name therefore
      // leaves an empty profile list and the previous StartupProfile, while a missing
      // StartupProfile attribute falls back to "1".
      _profiles.Clear();
      if (element.Name == XmlName_Functionalities)
      {
        StartupProfile = element.GetAttributeValueOrDefault(XmlAttribute_StartupProfile, FunctionalitiesManager.DefaultProfile);
        _profiles.AddRange(DeserializeCollection<FunctionalitiesConfigurationProfile>(XmlName_Profiles, XmlName_Profile, element));
      }
    }

    public override XElement ToXml(string elementName)
    {
      return ToXml(elementName, false);
    }

    public override XElement ToXml(string elementName, bool onlySettings)
    {
      return new XElement(XName.Get(elementName),
              new XAttribute(XName.Get(XmlAttribute_StartupProfile), StartupProfile),
              SerializeCollection(XmlName_Profiles, XmlName_Profile, Profiles, onlySettings));
    }

    public void WriteToFile(string filePathName)
    {
      WriteToFile(filePathName, false);
    }

    public void WriteToFile(string filePathName, bool onlySettings)
    {
      // FileMode.Create truncates an existing file, so its previous content is replaced rather
      // than merged.
      using (FileStream fileStream = new FileStream(filePathName, FileMode.Create, FileAccess.Write))
      {
        ToXml(XmlName_Functionalities, onlySettings).Save(fileStream);
      }
    }

    /// <summary>
    /// Returns null when the file does not exist or its root is not "Functionalities". Parse and IO
    /// errors from XElement.Load reach the caller.
    /// </summary>
    public static FunctionalitiesConfiguration FromFile(string filePathName)
    {
      FunctionalitiesConfiguration configuration = null;
      if (File.Exists(filePathName))
      {
        using (FileStream file = new FileStream(filePathName, FileMode.Open, FileAccess.Read))
        {
          XElement element = XElement.Load(file);
          if (element != null && element.Name == XmlName_Functionalities)
          {
            configuration = new FunctionalitiesConfiguration();
            configuration.FromXml(element);
          }
        }
      }

      return configuration;
    }
  }

  /// <summary>
  /// Owns the active FunctionalitiesConfiguration, the registered features, the features outside
  /// profile control and the feature that edits the configuration itself.
  /// </summary>
  public class FunctionalitiesManager
  {
    /// <summary>
    /// Profile used when no name is given or the requested profile is not found.
    /// </summary>
    internal const string DefaultProfile = "1";

    public static readonly string DefaultConfigurationPathName = Path.Combine(AppFolders.s_AppDataAbsFolder, "FunctionalitiesConfiguration.xml");

    private readonly IList<IFunctionality> _functionalities = new List<IFunctionality>();
    /// <summary>
    /// Features that count as available whatever the loaded profile says, and that receive a null
    /// XML configuration.
    /// </summary>
    private readonly List<IFunctionality> _unmanagedFunctionalities = new List<IFunctionality>();
    private readonly IList<IFunctionality> _registaredFunctionalities = new List<IFunctionality>();
    private readonly IFunctionality _configurationFunctionality;

    public const string FunctionalitiesManagerComponentKey = "FunctionalitiesManager";

    /// <summary>
    /// Always false. As a result, LoadConfigurationFromFile returns null without reading, and the
    /// configuration tool's entry is switched off in every profile.
    /// </summary>
    private static bool EnableFM
    {
      get
      {
        return false;
      }
    }

    public FunctionalitiesConfiguration Configuration { get; private set; }
    /// <summary>
    /// True only when the source held at least one profile, measured before SetConfiguration adds
    /// the missing ones.
    /// </summary>
    public bool IsConfigurationLoaded { get; }

    private FunctionalitiesManager(IFunctionality configTool)
    {
      _configurationFunctionality = configTool;
    }

    /// <summary>
    /// Create Function Manager from xml configuration.
    /// </summary>
    public FunctionalitiesManager(XElement configuration, IFunctionality configTool)
        : this(configTool)
    {
      var toolsConfiguration = new FunctionalitiesConfiguration()
      {
        StartupProfile = DefaultProfile
      };

      // If the element is not a "Functionalities" root, FromXml leaves no profiles and
      // IsConfigurationLoaded becomes false.
      toolsConfiguration.FromXml(configuration);

      // Must be read before SetConfiguration, which adds profiles "1" to "4" and would otherwise
      // make Any() true in every case.
      IsConfigurationLoaded = toolsConfiguration.Profiles.Any();
      SetConfiguration(toolsConfiguration);
    }

    /// <summary>
    /// Create function manager from xml configuration loaded from file.
    /// </summary>
    public FunctionalitiesManager(string fileConfigurationName, IFunctionality configTool)
        : this(configTool)
    {
      FunctionalitiesConfiguration toolsConfiguration = LoadConfigurationFromFile(fileConfigurationName);

      // A missing or unread file gives an empty configuration, which SetConfiguration then pads to
      // four profiles.
      if (toolsConfiguration == null)
      {
        toolsConfiguration = new FunctionalitiesConfiguration()
        {
          StartupProfile = DefaultProfile
        };
      }

      IsConfigurationLoaded = toolsConfiguration.Profiles.Any();
      SetConfiguration(toolsConfiguration);
    }

    /// <summary>
    /// Creates functionality manager from already loaded configuration.
    /// </summary>
    public FunctionalitiesManager(FunctionalitiesConfiguration configuration, IFunctionality configToo)
        : this(configToo)
    {
      IsConfigurationLoaded = configuration.Profiles.Any();
      SetConfiguration(configuration);
    }

    public FunctionalitiesConfiguration LoadConfigurationFromFile(string filePathName)
    {
      FunctionalitiesConfiguration configuration = null;
      // Load errors are logged and the method returns null instead of throwing, so the
      // constructors can fall back to an empty configuration.
      if (EnableFM && File.Exists(filePathName))
      {
        try
        {
          configuration = FunctionalitiesConfiguration.FromFile(filePathName);
        }
        catch (Exception ex)
        {
          Logger.LogMessage(LogMessageType.Error,
                Properties.Localizable.StrLoadFunctionalitiesSettings + ": " + ex.Message,
                ex,
                LogMessageSystemInfo.None);
        }
      }

      return configuration;
    }

    private void SetConfiguration(FunctionalitiesConfiguration toolsConfiguration)
    {
      Configuration = toolsConfiguration;

      // Adds each missing profile among "1", "2", "3" and "4" with no entries and keeps every
      // existing profile. For example, a file with profiles "2" and "9" ends up with "2", "9",
      // "1", "3" and "4".
      for (int i = 1; i < 5; i++)
      {
        if (!Configuration.Profiles.Any(profile => profile.Name == i.ToString()))
        {
          Configuration.AddProfile(new FunctionalitiesConfigurationProfile
          {
            Name = i.ToString()
          }
          );
        }
      }
    }

    /// <summary>
    /// Without a loaded configuration, every key counts as available. Otherwise the key needs an
    /// enabled entry in the named profile, and an unknown profile or key counts as off, unless the
    /// key was registered as unmanaged. For example, if profile "2" lacks "Export", the result is
    /// false unless "Export" was added through AddUnmanagedFunctionality.
    /// </summary>
    public bool IsAvailable(string profileId, string functionalityKey)
    {
      bool enabled = true;
      if (IsConfigurationLoaded)
      {
        enabled = false;

        var profileConfiguration = Configuration.Profiles.FirstOrDefault(item => item.Name == profileId);

        if (profileConfiguration != null)
        {
          var functionalityItem = profileConfiguration.Functionalities.FirstOrDefault(item => item.Key == functionalityKey);
          if (functionalityItem != null)
          {
            enabled = functionalityItem.Enable;
          }
        }

        if (!enabled)
        {
          enabled = _unmanagedFunctionalities.Any(item => item.Key == functionalityKey);
        }
      }

      return enabled;
    }

    public bool IsAvailable(string functionalityKey)
    {
      return IsAvailable(Configuration.StartupProfile, functionalityKey);
    }

    public void AddFunctionalities(IEnumerable<IFunctionality> functionalities)
    {
      foreach (IFunctionality item in functionalities)
      {
        AddFunctionality(item);
      }
    }

    /// <summary>
    /// For each profile, binds the feature to its existing entry by key, or adds the feature's
    /// DefaultConfiguration when the profile has none. The configuration tool's entry is forced to
    /// EnableFM in every profile, replacing any loaded value. Profiles added to Configuration later
    /// do not get the feature, and calling this again appends the feature to Functionalities again.
    /// </summary>
    public void AddFunctionality(IFunctionality functionality)
    {
      foreach (FunctionalitiesConfigurationProfile profile in Configuration.Profiles)
      {
        var toolConfiguration = profile.Functionalities.FirstOrDefault(c => c.Key == functionality.Key);
        if (toolConfiguration != null)
        {
          toolConfiguration.Functionality = functionality;
        }
        else
        {
          toolConfiguration = functionality.DefaultConfiguration;
          profile.Functionalities.Add(toolConfiguration);
        }

        if (functionality == _configurationFunctionality)
        {
          toolConfiguration.Enable = EnableFM;
        }
      }

      _functionalities.Add(functionality);
    }

    /// <summary>
    /// Attaches the handler only to entries that exist at call time, so it should follow
    /// AddFunctionality, which creates the default entries. Keys absent from a profile are skipped
    /// without error.
    /// </summary>
    public void SubscribeForFunctionalities(IEnumerable<string> functionalitiesIds, FunctionalityConfigurationChange handler)
    {
      foreach (FunctionalitiesConfigurationProfile profile in Configuration.Profiles)
      {
        foreach (string id in functionalitiesIds)
        {
          var toolConfiguration = profile.Functionalities.FirstOrDefault(item => item.Key == id);
          if (toolConfiguration != null)
          {
            toolConfiguration.Subscribe(handler);
          }
        }
      }
    }

    public IEnumerable<IFunctionality> Functionalities
    {
      get
      {
        return _functionalities;
      }
    }

    public void AddUnmanagedFunctionality(IFunctionality functionality)
    {
      _unmanagedFunctionalities.Add(functionality);
    }

    /// <summary>
    /// Joins registered features with the profile's enabled entries by key and maps each feature to
    /// its XML configuration; unmanaged features are added with null. Dictionary.Add throws on a
    /// repeated key, so each feature must appear only once across both sources.
    /// </summary>
    private IDictionary<IFunctionality, XElement> GetEnabledFunctionalitiesForProfile(string profileName)
    {
      IDictionary<IFunctionality, XElement> functionalities = new Dictionary<IFunctionality, XElement>();

      var profileConfiguration = Configuration.Profiles.FirstOrDefault(item => item.Name == profileName);
      if (profileConfiguration != null)
      {
        _functionalities.Join(profileConfiguration.Functionalities,
                                (functionality) => functionality.Key,
                                (configuration) => configuration.Key,
                                (functionality, configuration) => new { functionality, configuration })
                                .Where(a => a.configuration.Enable)
                                .Select(a => new { a.functionality, a.configuration })
                                .ToList()
                                .ForEach(item => functionalities.Add(item.functionality, item.configuration.Configuration));
      }

      _unmanagedFunctionalities.ForEach(item => functionalities.Add(item, null));

      return functionalities;
    }

    /// <summary>
    /// An empty or whitespace profile falls back to StartupProfile and then to "1". useDefault is
    /// true when the source held no profiles, which tells each feature to use its defaults.
    /// </summary>
    public void ApplyFunctioanlitiesConfiguration(string profile = "")
    {
      if (string.IsNullOrWhiteSpace(profile))
      {
        profile = Configuration.StartupProfile;
        if (string.IsNullOrWhiteSpace(profile))
        {
          profile = DefaultProfile;
        }
      }

      var profileConfiguration = Configuration.Profiles.FirstOrDefault(p => p.Name == profile);

      foreach (FunctionalityConfiguration toolConfiguration in profileConfiguration.Functionalities)
      {
        toolConfiguration.Apply(!IsConfigurationLoaded);

      }
    }

    /// <summary>
    /// An unknown name selects "1". For example, "7" becomes "1", while "3" is kept because
    /// SetConfiguration makes sure it exists.
    /// </summary>
    public void SetStartupProfile(string profileName)
    {
      var profile = Configuration.Profiles.FirstOrDefault(item => item.Name == profileName);
      if (profile == null)
      {
        profileName = FunctionalitiesManager.DefaultProfile;
      }
      Configuration.StartupProfile = profileName;
    }

    public void MergeSettings(FunctionalitiesConfiguration toolsConfiguration)
    {
      MergeSettings(toolsConfiguration, Configuration);
    }

    /// <summary>
    /// StartupProfile is copied unconditionally. Only profiles and keys present in both
    /// configurations are updated: entries found only in source are ignored, and entries found only
    /// in target keep their values. Updated target entries end up sharing the source's XElement
    /// instances.
    /// </summary>
    public static void MergeSettings(FunctionalitiesConfiguration source, FunctionalitiesConfiguration target)
    {
      target.StartupProfile = source.StartupProfile;

      foreach (FunctionalitiesConfigurationProfile profileConfiguration in target.Profiles)
      {
        var sourceProfileConfiguration = source.Profiles.FirstOrDefault(item => item.Name == profileConfiguration.Name);
        if (sourceProfileConfiguration != null)
        {
          foreach (FunctionalityConfiguration toolConfiguration in profileConfiguration.Functionalities)
          {
            var sourceToolConfiguration = sourceProfileConfiguration.Functionalities.FirstOrDefault(item => item.Key == toolConfiguration.Key);
            if (sourceToolConfiguration != null)
            {
              toolConfiguration.UpdateSettings(sourceToolConfiguration);
            }
          }
        }
      }
    }

    public void SaveConfiguration(string filePathName)
    {
      SaveConfiguration(Configuration, filePathName);
    }

    /// <summary>
    /// Passes onlySettings as true, so serializers that honour it, such as
    /// FunctionalityConfiguration.ToXml, leave out Name and Description. The file is overwritten.
    /// </summary>
    public void SaveConfiguration(FunctionalitiesConfiguration configuration, string filePathName)
    {
      configuration.WriteToFile(filePathName, true);
    }
  }

  /// <summary>
  /// Read-only snapshot of one entry's state, handed to a feature's ApplyConfiguration and to the
  /// subscribed handlers. Configuration is the same XElement the entry holds, not a copy.
  /// </summary>
  public class FunctionalitySettings : IFunctionalityConfiguration
  {
    public FunctionalitySettings(string key, bool enabled, XElement settings, bool useDefault)
    {
      Key = key;
      Enabled = enabled;
      Configuration = settings;
      UseDefault = useDefault;
    }

    public string Key { get; private set; }

    public bool Enabled { get; private set; }

    public XElement Configuration { get; private set; }

    public bool UseDefault { get; private set; }
  }
}
