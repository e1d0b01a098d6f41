using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.IO;
using System.Linq;

using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;

using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.TextEditing;

using TokenBase_t = Jalvador.CommunicationsLibrary.TOKENTABLE.TokenBase_t;
using TokenType_t = Jalvador.CommunicationsLibrary.TOKENTABLE.TokenType_t;
using TokenSystemVariable_t = Jalvador.CommunicationsLibrary.TOKENTABLE.TokenSystemVariable_t;
using TokenConstant_t = Jalvador.CommunicationsLibrary.TOKENTABLE.TokenConstant_t;

namespace Jalvador.PlugIns.HMIDesigner
{
  #region CLASSES

  internal class HighlightingNamedRule : HighlightingRule
  {
    /// <summary>
    /// The name and id identify a rule cached on a controller. The id ties the rule to the
    /// controller's unique id, so a rule built for another id is rebuilt.
    /// </summary>
    public HighlightingNamedRule(string name, string id) { Name = name; Id = id; }

    public string Name { get; private set; }
    public string Id { get; private set; }
  }

  /// <summary>
  /// Represents a highlighting brush that tracks its color in the settings file.
  /// </summary>
  /// <remarks>
  /// This class is required by the highlighting definition for direct editor text because we customize colors at runtime.
  /// We replace AvalonEdit's default highlighting brush with our own highlighting brush that can be modified at runtime, so that
  /// changes to color settings are picked up even by cached highlighting definition objects.
  /// </remarks>
  internal class HighlightingBrushFromSettings : HighlightingBrush, IWeakEventListener
  {
    #region PUSLIC -----------------------------------------------------------

    /// <summary>
    /// The full setting name is this prefix followed by the colour name, for example
    /// "DirectTextEditor_Color_ControllerCommands".
    /// </summary>
    public const string settingPrefix = "DirectTextEditor_Color_";

    /// <summary>
    /// Gets the name of the setting that the speicifed color name maps to.
    /// </summary>
    public static string GetSettingName(string colorName) { return settingPrefix + colorName;}

    /// <summary>
    /// Ctor
    /// </summary>
    public HighlightingBrushFromSettings(string colorName) 
    {
      _settingName = GetSettingName(colorName);
      // The setting must exist and hold a Color, otherwise the cast or the lookup throws. Callers
      // check HasSettingForColor first.
      _brush = new SolidColorBrush((Color)Properties.Settings.Default[_settingName]);
      #region OBJECT LIFE TIME

      // we have a finalizer here
      System.ComponentModel.PropertyChangedEventManager.AddListener(Properties.Settings.Default, this, _settingName);

      #endregion OBJECT LIFE TIME
    }

    /// <summary>
    /// Gets the actual color to use for rendering the text.
    /// </summary>
    public override Brush GetBrush(ICSharpCode.AvalonEdit.Rendering.ITextRunConstructionContext context) { return _brush; }

    /// <summary>
    /// Find if there is a custom color setting at all.
    /// </summary>
    public static bool HasSettingForColor(string colorName)
    {
      var _settingName = GetSettingName(colorName);
      return Properties.Settings.Default.PropertyValues.OfType<System.Configuration.SettingsPropertyValue>().Any(pv => pv.Name == _settingName);
    }

    #region IWeakEventListner Implementation

    bool IWeakEventListener.ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
    {
      if (managerType == typeof(System.ComponentModel.PropertyChangedEventManager))
      {
        var eventArgs = e as System.ComponentModel.PropertyChangedEventArgs;
        // The brush is updated in place rather than replaced, so cached definitions pick up the
        // new colour.
        if (eventArgs != null) _brush.Color = _brush.Color = (Color)Properties.Settings.Default[eventArgs.PropertyName];
      }

      return true;
    }
    #endregion IWeakEventListner Implementation

    // OBJECT FINALIZER
    ~HighlightingBrushFromSettings()
    {
      var defaults = Properties.Settings.Default;
      // Unsubscribes with the same source, listener and property name that were used in the
      // constructor.
      if (defaults != null) System.ComponentModel.PropertyChangedEventManager.RemoveListener(defaults, this, _settingName);
    }

    #endregion PUSLIC

    #region PRIVATE ----------------------------------------------------------

    SolidColorBrush _brush;
    readonly string _settingName;

    #endregion PRIVATE
  } 

  internal class HighlightingDefinition_DirectEdit : IHighlightingDefinition
  {
    internal const string s_nameRuleCommands = "Editor.Rule.ControllerCommandsHMI";
    internal const string s_nameRuleVariables = "Editor.Rule.ControllerVariablesHMI";
    internal const string s_nameRuleConstants = "Editor.Rule.ControllerConstantsHMI";

    public const string s_ColorID_ControllerVariables = "ControllerVariables";
    public const string s_ColorID_ControllerCommands = "ControllerCommands";
    public const string s_ColorID_ControllerConstants = "ControllerConstants";

    // CTOR
    public HighlightingDefinition_DirectEdit(IController c)
    {
      if (c == null) throw new NullReferenceException("c");

      // The definition comes from an application-wide pool, so _mainRuleSet is a copy of the rule
      // set of that shared instance, and the controller rules below stay with this instance.
      _source = GetStaticDefinition(Get_XSD_Schema_DirectEditor());
      _mainRuleSet = _source.MainRuleSet.ShallowCopy();

      // Cached rules are reused only when their id matches this controller's unique id. Otherwise
      // they are built again from the token table.
      String id = c.GetUniqueID();
      StringBuilder sb = new StringBuilder(1024);

      // To create text for the unlimited set of RegEx patterns we will need to incorporate, we need a string builder.

      _ruleCommands = c.GetAttachedObject(s_nameRuleCommands) as HighlightingNamedRule; if (_ruleCommands != null && _ruleCommands.Id != id) _ruleCommands = null;
      if (_ruleCommands == null)
      {
        // walk the tokens we want to catch and color
        var commands = new List<TokenBase_t>(c.TokenTable.FilterTokens<TokenBase_t>((t) => (t._type == TokenType_t.Function || t._type == TokenType_t.Keyword)));
        // With no matching tokens no rule is created and nothing is added to the rule set.
        if (commands.Count > 0)
        {
          sb.Length = 0; // re-use it for the next thing
          _ruleCommands = new HighlightingNamedRule(s_nameRuleCommands, id);
          // The atomic group (?>) never backtracks into another alternative after one has matched.
          // Order therefore decides which name wins.
          sb.Append(@"\b(?>");
          // Names are sorted in descending order so that a longer name comes before its own
          // prefix. For example, "MOVEL" sorts before "MOVE". Otherwise "MOVE" would match first
          // inside "MOVEL", the atomic group could not retry, and the closing \b would fail.
          commands.Sort((TokenBase_t x, TokenBase_t y) => String.Compare(y._name, x._name));

          var itCommands = 0;
          foreach (TokenBase_t token in commands) { if (itCommands++ != 0) sb.Append('|'); sb.Append(token._name); }

          sb.Append(@")\b");
          // IgnoreCase lets controller names match in any letter case. CultureInvariant keeps that
          // matching independent of the current culture.
          _ruleCommands.Regex = new Regex(sb.ToString(), RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.CultureInvariant);
          // If the XSHD file has no colour of this name, the rule still gets an empty colour.
          _ruleCommands.Color = GetNamedColor(s_ColorID_ControllerCommands) ?? new HighlightingColor();
          c.SetAttachedObject(s_nameRuleCommands, _ruleCommands);
        }
      }

      // Rules are added in a fixed order: commands, then variables, then constants.
      if (_ruleCommands != null) MainRuleSet.Rules.Add(_ruleCommands);
      #region SETUP RULE SYSTEM VARIABLES

      _ruleVariables = c.GetAttachedObject(s_nameRuleVariables) as HighlightingNamedRule; if (_ruleVariables != null && _ruleVariables.Id != id) _ruleVariables = null;
      if (_ruleVariables == null)
      {
        var variables = new List<TokenSystemVariable_t>(c.TokenTable.FilterTokens<TokenSystemVariable_t>());
        if(variables.Count > 0)
        {
          sb.Length = 0; // re-use it for the next thing
          _ruleVariables = new HighlightingNamedRule(s_nameRuleVariables, id);

          sb.Append(@"\b(?>");
          // Descending sort for the same reason as for commands: longer names come before their
          // prefixes.
          variables.Sort((TokenSystemVariable_t x, TokenSystemVariable_t y) => String.Compare(y._name, x._name));

          var itVariables = 0;
          foreach (var token in variables) { if (itVariables++ != 0) sb.Append('|'); sb.Append(token._name); }
          sb.Append(@")\b");

          _ruleVariables.Regex = new Regex(sb.ToString(), RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.CultureInvariant);
          _ruleVariables.Color = GetNamedColor(s_ColorID_ControllerVariables) ?? new HighlightingColor();
          c.SetAttachedObject(s_nameRuleVariables, _ruleVariables);
        }
      }

      if (_ruleVariables != null) MainRuleSet.Rules.Add(_ruleVariables);

      #endregion SETUP RULE SYSTEM VARIABLES

      #region SETUP RULE CONSTANTS

      _ruleConstants = c.GetAttachedObject(s_nameRuleConstants) as HighlightingNamedRule; if (_ruleConstants != null && _ruleConstants.Id != id) _ruleConstants = null;
      if (_ruleConstants == null)
      {
        var constants = new List<TokenConstant_t>(c.TokenTable.FilterTokens<TokenConstant_t>());
        if(constants.Count > 0)
        {
          sb.Length = 0; // re-use it for the next thing
          _ruleConstants = new HighlightingNamedRule(s_nameRuleConstants, id);
          sb.Append(@"\b(?>");
          // Descending sort for the same reason as for commands: longer names come before their
          // prefixes.
          constants.Sort((TokenConstant_t x, TokenConstant_t y) => String.Compare(y._name, x._name));

          var itConstants = 0;
          foreach (var token in constants) { if (itConstants++ != 0) sb.Append('|'); sb.Append(token._name); }

          sb.Append(@")\b");
          _ruleConstants.Regex = new Regex(sb.ToString(), RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.CultureInvariant);
          _ruleConstants.Color = GetNamedColor(s_ColorID_ControllerConstants) ?? new HighlightingColor();
          c.SetAttachedObject(s_nameRuleConstants, _ruleConstants);
        }
      }

      if (_ruleConstants != null) MainRuleSet.Rules.Add(_ruleConstants);

      #endregion SETUP RULE SYSTEM CONSTANTS --
    }



    public virtual String Name { get { return _source.Name; } }

    public virtual HighlightingRuleSet MainRuleSet { get { return _mainRuleSet; } }

    // CONST object that is loaded from XSHD resource, we do not change it!
    public virtual HighlightingRuleSet GetNamedRuleSet(String name) { return _source.GetNamedRuleSet(name); }

    // CONST object that is loaded from XSHD resource, we do not change it!
    public virtual HighlightingColor GetNamedColor(String name) { return _source.GetNamedColor(name); }

    // CONST object that is loaded from XSHD resource, we do not change it!
    public virtual IEnumerable<HighlightingColor> NamedHighlightingColors { get { return _source.NamedHighlightingColors; } }

    // CONST object that is loaded from XSHD resource, we do not change it!
    public virtual IDictionary<String, String> Properties { get { return _source.Properties; } }

    #region PRIVATE ------------------------------------------------------------

    // this HAS TO BE A STATIC LIST AS WE WILL MODIFY THE CONTENT AT RUNTIME OBJECT
    private static readonly Dictionary<String, IHighlightingDefinition> _sources = new Dictionary<string, IHighlightingDefinition>();

    IHighlightingDefinition _source;
    HighlightingRuleSet _mainRuleSet;
    HighlightingNamedRule _ruleCommands;
    HighlightingNamedRule _ruleVariables;
    HighlightingNamedRule _ruleConstants;

    // APPLICATION-WIDE DEFINITION POOL
    public static IHighlightingDefinition GetStaticDefinition(String xshdSchemeName)
    {
      IHighlightingDefinition definition;
      // Each scheme name is loaded once per process. Later calls return the same instance.
      if (_sources.TryGetValue(xshdSchemeName, out definition) == false)
      {
        using (Stream stream = Application.GetResourceStream(new Uri("/HMIDesigner.MPPlugIn;component/" + xshdSchemeName, UriKind.RelativeOrAbsolute)).Stream)
        {
          // The exception message includes the scheme name.
          if (stream == null) throw new InvalidOperationException(String.Format(Jalvador.SharedLibrary.Properties.Localizable.ErrFileXNotFound, xshdSchemeName));
          using (XmlReader reader = new XmlTextReader(stream))
          {
            _sources[xshdSchemeName] = definition = HighlightingLoader.Load(reader, null);
          }
        }
        // now update colors with stored value
        foreach (HighlightingColor color in definition.NamedHighlightingColors)
        {
          // Only colours that have a matching setting get a settings-backed brush. All other
          // colours keep the brush defined in the XSHD file.
          if (HighlightingBrushFromSettings.HasSettingForColor(color.Name)) color.Foreground = new HighlightingBrushFromSettings(color.Name);
        }
      }
      return definition;
    }

    static string Get_XSD_Schema_DirectEditor()
    {
      string sIndicator = Jalvador.Themes.SkinService.Instance.SkinId;
      // The resource path depends on the current skin id, so each skin gets its own entry in the
      // pool.
      return string.Format("\\Themes\\{0}\\{1}", sIndicator, "HighlightingSyntaxDirectEditor.xshd");
    }

    #endregion PRIVATE
  }

  #endregion CLASSES
}
