/*
 * Turns an MS bus state (an enum value, a boxed nullable of it, or its text) into display text or
 * a theme brush for WPF bindings. A static dictionary, filled once by the static constructor,
 * holds for each state a localized name, a background brush and a border brush read from the
 * Theme. StateToString and StateToBrush fall back to the entry under (MS_BUS.State_e)(-1) when the
 * state is null or unmapped. Convert picks brush or text by the target type and reads the
 * parameter for the border or "master state" choice. Static helpers name numbered state
 * transitions.
 */
using System;
using System.Collections.Generic;
using System.Resources;
using System.Windows.Data;
using System.Windows.Media;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary.Themes;

namespace Jalvador.SharedLibrary
{
  public class MSBusStateConverter : Singleton<MSBusStateConverter>, IValueConverter
  {
    public const string BorderParameter = "Border";
    public const string StringFormatMasterStateParameter = "MasterState";
    
    /// <summary>
    /// Item1 is the localized name, Item2 the background brush, Item3 the border brush.
    /// </summary>
    private static Dictionary<MS_BUS.State_e, Tuple<string, SolidColorBrush, SolidColorBrush>> s_ValuesMap;
    
    private const string Unknown_Background = "MSBusState.Unknown.Background";
    private const string Bootstrap_Background = "MSBusState.Bootstrap.Background";
    private const string Init_Background = "MSBusState.Init.Background";
    private const string Configured_Background = "MSBusState.Configured.Background";
    private const string Active_Background = "MSBusState.Active.Background";
    
    private const string Unknown_Border = "MSBusState.Unknown.Border";
    private const string Bootstrap_Border = "MSBusState.Bootstrap.Border";
    private const string Init_Border = "MSBusState.Init.Border";
    private const string Configured_Border = "MSBusState.Configured.Border";
    private const string Active_Border = "MSBusState.Active.Border";

    
    /// <summary>
    /// Enum.GetValues returns the declared members of MS_BUS.State_e.
    /// </summary>
    public static System.Array States
    {
      get
      {
        return Enum.GetValues(typeof(MS_BUS.State_e));
      }
    }
    
    object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
      // Enum.Parse throws for text that is not a member name or number of MS_BUS.State_e.
      if(value is string)
      {
        value = Enum.Parse(typeof(MS_BUS.State_e), value as string);
      }      
      
      MS_BUS.State_e? state = null;
      
      // Any other value, including null, leaves state null and resolves to the unknown entry.
      if (value is MS_BUS.State_e?)
        state = (MS_BUS.State_e?)value;
      else if (value is MS_BUS.State_e)
        state = (MS_BUS.State_e)value;
      
      if (targetType == typeof(System.Windows.Media.Brush))
        return StateToBrush(state, parameter);
      
      // The parameter is cast to string, so it must be a string or null.
      if (((string)parameter) == StringFormatMasterStateParameter)
        return string.Format(Properties.Localizable.StrMasterState_0, StateToString(state));
      else
        return StateToString(state);
    }
    
    object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      return Binding.DoNothing;
    }
    
    public static string StateToString(MS_BUS.State_e? state)
    {
      // Null or unmapped states fall back to the -1 key, which InitValuesMap always adds.
      return s_ValuesMap[(state != null && s_ValuesMap.ContainsKey((MS_BUS.State_e)state) ? (MS_BUS.State_e)state : (MS_BUS.State_e)(-1))].Item1;
    }
    
    public static Brush StateToBrush(MS_BUS.State_e? state, object parameter)
    {
      // The key is resolved once and then used for either brush. For example, a null state with
      // parameter "Border" returns Item3 of the unknown entry.
      MS_BUS.State_e key = (state != null && s_ValuesMap.ContainsKey((MS_BUS.State_e)state) ? (MS_BUS.State_e)state : (MS_BUS.State_e)(-1));
      
      if (((string)parameter) != BorderParameter)
        return s_ValuesMap[key].Item2;
      else
        return s_ValuesMap[key].Item3;
    }
    
    /// <summary>
    /// Uses the same localized transition texts and unknown-number format as
    /// EtherCATStateConverter.StateTransitionToString.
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
    /// Returns short fixed English labels for "0" to "3" and any other input unchanged.
    /// </summary>
    public static string StateTransitionToShortString(string state)
    {
        switch (state)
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
    /// Runs once before the type is first used, so the brushes are read from Theme.Instance at that
    /// moment and kept in the map.
    /// </summary>
    static MSBusStateConverter()
    {
      s_ValuesMap = new Dictionary<MS_BUS.State_e, Tuple<string, SolidColorBrush, SolidColorBrush>>();
      InitValuesMap();
    }
    
    private static void InitValuesMap()
    {
      // Here -1 is the unknown entry, while Bootstrap has its own named member.
      s_ValuesMap[(MS_BUS.State_e)(-1)] = Tuple.Create(Properties.Localizable.StrUnknown,
                                                      GetBrush(Unknown_Background),
                                                      GetBrush(Unknown_Border));
      s_ValuesMap[MS_BUS.State_e.Bootstrap] = Tuple.Create(Properties.Localizable.StrBootstrap,
                                                      GetBrush(Bootstrap_Background),
                                                      GetBrush(Bootstrap_Border));
      s_ValuesMap[MS_BUS.State_e.Init] = Tuple.Create(Properties.Localizable.StrInit,
                                                      GetBrush(Init_Background),
                                                      GetBrush(Init_Border));
      s_ValuesMap[MS_BUS.State_e.Configured] = Tuple.Create(Properties.Localizable.StrConfigured,
                                                               GetBrush(Configured_Background),
                                                               GetBrush(Configured_Border));
      s_ValuesMap[MS_BUS.State_e.Active] = Tuple.Create(Properties.Localizable.StrActive,
                                                        GetBrush(Active_Background),
                                                        GetBrush(Active_Border));
    }
    
    /// <summary>
    /// Returns null when the resource is not a SolidColorBrush, and that null is stored in the map.
    /// </summary>
    private static SolidColorBrush GetBrush(string key)
    {
      return Theme.Instance[key] as SolidColorBrush;
    }
  }
}
