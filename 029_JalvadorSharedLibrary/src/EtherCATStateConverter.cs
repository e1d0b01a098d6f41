/*
 * Turns an EtherCAT state (an enum value, a boxed nullable of it, or its text) into display text
 * or a theme brush for WPF bindings. A static dictionary, filled once by the static constructor,
 * holds for each state a localized name, a background brush and a border brush read from the
 * Theme. StateToString and StateToBrush both read it and fall back to the entry under
 * (State_e)int.MinValue when the state is null or has no entry. Convert picks brush or text by the
 * binding's target type and uses the parameter to choose the border brush or the "master state"
 * format. Static helpers give long and short names for numbered state transitions.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Jalvador.BaseLib;
using static Jalvador.CommunicationsLibrary.ETHERCAT;
using Jalvador.SharedLibrary.Themes;

namespace Jalvador.SharedLibrary
{
  public class EtherCATStateConverter : Singleton<EtherCATStateConverter>, IValueConverter
  {
    #region Fields

    /// <summary>
    /// Bootstrap is written as the cast value -1, the same key InitValuesMap uses for the bootstrap
    /// entry.
    /// </summary>
    public static readonly State_e STATE_BOOT = (State_e)(-1);
    public static readonly State_e STATE_INIT = State_e.Init;
    public static readonly State_e STATE_PREOP = State_e.PreOperational;
    public static readonly State_e STATE_SAFEOP = State_e.SafeOperational;
    public static readonly State_e STATE_OP = State_e.Operational;

    public const string BorderParameter = "Border";
    public const string StringFormatMasterStateParameter = "MasterState";
    
    /// <summary>
    /// Item1 is the localized name, Item2 the background brush, Item3 the border brush.
    /// </summary>
    private static Dictionary<State_e, Tuple<string, SolidColorBrush, SolidColorBrush>> s_ValuesMap;
    
    private const string Unknown_Background = "EtherCATState.Unknown.Background";
    private const string Bootstrap_Background = "EtherCATState.Bootstrap.Background";
    private const string Init_Background = "EtherCATState.Init.Background";
    private const string PreOperational_Background = "EtherCATState.PreOperational.Background";
    private const string SafeOperational_Background = "EtherCATState.SafeOperational.Background";
    private const string Operational_Background = "EtherCATState.Operational.Background";
    
    private const string Unknown_Border = "EtherCATState.Unknown.Border";
    private const string Bootstrap_Border = "EtherCATState.Bootstrap.Border";
    private const string Init_Border = "EtherCATState.Init.Border";
    private const string PreOperational_Border = "EtherCATState.PreOperational.Border";
    private const string SafeOperational_Border = "EtherCATState.SafeOperational.Border";
    private const string Operational_Border = "EtherCATState.Operational.Border";
    #endregion

    /// <summary>
    /// Enum.GetValues returns the declared members of State_e.
    /// </summary>
    public static System.Array States
    {
      get
      {
        return Enum.GetValues(typeof(State_e));
      }
    }
    
    object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // Enum.Parse throws for text that is not a State_e member name or number, so string input
      // must match exactly, such as "Operational".
      if(value is string)
      {
        value = Enum.Parse(typeof(State_e), value as string);
      }
      
      State_e? state = null;
      
      // Any other value, including null, leaves state null, which later resolves to the unknown
      // entry.
      if (value is State_e?)
        state = (State_e?)value;
      else if (value is State_e)
        state = (State_e)value;
      
      // A target typed as Brush gets a brush; every other target type gets the localized text.
      if (targetType == typeof(Brush))
        return StateToBrush(state, parameter);
      
      // The parameter is cast to string, so it must be a string or null. Only "MasterState" wraps
      // the name in the StrMasterState_0 format.
      if (((string)parameter) == StringFormatMasterStateParameter)
        return string.Format(Properties.Localizable.StrMasterState_0, StateToString(state));
      else
        return StateToString(state);
    }
    
    object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      return Binding.DoNothing;
    }
    
    public static string StateToString(State_e? state)
    {
      // Null or unmapped states use the int.MinValue key, which InitValuesMap always adds, so the
      // lookup does not miss.
      return s_ValuesMap[(state != null && s_ValuesMap.ContainsKey((State_e)state) ? (State_e)state : (State_e)int.MinValue)].Item1;
    }
    
    public static Brush StateToBrush(State_e? state, object parameter)
    {
      // "Border" selects Item3, the border brush. Any other parameter, including null, selects
      // Item2, the background brush.
      return ((string)parameter == BorderParameter)?
      s_ValuesMap[(state != null && s_ValuesMap.ContainsKey((State_e)state) ? (State_e)state : (State_e)int.MinValue)].Item3
        :s_ValuesMap[(state != null && s_ValuesMap.ContainsKey((State_e)state) ? (State_e)state : (State_e)int.MinValue)].Item2;
    }
    
    /// <summary>
    /// Maps transition numbers 0 to 3 to localized descriptions. Any other number gives the
    /// StrUnknownState_ text followed by the number; for example, 7 gives that text plus "7".
    /// </summary>
    public static string StateTransitionToString(uint state)
    {
      switch (state)
      {
        case 0:
          return Properties.Localizable.StrBootstrapToInit;
        case 1:
          return Properties.Localizable.StrInitToPreOp;
        case 2:
          return Properties.Localizable.StrPreOpToSafeOp;
        case 3:
          return Properties.Localizable.StrSafeOpToOp;
          default:
        return Properties.Localizable.StrUnknownState_ + state.ToString();
      }
    }

    /// <summary>
    /// Takes the transition number as text and returns a short fixed English label for "0" to "3".
    /// Anything else, including null, is returned unchanged.
    /// </summary>
    public static string StateTransitionToShortString(string state)
    {
      switch(state)
      {
        case "0":
          return "boot -> init";

        case "1":
          return "init -> pre";

        case "2":
          return "pre -> safe";

        case "3":
          return "safe -> op";

        default:
          return state;
      }
    }

    /// <summary>
    /// Runs once before the type is first used, so every brush is read from Theme.Instance at that
    /// moment and kept in the map.
    /// </summary>
    static EtherCATStateConverter()
    {
      s_ValuesMap = new Dictionary<State_e, Tuple<string, SolidColorBrush, SolidColorBrush>>();
      InitValuesMap();
    }
    
    private static void InitValuesMap()
    {
      s_ValuesMap[(State_e)int.MinValue] = Tuple.Create(Properties.Localizable.StrUnknown,
                                                        GetBrush(Unknown_Background),
                                                        GetBrush(Unknown_Border));
      s_ValuesMap[(State_e)(-1)] = Tuple.Create(Properties.Localizable.StrBootstrap,
                                                        GetBrush(Bootstrap_Background),
                                                        GetBrush(Bootstrap_Border));
      s_ValuesMap[State_e.Init] = Tuple.Create(Properties.Localizable.StrInit,
                                                        GetBrush(Init_Background),
                                                        GetBrush(Init_Border));
      s_ValuesMap[State_e.PreOperational] = Tuple.Create(Properties.Localizable.StrPreOperational,
                                                         GetBrush(PreOperational_Background),
                                                         GetBrush(PreOperational_Border));
      s_ValuesMap[State_e.SafeOperational] = Tuple.Create(Properties.Localizable.StrSafeOperational,
                                                          GetBrush(SafeOperational_Background),
                                                          GetBrush(SafeOperational_Border));      
      s_ValuesMap[State_e.Operational] = Tuple.Create(Properties.Localizable.StrOperational,
                                                         GetBrush(Operational_Background),
                                                         GetBrush(Operational_Border));
    }
    
    /// <summary>
    /// Returns null when the resource under the key is not a SolidColorBrush, and that null is what
    /// gets stored in the map.
    /// </summary>
    private static SolidColorBrush GetBrush(string key)
    {
      return Theme.Instance[key] as SolidColorBrush;
    }
  }
}
