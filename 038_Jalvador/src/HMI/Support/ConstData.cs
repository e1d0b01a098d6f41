/*
 * Constant data point for parsed expressions. FromString detects a literal with ExprParser and
 * wraps it as a ConstData holding a string, boolean, int, Color or double. The value is fixed: the
 * session ID is always 1, and SetValue throws.
 */
using System;
using System.Drawing;
using System.Globalization;
using Jalvador.TECP;

namespace Jalvador.HMI.Support
{
	internal class ConstData : IDataPoint, IDisposable
	{
		/// <summary>
		/// Kept not 0 so that callers that treat session 0 as "no value yet" see a constant as
		/// available.
		/// </summary>
		private const int ConstSessionID = 1; // means a non zero value
		private object m_value;
		private Type m_DetectedType;

		public ConstData(object value)
		{
			m_value = value;
			// value must not be null because GetType is called on it. The detected type is taken
			// before unescaping, so strings stay typed as string.
			m_DetectedType = m_value.GetType();
			if (m_DetectedType == typeof(string))
			{
				string str = (string) m_value;
				if (!string.IsNullOrEmpty(str))
				{
					m_value = RemoveEscaped(str, 0, -1);
				}
			}
		}

		public static string RemoveEscaped(string str, int start, int length)
		{
			// Strings shorter than two characters are returned unchanged; quoted strings have
			// their outer quotes skipped before unescaping.
			if (str.Length < 2) // 1 or one char (separator) or 0 chars (empty separator)
			{
				return str;
			}
			// we should detect double quotes first because former functions removed single quotes
			if (ExprParser.IsQuotedString(str, start, length))
			{
				return ExprParser.RemoveEscaped(str, start + 1, length - 2);
			}
			return ExprParser.RemoveEscaped(str, start, length);
		}

		#region IDataPoint implementation

		public object GetValue(out int sessionID)
		{
			sessionID = ConstSessionID;
			return m_value;
		}

		public int SetValue(object value)
		{
			throw new InvalidOperationException("Cannot set value on a ConstData");
		}
		
		public Type ValueType
		{
			get
			{
				return m_DetectedType;
			}
		}
		
		public int SessionID
		{
			get
			{
				return ConstSessionID;
			}
		}

		public DataPointCode ContentCode
		{
			get
			{
				return DataPointCode.Const;
			}
		}

		#endregion IDataPoint implementation
		
		public string Description
		{
			get
			{
				return ObjectFactory.ToString(m_value);
			}
		}
		
		public string SpyName
		{
			get
			{
				return "Const";
			}
		}

		public string SpyValue
		{
			get
			{
				if (m_value == null)
				{
					return "<null>";
				}
				return ObjectFactory.ToString(m_value);
			}
		}

		// z_nextPos is -1 if not performed
		public static ConstData FromString(string z_expr, int z_start, int z_length, out int z_nextPos)
		{
			int valueStart;
			int valueLength;
			int detected;
			// z_nextPos becomes z_start plus the characters consumed on success, and -1 otherwise.
			// Parse failures are logged and also give -1 and null.
			TypeCode result = ExprParser.DetectConst(z_expr, z_start, z_length, out valueStart, out valueLength, out detected);
			if (result != TypeCode.Empty)
			{
				z_nextPos = z_start + detected;
				if (result == TypeCode.String)
				{
					return new ConstData(z_expr.Substring(valueStart, valueLength));
				}
				if (result == TypeCode.Boolean)
				{
					// Booleans are told apart by the length of the matched text; any length other
					// than 4 or 2 gives FALSE.
					if (valueLength == 4) // "TRUE"
					{
						return new ConstData(BoxedBool.TRUE_basic);						
					}
					if (valueLength == 2) // "ON"
					{
						return new ConstData(BoxedBool.ON_basic);						
					}
					return new ConstData(BoxedBool.FALSE_basic);
				}
				try
				{
					if (result == TypeCode.Int32 || result == TypeCode.Int16 || result == TypeCode.SByte)
					{
						return new ConstData(int.Parse(z_expr.Substring(valueStart, valueLength)));
					}
					if (result == TypeCode.UInt32 || result == TypeCode.UInt16 || result == TypeCode.Byte)
					{
						// on this place caused by UTF8/UTF-16 conversion the hex has to be preprocessed
						if (Char.ToLower(z_expr[valueStart]) == '$')
						{
							return new ConstData(int.Parse(z_expr.Substring(valueStart + 1, valueLength - 1), NumberStyles.AllowHexSpecifier));
						}
						if (z_expr[valueStart] == '#')
						{
							return new ConstData(Color.FromArgb(int.Parse(z_expr.Substring(valueStart + 1, valueLength - 1), NumberStyles.AllowHexSpecifier)));
						}
						return new ConstData(int.Parse(z_expr.Substring(valueStart + 1, valueLength - 1)));
					}
					if (result == TypeCode.Decimal || result == TypeCode.Double || result == TypeCode.Single)
					{
						// Invariant culture makes "1.5" parse the same in every locale.
						return new ConstData(double.Parse(z_expr.Substring(valueStart, valueLength), CultureInfo.InvariantCulture));
					}
				}
				catch (Exception e)
				{
					TelteRix.WriteLine(e);
				}
			}
			z_nextPos = -1;
			return null;
		}

		public void Dispose()
		{
			// Only drops the value reference; the data point should not be read afterwards.
			m_value = null;
		}
	}
}
