/*
 * Turns EtherCAT State_e values into a localized label or a brush colour for WPF bindings, and
 * turns transition numbers into text. A static table built once in the static constructor pairs
 * each of six states with a label and brush. Both lookup methods fall back to the Unknown row, and
 * the converter instance is used one way only.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Data;
using static Jalvador.CommunicationsLibrary.ETHERCAT;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    public class EtherCATStateConverter : Jalvador.BaseLib.Singleton<EtherCATStateConverter>, IValueConverter
    {
        /// <summary>
        /// Filled once by InitValuesMap and only read afterwards.
        /// </summary>
        private static Dictionary<State_e, Tuple<string,SolidColorBrush>> s_ValuesMap;

        static EtherCATStateConverter()
        {
            s_ValuesMap = new Dictionary<State_e, Tuple<string, SolidColorBrush>>();
            InitValuesMap();
        }

        /// <summary>
        /// Lists every State_e value, for example as a source for a binding list.
        /// </summary>
        public static Array States
        {
            get
            {
                return Enum.GetValues(typeof(State_e));
            }
        }

        #region IValueConverter Members

        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is string)
                value = Enum.Parse(typeof(State_e), value as string);
            State_e? key = null;
            // A boxed nullable boxes as its plain value, so this branch also catches plain State_e
            // values; anything else leaves the key null, which gives the Unknown row.
            if (value is State_e?)
                key = (State_e?) value;
            else if (value is State_e)
                key = ((State_e)value);
            else
                key = null;

            // Only an exact Brush target type gets a brush; every other target, including object,
            // gets the label.
            if (targetType == typeof (Brush))
                return StateToBrush(key);
            else
                return StateToString(key);
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Leaves the source unchanged, so edits in the view are never written back.
            return System.Windows.Data.Binding.DoNothing;
        }

        #endregion

        public static String StateToString(State_e? state)
        {
            // Null or unmapped states use the Unknown row instead of throwing.
            return s_ValuesMap[(state.HasValue && s_ValuesMap.ContainsKey(state.Value)) ? state.Value : State_e.Unknown].Item1;
        }

        public static Brush StateToBrush(State_e? state)
        {
            return s_ValuesMap[(state.HasValue && s_ValuesMap.ContainsKey(state.Value)) ? state.Value : State_e.Unknown].Item2;
        }

        public static String StateTransitionToString(uint state)
        {
            switch (state)
            {
                case 0: return Properties.Localizable.StrBootstrapToInit;
                case 1: return Properties.Localizable.StrInitToPreOp;
                case 2: return Properties.Localizable.StrPreOpToSafeOp;
                case 3: return Properties.Localizable.StrSafeOpToOp;
                // Codes outside 0–3 show the localized unknown text followed by the number.
                default: return Properties.Localizable.StrUnknownState_ + state.ToString();
            }
        }
        public static string StateTransitionToShortString(string state)
        {
            switch (state)
            {
                case "0": return "boot -> init";
                case "1": return "init -> pre";
                case "2": return "pre -> safe";
                case "3": return "safe -> op";
                // Any other text is returned unchanged.
                default: return state;
            }
        }

        private static void InitValuesMap()
        {
            s_ValuesMap[State_e.Unknown] = Tuple.Create<string, SolidColorBrush>(Properties.Localizable.StrUnknown, Brushes.LightGray);
            s_ValuesMap[State_e.Bootstrap] = Tuple.Create<string, SolidColorBrush>(Properties.Localizable.StrBootstrap, Brushes.Aqua);
            s_ValuesMap[State_e.Init] = Tuple.Create<string, SolidColorBrush>(Properties.Localizable.StrInit, Brushes.OrangeRed);
            s_ValuesMap[State_e.PreOperational] = Tuple.Create<string, SolidColorBrush>(Properties.Localizable.StrPreOperational, Brushes.Orange);
            s_ValuesMap[State_e.SafeOperational] = Tuple.Create<string, SolidColorBrush>(Properties.Localizable.StrSafeOperational, Brushes.Gold);
            s_ValuesMap[State_e.Operational] = Tuple.Create<string, SolidColorBrush>(Properties.Localizable.StrOperational, Brushes.LightGreen);
        }
    }
}
