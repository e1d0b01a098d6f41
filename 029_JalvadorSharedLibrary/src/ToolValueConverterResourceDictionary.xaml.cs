/*
 * Supplies value presenters that turn a raw tool value into decimal, hexadecimal, binary, octal or
 * character text for WPF bindings, and parse edited text back. Each presenter is an
 * IValueConverter whose Convert takes a Tuple of the declared value type and a flag, then hands
 * off to the shared GetFormattedValue in the base class. That helper reparses the value as that
 * type and picks a radix formatter. ConvertBack returns a double or a string depending on the
 * binding's target type. Presenters sit in two static arrays filtered by a bit mask: a plain set,
 * and an IEC set that passes 2#, 8# and 16# prefixes and has no character presenter. Choosing a
 * presenter writes it to CurrentValuePresenter of whichever element or data context implements
 * IToolWithSelectablePresenter, and InsertPresenterMenuItems lists the choices in a context menu.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Threading;
using Jalvador.SharedLibrary.Themes;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// ToolValueConverterResourceDictionary.xaml 的交互逻辑
    /// </summary>
    public partial class ToolValueConverterResourceDictionary : ResourceDictionary
    {
        /// <summary>
        /// Loads the resources declared in the companion XAML of this partial class into the
        /// dictionary through InitializeComponent.
        /// </summary>
        public ToolValueConverterResourceDictionary()
            : base()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Because the field is ThreadStatic, each thread starts with null and gets its own
        /// dictionary from the Instance getter; no dictionary is shared between threads.
        /// </summary>
        [ThreadStatic]
        private static ToolValueConverterResourceDictionary _instance = null;
        /// <summary>
        /// Creates this thread's dictionary on first access and keeps returning it afterwards. No
        /// lock is taken because the field is never shared across threads.
        /// </summary>
        public static ToolValueConverterResourceDictionary Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ToolValueConverterResourceDictionary();
                }
                return _instance;
            }
        }
        /// <summary>
        /// Shared presenter instances in display order: decimal, hex, binary, octal, character. A
        /// presenter's own command assigns itself, so whatever it stores in CurrentValuePresenter
        /// is one of these array entries.
        /// </summary>
        private static TableValuePresenterBase[] _valuePresenters = new TableValuePresenterBase[]{
            new TableValuePresenter(),
            new TableValuePresenter_HEX(),
            new TableValuePresenter_Binary(),
            new TableValuePresenter_Octal(),
            new TableValuePresenter_ASCII(),
        };
        /// <summary>
        /// IEC set used by IECEnumValuePresenters. It has its own decimal instance, hex, binary and
        /// octal presenters that pass 16#, 2# and 8# prefixes to the formatters, and no character
        /// presenter, so an Ascii bit in the mask selects nothing here.
        /// </summary>
        private static TableValuePresenterBase[] _iecValuePresenters = new TableValuePresenterBase[]{
            new TableValuePresenter(),
            new TableValuePresenter_IECHEX(),
            new TableValuePresenter_IECBinary(),
            new TableValuePresenter_IECOctal(),
        };

        /// <summary>
        /// Keeps a presenter only when every bit of its Mask is also set in the requested mask. For
        /// example, a mask with the Decimal and Hexadecimal bits yields the decimal and hex
        /// presenters and drops binary, octal and character. The LINQ query is deferred and keeps
        /// array order.
        /// </summary>
        public static IEnumerable<IToolValueConverter> EnumValuePresenters(ValuePresenterMask mask)
        {
            return from p in _valuePresenters
                   where (p.Mask & mask) == p.Mask
                   select p;
        }

        /// <summary>
        /// Same all-bits mask filter as EnumValuePresenters, applied to the IEC array.
        /// </summary>
        public static IEnumerable<IToolValueConverter> IECEnumValuePresenters(ValuePresenterMask mask)
        {
            return from p in _iecValuePresenters
                   where (p.Mask & mask) == p.Mask
                   select p;
        }

        /// <summary>
        /// Routed-command handler that makes the command parameter the current presenter. The
        /// target is the sender's DataContext when it implements IToolWithSelectablePresenter,
        /// otherwise the sender itself. Senders that are not FrameworkElements, and targets
        /// matching neither case, are left alone.
        /// </summary>
        private void Cmd_SelectPresenter_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // A null parameter returns before any lookup, so the current presenter stays as it is.
            if (e.Parameter == null)
            {
                return;
            }
            var presenter = e.Parameter as IToolValueConverter;
            var sourceElement = sender as FrameworkElement;
            if (sourceElement != null)
            {
                var dataContext = sourceElement.DataContext as IToolWithSelectablePresenter
                    ?? sourceElement as IToolWithSelectablePresenter;
                if (dataContext != null)
                {
                    dataContext.CurrentValuePresenter = presenter;
                }
            }
        }

        /// <summary>
        /// Reports the select command as executable in every state; the Execute handler does its
        /// own checks.
        /// </summary>
        private void Cmd_SelectPresenter_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Common base for all presenters. The abstract members describe how a presenter appears in
        /// menus (name, icon, gesture text, shortcut, command) and how a cell is colored. The
        /// protected static helpers hold the parsing and radix formatting that every Convert
        /// override reaches through GetFormattedValue.
        /// </summary>
        internal abstract class TableValuePresenterBase : IToolValueConverter, IValueConverter
        {
            /// <summary>
            /// Bits this presenter needs; the enumeration methods include it only when all of them
            /// are present in the requested mask.
            /// </summary>
            public abstract ValuePresenterMask Mask { get; }

            public abstract string DisplayName { get; }

            /// <summary>
            /// Display text for the key combination; each subclass returns text matching the
            /// gesture it builds in Shortcut.
            /// </summary>
            public abstract string GestureText { get; }

            /// <summary>
            /// Command whose execution makes this presenter the current one for the
            /// FrameworkElement passed as its parameter.
            /// </summary>
            public abstract ICommand ConverterCommand { get; }

            public abstract InputGesture Shortcut { get; }

            public abstract ResourceKey DisplayIconKey { get; }
            /// <summary>
            /// Cell brushes for a value. Every subclass except the character presenter returns null
            /// from both methods.
            /// </summary>
            public abstract Brush BackgroundColorFor(object value, ToolValueState state, bool isSelected, bool isSelectionActive, bool isReadOnly);

            public abstract Brush ForegroundColorFor(object value, ToolValueState state, bool isSelected, bool isSelectionActive);

            #region IValueConverter implementation
            /// <summary>
            /// Convert overrides expect parameter to be a Tuple of the declared value Type and a
            /// boolean flag. The radix ConvertBack overrides read parameter as a plain Type
            /// instead.
            /// </summary>
            public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

            public abstract object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
            #endregion

            /// <summary>
            /// Names for control bytes 0 to 32 and for 127. When a value is shown as characters, a
            /// byte with a name here is written as that name instead of being decoded. Value 9
            /// carries two names, HT and TAB. DEL is pinned to 127, so bytes 33 to 126 have no
            /// names.
            /// </summary>
            public enum NonPrintableASCII : byte
            {
                NUL, // Null char
                SOH, // Start of Heading
                STX, // Start of Text
                ETX, // End of Text
                EOT, // End of Transmission
                ENQ, // Enquiry
                ACK, // Acknowledgment
                BEL, // Bell
                BS,  // Back Space
                HT,  // Horizontal Tab
                TAB = 9, // Horizontal Tab
                LF,  // Line Feed
                VT,  // Vertical Tab
                FF,  // Form Feed
                CR,  // Carriage Return
                SO,  // Shift Out
                SI,  // Shift In
                DLE, // Data Link Escape
                DC1, // Device Control 1 (oft. XON)
                DC2, // Device Control 2
                DC3, // Device Control 3 (oft. XOFF)
                DC4, // Device Control 4
                NAK, // Negative Acknowledgement
                SYN, // Synchronous Idle
                ETB, // End of Transmit Block
                CAN, // Cancel
                EM,  // End of Medium
                SUB, // Substitute
                ESC, // Escape
                FS,  // File Separator
                GS,  // Group Separator
                RS,  // Record Separator
                US,  // Unit Separator
                SPC, // Space
                DEL = 127 // Delete
            }
             
            /// <summary>
            /// Formats a floating value for decimal display using the NumDigits and
            /// WithoutTrailingZeros settings, in invariant culture when FloatsInNeutralLocale is
            /// set and in the current culture otherwise. With WithoutTrailingZeros it uses general
            /// format with up to 12 significant digits. Otherwise fixed-point with NumDigits
            /// decimals is used for whole numbers and for values under 1e12 whose fraction lies
            /// more than 0.000001 from an integer. Everything else uses general format with
            /// NumDigits significant digits.
            /// </summary>
            protected static string ConvertDoubleToFormattedString(double value)
            { 
                // The magnitude only decides which format to use; the signed value is what gets
                // formatted.
                var dValue = Math.Abs(value);
                var numDigit = SharedLib_SettingsProxy.Default.NumDigits;
                string str = string.Empty;
                if (SharedLib_SettingsProxy.Default.WithoutTrailingZeros)
                {
                    str = SharedLibSettings.Default.FloatsInNeutralLocale ? 
                        value.ToString("g12", CultureInfo.InvariantCulture) :
                        value.ToString("g12");
                }
                else
                {
                    // Worked cases with NumDigits 3 in invariant culture: 3.25 is 0.25 from 3, so
                    // it prints 3.250; 5.0 has no fraction and prints 5.000; 2.0000001 is only
                    // 1e-7 from 2 and is not whole, so it falls to g3 and prints 2.
                    if ((dValue < 1e12 &&
                        Math.Abs(dValue - Math.Floor(dValue + 0.5)) > 0.000001) ||
                        (dValue % 1) == 0) //不需要指数形式表达
                    {
                        str = SharedLibSettings.Default.FloatsInNeutralLocale ?
                            value.ToString($"F{numDigit}", CultureInfo.InvariantCulture) :
                            value.ToString($"F{numDigit}");
                    }
                    else
                    {
                        str = SharedLibSettings.Default.FloatsInNeutralLocale ?
                            value.ToString($"g{numDigit}", CultureInfo.InvariantCulture) :
                            value.ToString($"g{numDigit}");
                    }
                }
                return str;
            }

            /// <summary>
            /// Decimal-typed twin of ConvertDoubleToFormattedString with the same settings and the
            /// same 1e12 and one-millionth thresholds. The test runs in decimal arithmetic, so no
            /// binary rounding affects the choice.
            /// </summary>
            protected static string ConvertDecimalToFormattedString(decimal value)
            {
                var dValue = Math.Abs(value);
                var numDigit = SharedLib_SettingsProxy.Default.NumDigits;
                string str = string.Empty;
                if (SharedLib_SettingsProxy.Default.WithoutTrailingZeros)
                {
                    str = SharedLibSettings.Default.FloatsInNeutralLocale ?
                        value.ToString("g12", CultureInfo.InvariantCulture) :
                        value.ToString("g12");
                }
                else
                {
                    // For example, 0.5 with NumDigits 2 lies 0.5 from the nearest integer and
                    // prints as 0.50 in fixed-point.
                    if ((dValue < 1000000000000m &&
                        Math.Abs(dValue - Math.Floor(dValue + 0.5m)) > 0.000001m) ||
                        (dValue % 1m) == 0) //不需要指数形式表达
                    {
                        str = SharedLibSettings.Default.FloatsInNeutralLocale ?
                            value.ToString($"F{numDigit}", CultureInfo.InvariantCulture) :
                            value.ToString($"F{numDigit}");
                    }
                    else
                    {
                        str = SharedLibSettings.Default.FloatsInNeutralLocale ?
                            value.ToString($"g{numDigit}", CultureInfo.InvariantCulture) :
                            value.ToString($"g{numDigit}");
                    }
                }
                return str;
            }

            /// <summary>
            /// Maps a value's text to the text shown for a boolean. Null or empty text gives FALSE.
            /// TRUE or FALSE in any letter case is returned exactly as written. Other text is read
            /// as a number through Command.FromStringFromControllerToDouble: zero gives the
            /// localized false word upper-cased, and any other number the localized true word
            /// upper-cased, so 0 and 2 differ. Text that yields NaN comes back unchanged.
            /// </summary>
            private static string ConvertStringToBoolean(string value)
            {
                if (string.IsNullOrEmpty(value))
                {
                    return "FALSE";
                }
                if (string.Equals(value, "TRUE", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(value, "FALSE", StringComparison.OrdinalIgnoreCase))
                {
                    return value;
                }
                var retVal = Command.FromStringFromControllerToDouble(value);
                if (double.IsNaN(retVal))
                {
                    return value;
                }
                return retVal == 0 ? Localizable.StrFalse.ToUpper() : Localizable.StrTrue.ToUpper();
            }

            /// <summary>
            /// Output form for GetFormattedValue. Each IEC member differs from its plain
            /// counterpart only in the prefix handed to the radix formatter.
            /// </summary>
            protected enum Representation
            {
                Decimal,
                Binary,
                Octal,
                HEX,
                ASCII,
                IECBinary,
                IECOctal,
                IECHEX,
            }

            /// <summary>
            /// Central conversion behind every Convert override. It renders the value to text,
            /// reparses that text as valueType, then returns decimal text directly or passes an
            /// integer to the formatter chosen by representation. A null value returns null, and a
            /// valueType outside the handled set returns the value untouched. Parse failures and
            /// any exception return DependencyProperty.UnsetValue, which WPF bindings treat as
            /// having no value.
            /// </summary>
            protected static object GetFormattedValue(object value, bool hasVariableTypes, Type valueType, Representation representation)
            {
                if (value == null)
                {
                    return null;
                }
                // A NaN stored as the declared double or float type shows as the localized
                // not-available text instead of being parsed.
                if ((valueType == typeof(double) && value is double && Double.IsNaN((double)value))
                    || (valueType == typeof(float) && value is float && Single.IsNaN((float)value)))
                {
                    return Localizable.StrNA;
                }
                // Doubles are rendered with g17 and floats with g9, which round-trip, so the
                // reparse below recovers the same number. No culture is passed here, so the
                // current culture applies.
                var retVal = value is double ? ((double)value).ToString("g17") : (
                    value is float ? ((float)value).ToString("g9") : value.ToString());
                // Empty text is handled the same way as a null value.
                if (string.IsNullOrEmpty(retVal))
                {
                    return null;
                }
                try
                {
                    object longValue = null;
                    Encoding encoding = null;
                    // Integer types parse only the text before the first period, so a fractional
                    // value is truncated: a double 3.7 declared as int renders as
                    // 3.7000000000000002, is cut to 3 and shows as 3. Text outside the type's
                    // range, such as -1 for byte, returns UnsetValue. Each branch boxes the parsed
                    // number in its declared type.
                    if (valueType == typeof(byte))
                    {
                        if (byte.TryParse(GetIntegerPart(retVal), out byte val))
                        {
                            longValue = val;
                        }
                        else
                        {
                            return DependencyProperty.UnsetValue;
                        }
                    }
                    else if (valueType == typeof(sbyte))
                    {
                        if (sbyte.TryParse(GetIntegerPart(retVal), out sbyte val))
                        {
                            longValue = val;
                        }
                        else
                        {
                            return DependencyProperty.UnsetValue;
                        }
                    }
                    else if (valueType == typeof(short))
                    {
                        if (short.TryParse(GetIntegerPart(retVal), out short val))
                        {
                            longValue = val;
                        }
                        else
                        {
                            return DependencyProperty.UnsetValue;
                        }
                    }
                    else if (valueType == typeof(ushort))
                    {
                        if (ushort.TryParse(GetIntegerPart(retVal), out ushort val))
                        {
                            longValue = val;
                        }
                        else
                        {
                            return DependencyProperty.UnsetValue;
                        }
                    }
                    else if (valueType == typeof(int))
                    {
                        if (int.TryParse(GetIntegerPart(retVal), out int val))
                        {
                            longValue = val;
                        }
                        else
                        {
                            return DependencyProperty.UnsetValue;
                        }
                    }
                    else if (valueType == typeof(uint))
                    {
                        if (uint.TryParse(GetIntegerPart(retVal), out uint val))
                        {
                            longValue = val;
                        }
                        else
                        {
                            return DependencyProperty.UnsetValue;
                        }
                    }
                    else if (valueType == typeof(long))
                    {
                        if (long.TryParse(GetIntegerPart(retVal), out long val))
                        {
                            longValue = val;
                        }
                        else
                        {
                            return DependencyProperty.UnsetValue;
                        }
                    }
                    else if (valueType == typeof(ulong))
                    {
                        if (ulong.TryParse(GetIntegerPart(retVal), out ulong val))
                        {
                            longValue = val;
                        }
                        else
                        {
                            return DependencyProperty.UnsetValue;
                        }
                    }
                    else if (valueType == typeof(float))
                    {
                        // Floating types parse through ValueToInvariantStringConverter and reject
                        // NaN. In decimal form, or when hasVariableTypes is set, they return
                        // formatted decimal text at once. For any other radix they are truncated
                        // to long first, so 255.9 shown as hex is formatted from 255.
                        if (ValueToInvariantStringConverter.ConvertFromString(retVal, out float val) && float.IsNaN(val) == false)
                        {
                            if (hasVariableTypes || representation == Representation.Decimal)
                            {
                                return ConvertDoubleToFormattedString(val);
                            }
                            else
                            {
                                longValue = (long)val;
                            }
                        }
                        else
                        {
                            return DependencyProperty.UnsetValue;
                        }
                    }
                    else if (valueType == typeof(double))
                    {
                        if (ValueToInvariantStringConverter.ConvertFromString(retVal, out double val) && double.IsNaN(val) == false)
                        {
                            if (hasVariableTypes || representation == Representation.Decimal)
                            {
                                return ConvertDoubleToFormattedString(val);
                            }
                            else
                            {
                                longValue = (long)val;
                            }
                        }
                        else
                        {
                            return DependencyProperty.UnsetValue;
                        }
                    }
                    else if (valueType == typeof(decimal))
                    {
                        // Decimal values follow the same route, using the decimal-specific
                        // formatter and a truncating cast to long for other radices.
                        if (ValueToInvariantStringConverter.ConvertFromString<decimal>(retVal, out decimal val))
                        {
                            if (hasVariableTypes || representation == Representation.Decimal)
                            {
                                return ConvertDecimalToFormattedString(val);
                            }
                            else
                            {
                                longValue = (long)val;
                            }
                        }
                        else
                        {
                            return DependencyProperty.UnsetValue;
                        }
                    }
                    else if (valueType == typeof(bool))
                    {
                        // Booleans skip radix formatting entirely and show the text produced by
                        // ConvertStringToBoolean.
                        var result = ConvertStringToBoolean(retVal);
                        return result ?? DependencyProperty.UnsetValue;
                    }
                    else
                    {
                        // Any other declared type, string included, is handed back as the original
                        // object.
                        return value;
                    }
                    string convertResult = null;
                    // UTF-8 decodes single bytes for the character form.
                    encoding = Encoding.UTF8;
                    if (longValue != null)
                    {
                        // Radix selection: plain HEX passes $ as the prefix argument, plain binary
                        // and octal pass an empty prefix, the IEC forms pass 2#, 8# and 16#, and
                        // Decimal calls ToString on the boxed integer.
                        switch (representation)
                        {
                            case Representation.Binary:
                                convertResult = BinaryStringConverter.ConvertValueToString(longValue, true, "");
                                break;
                            case Representation.Decimal:
                                convertResult = longValue.ToString();
                                break;
                            case Representation.Octal:
                                convertResult = OctalStringConverter.ConvertValueToString(longValue, true, "");
                                break;
                            case Representation.HEX:
                                convertResult = HexStringConverter.ConvertValueToString(longValue, "$", true);
                                break;
                            case Representation.ASCII:
                                {
                                    // The box may hold any of the eight integral types. The
                                    // dynamic cast converts it to long at run time, which a plain
                                    // unboxing cast could not do for a boxed int.
                                    var asciiValue = (long)(dynamic)longValue;
                                    StringBuilder sb = new StringBuilder();
                                    // Emits one token per byte, least significant first, separated
                                    // by spaces: 16706 (0x4142) gives B, then A, so "B A". The
                                    // do-while makes zero produce a single NUL rather than an
                                    // empty string.
                                    do
                                    {
                                        byte currentValue = (byte)asciiValue;
                                        // A byte with a NonPrintableASCII name appears as that
                                        // name; any other byte is decoded as UTF-8 on its own.
                                        var strValue = Enum.GetName(typeof(NonPrintableASCII), currentValue);

                                        if (sb.Length > 0)
                                        {
                                            sb.Append((" "));
                                        }
                                        sb.Append(!string.IsNullOrEmpty(strValue) ? strValue : encoding.GetString(new byte[] { currentValue }));
                                        // The shift runs on the unsigned reinterpretation so a
                                        // negative value is not sign-extended. Otherwise the high
                                        // bits would stay set and the loop would never reach zero.
                                        // A negative long therefore always yields exactly eight
                                        // tokens.
                                        asciiValue = (long)((ulong)asciiValue >> 8);
                                    } while (asciiValue != 0);
                                    return sb.ToString();
                                }
                            case Representation.IECBinary:
                                convertResult = BinaryStringConverter.ConvertValueToString(longValue, true, "2#");
                                break;
                            case Representation.IECOctal:
                                convertResult = OctalStringConverter.ConvertValueToString(longValue, true, "8#");
                                break;
                            case Representation.IECHEX:
                                convertResult = HexStringConverter.ConvertValueToString(longValue, "16#", true);
                                break;
                        }
                    }
                    // UnsetValue also covers a representation the switch does not list.
                    return convertResult ?? DependencyProperty.UnsetValue;
                }
                catch (Exception)
                {
                }
                // Reached after any exception in the parsing or formatting above; the exception
                // itself is discarded.
                return DependencyProperty.UnsetValue;
            }

            /// <summary>
            /// Returns the text before the first period, or the whole text when there is none: 12.9
            /// gives 12, and -0.5 gives -0. The separator checked is always a period, whatever the
            /// culture.
            /// </summary>
            protected static string GetIntegerPart(string value)
            {
                return value.Contains(".") ? value.Substring(0, value.IndexOf('.')) : value;
            }
        }

        /// <summary>
        /// Decimal presenter, bound to Ctrl+1. It imposes no colors, formats through
        /// GetFormattedValue with Representation.Decimal, and parses edits back as a floating
        /// number.
        /// </summary>
        private class TableValuePresenter : TableValuePresenterBase
        {
            public override ValuePresenterMask Mask
            {
                get { return ValuePresenterMask.Decimal; }
            }

            public override string DisplayName
            {
                get { return Localizable.StrDecimalNumbers; }
            }

            #region IToolValueConverter implementation
            public override ResourceKey DisplayIconKey
            {
                get { return IconSet.DisplayAsFloat; }
            }

            public override string GestureText
            {
                get { return "Ctrl+1"; }
            }
            /// <summary>
            /// A new RelayCommand is built on every read. Executing it sets this instance as the
            /// current presenter of the element passed as its parameter.
            /// </summary>
            public override ICommand ConverterCommand
            {
                get { return new RelayCommand(Cmd_SelectPresenter_Execute);}
            }

            public override InputGesture Shortcut
            {
                // Gesture objects are also created on every read; Ctrl+1 matches the GestureText
                // above.
                get { return new KeyGesture(Key.D1, ModifierKeys.Control); }
            }
            #endregion

            public override Brush ForegroundColorFor(object value, ToolValueState state, bool isSelected, bool isSelectionActive)
            {
                return null;
            }

            public override Brush BackgroundColorFor(object value, ToolValueState state, bool isSelected, bool isSelectionActive, bool isReadOnly)
            {
                return null;
            }

            #region IValueConverter implementation
            /// <summary>
            /// Requires both a value and a Tuple&lt;Type, bool&gt; parameter, where Item1 is the
            /// declared value type and Item2 the hasVariableTypes flag. Anything else yields
            /// UnsetValue, as does a null result from GetFormattedValue.
            /// </summary>
            public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                if (value == null || !(parameter is Tuple<Type, bool> typeAndMore))
                {
                    return DependencyProperty.UnsetValue;
                }
                return GetFormattedValue(value, typeAndMore.Item2, typeAndMore.Item1, Representation.Decimal) ?? DependencyProperty.UnsetValue;
            }

            /// <summary>
            /// Parses edited text with ValueToInvariantStringConverter. Blank text yields 0.0
            /// whatever the target type. A parsed number comes back as a double for a double target
            /// and as invariant-culture text otherwise. Unparseable text yields UnsetValue. Unlike
            /// the radix presenters, this method calls value.ToString() without a null check, so
            /// value must be non-null.
            /// </summary>
            public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                double d = 0;

                string strValue = value.ToString();
                if (string.IsNullOrWhiteSpace(strValue))
                {
                    return 0.0;
                }
                if (ValueToInvariantStringConverter.ConvertFromString(strValue, out d))
                {
                    if (targetType == typeof(double))
                    {
                        return d;
                    }
                    else
                    {
                        return d.ToString(CultureInfo.InvariantCulture);
                    }
                }
                else
                {
                    return DependencyProperty.UnsetValue;
                }
            }

            #endregion
            /// <summary>
            /// Looks up the target the same way as the dictionary's routed handler: DataContext
            /// first, then the element itself. A parameter that is not a FrameworkElement does
            /// nothing.
            /// </summary>
            private void Cmd_SelectPresenter_Execute(object parameter)
            {
                var sourceElement = parameter as FrameworkElement;
                if (sourceElement != null)
                {
                    var dataContext = sourceElement.DataContext as IToolWithSelectablePresenter
                        ?? sourceElement as IToolWithSelectablePresenter;
                    if (dataContext != null)
                    {
                        dataContext.CurrentValuePresenter = this;
                    }
                }
            }
        }

        /// <summary>
        /// Plain hexadecimal presenter, bound to Ctrl+4. It formats integers with $ as the prefix
        /// argument.
        /// </summary>
        private class TableValuePresenter_HEX : TableValuePresenterBase
        {
            public override ValuePresenterMask Mask
            {
                get { return ValuePresenterMask.Hexadecimal; }
            }
            public override string DisplayName
            {
                get { return Localizable.StrHEXNumbers; }
            }

            #region IToolValueConverter implementation
            public override ResourceKey DisplayIconKey
            {
                get { return IconSet.DisplayAsHEX; }
            }

            public override string GestureText
            {
                get { return "Ctrl+4"; }
            }

            public override ICommand ConverterCommand
            {
                get { return new RelayCommand(Cmd_SelectPresenter_Execute);}
            }

            public override InputGesture Shortcut
            {
                get { return new KeyGesture(Key.D4, ModifierKeys.Control); }
            }
            #endregion

            public override Brush ForegroundColorFor(object value, ToolValueState state, bool isSelected, bool isSelectionActive)
            {
                return null;
            }

            public override Brush BackgroundColorFor(object value, ToolValueState state, bool isSelected, bool isSelectionActive, bool isReadOnly)
            {
                return null;
            }

            #region IValueConverter implementation
            /// <summary>
            /// Same tuple contract as the decimal presenter, formatting with Representation.HEX.
            /// </summary>
            public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                if (value == null || !(parameter is Tuple<Type, bool> typeAndMore))
                {
                    return DependencyProperty.UnsetValue;
                }
                return GetFormattedValue(value, typeAndMore.Item2, typeAndMore.Item1, Representation.HEX) ?? DependencyProperty.UnsetValue;
            }

            /// <summary>
            /// Chooses the ConvertBack result form: the decoded number as a double when the binding
            /// target is double, otherwise the supplied text.
            /// </summary>
            private object DoubleOrString(Type targetType, double decodedDouble, string toDecode)
            {
                return targetType == typeof(double) ? decodedDouble : toDecode as object;
            }
            /// <summary>
            /// Spaces are stripped before parsing, so grouped input such as FF 00 reaches the
            /// parser as FF00. When the parameter Type is double, the text is read as a decimal
            /// double. Otherwise its integer part goes to HexStringConverter.ConvertStringToValue
            /// with the parameter type, or UInt64 when no Type is given. Blank input yields 0.0 or
            /// "0", depending on the target.
            /// </summary>
            public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                double d = 0;
                string strValue = value == null ? null : value.ToString();
                if (string.IsNullOrWhiteSpace(strValue))
                {
                    return DoubleOrString(targetType, 0.0, "0");
                }
                strValue = strValue.Replace(" ", string.Empty);
                var type = parameter as Type;
                if (type == typeof(double))
                {
                    d = 0;
                    // Double.TryParse here uses the current culture, not the invariant converter
                    // used by the decimal presenter.
                    if (Double.TryParse(strValue, out d))
                    {
                        return DoubleOrString(targetType, d, strValue);
                    }
                    else
                    {
                        return DependencyProperty.UnsetValue;
                    }
                }
                else
                {
                    strValue = GetIntegerPart(strValue);
                    var retVal = HexStringConverter.ConvertStringToValue(strValue, type ?? typeof(UInt64), false);
                    var tryDoubleValue = retVal != DependencyProperty.UnsetValue;
                    return tryDoubleValue ?
                        DoubleOrString(targetType, System.Convert.ToDouble(retVal), retVal.ToString()) : DependencyProperty.UnsetValue;
                }
            }
            #endregion
            private void Cmd_SelectPresenter_Execute(object parameter)
            {
                var sourceElement = parameter as FrameworkElement;
                if (sourceElement != null)
                {
                    var dataContext = sourceElement.DataContext as IToolWithSelectablePresenter
                        ?? sourceElement as IToolWithSelectablePresenter;
                    if (dataContext != null)
                    {
                        dataContext.CurrentValuePresenter = this;
                    }
                }
            }
        }

        /// <summary>
        /// IEC hexadecimal presenter. It shares the plain hex presenter's name, mask, icon and
        /// Ctrl+4 shortcut, and differs only in formatting with 16# as the prefix argument.
        /// </summary>
        private class TableValuePresenter_IECHEX : TableValuePresenterBase
        {
            public override ValuePresenterMask Mask
            {
                get { return ValuePresenterMask.Hexadecimal; }
            }
            public override string DisplayName
            {
                get { return Localizable.StrHEXNumbers; }
            }

            #region IToolValueConverter implementation
            public override ResourceKey DisplayIconKey
            {
                get { return IconSet.DisplayAsHEX; }
            }

            public override string GestureText
            {
                get { return "Ctrl+4"; }
            }

            public override ICommand ConverterCommand
            {
                get { return new RelayCommand(Cmd_SelectPresenter_Execute); }
            }

            public override InputGesture Shortcut
            {
                get { return new KeyGesture(Key.D4, ModifierKeys.Control); }
            }
            #endregion

            public override Brush ForegroundColorFor(object value, ToolValueState state, bool isSelected, bool isSelectionActive)
            {
                return null;
            }

            public override Brush BackgroundColorFor(object value, ToolValueState state, bool isSelected, bool isSelectionActive, bool isReadOnly)
            {
                return null;
            }

            #region IValueConverter implementation
            /// <summary>
            /// Formats with Representation.IECHEX under the same tuple contract as the other
            /// presenters.
            /// </summary>
            public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                if (value == null || !(parameter is Tuple<Type, bool> typeAndMore))
                {
                    return DependencyProperty.UnsetValue;
                }
                return GetFormattedValue(value, typeAndMore.Item2, typeAndMore.Item1, Representation.IECHEX) ?? DependencyProperty.UnsetValue;
            }

            private object DoubleOrString(Type targetType, double decodedDouble, string toDecode)
            {
                return targetType == typeof(double) ? decodedDouble : toDecode as object;
            }
            /// <summary>
            /// Reads input back with exactly the same HexStringConverter arguments as the plain hex
            /// presenter; there is no IEC-specific step here.
            /// </summary>
            public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                double d = 0;
                string strValue = value == null ? null : value.ToString();
                if (string.IsNullOrWhiteSpace(strValue))
                {
                    return DoubleOrString(targetType, 0.0, "0");
                }
                strValue = strValue.Replace(" ", string.Empty);
                var type = parameter as Type;
                if (type == typeof(double))
                {
                    d = 0;
                    if (Double.TryParse(strValue, out d))
                    {
                        return DoubleOrString(targetType, d, strValue);
                    }
                    else
                    {
                        return DependencyProperty.UnsetValue;
                    }
                }
                else
                {
                    strValue = GetIntegerPart(strValue);
                    var retVal = HexStringConverter.ConvertStringToValue(strValue, type ?? typeof(UInt64), false);
                    var tryDoubleValue = retVal != DependencyProperty.UnsetValue;
                    return tryDoubleValue ?
                        DoubleOrString(targetType, System.Convert.ToDouble(retVal), retVal.ToString()) : DependencyProperty.UnsetValue;
                }
            }
            #endregion
            private void Cmd_SelectPresenter_Execute(object parameter)
            {
                var sourceElement = parameter as FrameworkElement;
                if (sourceElement != null)
                {
                    var dataContext = sourceElement.DataContext as IToolWithSelectablePresenter
                        ?? sourceElement as IToolWithSelectablePresenter;
                    if (dataContext != null)
                    {
                        dataContext.CurrentValuePresenter = this;
                    }
                }
            }
        }

        /// <summary>
        /// Plain binary presenter, bound to Ctrl+2, formatting with an empty prefix argument.
        /// </summary>
        private class TableValuePresenter_Binary : TableValuePresenterBase
        {
            public override ValuePresenterMask Mask
            {
                get { return ValuePresenterMask.Binary; }
            }

            public override string DisplayName
            {
                get { return Localizable.StrBinaryNumbers; }
            }

            #region IToolValueConverter implementation
            public override ResourceKey DisplayIconKey
            {
                get { return IconSet.DisplayAsBinary; }
            }

            public override string GestureText
            {
                get { return "Ctrl+2"; }
            }

            public override ICommand ConverterCommand
            {
                get { return new RelayCommand(Cmd_SelectPresenter_Execute); }
            }

            public override InputGesture Shortcut
            {
                get { return new KeyGesture(Key.D2, ModifierKeys.Control); }
            }
            #endregion

            public override Brush ForegroundColorFor(object value, ToolValueState state, bool isSelected, bool isSelectionActive)
            {
                return null;
            }

            public override Brush BackgroundColorFor(object value, ToolValueState state, bool isSelected, bool isSelectionActive, bool isReadOnly)
            {
                return null;
            }

            #region IValueConverter implementation
            /// <summary>
            /// Formats with Representation.Binary; a missing value or a parameter that is not
            /// Tuple&lt;Type, bool&gt; gives UnsetValue.
            /// </summary>
            public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                if (value == null || !(parameter is Tuple<Type, bool> typeAndMore))
                {
                    return DependencyProperty.UnsetValue;
                }
                return GetFormattedValue(value, typeAndMore.Item2, typeAndMore.Item1, Representation.Binary) ?? DependencyProperty.UnsetValue;
            }

            private object DoubleOrString(Type targetType, double decodedDouble, string toDecode)
            {
                return targetType == typeof(double) ? decodedDouble : toDecode as object;
            }
            /// <summary>
            /// Same flow as the hex ConvertBack but using BinaryStringConverter. Spaces are
            /// removed, and a double parameter is read as a decimal double. Otherwise the integer
            /// part is parsed for the parameter type, or UInt64, and the decoded result is returned
            /// as a double or as its text.
            /// </summary>
            public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                double d = 0;
                string strValue = value == null ? null : value.ToString();
                if (string.IsNullOrWhiteSpace(strValue))
                {
                    return DoubleOrString(targetType, 0.0, "0");
                }
                strValue = strValue.Replace(" ", string.Empty);
                var type = parameter as Type;
                if (type == typeof(double))
                {
                    d = 0;
                    if (Double.TryParse(strValue, out d))
                    {
                        return DoubleOrString(targetType, d, strValue);
                    }
                    else
                    {
                        return DependencyProperty.UnsetValue;
                    }
                }
                else
                {
                    strValue = GetIntegerPart(strValue);
                    var retVal = BinaryStringConverter.ConvertStringToValue(strValue, type ?? typeof(UInt64), false);
                    var tryDoubleValue = retVal != DependencyProperty.UnsetValue;
                    return tryDoubleValue ?
                        DoubleOrString(targetType, System.Convert.ToDouble(retVal), retVal.ToString()) : DependencyProperty.UnsetValue;
                }
            }
            #endregion
            private void Cmd_SelectPresenter_Execute(object parameter)
            {
                var sourceElement = parameter as FrameworkElement;
                if (sourceElement != null)
                {
                    var dataContext = sourceElement.DataContext as IToolWithSelectablePresenter
                        ?? sourceElement as IToolWithSelectablePresenter;
                    if (dataContext != null)
                    {
                        dataContext.CurrentValuePresenter = this;
                    }
                }
            }
        }

        /// <summary>
        /// IEC binary presenter. It passes 2# as the prefix argument and otherwise matches the
        /// plain binary presenter, including Ctrl+2.
        /// </summary>
        private class TableValuePresenter_IECBinary : TableValuePresenterBase
        {
            public override ValuePresenterMask Mask
            {
                get { return ValuePresenterMask.Binary; }
            }

            public override string DisplayName
            {
                get { return Localizable.StrBinaryNumbers; }
            }

            #region IToolValueConverter implementation
            public override ResourceKey DisplayIconKey
            {
                get { return IconSet.DisplayAsBinary; }
            }

            public override string GestureText
            {
                get { return "Ctrl+2"; }
            }

            public override ICommand ConverterCommand
            {
                get { return new RelayCommand(Cmd_SelectPresenter_Execute); }
            }

            public override InputGesture Shortcut
            {
                get { return new KeyGesture(Key.D2, ModifierKeys.Control); }
            }
            #endregion

            public override Brush ForegroundColorFor(object value, ToolValueState state, bool isSelected, bool isSelectionActive)
            {
                return null;
            }

            public override Brush BackgroundColorFor(object value, ToolValueState state, bool isSelected, bool isSelectionActive, bool isReadOnly)
            {
                return null;
            }

            #region IValueConverter implementation
            public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                if (value == null || !(parameter is Tuple<Type, bool> typeAndMore))
                {
                    return DependencyProperty.UnsetValue;
                }
                return GetFormattedValue(value, typeAndMore.Item2, typeAndMore.Item1, Representation.IECBinary) ?? DependencyProperty.UnsetValue;
            }

            private object DoubleOrString(Type targetType, double decodedDouble, string toDecode)
            {
                return targetType == typeof(double) ? decodedDouble : toDecode as object;
            }
            /// <summary>
            /// Reads input back with the same BinaryStringConverter call as the plain binary
            /// presenter.
            /// </summary>
            public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                double d = 0;
                string strValue = value == null ? null : value.ToString();
                if (string.IsNullOrWhiteSpace(strValue))
                {
                    return DoubleOrString(targetType, 0.0, "0");
                }
                strValue = strValue.Replace(" ", string.Empty);
                var type = parameter as Type;
                if (type == typeof(double))
                {
                    d = 0;
                    if (Double.TryParse(strValue, out d))
                    {
                        return DoubleOrString(targetType, d, strValue);
                    }
                    else
                    {
                        return DependencyProperty.UnsetValue;
                    }
                }
                else
                {
                    strValue = GetIntegerPart(strValue);
                    var retVal = BinaryStringConverter.ConvertStringToValue(strValue, type ?? typeof(UInt64), false);
                    var tryDoubleValue = retVal != DependencyProperty.UnsetValue;
                    return tryDoubleValue ?
                        DoubleOrString(targetType, System.Convert.ToDouble(retVal), retVal.ToString()) : DependencyProperty.UnsetValue;
                }
            }
            #endregion
            private void Cmd_SelectPresenter_Execute(object parameter)
            {
                var sourceElement = parameter as FrameworkElement;
                if (sourceElement != null)
                {
                    var dataContext = sourceElement.DataContext as IToolWithSelectablePresenter
                        ?? sourceElement as IToolWithSelectablePresenter;
                    if (dataContext != null)
                    {
                        dataContext.CurrentValuePresenter = this;
                    }
                }
            }
        }

        /// <summary>
        /// Plain octal presenter, bound to Ctrl+3, formatting with an empty prefix argument.
        /// </summary>
        private class TableValuePresenter_Octal : TableValuePresenterBase
        {
            public override ValuePresenterMask Mask
            {
                get { return ValuePresenterMask.Octal; }
            }
            public override string DisplayName
            {
                get { return Localizable.StrOctalNumbers; }
            }

            #region IToolValueConverter implementation
            public override ResourceKey DisplayIconKey
            {
                get { return IconSet.DisplayAsOctal; }
            }

            public override string GestureText
            {
                get { return "Ctrl+3"; }
            }

            public override ICommand ConverterCommand
            {
                get { return new RelayCommand(Cmd_SelectPresenter_Execute); }
            }

            public override InputGesture Shortcut
            {
                get { return new KeyGesture(Key.D3, ModifierKeys.Control); }
            }
            #endregion

            public override Brush ForegroundColorFor(object value, ToolValueState state, bool isSelected, bool isSelectionActive)
            {
                return null;
            }

            public override Brush BackgroundColorFor(object value, ToolValueState state, bool isSelected, bool isSelectionActive, bool isReadOnly)
            {
                return null;
            }

            #region IValueConverter implementation
            /// <summary>
            /// Formats with Representation.Octal under the tuple contract shared by all Convert
            /// overrides.
            /// </summary>
            public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                if (value == null || !(parameter is Tuple<Type, bool> typeAndMore))
                {
                    return DependencyProperty.UnsetValue;
                }
                return GetFormattedValue(value, typeAndMore.Item2, typeAndMore.Item1, Representation.Octal) ?? DependencyProperty.UnsetValue;
            }

            private object DoubleOrString(Type targetType, double decodedDouble, string toDecode)
            {
                return targetType == typeof(double) ? decodedDouble : toDecode as object;
            }
            /// <summary>
            /// The OctalStringConverter.ConvertStringToValue call takes no third flag, unlike the
            /// hex and binary calls. The blank-input, space-stripping and double-parameter handling
            /// match them.
            /// </summary>
            public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                double d = 0;
                string strValue = value == null ? null : value.ToString();
                if (string.IsNullOrWhiteSpace(strValue))
                {
                    return DoubleOrString(targetType, 0.0, "0");
                }
                strValue = strValue.Replace(" ", string.Empty);
                var type = parameter as Type;
                if (type == typeof(double))
                {
                    d = 0;
                    if (Double.TryParse(strValue, out d))
                    {
                        return DoubleOrString(targetType, d, strValue);
                    }
                    else
                    {
                        return DependencyProperty.UnsetValue;
                    }
                }
                else
                {
                    strValue = GetIntegerPart(strValue);
                    var retVal = OctalStringConverter.ConvertStringToValue(strValue, type ?? typeof(UInt64));
                    var tryDoubleValue = retVal != DependencyProperty.UnsetValue;
                    return tryDoubleValue ?
                        DoubleOrString(targetType, System.Convert.ToDouble(retVal), retVal.ToString()) : DependencyProperty.UnsetValue;
                }
            }
            #endregion
            private void Cmd_SelectPresenter_Execute(object parameter)
            {
                var sourceElement = parameter as FrameworkElement;
                if (sourceElement != null)
                {
                    var dataContext = sourceElement.DataContext as IToolWithSelectablePresenter
                        ?? sourceElement as IToolWithSelectablePresenter;
                    if (dataContext != null)
                    {
                        dataContext.CurrentValuePresenter = this;
                    }
                }
            }
        }

        /// <summary>
        /// IEC octal presenter. It passes 8# as the prefix argument and otherwise matches the plain
        /// octal presenter, including Ctrl+3.
        /// </summary>
        private class TableValuePresenter_IECOctal : TableValuePresenterBase
        {
            public override ValuePresenterMask Mask
            {
                get { return ValuePresenterMask.Octal; }
            }
            public override string DisplayName
            {
                get { return Localizable.StrOctalNumbers; }
            }

            #region IToolValueConverter implementation
            public override ResourceKey DisplayIconKey
            {
                get { return IconSet.DisplayAsOctal; }
            }

            public override string GestureText
            {
                get { return "Ctrl+3"; }
            }

            public override ICommand ConverterCommand
            {
                get { return new RelayCommand(Cmd_SelectPresenter_Execute); }
            }

            public override InputGesture Shortcut
            {
                get { return new KeyGesture(Key.D3, ModifierKeys.Control); }
            }
            #endregion

            public override Brush ForegroundColorFor(object value, ToolValueState state, bool isSelected, bool isSelectionActive)
            {
                return null;
            }

            public override Brush BackgroundColorFor(object value, ToolValueState state, bool isSelected, bool isSelectionActive, bool isReadOnly)
            {
                return null;
            }

            #region IValueConverter implementation
            public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                if (value == null || !(parameter is Tuple<Type, bool> typeAndMore))
                {
                    return DependencyProperty.UnsetValue;
                }
                return GetFormattedValue(value, typeAndMore.Item2, typeAndMore.Item1, Representation.IECOctal) ?? DependencyProperty.UnsetValue;
            }

            private object DoubleOrString(Type targetType, double decodedDouble, string toDecode)
            {
                return targetType == typeof(double) ? decodedDouble : toDecode as object;
            }
            /// <summary>
            /// Same read-back path as the plain octal presenter: blank input gives zero, and other
            /// text is parsed as a double or through OctalStringConverter.
            /// </summary>
            public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                double d = 0;
                string strValue = value == null ? null : value.ToString();
                if (string.IsNullOrWhiteSpace(strValue))
                {
                    return DoubleOrString(targetType, 0.0,"0");
                }
                strValue = strValue.Replace(" ", string.Empty);
                var type = parameter as Type;
                if (type == typeof(double))
                {
                    d = 0;
                    if (Double.TryParse(strValue, out d))
                    {
                        return DoubleOrString(targetType, d, strValue);
                    }
                    else
                    {
                        return DependencyProperty.UnsetValue;
                    }
                }
                else
                {
                    strValue = GetIntegerPart(strValue);
                    var retVal = OctalStringConverter.ConvertStringToValue(strValue, type ?? typeof(UInt64));
                    var tryDoubleValue = retVal != DependencyProperty.UnsetValue;
                    return tryDoubleValue ?
                        DoubleOrString(targetType, System.Convert.ToDouble(retVal), retVal.ToString()) : DependencyProperty.UnsetValue;
                }
            }
            #endregion
            private void Cmd_SelectPresenter_Execute(object parameter)
            {
                var sourceElement = parameter as FrameworkElement;
                if (sourceElement != null)
                {
                    var dataContext = sourceElement.DataContext as IToolWithSelectablePresenter
                        ?? sourceElement as IToolWithSelectablePresenter;
                    if (dataContext != null)
                    {
                        dataContext.CurrentValuePresenter = this;
                    }
                }
            }
        }

        /// <summary>
        /// Character presenter, bound to Ctrl+5 and present only in the plain array. It is the one
        /// presenter that sets colors, using white text on gray for double values. Its ConvertBack
        /// turns a character or a control-byte name into a byte value.
        /// </summary>
        private class TableValuePresenter_ASCII : TableValuePresenterBase
        {
            public override ValuePresenterMask Mask
            {
                get { return ValuePresenterMask.Ascii; }
            }

            public override string DisplayName
            {
                get { return Localizable.StrASCIICharacters; }
            }

            #region IToolValueConverter implementation
            public override ResourceKey DisplayIconKey
            {
                get { return IconSet.DisplayAsASCII; }
            }

            public override string GestureText
            {
                get { return "Ctrl+5"; }
            }

            public override ICommand ConverterCommand
            {
                get { return new RelayCommand(Cmd_SelectPresenter_Execute); }
            }

            public override InputGesture Shortcut
            {
                get { return new KeyGesture(Key.D5, ModifierKeys.Control); }
            }
            #endregion

            /// <summary>
            /// Instance fields, but the instance lives in a static array, so the same two brush
            /// objects are returned for every cell that gets a color.
            /// </summary>
            private Encoding _encoding = Encoding.UTF8;
            private SolidColorBrush _whiteForeground = new SolidColorBrush(new Color() { R = 255, G = 255, B = 255, A = 255 });
            private SolidColorBrush _grayBackground = new SolidColorBrush(new Color() { R = 128, G = 128, B = 128, A = 255 });

            /// <summary>
            /// Rebuilds the byte-by-byte character text as GetFormattedValue does for the ASCII
            /// form, without separators, and returns the white brush when that text is non-empty.
            /// Non-double values and NaN get null.
            /// </summary>
            public override Brush ForegroundColorFor(object value, ToolValueState state, bool isSelected, bool isSelectionActive)
            {
                if (value is double dValue)
                {
                    if (double.IsNaN(dValue))
                    {
                        return null;
                    }
                    string ASCIIStr = null;
                    // Starts from the truncated integer part of the double; for example, 65.9
                    // becomes 65.
                    long longValue = (long)dValue;
                    do
                    {
                        byte currentValue = (byte)longValue;
                        var strValue = Enum.GetName(typeof(NonPrintableASCII), currentValue);
                        if (!string.IsNullOrEmpty(strValue))
                        {
                            ASCIIStr += strValue;
                        }
                        else
                        {
                            ASCIIStr += _encoding.GetString(new byte[] { currentValue });
                        }
                        // The unsigned shift ends the walk once no set bits remain, including for
                        // negative inputs.
                        longValue = (long)((ulong)longValue >> 8);
                    } while (longValue != 0);
                    if (!string.IsNullOrEmpty(ASCIIStr))
                    {
                        return _whiteForeground;
                    }
                }
                return null;
            }

            /// <summary>
            /// Uses the same byte walk as ForegroundColorFor and returns the gray brush under the
            /// same non-empty test, so foreground and background are always applied together.
            /// </summary>
            public override Brush BackgroundColorFor(object value, ToolValueState state, bool isSelected, bool isSelectionActive, bool isReadOnly)
            {
                if (value is double dValue)
                {
                    if (double.IsNaN(dValue))
                    {
                        return null;
                    }
                    string ASCIIStr = null;
                    long longValue = (long)dValue;
                    do
                    {
                        byte currentValue = (byte)longValue;
                        var strValue = Enum.GetName(typeof(NonPrintableASCII), currentValue);
                        if (!string.IsNullOrEmpty(strValue))
                        {
                            ASCIIStr += strValue;
                        }
                        else
                        {
                            ASCIIStr += _encoding.GetString(new byte[] { currentValue });
                        }
                        longValue = (long)((ulong)longValue >> 8);
                    } while (longValue != 0);
                    if (!string.IsNullOrEmpty(ASCIIStr))
                    {
                        return _grayBackground;
                    }
                }
                return null;
            }

            #region IValueConverter implementation

            /// <summary>
            /// Formats with Representation.ASCII, giving space-separated tokens from the lowest
            /// byte upward.
            /// </summary>
            public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                if (value == null || !(parameter is Tuple<Type, bool> typeAndMore))
                {
                    return DependencyProperty.UnsetValue;
                }
                return GetFormattedValue(value, typeAndMore.Item2, typeAndMore.Item1, Representation.ASCII) ?? DependencyProperty.UnsetValue;
            }

            /// <summary>
            /// Turns edited text back into a byte value returned as a double. An exact,
            /// case-sensitive NonPrintableASCII name such as ESC gives 27.0, and TAB gives 9.0. Any
            /// other text gives its first UTF-8 byte: A gives 65.0, AB also gives 65.0, and a
            /// character encoded in several bytes contributes only its lead byte. Empty text gives
            /// 0.0. Value must be non-null; the parameter and target type are not consulted.
            /// </summary>
            public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                string letter = value.ToString();
                if (string.IsNullOrEmpty(letter))
                {
                    return 0.0;
                }
                if (Enum.GetNames(typeof(NonPrintableASCII)).Contains(letter))
                {
                    // Enum.Parse returns a boxed enum value; unboxing it to byte works because the
                    // enum's underlying type is byte.
                    return (double)(byte)Enum.Parse(typeof(NonPrintableASCII), letter);
                }
                var toConvert = _encoding.GetBytes(letter);
                if (toConvert != null && toConvert.Length > 0)
                {
                    return (double)System.Convert.ToInt64(toConvert[0]);
                }
                return DependencyProperty.UnsetValue;
            }
            #endregion

            private void Cmd_SelectPresenter_Execute(object parameter)
            {
                var sourceElement = parameter as FrameworkElement;
                if (sourceElement != null)
                {
                    var dataContext = sourceElement.DataContext as IToolWithSelectablePresenter
                        ?? sourceElement as IToolWithSelectablePresenter;
                    if (dataContext != null)
                    {
                        dataContext.CurrentValuePresenter = this;
                    }
                }
            }
        }
        /// <summary>
        /// Appends presenter choices to a context menu: a separator, then one MenuItem for each
        /// entry of dataContext.ValuePresenters. Each item gets the presenter as its DataContext
        /// and the StyleForSelectPresenterContextMenu style from resources; if that key is missing,
        /// the style is null. The menu's DataContext is set to the tool. A null menu is ignored,
        /// but dataContext must be non-null because its ValuePresenters are enumerated.
        /// </summary>
        public static void InsertPresenterMenuItems(ContextMenu menu,
            IToolWithSelectablePresenter dataContext,
            ResourceDictionary resources)
        {
            if (menu == null)
            {
                return;
            }
            menu.DataContext = dataContext;
            // Items are appended after any existing ones, so calling this twice on the same menu
            // adds a second separator and a second set of items.
            menu.Items.Add(new Separator());
            foreach (var item in dataContext.ValuePresenters)
            {
                var child = new MenuItem();
                child.DataContext = item;
                child.Style = resources["StyleForSelectPresenterContextMenu"] as Style;
                menu.Items.Add(child);
            }
        }
    }
}
