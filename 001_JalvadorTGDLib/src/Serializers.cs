/*
 * Converts property values of HMI designer controls to and from the strings stored in documents,
 * and recognizes constant literals in expression text. SerializeValue and ParseValue handle the
 * two directions. Each dispatches on the runtime or target type, with special cases for colors,
 * fonts, controls, images, key hook lists and value holders, and otherwise falls back to the
 * type's TypeConverter with the invariant culture. ParseValue also accepts ON, OFF, TRUE and FALSE
 * for numbers and booleans, and '$' hex for numbers, relying on TryParseInt32 and TryParseInt64.
 * Convert wraps ParseValue for assignment, DetectConst and GetConstValue classify a text range as
 * a constant, and TransformValue scales numbers and fonts for display scaling.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Drawing;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using Jalvador.HMI.Support;
using System.Collections.Generic;
using FontCollection = System.Drawing.Text.FontCollection;
using System.Text.RegularExpressions;
using System.Linq;
using Jalvador.BaseLib;
using static Jalvador.TGDLib.TGDData;
// Jalvador.HMI.Support (the HMI client) has its own BoxedBool and KeyHookList; these are the designer's.
using BoxedBool = Jalvador.BaseLib.BoxedBool;
using KeyHookList = Jalvador.TGDLib.TGDData.KeyHookList;

namespace Jalvador.TGDLib
{
    public static class Serializers
    {
        /// <summary>
        /// Name, size and style of a font as stored in text, in the "family:size:style" form that
        /// SerializeFont writes.
        /// </summary>
        public class FontParameters
        {
            public string FamilyName;
            public float Size;
            public FontStyle Style = StockFontStyle;
            /// <summary>
            /// Parses "family:size:style". It returns null for null or empty input, for fewer than
            /// three colon-separated parts, or for a size or style that fails to parse; parts after
            /// the third are ignored. Example: "Tahoma:10.5:1" gives family Tahoma, size 10.5 and
            /// style Bold, since 1 is the Bold flag of FontStyle; the style number may combine
            /// several flags.
            /// </summary>
            public static FontParameters FromString(string str)
            {
                if (string.IsNullOrEmpty(str))
                {
                    return null;
                }
                var family = StockFontFamilyName;
                var size = StockFontSizeInPixels;
                var style = StockFontStyle;

                var args = str.Trim().Split(':');
                if (args.Length >= 3)
                {
                    try
                    {
                        family = args[0];
                        size = float.Parse(args[1], CultureInfo.InvariantCulture);
                        style = (FontStyle)int.Parse(args[2]);
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
                
                return new FontParameters
                {
                    FamilyName = family,
                    Size = size,
                    Style = style
                };
            }
            public override string ToString()
            {
                return SerializeFont(FamilyName, Size, Style);
            }
        }

        /// <summary>
        /// Stock font values; TryParseFont returns the shared StockFont instance when the parsed
        /// parameters equal all three.
        /// </summary>
        public static readonly string StockFontFamilyName = "Tahoma";
        public static readonly float StockFontSizeInPixels = 11;
        public static FontStyle StockFontStyle = FontStyle.Regular;
        /// <summary>
        /// One shared instance measured in pixels, like every font TryParseFont creates.
        /// </summary>
        public static readonly Font StockFont = new Font(StockFontFamilyName, StockFontSizeInPixels, StockFontStyle, GraphicsUnit.Pixel);

        /// <summary>
        /// Caches, per type, the public static FromString method that ParseValue finds by
        /// reflection. Only found methods are cached, so a type without one is looked up again on
        /// every call.
        /// </summary>
        static Dictionary<Type, MethodInfo> FromStringMethod = new Dictionary<Type, MethodInfo>();

        /// <summary>
        /// Matches the "[A=.., R=.., G=.., B=..]" part of the text Color.ToString gives for a color
        /// without a name, such as "Color [A=255, R=10, G=20, B=30]"; named colors such as "Color
        /// [Red]" do not match.
        /// </summary>
        static Regex s_ColroRegex = new Regex(@"\s*\[\s*A=(\d+),\s*R=(\d+),\s*G=(\d+),\s*B=(\d+)\s*\]", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Assigned from outside this class. While it is null, the check in SerializeValue for this
        /// control type is skipped; otherwise values of this type or its subclasses are serialized
        /// as their Name property, read by reflection.
        /// </summary>
        public static Type ControlBaseType;

        /// <summary>
        /// Turns a value into its stored text. The checks run in order, so a string is returned as
        /// is and a value holder becomes an XML fragment before any type test below. A control
        /// becomes its name, an image becomes its Tag when that is a string (otherwise null), and
        /// each array element is serialized by this same method.
        /// </summary>
        public static string SerializeValue(object value)
        {
            if (value == null)
            {
                return null;
            }

            if (value is string)
            {
                return (string)value;
            }

            if (value is ITGDValueHolder)
            {
                return SerializeValueHolder((ITGDValueHolder)value);
            }
            if (value is System.Windows.Forms.Control)
            {
                return ((System.Windows.Forms.Control)value).Name;
            }
            if (value is Image)
            {
                return ((Image)value).Tag as string;
            }

            var type = value.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition().Equals(typeof(Nullable<>)))
            {
                var nc = new NullableConverter(type);
                type = nc.UnderlyingType;
            }

            // Between elements a NUL character is inserted, then a character whose code is the
            // index of the following element, so { "a", "b", "c" } gives "a", NUL, U+0001, "b",
            // NUL, U+0002, "c". The separator needs the text so far to be non-empty, so a leading
            // null or empty element also drops the separator after it.
            if (type.IsArray)
            {
                var result = new StringBuilder(64);
                var arr = value as Array;

                for (int i = 0; i < arr.Length; ++i)
                {
                    if (result.Length > 0)
                    {
                        result.Append((char)0);
                        result.Append((char)i);
                    }
                    result.Append(SerializeValue(arr.GetValue(i)));
                    
                }
                return result.ToString();
            }

            if (type == ControlBaseType || (ControlBaseType != null && type.IsSubclassOf(ControlBaseType)))
            {
                return (string)type.GetProperty("Name").GetValue(value);
            }

            // Color and Font use the formats that TryParseColor and TryParseFont read back, not
            // their TypeConverters.
            switch (type.FullName)
            {
                case "System.Drawing.Color":
                    return SerializeColor((Color)value);
                case "System.Drawing.Font":
                    return SerializeFont((Font)value);
            }
            return TypeDescriptor.GetConverter(type).ConvertToInvariantString(value);
        }

        /// <summary>
        /// Writes "#" and the ARGB value as eight hex digits, so opaque red gives "#FFFF0000";
        /// TryParseColor reads it back because it allows the '#' prefix.
        /// </summary>
        public static string SerializeColor(Color c)
        {
            return "#" + c.ToArgb().ToString("X8");
        }

        /// <summary>
        /// The size is written in the font's own unit, while TryParseFont reads it back as pixels.
        /// </summary>
        public static string SerializeFont(Font font)
        {
            return SerializeFont(font.Name, font.Size, font.Style);
        }

        public static string SerializeFont(string name, float size, FontStyle style)
        {
            // The size is formatted with the invariant culture, as FontParameters.FromString
            // parses it, so a size such as 10.5 round-trips whatever the current culture.
            return string.Format(CultureInfo.InvariantCulture, "{0}:{1}:{2}", name, size, (int)style);
        }

        /// <summary>
        /// Writes "W x H", the form TryParseSize reads back; 640 by 480 gives "640 x 480".
        /// </summary>
        public static string SerializeSize(Size size)
        {
            return String.Format("{0} x {1}", size.Width, size.Height);
        }

        /// <summary>
        /// Puts the delimiter between spaces, so ',' gives "640 , 480"; TryParseSize reads it back
        /// only for 'x', 'X', ',' or '-'.
        /// </summary>
        public static string SerializeSize(Size size, char delimiter)
        {
            return String.Format("{0} {1} {2}", size.Width, delimiter, size.Height);
        }

        /// <summary>
        /// Writes the holder with fragment conformance, so a holder may write several top-level
        /// nodes. The text is taken only after the writer has been disposed at the end of the using
        /// block.
        /// </summary>
        public static string SerializeValueHolder(ITGDValueHolder valueHolder)
        {
            if (valueHolder == null)
            {
                return null;
            }

            var sb = new StringWriter();
            using (var writer = new TGDXmlWriter(sb, new XmlWriterSettings
            {
                Encoding = Encoding.UTF8,
                ConformanceLevel = ConformanceLevel.Fragment
            }))
            {
                valueHolder.WriteToXML(writer);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Reverses SerializeValueHolder and returns null for null or empty text. Otherwise it
        /// reads the first node of the fragment, hangs it under a new &lt;Value /&gt; root and
        /// passes that root to TGDValueHolderFactory with the target type name and the handler for
        /// unknown nodes. Only that first node is kept; anything after it in the text is not read.
        /// </summary>
        public static ITGDValueHolder DeserializeValueHolder(string serializedValue, string targetType, UknownXmlNodeHandler issueReport)
        {
            if (string.IsNullOrEmpty(serializedValue))
            {
                return null;
            }

            using (var sr = new StringReader(serializedValue))
            using (var reader = XmlReader.Create(sr, new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Fragment }))
            {
                var document = new XmlDocument();
                document.LoadXml("<Value />");

                var node = document.ReadNode(reader);
                document.DocumentElement.AppendChild(node);

                return TGDValueHolderFactory.ReadFromXML(document.DocumentElement, targetType, issueReport);
            }
        }
        /// <summary>
        /// Parses stored text into a value of the given type; the context, which may be null,
        /// resolves control, image and font names. Nullable types are parsed as their underlying
        /// type. Most cases throw on text they cannot read, but the Boolean case returns null
        /// instead.
        /// </summary>
        public static object ParseValue(string value, Type type, IControlContext context)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition().Equals(typeof(Nullable<>)))
            {
                var nc = new NullableConverter(type);
                type = nc.UnderlyingType;
            }

            switch (type.FullName)
            {
                case "System.Object":
                    return value;

                // Tries decimal or '$' hex first, then the legacy words, then a floating-point
                // number truncated toward zero. "$1F" gives 31, "TRUE" gives -1, "ON" gives 1 and
                // "3.9" gives 3; text none of these accept makes double.Parse throw.
                case "System.Int32":
                    {
                        if (TryParseInt32(value, false, out int res))
                        {
                            return res;
                        }

                        // NOTE: To support smooth paste from legacy documents :)
                        if (string.Equals(value, "ON", StringComparison.OrdinalIgnoreCase))
                        {
                            return 1;
                        }

                        if (string.Equals(value, "TRUE", StringComparison.OrdinalIgnoreCase))
                        {
                            return -1;
                        }

                        if (string.Equals(value, "OFF", StringComparison.OrdinalIgnoreCase) || string.Equals(value, "FALSE", StringComparison.OrdinalIgnoreCase))
                        {
                            return 0;
                        }

                        // NOTE: As a fall-back try to convert from float representation of a number - if we have any at all
                        return (int)double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
                    }

                // Same order as the Int32 case, with long results.
                case "System.Int64":
                    {
                        if (TryParseInt64(value, false, out long res))
                        {
                            return res;
                        }

                        // NOTE: To support smooth paste from legacy documents :)
                        if (string.Equals(value, "ON", StringComparison.OrdinalIgnoreCase))
                        {
                            return 1L;
                        }

                        if (string.Equals(value, "TRUE", StringComparison.OrdinalIgnoreCase))
                        {
                            return -1L;
                        }

                        if (string.Equals(value, "OFF", StringComparison.OrdinalIgnoreCase) || string.Equals(value, "FALSE", StringComparison.OrdinalIgnoreCase))
                        {
                            return 0L;
                        }

                        // NOTE: As a fall-back try to convert from float representation of a number - if we have any at all
                        return (long)double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
                    }

                // Only text starting with '$' is read as hex, as an integer then converted to
                // float, so "$10" gives 16. Decimal text such as "2.5" falls through to
                // float.Parse with the invariant culture, and TRUE gives -1 here as it does for
                // integers.
                case "System.Single":
                    // HACKK: Looks like someone stored hex representation of single values in old documents.......
                    if (value != null
                        && value.Length > 0
                        && value[0] == '$'
                        && TryParseInt32(value, false, out int singleResult))
                    {
                        return (float)singleResult;
                    }

                    // NOTE: This code is here to handle const expressions in 'ON', 'OFF', 'TRUE', 'FALSE'
                    if (string.Equals(value, "ON", StringComparison.OrdinalIgnoreCase))
                    {
                        return 1f;
                    }

                    if (string.Equals(value, "TRUE", StringComparison.OrdinalIgnoreCase))
                    {
                        return -1f;
                    }

                    if (string.Equals(value, "OFF", StringComparison.OrdinalIgnoreCase) || string.Equals(value, "FALSE", StringComparison.OrdinalIgnoreCase))
                    {
                        return 0f;
                    }

                    return float.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);

                // Same rules as the Single case, with the hex read as 64 bits.
                case "System.Double":
                    // HACKK: Looks like someone stored hex representation of double values in old documents.......
                    if (value != null
                        && value.Length > 0
                        && value[0] == '$'
                        && TryParseInt64(value, false, out long doubleResult))
                    {
                        return (double)doubleResult;
                    }

                    // NOTE: This code is here to handle const expressions in 'ON', 'OFF', 'TRUE', 'FALSE'
                    if (string.Equals(value, "ON", StringComparison.OrdinalIgnoreCase))
                    {
                        return 1d;
                    }

                    if (string.Equals(value, "TRUE", StringComparison.OrdinalIgnoreCase))
                    {
                        return -1d;
                    }

                    if (string.Equals(value, "OFF", StringComparison.OrdinalIgnoreCase) || string.Equals(value, "FALSE", StringComparison.OrdinalIgnoreCase))
                    {
                        return 0d;
                    }

                    return double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);

                // bool.TryParse already accepts "true" and "false" in any case, so the word checks
                // below add ON and OFF. Numbers count as true when non-zero, so "-1" is true and
                // "0" false. For floating text the absolute value is floored first, so "0.7" is
                // false and "1.2" true. Anything else gives null rather than an exception.
                case "System.Boolean":
                    // NOTE: One way or another the value has to be the one which gets accepted by 'bool.Parse'
                    if (bool.TryParse(value, out bool boolresult))
                    {
                        return boolresult;
                    }

                    // NOTE: This code is here to handle const expressions in 'ON', 'OFF', 'TRUE', 'FALSE'
                    if (string.Equals(value, "ON", StringComparison.OrdinalIgnoreCase) || string.Equals(value, "TRUE", StringComparison.OrdinalIgnoreCase))
                    {
                        return BoxedBool.True;
                    }

                    if (string.Equals(value, "OFF", StringComparison.OrdinalIgnoreCase) || string.Equals(value, "FALSE", StringComparison.OrdinalIgnoreCase))
                    {
                        return BoxedBool.False;
                    }

                    // NOTE: Finally, if we had a sanitized number returned - use it to resolve to boolean baseed on MC3 rules
                    if (TryParseInt32(value, false, out int numeric))
                    {
                        return BoxedBool.Box(numeric != 0); 
                    }

                    if (double.TryParse(value, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out double floating))
                    {
                        return BoxedBool.Box(Math.Floor(Math.Abs(floating)) != 0);
                    }

                    return null;

                case "System.String":
                    return value;

                // Text TryParseColor rejects, including null, raises FormatException.
                case "System.Drawing.Color":
                    var color = Color.Black;
                    if (!TryParseColor(value, out color))
                    {
                        throw new FormatException();
                    }
                    return color;

                // With a null context there is no font collection, so the family is resolved by
                // name only.
                case "System.Drawing.Font":
                    Font font = null;
                    if (!TryParseFont(value, out font, context == null ? null : context.FontCollection))
                    {
                        throw new FormatException();
                    }
                    return font;

                // Without a context the name itself comes back as a string; with one, the sibling
                // control of that name is looked up.
                case "System.Windows.Forms.Control":
                    if (string.IsNullOrEmpty(value))
                    {
                        return null;
                    }
                    if (context == null)
                    {
                        return value;
                    }
                    return context.FindSiblingControl(value);

                // Same rules for images, looked up by name through the context.
                case "System.Drawing.Image":
                case "System.Drawing.Bitmap":
                    if (string.IsNullOrEmpty(value))
                    {
                        return null;
                    }
                    if (context == null)
                    {
                        return value;
                    }
                    return context.FindImage(value);

                // Both key hook list type names are parsed into this file's KeyHookList, with no
                // handler for unknown XML nodes.
                case "Jalvador.HMI.Support.KeyHookList":
                case "Jalvador.TGDLib.TGDData+KeyHookList":
                    if (string.IsNullOrEmpty(value))
                    {
                        return null;
                    }
                    KeyHookList list;
                    if (!TryParseKeyHookList(value, out list, null))
                    {
                        throw new FormatException();
                    }
                    return list;
                // These types parse themselves through a public static FromString(string) found by
                // reflection and cached in FromStringMethod; a type without one raises
                // ApplicationException.
                case "Jalvador.HMI.Support.Padding":
                case "Jalvador.HMI.Support.CellLocation":
                    MethodInfo method;
                    if (!FromStringMethod.TryGetValue(type, out method))
                    {
                        method = type.GetMethod("FromString", BindingFlags.Static | BindingFlags.Public);
                        if (method != null)
                        {
                            FromStringMethod[type] = method;
                        }
                    }

                    if (method == null)
                    {
                        throw new ApplicationException(string.Format("Missing 'FromString' method for '{0}'", type.FullName));
                    }
                    
                    // An exception thrown inside FromString reaches the caller wrapped in
                    // TargetInvocationException.
                    return method.Invoke(null, new object[] { value });
            }
            
            // In the end - try to leverage type converters for as much un-recognized types as we can
            return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(value);
        }

        /// <summary>
        /// Parses an int; allowDash lets '#' mark hex the way '$' does. Leading whitespace is
        /// skipped to find the prefix, so "$1F" gives 31 and " #FF" with allowDash gives 255.
        /// Decimal text goes to int.Parse as a whole string with the current culture. Hex with the
        /// top bit set wraps negative, so "$FFFFFFFF" gives -1. Null, empty, all-whitespace or
        /// unparsable text gives false with result 0.
        /// </summary>
        public static bool TryParseInt32(string value, bool allowDash, out int result)
        {
            if (string.IsNullOrEmpty(value))
            {
                result = 0;
                return false;
            }

            int i = 0;
            while (i < value.Length && char.IsWhiteSpace(value[i]))
            {
                i++;
            }
            if (i >= value.Length)
            {
                result = 0;
                return false;
            }

            try
            {
                if ((allowDash && value[i] == '#') || value[i] == '$')
                {
                    i++;
                    result = int.Parse(value.Substring(i), NumberStyles.AllowHexSpecifier);
                }
                else
                {
                    result = int.Parse(value);
                }
                return true;
            }
            catch (Exception)
            {
                result = 0;
                return false;
            }
        }

        /// <summary>
        /// Same rules as TryParseInt32, for 64-bit values.
        /// </summary>
        public static bool TryParseInt64(string value, bool allowDash, out long result)
        {
            if (string.IsNullOrEmpty(value))
            {
                result = 0;
                return false;
            }

            int i = 0;
            while (i < value.Length && char.IsWhiteSpace(value[i]))
            {
                i++;
            }
            if (i >= value.Length)
            {
                result = 0;
                return false;
            }
            try
            {
                if ((allowDash && value[i] == '#') || value[i] == '$')
                {
                    i++;
                    result = long.Parse(value.Substring(i), NumberStyles.AllowHexSpecifier);
                }
                else
                {
                    result = long.Parse(value);
                }

                return true;
            }
            catch(Exception)
            {
                result = 0;
                return false;
            }
        }
        /// <summary>
        /// Accepts "#AARRGGBB" or "$AARRGGBB" hex, a decimal ARGB integer, or text starting with
        /// "Color" whose remainder matches the A/R/G/B pattern; anything else, named colors
        /// included, gives false and black. "#FF00FF00" is read as -16711936, which is opaque
        /// green. A channel above 255 makes FromArgb throw, and the catch turns that into false.
        /// </summary>
        public static bool TryParseColor(string value, out Color c)
        {
            int ival = 0;
            if (TryParseInt32(value, true, out ival))
            {
                c = Color.FromArgb(ival);
                return true;
            }
            else if (value != null && value.StartsWith("Color"))    // Standard system color
            {
                try
                {
                    // Matching starts after the five letters of "Color".
                    var match = s_ColroRegex.Match(value, 5);
                    if (match.Success)
                    {
                        c = Color.FromArgb(int.Parse(match.Groups[1].Value), int.Parse(match.Groups[2].Value), int.Parse(match.Groups[3].Value), int.Parse(match.Groups[4].Value));
                        return true;
                    }
                }
                catch { }
            }
            c = Color.Black;
            return false;
        }
        /// <summary>
        /// Builds a pixel-unit font from "family:size:style" text. Parameters equal to the stock
        /// ones return the shared StockFont, so disposing a font obtained here can affect every
        /// other holder of that instance. A family with that exact name in the given collection is
        /// used first; otherwise the family is resolved from its name.
        /// </summary>
        public static bool TryParseFont(string value, out Font f, System.Drawing.Text.FontCollection fontCollection = null)
        {
            var fp = FontParameters.FromString(value);
            if (fp == null)
            {
                f = null;
                return false;
            }

            if (fp.FamilyName == StockFontFamilyName && fp.Size == StockFontSizeInPixels && fp.Style == StockFontStyle)
            {
                f = StockFont;
            }
            else
            {
                var family = fontCollection?.Families.FirstOrDefault(x => x.Name == fp.FamilyName);
                if (family != null)
                {
                    f = new Font(family, fp.Size, fp.Style, GraphicsUnit.Pixel);
                }
                else
                {
                    f = new Font(fp.FamilyName, fp.Size, fp.Style, GraphicsUnit.Pixel);
                }
            }
            return true;
        }

        /// <summary>
        /// '-' is also a separator, so a negative number adds a part and "10 x -5" fails the
        /// two-part check.
        /// </summary>
        static char[] s_SizeElementSeparator = new char[] {'x', ',', 'X', '-'};
        /// <summary>
        /// Reads sizes such as "640 x 480", "640,480" or "640-480", trimming spaces around each
        /// number; size changes only on success.
        /// </summary>
        public static bool TryParseSize(string value, ref Size size)
        {
            var parts = value.Split(s_SizeElementSeparator);
            if (parts.Length != 2)
            {
                return false;
            }

            if (int.TryParse(parts[0].Trim(), out int w) && int.TryParse(parts[1].Trim(), out int h))
            {
                size.Width = w;
                size.Height = h;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the first XML node of the text. If it is an element, its content fills a new list;
        /// otherwise the list comes back empty with true. DTDs are refused, and any exception,
        /// including malformed XML or a null value, gives false and a null list.
        /// </summary>
        public static bool TryParseKeyHookList(string value, out KeyHookList list, UknownXmlNodeHandler issueReport)
        {
            try
            {
                var reader = new XmlTextReader(new StringReader(value));
                reader.DtdProcessing = DtdProcessing.Prohibit;

                var local = new KeyHookList();
                var xmlNode = new XmlDocument().ReadNode(reader) as XmlElement;
                if (xmlNode != null)
                {
                    local.ReadFromXML(xmlNode, issueReport);
                }

                list = local;
                return true;
            }
            catch (Exception)
            {
                list = null;
                return false;
            }
        }
        /// <summary>
        /// Converts a value for assignment to targetType. Null or empty text gives null, and a
        /// value that already fits is returned as is. Text is parsed with ParseValue and kept only
        /// if the result fits, so a control name parsed without a context comes back as null. A
        /// non-string of another type, such as an int for a double target, also gives null.
        /// Exceptions from ParseValue, such as FormatException for bad color text, are not caught.
        /// </summary>
        public static object Convert(object value, Type targetType, IControlContext context)
        {
            if (value == null || (value is string && ((string)value).Length == 0))
            {
                return null;
            }

            if (targetType.IsAssignableFrom(value.GetType()))
            {
                return value;
            }

            // Any value becomes its ToString text, which ParseValue returns unchanged for strings.
            if (targetType == typeof(string))
            {
                return ParseValue(value.ToString(), targetType, context);
            }

            if (value.GetType() == typeof(string))
            {
                object v = ParseValue((string)value, targetType, context);

                if (v != null)
                {
                    var type = v.GetType();
                    if (type == targetType || targetType.IsAssignableFrom(type))
                    {
                        return v;
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// Classifies a text range as a constant literal: String, Double, Int32, Boolean, or Empty
        /// when it is not a constant. Boolean covers true, false, on and off in any case.
        /// </summary>
        public static TypeCode DetectConst(string s, int start, int length)
        {
            if (s == null || length == 0)
            {
                return TypeCode.Empty;
            }

            int st = start;
            int len = length;
            s.TrimSpaces(ref st, ref len);

            if (len == 0)
            {
                return TypeCode.Empty;
            }

            // From here on len is the end index, one past the last character, not a length.
            len += st;

            // A quoted string is constant only if it has at least two characters, ends with a
            // quote, and contains no bare quote and no UI reference. Inside it, "" stands for one
            // quote, and %% or {{ for one literal character.
            if (s[st] == '"')   // String const
            {
                if (s[len-1] != '"' || st + 1 >= len)
                {
                    return TypeCode.Empty;
                }

                len--;

                int exprEnd = -1;
                while(++st < len)
                {
                    var ch = s[st];
                    if (ch == '"')
                    {
                        // A quote after a reference has been seen, one just before the closing
                        // quote, or one that is not doubled makes the range non-constant.
                        if (exprEnd >= 0 || st + 1 >= len || s[st + 1] != '"')
                        {
                            return TypeCode.Empty;
                        }
                        st++;
                    }
                    else if (ch == '%' || ch == '{')
                    {
                        if (st + 1 < len && s[st + 1] == ch)
                        {
                            st++;
                        }
                        else
                        {
                            // A single '%' or '{' is handed to GetUIRefEnd. Any result other than
                            // -1 makes the range non-constant, and a result past the current
                            // position stops the scan at once.
                            exprEnd = s.GetUIRefEnd(st, len);
                            if (exprEnd > st)
                            {
                                break;
                            }
                        }
                    }
                }
                return exprEnd != -1 ? TypeCode.Empty : TypeCode.String;
            }
            else if (char.IsDigit(s[st]) || s[st] == '-' || s[st] == '+' || s[st] == '$')
            {
                if (s[st] != '$' && DetectDouble(s, st, len - st))
                {
                    return TypeCode.Double;
                }

                if (TryParseInt32(s.Substring(st, len-st), false, out int i))
                {
                    return TypeCode.Int32;
                }
            }

            if (((len - st) == 4 && string.Compare(s, st, "true", 0, 4, StringComparison.OrdinalIgnoreCase) == 0)
                || ((len - st) == 5 && string.Compare(s, st, "false", 0, 5, StringComparison.OrdinalIgnoreCase) == 0))
            {
                return TypeCode.Boolean;
            }

            if (((len - st) == 2 && string.Compare(s, st, "on", 0, 2, StringComparison.OrdinalIgnoreCase) == 0)
                || ((len - st) == 3 && string.Compare(s, st, "off", 0, 3, StringComparison.OrdinalIgnoreCase) == 0))
            {
                return TypeCode.Boolean;
            }

            return TypeCode.Empty;
        }

        /// <summary>
        /// Returns the constant's text with spaces trimmed, and for strings without the outer
        /// quotes; it returns null when DetectConst finds no constant. Doubled quotes inside are
        /// left as they are, since only the range is narrowed before Substring.
        /// </summary>
        public static string GetConstValue(string s, int start, int length)
        {
            int st = start;
            int len = length;
            var tc = DetectConst(s, st, len);

            if (tc == TypeCode.Empty)
            {
                return null;
            }

            s.TrimSpaces(ref st, ref len);

            if (tc == TypeCode.String)
            {
                s.TrimQuotes(ref st, ref len);
            }

            return s.Substring(st, len);
        }

        /// <summary>
        /// Uses the invariant culture with NumberStyles.Float, which accepts a decimal point, an
        /// exponent and a sign but no thousands separator: "1e3" and "-2.5" pass, "1,000" fails.
        /// </summary>
        public static bool DetectDouble(string s, int start, int length)
        {
            return double.TryParse(s.Substring(start, length), NumberStyles.Float, CultureInfo.InvariantCulture, out _);
        }

        /// <summary>
        /// Integer and floating TypeCodes from SByte to Decimal count as numeric, and Boolean does
        /// too.
        /// </summary>
        public static bool IsNumeric(TypeCode code)
        {
            return (code >= TypeCode.SByte && code <= TypeCode.Decimal) || code == TypeCode.Boolean;
        }

        /// <summary>
        /// The value is compared with min first, so a value below min gives min, one above max
        /// gives max, and anything else is returned unchanged.
        /// </summary>
        static T Clamp<T>(T value, T min, T max) where T : IComparable
        {
            if (value.CompareTo(min) < 0)
            {
                return min;
            }
            if (value.CompareTo(max) > 0)
            {
                return max;
            }
            return value;
        }

        /// <summary>
        /// Chooses the scale and offset that apply under the mode. Both takes the smaller scale
        /// together with its own offset, so scaleX 2 and scaleY 1.5 give 1.5 with translateY, and
        /// on a tie X wins. Unknown modes behave as None, giving 1 and 0.
        /// </summary>
        public static void GetMinScaling(float scaleX, float translateX, float scaleY, float translateY, HMIValueScaing mode, out float scale, out float translate)
        {
            switch (mode)
            {
                default:
                case HMIValueScaing.None:
                    scale = 1f;
                    translate = 0f;
                    break;
                case HMIValueScaing.Horizontal:
                    scale = scaleX;
                    translate = translateX;
                    break;
                case HMIValueScaing.Vertical:
                    scale = scaleY;
                    translate = translateY;
                    break;
                case HMIValueScaing.Both:
                    if (scaleY < scaleX)
                    {
                        scale = scaleY;
                        translate = translateY;
                    }
                    else
                    {
                        scale = scaleX;
                        translate = translateX;
                    }
                    break;
            }
        }
        /// <summary>
        /// Applies display scaling and returns true when v1 holds a scaled value; strings, and
        /// objects without a public static Scale method, come back unchanged with false. Numbers
        /// use the scale chosen by GetMinScaling and are rounded to whole numbers: int 10 with
        /// scale 1.5 and offset 2 gives 17, and float 2.3 with scale 1 gives 2. Math.Round rounds
        /// halves to even, so 2.5 gives 2.
        /// </summary>
        public static bool TransformValue(object v, float scaleX, float translateX, float scaleY, float translateY, HMIValueScaing mode, out object v1)
        {
            if (v is string)
            {
                v1 = v;
                return false;
            }

            float scale = 1.0f, translate = 0f;
            GetMinScaling(scaleX, translateX, scaleY, translateY, mode, out scale, out translate);

            if (v is int)
            {
                v1 = (int)Math.Round((int)v * scale + translate);
            }
            else if (v is uint)
            {
                v1 = (uint)Math.Round((uint)v * scale + translate);
            }
            else if (v is float)
            {
                v1 = (float)Math.Round((float)v * scale + translate);
            }            
            else if (v is double)
            {
                v1 = (double)Math.Round((double)v * scale + translate);
            }            
            else if (v is Font)
            {
                var font = (Font)v;
                // A font always follows the vertical scale, whatever the mode. The new font keeps
                // the unit of the original font.
                float fontScale = font.Size * scaleY;
                v1 = new Font(font.FontFamily, fontScale, font.Style, font.Unit);
            }
            else
            {
                // Other types scale themselves through a public static Scale(value, scaleX,
                // scaleY), which receives both raw scales and ignores the mode and the offsets.
                var method = v.GetType().GetMethod("Scale", BindingFlags.Static|BindingFlags.Public);
                if (method != null)
                {
                    v1 = method.Invoke(null, new object[] { v, scaleX, scaleY });
                }
                else
                {
                    v1 = v;
                    return false;
                }
            }

            return true;
        }
    }
}
