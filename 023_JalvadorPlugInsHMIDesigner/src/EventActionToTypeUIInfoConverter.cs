/*
 * Maps an event action object to the TypeUIInfo (label, icon, type and shortcut key) that
 * describes its kind, for WPF bindings. ActionTypes is also a public table of nine action kinds,
 * each with a single-key shortcut. Comments get a separate entry with an empty icon and no key.
 * Convert looks up the value's runtime type, and ConvertBack is not supported.
 */
using Jalvador.BaseLib;
using Jalvador.HMIComponents;
using Jalvador.PlugIns.HMIDesigner.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Themes;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace Jalvador.PlugIns.HMIDesigner
{
    public class EventActionToTypeUIInfoConverter : Singleton<EventActionToTypeUIInfoConverter>, IValueConverter
    {
        /// <summary>
        /// Kept out of ActionTypes, so code that iterates ActionTypes never sees comments; only
        /// Convert returns this entry.
        /// </summary>
        private static TypeUIInfo ActionTypeComment = new TypeUIInfo(
        Localizable.StrComments,
        IconSet.Empty_16,
        typeof(EventActionComment),
        null);

        /// <summary>
        /// Each KeyBinding sets only a Key, with no modifier keys.
        /// </summary>
        public static TypeUIInfo[] ActionTypes = new TypeUIInfo[] {
        new TypeUIInfo(
            Localizable.StrSetVariable,
            Themes.IconSet.EventActionSetVariable,
            typeof(EventActionSetVariable),new KeyBinding() { Key = Key.V}
            ),
        new TypeUIInfo(
            Localizable.StrGoToPage,
            Themes.IconSet.EventActionGotoPage,
            typeof(EventActionGotoPage),new KeyBinding() { Key = Key.P}
            ),
        new TypeUIInfo(
            Localizable.StrExecuteCommand,
            Themes.IconSet.EventActionExecCommand,
            typeof(EventActionExecCommand),new KeyBinding() { Key = Key.E}
            ),
        new TypeUIInfo(
            Localizable.StrOpenKeypad,
            Themes.IconSet.EventActionOpenKeyPad,
            typeof(EventActionOpenKeyPad),new KeyBinding() { Key = Key.K}
            ),
        new TypeUIInfo(
            Localizable.StrDisplayPanel,
            Themes.IconSet.EventActionDisplayPanel,
            typeof(EventActionDisplayPanel),new KeyBinding() { Key = Key.L}
            ),
        new TypeUIInfo(
            Localizable.StrChangeBy,
            Themes.IconSet.EventActionIncDec,
            typeof(EventActionIncDec),new KeyBinding() { Key = Key.H}
            ),
        new TypeUIInfo(
            Localizable.StrCopyValue,
            Themes.IconSet.EventActionCopyValue,
            typeof(EventActionCopyValue),new KeyBinding() { Key = Key.C}
            ),
        new TypeUIInfo(
            Localizable.StrToggleValue,
            Themes.IconSet.EventActionToggle,
            typeof(EventActionToggleValue),new KeyBinding() { Key = Key.T}
            ),
        new TypeUIInfo(
            Localizable.StrConditionalStatementsAndLoops,
            Themes.IconSet.EventActionStatement,
            typeof(EventActionStatement),new KeyBinding() { Key = Key.I}
            )
            };

        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // UnsetValue tells WPF the converter produced no value, so the binding falls back to
            // its fallback value.
            if (value == null)
                return DependencyProperty.UnsetValue;
            // Matching uses the exact runtime type. A subclass of a listed type finds no entry,
            // and FirstOrDefault then returns null.
            if (value.GetType() == typeof(EventActionComment))
                return EventActionToTypeUIInfoConverter.ActionTypeComment;
            else
                return ActionTypes.FirstOrDefault((TypeUIInfo at) => at.Type == value.GetType());
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: nothing converts back to an action.
            return DependencyProperty.UnsetValue;
        }
    }
}
