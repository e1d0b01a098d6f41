using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;

namespace Jalvador.HMI.Support
{
    /// <summary>
    /// Makes property and variable values of the types the design uses from text and from other
    /// values: numbers, bool (BASIC style: non-zero is true, true is -1), enums, strings, colours,
    /// fonts, sizes, padding and images (a design-relative file name).
    /// </summary>
    public static class ObjectFactory
    {
        private static readonly Dictionary<Type, object> s_Defaults = new Dictionary<Type, object>();
        private static readonly object s_Lock = new object();

        /// <summary>
        /// The value a property of the type has when nothing sets it: null for reference types,
        /// the zero value otherwise.
        /// </summary>
        public static object GetDefaultValue(Type type)
        {
            if (type == null || !type.IsValueType)
                return null;
            lock (s_Lock)
            {
                object value;
                if (!s_Defaults.TryGetValue(type, out value))
                {
                    value = Activator.CreateInstance(type);
                    s_Defaults.Add(type, value);
                }
                return value;
            }
        }

        /// <summary>
        /// Forgets what was cached for a design (defaults and images), as a new design loads.
        /// </summary>
        public static void ClearObjectCache()
        {
            lock (s_Lock)
            {
                s_Defaults.Clear();
            }
        }

        /// <summary>
        /// The full name of an image file named relative to the design folder; a full name stays.
        /// A trailing '*' (load without caching) is kept.
        /// </summary>
        public static string GetImageFile(string relativeFileName)
        {
            if (String.IsNullOrEmpty(relativeFileName))
                return relativeFileName;
            string name = relativeFileName.Replace('\\', Path.DirectorySeparatorChar);
            if (Path.IsPathRooted(name) || name.IndexOf(':') > 0 || SharedEnvironment.Instance == null)
                return name;
            return Path.Combine(SharedEnvironment.Instance.HMIDir, name);
        }

        public static string ToString(object value)
        {
            if (value == null)
                return string.Empty;
            if (value is Color)
                return Serializers.SerializeColor((Color)value);
            if (value is Font)
                return Serializers.SerializeFont((Font)value);
            if (value is Size)
                return Serializers.SerializeSize((Size)value);
            if (value is double)
                return ((double)value).ToString("R", CultureInfo.InvariantCulture);
            IFormattable f = value as IFormattable;
            return f != null ? f.ToString(null, CultureInfo.InvariantCulture) : value.ToString();
        }

        public static object ChangeType(object value, Type type)
        {
            return ChangeType(value, type, CultureInfo.InvariantCulture, false);
        }

        public static object ChangeType(object value, Type type, IFormatProvider provider)
        {
            return ChangeType(value, type, provider, false);
        }

        /// <summary>
        /// Converts a value to the type. Text goes through CreateObjectFromString; ignoreCase
        /// applies to enum names.
        /// </summary>
        public static object ChangeType(object value, Type type, IFormatProvider provider, bool ignoreCase)
        {
            if (type == null || type == typeof(object))
                return value;
            if (value == null || value == TGD.UndefinedValue)
                return GetDefaultValue(type);
            if (type.IsInstanceOfType(value))
                return value;

            string s = value as string;
            if (s != null)
                return CreateObjectFromString(s, type, provider, ignoreCase);

            if (type == typeof(string))
                return Convert.ToString(value, provider);

            if (type == typeof(bool))
            {
                if (value is IConvertible)
                    return Convert.ToDouble(value, provider) != 0;
            }
            if (value is bool && IsNumeric(type))
                return Convert.ChangeType((bool)value ? -1 : 0, type, provider);

            if (type.IsEnum)
            {
                if (value is double || value is float || value is decimal)
                    value = Convert.ToInt64(value, provider);
                return Enum.ToObject(type, value);
            }
            if (value is Enum && IsNumeric(type))
                return Convert.ChangeType(Convert.ToInt64(value, provider), type, provider);

            if (IsIntegral(type) && (value is double || value is float || value is decimal))
            {
                // BASIC values are doubles: integral targets take the value truncated toward zero.
                double d = Convert.ToDouble(value, provider);
                return Convert.ChangeType(Math.Truncate(d), type, provider);
            }
            if (value is IConvertible)
                return Convert.ChangeType(value, type, provider);
            return CreateObjectFromString(value.ToString(), type, provider, ignoreCase);
        }

        static bool IsIntegral(Type type)
        {
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.SByte: case TypeCode.Byte: case TypeCode.Int16: case TypeCode.UInt16:
                case TypeCode.Int32: case TypeCode.UInt32: case TypeCode.Int64: case TypeCode.UInt64:
                    return true;
            }
            return false;
        }

        static bool IsNumeric(Type type)
        {
            if (type.IsEnum)
                return false;
            TypeCode tc = Type.GetTypeCode(type);
            return IsIntegral(type) || tc == TypeCode.Double || tc == TypeCode.Single || tc == TypeCode.Decimal;
        }

        /// <summary>
        /// Makes a value of the type from its text. Numbers may be written in hexadecimal with
        /// '$'; bool accepts TRUE/FALSE/ON/OFF and numbers.
        /// </summary>
        public static object CreateObjectFromString(string text, Type type, IFormatProvider provider, bool ignoreCase)
        {
            if (type == typeof(string) || type == typeof(object))
                return text;
            if (text == null)
                return GetDefaultValue(type);
            string s = text.Trim();

            if (type.IsEnum)
            {
                long n;
                if (Serializers.TryParseInt64(s, out n))
                    return Enum.ToObject(type, n);
                return Enum.Parse(type, s, ignoreCase);
            }
            if (type == typeof(bool))
            {
                bool b;
                if (Serializers.TryParseBool(s, out b))
                    return b;
                double d;
                if (double.TryParse(s, NumberStyles.Float, provider, out d))
                    return d != 0;
                throw new FormatException(String.Format("'{0}' is not a boolean value", text));
            }
            if (IsIntegral(type))
            {
                long n;
                if (Serializers.TryParseInt64(s, out n))
                    return Convert.ChangeType(n, type, provider);
                return Convert.ChangeType(Math.Truncate(double.Parse(s, NumberStyles.Float, provider)), type, provider);
            }
            if (type == typeof(double) || type == typeof(float) || type == typeof(decimal))
            {
                long n;
                if (s.StartsWith("$") && Serializers.TryParseInt64(s, out n))
                    return Convert.ChangeType(n, type, provider);
                return Convert.ChangeType(double.Parse(s, NumberStyles.Float, provider), type, provider);
            }
            if (type == typeof(Color))
            {
                Color c;
                if (Serializers.TryParseColor(s, out c))
                    return c;
                throw new FormatException(String.Format("'{0}' is not a colour", text));
            }
            if (type == typeof(Font))
            {
                Font f;
                if (Serializers.TryParseFont(s, out f))
                    return f;
                throw new FormatException(String.Format("'{0}' is not a font", text));
            }
            if (type == typeof(Size))
            {
                Size size = Size.Empty;
                if (Serializers.TryParseSize(s, ref size))
                    return size;
                throw new FormatException(String.Format("'{0}' is not a size", text));
            }
            if (type == typeof(Padding))
            {
                string[] parts = s.Split(',', ';', ' ');
                List<int> values = new List<int>();
                foreach (string part in parts)
                {
                    if (part.Length > 0)
                        values.Add(int.Parse(part, provider));
                }
                if (values.Count == 1)
                    return new Padding(values[0]);
                if (values.Count == 4)
                    return new Padding(values[0], values[1], values[2], values[3]);
                throw new FormatException(String.Format("'{0}' is not a padding", text));
            }
            if (typeof(Image).IsAssignableFrom(type))
            {
                if (s.Length == 0)
                    return null;
                return ImageProvider.GetImage(GetImageFile(s));
            }
            if (type.IsValueType && typeof(IConvertible).IsAssignableFrom(type))
                return Convert.ChangeType(s, type, provider);

            System.ComponentModel.TypeConverter converter = System.ComponentModel.TypeDescriptor.GetConverter(type);
            if (converter != null && converter.CanConvertFrom(typeof(string)))
                return converter.ConvertFromString(null, provider as CultureInfo ?? CultureInfo.InvariantCulture, s);
            throw new NotSupportedException(String.Format("Cannot make a {0} from text", type.Name));
        }
    }
}
