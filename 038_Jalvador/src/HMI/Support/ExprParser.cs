using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

#if URP
using Jalvador.UIEditor.URP;
#endif

namespace Jalvador.HMI.Support
{
	/// <summary>
	/// Tools for operating with EPL expressions
	/// </summary>
	public partial class ExprParser
	{
		#region Operators
		public static object UndefinedValue = new object();
		public const char DoubleQuoteChar = '"';

		// Container for all operators
		public class OpInfo
		{
			public delegate object CalculateReversedValueDelegate(
				object result, object operand1, object operand2);

			public delegate object CalculateValueDelegate(
				object operand1, object operand2);

			public readonly CalculateValueDelegate m_OpHandler;
			public readonly CalculateReversedValueDelegate m_ReversedOpHandler1;
			public readonly CalculateReversedValueDelegate m_ReversedOpHandler2;

			public readonly string m_strBAS;

			public OpInfo(CalculateValueDelegate handler,
				CalculateReversedValueDelegate reversedOpHandler1,
				CalculateReversedValueDelegate reversedOpHandler2,
				string bas, int args)
			{
				m_OpHandler = handler;
				m_strBAS = bas;
				m_Args = args;
				m_ReversedOpHandler1 = reversedOpHandler1;
				m_ReversedOpHandler2 = reversedOpHandler2;
			}

			public static bool m_useInt64 = false;

			public const int ArgLeft = 0x1;
			public const int ArgRight = 0x2;
			public const int ArgBoth = 0x3;
			public const int ReverseNeedsOriginal = 0x4;
			public const int OptionalArgLeft = 0x10;
			public const int AssociateRightToLeft = 0x20; // otherwise left to right

			public readonly int m_Args;

			public static object OpBIT_Execute(
				object operand1, object operand2)
			{
				if(!IsValidOperand(operand1) || !IsValidOperand(operand2))
					return TGD.UndefinedValue;

				if(operand1 is bool)
					operand1 = BoxedBool.BoxForBasic((bool)operand1);
				if(operand2 is bool)
					operand2 = BoxedBool.BoxForBasic((bool)operand2);

				int offset = Convert.ToInt32(operand2);

				if(OpInfo.m_useInt64)
				{
					if(offset < 0 || offset >= 64)
						return TGD.UndefinedValue;

					return (Convert.ToInt64(operand1) >> offset) & 1;
				}
				else
				{
					if(offset < 0 || offset >= 32)
						return TGD.UndefinedValue;

					return (Convert.ToInt32(operand1) >> offset) & 1;
				}
			}

			public static object OpBIT_ExecuteReversed1(
				object result, object operand1, object operand2)
			{
				if(!IsValidOperand(operand1) || !IsValidOperand(operand2)
					|| !IsValidOperand(result))
					return TGD.UndefinedValue;

				if(operand1 is bool)
					operand1 = BoxedBool.BoxForBasic((bool)operand1);
				if(operand2 is bool)
					operand2 = BoxedBool.BoxForBasic((bool)operand2);
				if(result is bool)
					result = BoxedBool.BoxForBasic((bool)result);

				int offset = Convert.ToInt32(operand1);

				if(OpInfo.m_useInt64)
				{
					if(offset < 0 || offset >= 64)
						return TGD.UndefinedValue;

					long ld = (long)1 << offset;
					return (Convert.ToInt64(result) == 0) ?
						(Convert.ToInt64(operand2) & ~ld) :
						(Convert.ToInt64(operand2) | ld);
				}
				else
				{
					if(offset < 0 || offset >= 32)
						return TGD.UndefinedValue;

					int d = 1 << offset;
					return (Convert.ToInt32(result) == 0) ?
						(Convert.ToInt32(operand2) & ~d) :
						(Convert.ToInt32(operand2) | d);
				}
			}

			public static object OpAND_Execute(
				object operand1, object operand2)
			{
				if(!IsValidOperand(operand1) || !IsValidOperand(operand2))
					return TGD.UndefinedValue;

				if(operand1 is bool)
					operand1 = BoxedBool.BoxForBasic((bool)operand1);
				if(operand2 is bool)
					operand2 = BoxedBool.BoxForBasic((bool)operand2);

				if(OpInfo.m_useInt64)
				{
					return Convert.ToInt64(operand1) & Convert.ToInt64(operand2);
				}
				else
				{
					return Convert.ToInt32(operand1) & Convert.ToInt32(operand2);
				}
			}

			public static object OpAND_ExecuteReversed1(
				object result, object operand1, object operand2)
			{
				if(!IsValidOperand(operand1) || !IsValidOperand(operand2)
					|| !IsValidOperand(result))
					return TGD.UndefinedValue;

				if(operand1 is bool)
					operand1 = BoxedBool.BoxForBasic((bool)operand1);
				if(operand2 is bool)
					operand2 = BoxedBool.BoxForBasic((bool)operand2);
				if(result is bool)
					result = BoxedBool.BoxForBasic((bool)result);

				if(OpInfo.m_useInt64)
				{
					long ld = Convert.ToInt64(operand1);
					return (Convert.ToInt64(operand2) & ~ld) 
						| (Convert.ToInt64(result) & ld);
				}
				else
				{
					int d = Convert.ToInt32(operand1);
					return (Convert.ToInt32(operand2) & ~d) 
						| (Convert.ToInt32(result) & d);
				}
			}

			public static object OpAND_ExecuteReversed2(
				object result, object operand1, object operand2)
			{
				return OpAND_ExecuteReversed1(result, operand2, operand1);
			}

			public static object OpOR_Execute(
				object operand1, object operand2)
			{
				if(!IsValidOperand(operand1) || !IsValidOperand(operand2))
					return TGD.UndefinedValue;

				if(operand1 is bool)
					operand1 = BoxedBool.BoxForBasic((bool)operand1);
				if(operand2 is bool)
					operand2 = BoxedBool.BoxForBasic((bool)operand2);

				if(OpInfo.m_useInt64)
				{
					return Convert.ToInt64(operand1) | Convert.ToInt64(operand2);
				}
				else
				{
					return Convert.ToInt32(operand1) | Convert.ToInt32(operand2);
				}
			}

			public static object OpOR_ExecuteReversed1(
				object result, object operand1, object operand2)
			{
				if(!IsValidOperand(operand1) || !IsValidOperand(operand2)
					|| !IsValidOperand(result))
					return TGD.UndefinedValue;

				if(operand1 is bool)
					operand1 = BoxedBool.BoxForBasic((bool)operand1);
				if(operand2 is bool)
					operand2 = BoxedBool.BoxForBasic((bool)operand2);
				if(result is bool)
					result = BoxedBool.BoxForBasic((bool)result);

				if(OpInfo.m_useInt64)
				{
					long ld = Convert.ToInt64(operand1);
					return (Convert.ToInt64(operand2) & ld) 
						| (Convert.ToInt64(result) & ~ld);
				}
				else
				{
					int d = Convert.ToInt32(operand1);
					return (Convert.ToInt32(operand2) & d) 
						| (Convert.ToInt32(result) & ~d);
				}
			}

			public static object OpOR_ExecuteReversed2(
				object result, object operand1, object operand2)
			{
				return OpOR_ExecuteReversed1(result, operand2, operand1);
			}

			public static object OpXOR_Execute(
				object operand1, object operand2)
			{
				if(!IsValidOperand(operand1) || !IsValidOperand(operand2))
					return TGD.UndefinedValue;

				if(operand1 is bool)
					operand1 = BoxedBool.BoxForBasic((bool)operand1);
				if(operand2 is bool)
					operand2 = BoxedBool.BoxForBasic((bool)operand2);

				if(OpInfo.m_useInt64)
				{
					return Convert.ToInt64(operand1) ^ Convert.ToInt64(operand2);
				}
				else
				{
					return Convert.ToInt32(operand1) ^ Convert.ToInt32(operand2);
				}
			}

			public static object OpXOR_ExecuteReversed1(
				object result, object operand1, object operand2)
			{
				if(!IsValidOperand(operand1) || !IsValidOperand(result))
					return TGD.UndefinedValue;

				if(operand1 is bool)
					operand1 = BoxedBool.BoxForBasic((bool)operand1);
				if(result is bool)
					result = BoxedBool.BoxForBasic((bool)result);

				if(OpInfo.m_useInt64)
				{
					return Convert.ToInt64(result) ^ Convert.ToInt64(operand1);
				}
				else
				{
					return Convert.ToInt32(result) ^ Convert.ToInt32(operand1);
				}
			}

			public static object OpROR_Execute(
				object operand1, object operand2)
			{
				if(!IsValidOperand(operand1) || !IsValidOperand(operand2))
					return TGD.UndefinedValue;

				if(operand1 is bool)
					operand1 = BoxedBool.BoxForBasic((bool)operand1);
				if(operand2 is bool)
					operand2 = BoxedBool.BoxForBasic((bool)operand2);

				int offset = Convert.ToInt32(operand2);

				if(OpInfo.m_useInt64)
				{
					Int64 ld = Convert.ToInt64(operand1);
					if(offset < 0 || offset >= 64)
						return (ld < 0) ? -1 : 0;

					return ld >> offset;
				}
				else
				{
					Int32 d = Convert.ToInt32(operand1);
					if(offset < 0 || offset >= 32)
						return ((Int32)d < 0) ? -1 : 0;

					return d >> offset;
				}

			}

			public static object OpROR_ExecuteReversed1(
				object result, object operand1, object operand2)
			{
				if(!IsValidOperand(operand1) || !IsValidOperand(result))
					return TGD.UndefinedValue;

				if(operand1 is bool)
					operand1 = BoxedBool.BoxForBasic((bool)operand1);
				if(result is bool)
					result = BoxedBool.BoxForBasic((bool)result);

				int offset = Convert.ToInt32(operand1);

				if(OpInfo.m_useInt64)
				{
					long ld2 = Convert.ToInt64(operand2);
					if(offset < 0 || offset >= 64)
						return ld2;

					long mask = ((long)1 << offset) - 1;
					return (Convert.ToInt64(result) << offset) | (ld2 & mask);
				}
				else
				{
					int d2 = Convert.ToInt32(operand2);
					if(offset < 0 || offset >= 32)
						return d2;

					int mask = (1 << offset) - 1;
					return (Convert.ToInt32(result) << offset) | (d2 & mask);
				}
			}

			public static object OpROL_Execute(
				object operand1, object operand2)
			{
				if(!IsValidOperand(operand1) || !IsValidOperand(operand2))
					return TGD.UndefinedValue;

				if(operand1 is bool)
					operand1 = BoxedBool.BoxForBasic((bool)operand1);
				if(operand2 is bool)
					operand2 = BoxedBool.BoxForBasic((bool)operand2);

				int offset = Convert.ToInt32(operand2);

				if(OpInfo.m_useInt64)
				{
					if(offset < 0 || offset >= 64)
						return 0;

					return Convert.ToInt64(operand1) << offset;
				}
				else
				{
					if(offset < 0 || offset >= 32)
						return 0;

					return Convert.ToInt32(operand1) << offset;
				}
			}

			public static object OpROL_ExecuteReversed1(
				object result, object operand1, object operand2)
			{
				if(!IsValidOperand(operand1) || !IsValidOperand(result))
					return TGD.UndefinedValue;

				if(operand1 is bool)
					operand1 = BoxedBool.BoxForBasic((bool)operand1);
				if(result is bool)
					result = BoxedBool.BoxForBasic((bool)result);

				int offset = Convert.ToInt32(operand1);

				if(OpInfo.m_useInt64)
				{
					long ld2 = Convert.ToInt64(operand2);
					if(offset < 0 || offset >= 64)
						return ld2;

					long mask = ~((long)(UInt64.MaxValue >> offset));
					return (Convert.ToInt64(result) >> offset) | (ld2 & mask);
				}
				else
				{
					int d2 = Convert.ToInt32(operand2);
					if(offset < 0 || offset >= 32)
						return d2;

					int mask = ~(int)(uint.MaxValue >> offset);
					return (Convert.ToInt32(result) >> offset) | (d2 & mask);
				}
			}

			public static object OpEq_Execute(
				object operand1, object operand2)
			{
				if(operand1 == TGD.UndefinedValue || operand2 == TGD.UndefinedValue)
					return TGD.UndefinedValue;

				if(operand1 == operand2)
					return BoxedBool.True;

				if(operand1 == null || operand2 == null)
					return BoxedBool.False;

				string s1 = operand1 as string;
				string s2 = operand2 as string;

				object e1 = operand1;
				object e2 = operand2;

				if(s1 != null && s2 != null)
					return BoxedBool.Box(s1 == s2);

				if(s1 != null)
					e1 = ObjectFactory.CreateObjectFromString(s1,
						e2.GetType(), CultureInfo.InvariantCulture, false);
				else if(s2 != null)
					e2 = ObjectFactory.CreateObjectFromString(s2,
						e1.GetType(), CultureInfo.InvariantCulture, false);
				else if(e1.GetType().IsValueType || e2.GetType().IsValueType)
				{
					if(e1 is bool)
						e2 = ObjectFactory.ChangeType(e2,
							e1.GetType(), CultureInfo.InvariantCulture, false);
					else if(e2 is bool)
						e1 = ObjectFactory.ChangeType(e1,
							e2.GetType(), CultureInfo.InvariantCulture, false);
					else
					{
						double f1 = Convert.ToDouble(e1);
						double f2 = Convert.ToDouble(e2);

						return BoxedBool.Box(f1 == f2);
					}
				}
				return BoxedBool.Box(object.Equals(e1, e2));
			}

			public static object OpNEq_Execute(
				object operand1, object operand2)
			{
				object res = OpEq_Execute(operand1, operand2);
				if(res == TGD.UndefinedValue)
					return TGD.UndefinedValue;

				return BoxedBool.Box((res == BoxedBool.False ));
			}

			public static object OpGT_Execute(
				object operand1, object operand2)
			{
				if(!IsValidOperand(operand1) || !IsValidOperand(operand2))
					return TGD.UndefinedValue;

				if(operand1 == operand2)
					return BoxedBool.False;

				if(operand1 == null || operand2 == null)
					return TGD.UndefinedValue;

				object t1 = operand1;
				object t2 = operand2;

				TypeCode typ1 = Type.GetTypeCode(t1.GetType());
				TypeCode typ2 = Type.GetTypeCode(t2.GetType());
				TypeCode typC;

				if(typ1 < typ2)
				{
					typC = typ2;
					t1 = Utilities.ChangeType(t1, typ2);
				}
				else if(typ2 < typ1)
				{
					typC = typ1;
					t2 = Utilities.ChangeType(t2, typ1);
				}
				else
					typC = typ1;

				bool val = false;
				switch(typC)
				{
					case TypeCode.Boolean: val = (bool)t1 && !(bool)t2; break;
					case TypeCode.Char: val = (char)t1 > (char)t2; break;
					case TypeCode.SByte: val = (sbyte)t1 > (sbyte)t2; break;
					case TypeCode.Byte: val = (byte)t1 > (byte)t2; break;
					case TypeCode.Int16: val = (Int16)t1 > (Int16)t2; break;
					case TypeCode.UInt16: val = (UInt16)t1 > (UInt16)t2; break;
					case TypeCode.Int32: val = (Int32)t1 > (Int32)t2; break;
					case TypeCode.UInt32: val = (UInt32)t1 > (UInt32)t2; break;
					case TypeCode.Int64: val = (Int64)t1 > (Int64)t2; break;
					case TypeCode.UInt64: val = (UInt64)t1 > (UInt64)t2; break;
					case TypeCode.Single: val = (Single)t1 > (Single)t2; break;
					case TypeCode.Double: val = (Double)t1 > (Double)t2; break;
					case TypeCode.Decimal: val = (Decimal)t1 > (Decimal)t2; break;
					case TypeCode.DateTime: val = (DateTime)t1 > (DateTime)t2; break;
					case TypeCode.String:
						val = String.CompareOrdinal((string)t1, (string)t2) > 0;
						break;
					default:
						return TGD.UndefinedValue;
				}
				return BoxedBool.Box(val);
			}

			public static object OpGTE_Execute(
				object operand1, object operand2)
			{
				if(!IsValidOperand(operand1) || !IsValidOperand(operand2))
					return TGD.UndefinedValue;

				if(operand1 == operand2)
					return BoxedBool.True;

				if(operand1 == null || operand2 == null)
					return TGD.UndefinedValue;

				object t1 = operand1;
				object t2 = operand2;

				TypeCode typ1 = Type.GetTypeCode(t1.GetType());
				TypeCode typ2 = Type.GetTypeCode(t2.GetType());
				TypeCode typC;

				if(typ1 < typ2)
				{
					typC = typ2;
					t1 = Utilities.ChangeType(t1, typ2);
				}
				else if(typ2 < typ1)
				{
					typC = typ1;
					t2 = Utilities.ChangeType(t2, typ1);
				}
				else
					typC = typ1;

				bool val = false;
				switch(typC)
				{
					case TypeCode.Boolean: val =  (bool)t1; break;
					case TypeCode.Char: val =  (char)t1 >= (char)t2; break;
					case TypeCode.SByte: val =  (sbyte)t1 >= (sbyte)t2; break;
					case TypeCode.Byte: val =  (byte)t1 >= (byte)t2; break;
					case TypeCode.Int16: val =  (Int16)t1 >= (Int16)t2; break;
					case TypeCode.UInt16: val =  (UInt16)t1 >= (UInt16)t2; break;
					case TypeCode.Int32: val =  (Int32)t1 >= (Int32)t2; break;
					case TypeCode.UInt32: val =  (UInt32)t1 >= (UInt32)t2; break;
					case TypeCode.Int64: val =  (Int64)t1 >= (Int64)t2; break;
					case TypeCode.UInt64: val =  (UInt64)t1 >= (UInt64)t2; break;
					case TypeCode.Single: val =  (Single)t1 >= (Single)t2; break;
					case TypeCode.Double: val =  (Double)t1 >= (Double)t2; break;
					case TypeCode.Decimal: val =  (Decimal)t1 >= (Decimal)t2; break;
					case TypeCode.DateTime: val =  (DateTime)t1 >= (DateTime)t2; break;
					case TypeCode.String: 
						val = String.CompareOrdinal((string)t1, (string)t2) >= 0; break;
					default: 
						return TGD.UndefinedValue;
				}
				return BoxedBool.Box(val);
			}

			public static object OpLT_Execute(
				object operand1, object operand2)
			{
				if(!IsValidOperand(operand1) || !IsValidOperand(operand2))
					return TGD.UndefinedValue;

				if(operand1 == operand2)
					return BoxedBool.False;

				if(operand1 == null || operand2 == null)
					return TGD.UndefinedValue;

				object t1 = operand1;
				object t2 = operand2;

				TypeCode typ1 = Type.GetTypeCode(t1.GetType());
				TypeCode typ2 = Type.GetTypeCode(t2.GetType());
				TypeCode typC;

				if(typ1 < typ2)
				{
					typC = typ2;
					t1 = Utilities.ChangeType(t1, typ2);
				}
				else if(typ2 < typ1)
				{
					typC = typ1;
					t2 = Utilities.ChangeType(t2, typ1);
				}
				else
					typC = typ1;

				bool val = false;
				switch(typC)
				{
					case TypeCode.Boolean: val = !(bool)t1 && (bool)t2; break;
					case TypeCode.Char: val = (char)t1 < (char)t2; break;
					case TypeCode.SByte: val =  (sbyte)t1 < (sbyte)t2; break;
					case TypeCode.Byte: val =  (byte)t1 < (byte)t2; break;
					case TypeCode.Int16: val =  (Int16)t1 < (Int16)t2; break;
					case TypeCode.UInt16: val =  (UInt16)t1 < (UInt16)t2; break;
					case TypeCode.Int32: val =  (Int32)t1 < (Int32)t2; break;
					case TypeCode.UInt32: val =  (UInt32)t1 < (UInt32)t2; break;
					case TypeCode.Int64: val =  (Int64)t1 < (Int64)t2; break;
					case TypeCode.UInt64: val =  (UInt64)t1 < (UInt64)t2; break;
					case TypeCode.Single: val =  (Single)t1 < (Single)t2; break;
					case TypeCode.Double: val =  (Double)t1 < (Double)t2; break;
					case TypeCode.Decimal: val =  (Decimal)t1 < (Decimal)t2; break;
					case TypeCode.DateTime: val =  (DateTime)t1 < (DateTime)t2; break;
					case TypeCode.String: 
						val = String.CompareOrdinal((string)t1, (string)t2) < 0; break;
					default: 
						return TGD.UndefinedValue;
				}
				return BoxedBool.Box(val);
			}

			public static object OpLTE_Execute(
				object operand1, object operand2)
			{
				if(!IsValidOperand(operand1) || !IsValidOperand(operand2))
					return TGD.UndefinedValue;

				if(operand1 == operand2)
					return BoxedBool.True;

				if(operand1 == null || operand2 == null)
					return TGD.UndefinedValue;

				object t1 = operand1;
				object t2 = operand2;

				TypeCode typ1 = Type.GetTypeCode(t1.GetType());
				TypeCode typ2 = Type.GetTypeCode(t2.GetType());
				TypeCode typC;

				if(typ1 < typ2)
				{
					typC = typ2;
					t1 = Utilities.ChangeType(t1, typ2);
				}
				else if(typ2 < typ1)
				{
					typC = typ1;
					t2 = Utilities.ChangeType(t2, typ1);
				}
				else
					typC = typ1;

				bool val = false;
				switch(typC)
				{
					case TypeCode.Boolean: return !(bool)t1;
					case TypeCode.Char: val =  (char)t1 <= (char)t2; break;
					case TypeCode.SByte: val = (sbyte)t1 <= (sbyte)t2; break;
					case TypeCode.Byte: val =  (byte)t1 <= (byte)t2; break;
					case TypeCode.Int16: val = (Int16)t1 <= (Int16)t2; break;
					case TypeCode.UInt16: val =  (UInt16)t1 <= (UInt16)t2; break;
					case TypeCode.Int32: val =  (Int32)t1 <= (Int32)t2; break;
					case TypeCode.UInt32: val =  (UInt32)t1 <= (UInt32)t2; break;
					case TypeCode.Int64: val =  (Int64)t1 <= (Int64)t2; break;
					case TypeCode.UInt64: val =  (UInt64)t1 <= (UInt64)t2; break;
					case TypeCode.Single: val =  (Single)t1 <= (Single)t2; break;
					case TypeCode.Double: val =  (Double)t1 <= (Double)t2; break;
					case TypeCode.Decimal: val =  (Decimal)t1 <= (Decimal)t2; break;
					case TypeCode.DateTime: val =  (DateTime)t1 <= (DateTime)t2; break;
					case TypeCode.String: 
						val = String.CompareOrdinal((string)t1, (string)t2) <= 0; break;
					default: 
						return TGD.UndefinedValue;
				}
				return BoxedBool.Box(val);
			}

			public static object OpADD_Execute(
				object operand1, object operand2)
			{
				if(!IsValidOperand(operand2))
					return TGD.UndefinedValue;

				if(!IsValidOperand(operand1))
					return operand2;

				string s1 = operand1 as string;
				string s2 = operand2 as string;

				if(s1 != null && s2 != null)
					return s1 + s2;

				if(operand1 is bool)
					operand1 = BoxedBool.BoxForBasic((bool)operand1);
				if(operand2 is bool)
					operand2 = BoxedBool.BoxForBasic((bool)operand2);

				return Convert.ToDouble(operand1) + Convert.ToDouble(operand2);
			}

			public static object OpADD_ExecuteReversed1(
				object result, object operand1, object operand2)
			{
				if(!IsValidOperand(result))
					return TGD.UndefinedValue;

				if(result is bool)
					result = BoxedBool.BoxForBasic((bool)result);

				bool oper1valid = IsValidOperand(operand1);

				if(oper1valid && operand1 is bool)
					operand1 = BoxedBool.BoxForBasic((bool)operand1);

				return oper1valid
					? Convert.ToDouble(result) - Convert.ToDouble(operand1)
					: Convert.ToDouble(result);
			}

			public static object OpSUB_Execute(
				object operand1, object operand2)
			{
				if(!IsValidOperand(operand2))
					return TGD.UndefinedValue;

				bool oper1valid = IsValidOperand(operand1);

				if(oper1valid && operand1 is bool)
					operand1 = BoxedBool.BoxForBasic((bool)operand1);
				if(operand2 is bool)
					operand2 = BoxedBool.BoxForBasic((bool)operand2);

				return oper1valid
					? Convert.ToDouble(operand1) - Convert.ToDouble(operand2)
					: -Convert.ToDouble(operand2);
			}

			public static object OpSUB_ExecuteReversed1(
				object result, object operand1, object operand2)
			{
				if(!IsValidOperand(operand1) || !IsValidOperand(result))
					return TGD.UndefinedValue;

				if(operand1 is bool)
					operand1 = BoxedBool.BoxForBasic((bool)operand1);
				if(result is bool)
					result = BoxedBool.BoxForBasic((bool)result);

				return Convert.ToDouble(result) + Convert.ToDouble(operand1);
			}

			public static object OpSUB_ExecuteReversed2(
				object result, object operand1, object operand2)
			{
				if(!IsValidOperand(result))
					return TGD.UndefinedValue;

				bool oper1valid = IsValidOperand(operand1);

				if(oper1valid && operand1 is bool)
					operand1 = BoxedBool.BoxForBasic((bool)operand1);
				if(result is bool)
					result = BoxedBool.BoxForBasic((bool)result);

				return oper1valid
					? Convert.ToDouble(operand1) - Convert.ToDouble(result)
					: -Convert.ToDouble(result);
			}

			public static object OpMUL_Execute(
				object operand1, object operand2)
			{
				if(!IsValidOperand(operand1) || !IsValidOperand(operand2))
					return TGD.UndefinedValue;

				if(operand1 is bool)
					operand1 = BoxedBool.BoxForBasic((bool)operand1);
				if(operand2 is bool)
					operand2 = BoxedBool.BoxForBasic((bool)operand2);

				return Convert.ToDouble(operand1) * Convert.ToDouble(operand2);
			}

			public static object OpMUL_ExecuteReversed1(
				object result, object operand1, object operand2)
			{
				if(!IsValidOperand(operand1) || !IsValidOperand(result))
					return TGD.UndefinedValue;

				if(operand1 is bool)
					operand1 = BoxedBool.BoxForBasic((bool)operand1);
				if(result is bool)
					result = BoxedBool.BoxForBasic((bool)result);

				return Convert.ToDouble(result) / Convert.ToDouble(operand1);
			}

			public static object OpDIV_Execute(
				object operand1, object operand2)
			{
				if(!IsValidOperand(operand1) || !IsValidOperand(operand2))
					return TGD.UndefinedValue;

				if(operand1 is bool)
					operand1 = BoxedBool.BoxForBasic((bool)operand1);
				if(operand2 is bool)
					operand2 = BoxedBool.BoxForBasic((bool)operand2);

				return Convert.ToDouble(operand1) / Convert.ToDouble(operand2);
			}

			public static object OpDIV_ExecuteReversed1(
				object result, object operand1, object operand2)
			{
				if(!IsValidOperand(operand1) || !IsValidOperand(result))
					return TGD.UndefinedValue;

				if(operand1 is bool)
					operand1 = BoxedBool.BoxForBasic((bool)operand1);
				if(result is bool)
					result = BoxedBool.BoxForBasic((bool)result);

				return Convert.ToDouble(result) * Convert.ToDouble(operand1);
			}

			public static object OpDIV_ExecuteReversed2(
				object result, object operand1, object operand2)
			{
				if(!IsValidOperand(operand1) || !IsValidOperand(result))
					return TGD.UndefinedValue;

				if(operand1 is bool)
					operand1 = BoxedBool.BoxForBasic((bool)operand1);
				if(result is bool)
					result = BoxedBool.BoxForBasic((bool)result);

				return Convert.ToDouble(operand1) / Convert.ToDouble(result);
			}

			public static object OpNOT_Execute(
				object operand1, object operand2)
			{
				if(!IsValidOperand(operand2))
					return TGD.UndefinedValue;

				if(operand2 is bool)
					operand2 = BoxedBool.BoxForBasic((bool)operand2);

				return ~Convert.ToInt64(operand2);
			}

			public static object OpNOT_ExecuteReversed1(
				object result, object operand1, object operand2)
			{
				if(!IsValidOperand(result))
					return TGD.UndefinedValue;

				if(result is bool)
					result = BoxedBool.BoxForBasic((bool)result);

				return ~Convert.ToInt64(result);
			}

			public static object OpMOD_Execute(
				object operand1, object operand2)
			{
				if(!IsValidOperand(operand1) || !IsValidOperand(operand2))
					return TGD.UndefinedValue;

				if(operand1 is bool)
					operand1 = BoxedBool.BoxForBasic((bool)operand1);
				if(operand2 is bool)
					operand2 = BoxedBool.BoxForBasic((bool)operand2);

				return Convert.ToInt64(operand1) % Convert.ToInt64(operand2);
			}
			
			public static object OpPow_Execute(
				object operand1, object operand2)
			{
				if(!IsValidOperand(operand1) || !IsValidOperand(operand2))
					return TGD.UndefinedValue;

				if(operand1 is bool)
					operand1 = BoxedBool.BoxForBasic((bool)operand1);
				if(operand2 is bool)
					operand2 = BoxedBool.BoxForBasic((bool)operand2);

				return Math.Pow(Convert.ToDouble(operand1),
					Convert.ToDouble(operand2));
			}

			public static object OpPow_ExecuteReversed1(
				object result, object operand1, object operand2)
			{
				if(!IsValidOperand(operand1) || !IsValidOperand(result))
					return TGD.UndefinedValue;

				if(operand1 is bool)
					operand1 = BoxedBool.BoxForBasic((bool)operand1);
				if(result is bool)
					result = BoxedBool.BoxForBasic((bool)result);

				return Math.Pow(Convert.ToDouble(result),
					1.0 / Convert.ToDouble(operand1));
			}

			public static object OpPow_ExecuteReversed2(
				object result, object operand1, object operand2)
			{
				if(!IsValidOperand(operand1) || !IsValidOperand(result))
					return TGD.UndefinedValue;

				if(operand1 is bool)
					operand1 = BoxedBool.BoxForBasic((bool)operand1);
				if(result is bool)
					result = BoxedBool.BoxForBasic((bool)result);

				return Math.Log(Convert.ToDouble(result)) /
					Math.Log(Convert.ToDouble(operand1));
			}

			static public OpInfo[] s_Operations = new OpInfo[]{

				new OpInfo( new CalculateValueDelegate(OpNOT_Execute),
					new CalculateReversedValueDelegate(OpNOT_ExecuteReversed1),
					null, "NOT", ArgRight),

				new OpInfo( new CalculateValueDelegate(OpBIT_Execute),
					new CalculateReversedValueDelegate(OpBIT_ExecuteReversed1),
					null, ".", ArgBoth | ReverseNeedsOriginal),

				new OpInfo( new CalculateValueDelegate(OpPow_Execute),
					new CalculateReversedValueDelegate(OpPow_ExecuteReversed1),
					new CalculateReversedValueDelegate(OpPow_ExecuteReversed2), 
					"^", ArgBoth ),

				new OpInfo( new CalculateValueDelegate(OpMUL_Execute),
					new CalculateReversedValueDelegate(OpMUL_ExecuteReversed1),
					new CalculateReversedValueDelegate(OpMUL_ExecuteReversed1), 
					"*", ArgBoth ),

				new OpInfo( new CalculateValueDelegate(OpDIV_Execute),
					new CalculateReversedValueDelegate(OpDIV_ExecuteReversed1),
					new CalculateReversedValueDelegate(OpDIV_ExecuteReversed2), 
					"/", ArgBoth  ),

				new OpInfo( new CalculateValueDelegate(OpMOD_Execute),
					null, null, 
					"MOD", ArgBoth ),

				new OpInfo( new CalculateValueDelegate(OpADD_Execute),
					new CalculateReversedValueDelegate(OpADD_ExecuteReversed1),
					new CalculateReversedValueDelegate(OpADD_ExecuteReversed1), 
					"+", ArgBoth | OptionalArgLeft ),

				new OpInfo( new CalculateValueDelegate(OpSUB_Execute),
					new CalculateReversedValueDelegate(OpSUB_ExecuteReversed1),
					new CalculateReversedValueDelegate(OpSUB_ExecuteReversed2), 
					"-", ArgBoth | OptionalArgLeft ),

				new OpInfo( new CalculateValueDelegate(OpROL_Execute),
					new CalculateReversedValueDelegate(OpROL_ExecuteReversed1),
					null, "<<", ArgBoth | ReverseNeedsOriginal ),

				new OpInfo( new CalculateValueDelegate(OpROR_Execute),
					new CalculateReversedValueDelegate(OpROR_ExecuteReversed1),
					null, ">>", ArgBoth | ReverseNeedsOriginal ),

				new OpInfo( new CalculateValueDelegate(OpEq_Execute),
					null, null, "=", ArgBoth ),

				new OpInfo( new CalculateValueDelegate(OpNEq_Execute),
					null, null, "<>", ArgBoth ),

				new OpInfo( new CalculateValueDelegate(OpGT_Execute),
					null, null, ">", ArgBoth ),

				new OpInfo( new CalculateValueDelegate(OpGTE_Execute),
					null, null, ">=", ArgBoth ),

				new OpInfo( new CalculateValueDelegate(OpLT_Execute),
					null, null, "<", ArgBoth ),

				new OpInfo( new CalculateValueDelegate(OpLTE_Execute),
					null, null, "<=", ArgBoth ),

				new OpInfo( new CalculateValueDelegate(OpAND_Execute),
					new CalculateReversedValueDelegate(OpAND_ExecuteReversed1),
					new CalculateReversedValueDelegate(OpAND_ExecuteReversed2), 
					"AND", ArgBoth | ReverseNeedsOriginal ),

				new OpInfo( new CalculateValueDelegate(OpOR_Execute),
					new CalculateReversedValueDelegate(OpOR_ExecuteReversed1),
					new CalculateReversedValueDelegate(OpOR_ExecuteReversed2), 
					"OR", ArgBoth | ReverseNeedsOriginal ),

				new OpInfo( new CalculateValueDelegate(OpXOR_Execute),
					new CalculateReversedValueDelegate(OpXOR_ExecuteReversed1),
					new CalculateReversedValueDelegate(OpXOR_ExecuteReversed1), 
					"XOR", ArgBoth ),
			};

			static public OpInfo ParseOperation(
				string str, int start, out int nextPos)
			{
				for(int i = 0; i < s_Operations.Length; i++)
				{
					int l = s_Operations[i].m_strBAS.Length;
					int next = start + l;

					if(String.Compare(str, start, s_Operations[i].m_strBAS,
						0, l, StringComparison.OrdinalIgnoreCase) == 0)
					{
						bool def = (str.Length == next);
						if(!def)
						{
							char cn = str[next];
							if(Char.IsLetter(s_Operations[i].m_strBAS[0]))
								def = !Char.IsLetterOrDigit(cn);
							else
								def = Char.IsLetterOrDigit(cn) || Char.IsWhiteSpace(cn) ||
									cn == '"' || cn == '(' || cn == '%' ||  
									cn == '-' || cn == '+' || cn == '$' ||
									cn == '#' || cn == '{' || cn == '}';
						}
						if(!def)
							continue;
						else
						{
							nextPos = next;
							return s_Operations[i];
						}
					}
				}
				nextPos = -1;
				return null;
			}
		}
		#endregion

		#region Parsing specifics
		static Comparison<RefSpan> ms;
		#endregion

		#region Parsed data

		#region Output structures
		[Flags]
		public enum Code : uint
		{
			IsWritable = 0x80000000,
			IsMCSource = 0x40000000,

			Error = 0,
			Operation = 1,
			Brackets = 2,

			CONST = 3, FormatString = 4,
			UIProp = IsWritable | 5,

			VR = IsMCSource | IsWritable | 6,
			TABLE = IsMCSource | IsWritable | 7,
			SYSTEM = IsMCSource | IsWritable | 8,
			ProgVar = IsMCSource | IsWritable | 9,
			AXIS = IsMCSource | IsWritable | 10,
			PORT = IsMCSource | IsWritable | 11,
			PROC = IsMCSource | IsWritable | 12,
			SLOT = IsMCSource | IsWritable | 13,
			IN = 14 | IsMCSource,
			READ_OP = 15 | IsMCSource,
			AIN = 16 | IsMCSource,
			AOUT = 17 | IsMCSource | IsWritable,
			SystemIndexedRO = 18 | IsMCSource,
			SystemIndexedRW = 19 | IsMCSource | IsWritable,

			FuncCall = 20,
		}

		/// <summary>
		/// Contains all information parsed from an expression fragment.
		/// Its meaning depends on the associated token code. 
		/// </summary>
		public struct TokenParsedData
		{
			public Code token;		// Detected token code
			public Segment span1;	// main operand, param1 or identificator
			public Segment span2;	// additional operand, param2 or main operand
			public Segment span3;	// main operand for 3-parameter functions
			public Segment span4;	// string format specification for LOOKUP function
			public OpInfo op;		// detected operator (Code.Operation only)
			public ReferenceParsedData propRef; // detected references (Code.FormatString and Code.UIProp)

			public void Reset()
			{
				token = Code.Error;
				span1 = span2 = span3 = span4 = Segment.Empty;
				op = null;
				propRef = null;
			}
		}


		/// <summary>
		/// Contains detected reference and depth, at which it was detected
		/// </summary>
		public struct RefSpan		// Identifies a substring
		{
			public Segment Span; // (Start, Length) of substring
			public int depth;	// level of nesting, 0 for references, >0 for indexes

			public  int marginStart; // for LOOKUP format spec (start)
			public int marginEnd;	// for LOOKUP format spec (end)


			// Span properties for Start, Length, End, IsEmpty.

			public int Start
			{
				get {return Span.start;}
			}
			public int Length
			{
				get {return Span.length;}
			}
			public int End
			{
				get {return Span.End;}
			}
			public bool IsEmpty
			{
				get {return Span.IsEmpty;}
			}
			public string Substring(string from)
			{
				return Span.Substring(from);
			}

			// spans for LOOKUP format spec

			public int InnerStart
			{
				get {return Span.start + marginStart;}
			}
			public int InnerLength
			{
				get {return Span.length - (marginStart + marginEnd);}
			}
			public int InnerEnd
			{
				get {return Span.End - marginEnd;}
			}
			public bool InnerIsEmpty
			{
				get {return Span.length <= (marginStart + marginEnd);}
			}
			public string InnerSubstring(string from)
			{
				return InnerIsEmpty ? String.Empty :
					from.Substring(InnerStart, InnerLength);
			}

			public void Reset()
			{
				Span.Reset();
				marginEnd = marginStart = 0;
				depth = 0;
			}
		}

		public delegate void UIRefDetected(string str, int start, int end, int depth, int border);

		public class ReferenceParsedData : List<RefSpan>
		{
			/// <summary>
			/// Search an element in a list assuming that it's sorted by depth
			/// </summary>
			/// <param name="list">a list to search</param>
			/// <param name="depth">depth value being searched</param>
			/// <param name="start_from">initial value for index</param>
			public static int LastIndexWithDepth(
				List<RefSpan> list, int depth, int start_from)
			{
				if(list != null)
					while(start_from >= 0)
						if(list[start_from].depth == depth)
							return start_from;
						else
							start_from--;

				return -1;
			}
		}

		/// <summary>
		/// Storage for detected property path
		/// </summary>
		public struct PropPath
		{
			public Segment page;	// empty for current page
			public Segment control; // full control's Name
			public Segment property;// empty if not specified

			public void Reset()
			{
				page.start = control.start = property.start = -1;
				page.length = control.length = property.length = 0;
			}
		}
		#endregion

		#endregion
		#region Predicates

		/// <summary>
		/// Check if value is not equal to UndefinedValue and not null
		/// </summary>
		/// <param name="val"></param>
		/// <returns></returns>
		public static bool IsValidOperand(object val)
		{
			return !(val == TGD.UndefinedValue || val == null);
		}

		#endregion
		#region DetectPattern

		/// <summary>
		/// Check if a substring matches a pattern.
		/// </summary>
		/// <param name="expr">string that contains substring</param>
		/// <param name="start">start of substring</param>
		/// <param name="length">length of substring</param>
		/// <param name="pattern">pattern</param>
		/// <param name="ignoreCase">ignore letter case</param>
		/// <returns>end position of substring that matched pattern,
		/// or 0 if no match</returns>
		/// <remarks>
		/// Recognizes the following special characters: '*' 
		/// means any number of spaces, '+' means one or more spaces.
		/// </remarks> 
		public static int DetectPattern(string expr, int start,
			int length, string pattern, bool ignoreCase)
		{
			int end = start + length;
			int i = start;
			int j = 0;
			char c;

			for(; j < pattern.Length && i < end; j++)
			{
				switch(c = pattern[j])
				{
					case '*':
						i += Utilities.CountSpaces(expr, i, end - i);
						break;

					case '+':
						int spc = Utilities.CountSpaces(expr, i, end - i);
						if(spc == 0) return 0;
						i += spc;
						break;

					default:
						if(expr[i] == pattern[j] || ignoreCase &&
							Char.ToUpper(expr[i],CultureInfo.InvariantCulture) ==
							Char.ToUpper(c, CultureInfo.InvariantCulture))
							i++;
						else
							return 0;
						break;
				}
			}

			return j == pattern.Length ? i : 0;
		}

		/// <summary>
		/// Detect if a substring is a valid identifier.
		/// </summary>
		/// <param name="expr">string that contains substring</param>
		/// <param name="start">start of substring</param>
		/// <param name="length">length of substring</param>
		/// <param name="startWithLetterOnly">identifier must start with a letter</param>
		/// <returns>end position of substring that matched identifier pattern,
		/// or 0 if no match</returns>
		public static int DetectWord(string expr, int start,
			int length, bool startWithLetterOnly = false)
		{
			int end = start + length;
			int i = start;

			if(i >= end)
				return 0;

			if(startWithLetterOnly)
			{
				if(!char.IsLetter(expr[i]))
					return 0;

				for(i++; i < end;i++)
					if(!char.IsLetterOrDigit(expr[i]) && expr[i] != '_')
						break;
			}
			else
				for(; i < end;i++)
					if(!char.IsLetterOrDigit(expr[i]) && expr[i] != '_')
						break;

			if(i < end && expr[i] == '$')
				i++;
			return i;
		}


		/// <summary>
		/// Detect an expression within brackets.
		/// </summary>
		/// <param name="expr">string that contains substring</param>
		/// <param name="start">start of substring</param>
		/// <param name="length">length of substring</param>
		/// <returns>length of substring between '(' and ')'</returns>
		/// <remarks>Assumes, that the first character of substring is an
		/// opening bracket '('</remarks>
		public static int GetBracketContent(string expr, int start, int length)
		{
			int count = 0;
			int i = Utilities.MatchBracket(expr, start, length, true);
			if(i >= 0)
				count = i - start;
			return count;
		}

		#endregion
		#region Dispatchers

		/// <summary>
		/// Checks referenced MC data source.
		/// </summary>
		/// <param name="code">Source code</param>
		/// <returns>true if code references MC data source</returns>
		/// <seealso cref="IsWritable"/>
		public static bool IsMCSource(Code code)
		{
			return (code & Code.IsMCSource) == Code.IsMCSource;
		}

		/// <summary>
		/// Checks writable code.
		/// </summary>
		/// <param name="code">Source code</param>
		/// <returns>true if code is writable</returns>
		/// <remarks>
		/// Note that for MC data sources you should also check
		/// if Controller is online, developer has permission,
		/// and MC_ScopeObject is accessible for writing.
		/// </remarks>
		public static bool IsWritable(Code code)
		{
			return (code & Code.IsWritable) == Code.IsWritable;
		}

		#endregion

		/// <summary>
		/// Detect token type 1 and it's parameters
		/// </summary>
		/// <param name="expr">An expression to scan</param>
		/// <param name="start">Start point to be detected</param>
		/// <param name="length">Length of detected substring</param>
		/// <param name="paternBracket">Pattern for bracket that follows token</param>
		/// <param name="patternColonParamCount">Type 2 token: num params from :param:</param>
		/// <param name="r1">Argument 1, identifier or parameter 1</param>
		/// <returns>0 if no token, or token length</returns>
		/// <remarks>paternBracket can be null for type 2 tokens without brackets,
		/// patternColonParamCount is ignored in this case.
		/// Result for tokens with brackets would contain start of content
		/// inside of bracket and it's length. Result for :param: token contain param 1</remarks>
		#region Type1token
		private static int DetectType1Token(string expr, int start, 
			int length, string paternBracket, int patternColonParamCount,
			out Segment r1)
		{
			if(length > 0)
			{
				int ltoken;
				int end = start + length;

				if(paternBracket != null)
					if((ltoken = DetectPattern(expr, start, length,
						paternBracket, true)) > 0)
					{
						r1.length = GetBracketContent(expr, ltoken, end - ltoken);
						r1.start = ltoken;
						return ltoken + 1 - start + r1.length;
					}

				if((ltoken = DetectScParameter(expr, start, length, out r1)) > 0)
					return ltoken;
			}

			r1 = Segment.Empty;
			return 0;
		}
		#endregion

		/// <summary>
		/// Detect type 2 token, what can contain ':parameter:'
		/// </summary>
		/// <param name="expr">An expression to scan</param>
		/// <param name="start">Start point to be detected</param>
		/// <param name="length">Length of detected substring</param>
		/// <param name="r1">Argument 1,</param>
		/// <returns>0 if no token, or token length</returns>
		private static int DetectScParameter(string expr, int start,
			int length, out Segment r1)
		{
			int end = start + length;
			int i = start;

			if(end - i > 1 && expr[i] == ':')
			{
				i = i + 1 + Utilities.CountSpaces(expr, i + 1, end - i - 1);
				r1.length = NextWord(expr, i, end - i,':');

				if(r1.length > 0)
				{
					r1.start = i;
					return i - start + r1.length;
				}
			}
			r1 = Segment.Empty;
			return 0;
		}


		/// <summary>
		/// Detect type 2 token, what can contain ':parameter:'
		/// </summary>
		/// <param name="expr">An expression to scan</param>
		/// <param name="start">Start point to be detected</param>
		/// <param name="length">Length of detected substring</param>
		/// <param name="r1">Argument 1</param>
		/// <returns>0 if no token, or token length</returns>
		#region type2token

		private static int DetectScParameter2(string expr, int start,
			int length, out Segment r1, out Segment r2)
		{
			int retlen = DetectScParameter(expr, start, length, out r1);
			int retlen2 = 0;
			if(retlen > 0)
				retlen2  = DetectScParameter(expr, start+retlen, length - retlen, out r2);
			else
				r2 = Segment.Empty;
			if(retlen > 0 && retlen2 > 0)
				retlen += retlen2;
			else
				return 0;
			return retlen;
		}

		#endregion

		/// <summary>
		/// Detect type 2 token, what can contain ':parameter:'
		/// </summary>
		/// <param name="expr">An expression to scan</param>
		/// <param name="start">Start point to be detected</param>
		/// <param name="length">Length of detected substring</param>
		/// <param name="r1">Argument 1</param>
		/// <returns>0 if no token, or token length</returns>
		private static int DetectScParameter3(string expr, int start,
			int length, out Segment r1, out Segment r2, out Segment r3)
		{
			int retlen = DetectScParameter2(expr, start, length, out r1, out r2);
			int retlen2 = 0;
			if(retlen > 0)
				retlen2  = DetectScParameter(expr, start+retlen, length - retlen, out r3);
			else
				r3 = Segment.Empty;
			if(retlen > 0 && retlen2 > 0)
				retlen += retlen2;
			else
				return 0;
			return retlen;
		}


		#region NextToken

		/// <summary>
		/// Detect next token in a string.
		/// </summary>
		/// <param name="expr">An expression to scan</param>
		/// <param name="start">Start point to be detected</param>
		/// <param name="endPos">End position of scanned substring</param>
		/// <param name="allowEmptyBrackets">if Brackets substring cannot be empty
		/// and it is set to false, function would return Error</param>
		/// <param name="r">parsed data</param>
		/// <returns>
		/// number of detected character; 0 at the end of expression;
		/// -1 at parsing error.
		/// </returns>
		/// <seealso><see cref="ExprParser.OpInfo"/>
		/// <see cref="ExprParser.Code"/> <seealso cref="ExprParser.TokenParsedData"/></seealso>
		public static int NextToken(string expr, int start,
			int endPos, bool allowEmptyBrackets, ref TokenParsedData r)
		{
			r.Reset();

			if(String.IsNullOrEmpty(expr) || start >= endPos)
				return 0;

			if(endPos > expr.Length)
				endPos = expr.Length;

			int rest = endPos - start;
			int l;
			int i = start;
			bool stop = false;

			while((i += Utilities.CountSpaces(expr, i, rest - (i - start))) < endPos)
			{
				rest = endPos - i;

				if(expr[i] == '(')
				{
					i++;
					r.span1.length = GetBracketContent(expr, i, endPos - i);
					if(r.span1.length <= 0 && !allowEmptyBrackets)
						break;

					r.span1.start = i;
					i += r.span1.length + 1;
					r.token = ExprParser.Code.Brackets;
					r.op = null;
					return i - start;
				}
				r.op = ExprParser.OpInfo.ParseOperation(expr, i, out l);
				if(r.op != null)
				{
					r.span1.length = r.op.m_strBAS.Length;
					r.span1.start = l - r.span1.length;
					r.token = ExprParser.Code.Operation;
					return l - start;
				}

				switch(Char.ToUpper(expr[i], CultureInfo.InvariantCulture))
				{
					case 'V':
						if(String.Compare(expr,i,"VR",0,2,StringComparison.OrdinalIgnoreCase) == 0)
						{
							if((l = DetectType1Token(expr, i + 2, endPos - i - 2,
								"*(", 1, out r.span1)) > 0)
							{
								if(r.span1.length <= 0)
									stop = true;
								else
								{
									r.token = ExprParser.Code.VR;
									return i + l - start + 2;
								}
							}
						}
						break;

					case 'T':
						if(String.Compare(expr,i,"TABLE",0,5,StringComparison.OrdinalIgnoreCase) == 0)
						{
							if((l = DetectType1Token(expr, i + 5, endPos - i - 5,
								"*(", 1, out r.span1)) > 0)
							{
								if(r.span1.length <= 0)
									stop = true;
								else
								{
									r.token = ExprParser.Code.TABLE;
									return i + l - start + 5;
								}
							}
						}
						break;

					case 'S':
						if(String.Compare(expr,i,"SYSTEM",0,6,StringComparison.OrdinalIgnoreCase) == 0)
						{
							if((l = DetectScParameter(expr, i + 6, endPos - i - 6, out r.span1)) > 0)
							{
								if(r.span1.length <= 0)
									stop = true;
								else
								{
									r.token = ExprParser.Code.SYSTEM;
									return i + l - start + 6;
								}
							}
						}

						break;

					case 'I':
						if(String.Compare(expr,i,"IN",0,2,StringComparison.OrdinalIgnoreCase) == 0)
						{
							if((l = DetectType1Token(expr, i + 2, endPos - i - 2,
								"*(", 1, out r.span1)) > 0)
							{
								if(r.span1.length <= 0)
									stop = true;
								else
								{
									r.token = ExprParser.Code.IN;
									return i + l - start + 2;
								}
							}
						}
						break;

					case 'R':
						if(String.Compare(expr,i,"READ_OP",0,7,StringComparison.OrdinalIgnoreCase) == 0)
						{
							if((l = DetectType1Token(expr, i + 7, endPos - i - 7,
								"*(", 1, out r.span1)) > 0)
							{
								if(r.span1.length <= 0)
									stop = true;
								else
								{
									r.token = ExprParser.Code.READ_OP;
									return i + l - start + 7;
								}
							}
						}
						break;

					case 'A':
						if(String.Compare(expr,i,"AXIS",0,4,StringComparison.OrdinalIgnoreCase) == 0)
						{
							if((l = DetectScParameter2(expr, i + 4, endPos - i - 4,
								out r.span1, out r.span2)) > 0)
							{
								r.token = ExprParser.Code.AXIS;
								return i + l - start + 4;
							}
						}
						else
						{
							int t = (String.Compare(expr,i,"AIN",0,3,StringComparison.OrdinalIgnoreCase) == 0) ? 3 :
								(String.Compare(expr,i,"AOUT",0,4,StringComparison.OrdinalIgnoreCase) == 0) ? 4 : 0;
							if(t != 0 && (l = DetectType1Token(expr, i + t, endPos - i - t,
								"*(", 1, out r.span1)) > 0)
							{
								if(r.span1.length <= 0)
									stop = true;
								else
								{
									r.token = t == 3 ? ExprParser.Code.AIN : ExprParser.Code.AOUT;
									return i + l - start + t;
								}
							}
						}
						break;

					case 'D':
						{
							int t = (String.Compare(expr,i,"DV_IN",0,5,StringComparison.OrdinalIgnoreCase) == 0) ? 5 :
								(String.Compare(expr,i,"DV_STATUSWORD",0,13,StringComparison.OrdinalIgnoreCase) == 0) ? 13 : 0;
							if(t != 0 && (l = DetectType1Token(expr, i + t, endPos - i - t,
								"*(", 1, out r.span2)) > 0)
							{
								if(r.span2.length <= 0)
									stop = true;
								else
								{
									r.span1.start = i;
									r.span1.length = t;
									r.token = ExprParser.Code.SystemIndexedRO;
									return i + l - start + t;
								}
							}

							t = (String.Compare(expr,i,"DV_OUT",0,6,StringComparison.OrdinalIgnoreCase) == 0) ? 6 :
								(String.Compare(expr,i,"DV_CONTROLWORD",0,14,StringComparison.OrdinalIgnoreCase) == 0) ? 14 : 0;
							if(t != 0 && (l = DetectType1Token(expr, i + t, endPos - i - t,
								"*(", 1, out r.span2)) > 0)
							{
								if(r.span2.length <= 0)
									stop = true;
								else
								{
									r.span1.start = i;
									r.span1.length = t;
									r.token = ExprParser.Code.SystemIndexedRW;
									return i + l - start + t;
								}
							}
						}
						break;
					case 'P':
						if(String.Compare(expr,i,"PROC",0,4,StringComparison.OrdinalIgnoreCase) == 0)
						{
							if((l = DetectScParameter2(expr, i + 4, endPos - i - 4,
								out r.span1, out r.span2)) > 0)
							{
								r.token = ExprParser.Code.PROC;
								return i + l - start + 4;
							}
						}
						else if(String.Compare(expr,i,"PORT",0,4,StringComparison.OrdinalIgnoreCase) == 0)
						{
							if((l = DetectScParameter2(expr, i + 4, endPos - i - 4,
								out r.span1, out r.span2)) > 0)
							{
								r.token = ExprParser.Code.PORT;
								return i + l - start + 4;
							}
						}
						else if(String.Compare(expr,i,
							"PROGRAM",0,7,StringComparison.OrdinalIgnoreCase) == 0)
						{
							if((l = DetectScParameter3(expr, i + 7, endPos - i - 7,
								out r.span1, out r.span2, out r.span3)) > 0)
							{
								r.token = ExprParser.Code.ProgVar;
								return i + l - start + 7;
							}
						}
						break;
				}
				if(stop)
					break;

				// detect constant
				switch(DetectConst(expr, i, endPos - i,
					out r.span1.start, out r.span1.length, out l))
				{
					case TypeCode.Empty:
						break;
					case TypeCode.String:
						// if the string is a reference, convert
						// it to FormatString
						r.propRef = DetectReferences(expr, r.span1.start, r.span1.length,
							int.MaxValue, false);
						bool fmt = r.propRef != null;
						if(!fmt)
						{
							r.span1.start--;
							r.span1.length += 2; // adds quote characters
						}
						i += l;
						r.token = fmt ? ExprParser.Code.FormatString : ExprParser.Code.CONST;
						return i - start;
					default:
						i += l;
						r.token = ExprParser.Code.CONST;
						return i - start;
				}

				if(expr[i] == '%' || expr[i] == '{')
				{
					r.propRef = DetectReferences(expr, i, endPos - i, 1, false);
					if(r.propRef != null && r.propRef[0].Span.start == i)
					{
						Segment s = r.propRef[0].Span;
						i = s.End;
						r.span1 = r.propRef[0].Span;
						r.token = ExprParser.Code.UIProp;
						return i - start;
					}
				}

				if(Char.ToUpper(expr[i], CultureInfo.InvariantCulture) == 'L')
					if((l = DetectPattern(expr, i, endPos - i, "LOOKUP*(", true)) > 0)
					{
						if((r.span2.length = GetBracketContent(expr, l, endPos - l)) <= 0)
							break;
						r.span2.start = l;
						int cs = r.span2.start;
						int ce = r.span2.start + r.span2.length;
						r.span2.length = ExprParser.NextWord(expr, cs, ce - cs, ',');
						cs += r.span2.length + 1;
						Utilities.TrimSpaces(expr, ref r.span2.start, ref r.span2.length);
						Utilities.TrimChar(expr, ref r.span2.start, ref r.span2.length, '"');
						if(r.span2.length <= 0)
							break;

						r.span1.start = cs;
						r.span1.length = ExprParser.NextWord(expr, cs, ce - cs, ',');
						cs += r.span1.length + 1;
						Utilities.TrimSpaces(expr, ref r.span1.start, ref r.span1.length);
						Utilities.TrimChar(expr, ref r.span1.start, ref r.span1.length, '"');
						if(r.span1.length <= 0)
							break;

						if(cs < ce)
						{
							r.span4.start = cs;
							r.span4.length = ce - cs;
							Utilities.TrimSpaces(expr, ref r.span4.start, ref r.span4.length);
						}

						i = ce + 1;
						i += Utilities.CountSpaces(expr, i, endPos - i);

						if((l = DetectPattern(expr, i, endPos - i, "PROC*(", true)) > 0)
						{
							if((r.span3.length = GetBracketContent(expr, l, endPos - l)) <= 0)
								break;
							r.span3.start = l;
							i = l + r.span3.length + 1;
						}

						r.token = ExprParser.Code.ProgVar;
						return i - start;
					}


				l = DetectWord(expr, i, endPos - i, true);

				if(l <= 0)
					break;

				r.span1.length = l - i;
				r.span1.start = i;

				#region MC types

				i = l + Utilities.CountSpaces(expr, l, endPos - l);

				if(i < endPos)
				{
					switch(Char.ToUpper(expr[i], CultureInfo.InvariantCulture))
					{
						case '(':
							r.token = ExprParser.Code.FuncCall;
							return i - start;

						case 'A':
							if((l = DetectPattern(expr, i, endPos - i, "AXIS*(", true)) > 0)
							{
								if((r.span2.length = GetBracketContent(expr, l, endPos - l)) <= 0)
								{
									stop = true;
									break;
								}
								r.span2.start = l;
								i = l + r.span2.length + 1;
								r.token = ExprParser.Code.AXIS;
								return i - start;
							}
							break;
						case 'P':
							if((l = DetectPattern(expr, i, endPos - i, "PORT*(", true)) > 0)
							{
								if((r.span2.length = GetBracketContent(expr, l, endPos - l)) <= 0)
								{
									stop = true;
									break;
								}
								r.span2.start = l;
								i = l + r.span2.length + 1;
								r.token = ExprParser.Code.PORT;
								return i - start;
							}
							else if((l = DetectPattern(expr, i, endPos - i, "PROC*(", true)) > 0)
							{
								if((r.span2.length = GetBracketContent(expr, l, endPos - l)) <= 0)
								{
									stop = true;
									break;
								}
								r.span2.start = l;
								i = l + r.span2.length + 1;
								r.token = ExprParser.Code.PROC;
								return i - start;
							}
							break;

						case 'S':
							if((l = DetectPattern(expr, i, endPos - i, "SLOT*(", true)) > 0)
							{
								if((r.span2.length = GetBracketContent(expr, l, endPos - l)) <= 0)
								{
									stop = true;
									break;
								}
								r.span2.start = l;
								i = l + r.span2.length + 1;
								r.token = ExprParser.Code.SLOT;
								return i - start;
							}
							break;
					}
				}
				if(stop)
					break;
				r.token = ExprParser.Code.SYSTEM;
				#endregion
				return i - start;
			}

			r.Reset();
			r.span1.start = i;
			r.span1.length = rest - (i - start);
			r.token = ExprParser.Code.Error;
			return -1;
		}

		#endregion

		#region Constants
		/// <summary>
		/// Try to detect constant. Formats: string, double, UInt32, hexadecimal, true/false, on/off
		/// </summary>
		/// <param name="z_expr">An expression to scan</param>
		/// <param name="z_start">Start point to be detected</param>
		/// <param name="z_length">Length of scanned substring</param>
		/// <param name="z_valueStart">Start of detected constant when successful</param>
		/// <param name="z_valueLength">Length of detected constant when successful</param>
		/// <param name="z_parsed">Length of detected substring</param>
		/// <returns>
		/// Type code: Empty, String, Double, UInt32, Boolean.
		/// </returns>
		/// <remarks>
		/// This method is not dependent on any machine configurations.
		/// Output is independable of regional settings of Operating System:
		///	double values contain dot separator,
		///	double values may contain exponent
		///	false and true are always in English
		///	hexadecimal numbers are always prefixed with dollar or hash sign.
		/// </remarks>
		public static TypeCode DetectConst(string z_expr, int z_start, int z_length,
			out int z_valueStart, out int z_valueLength, out int z_parsed)
		{
			char c;
			if(!string.IsNullOrEmpty(z_expr))
			{
				int end = z_start + z_length;
				if(end > z_expr.Length)
					end = z_expr.Length;
				z_length = end - z_start;
				int i = z_start + Utilities.CountSpaces(z_expr, z_start, z_length);
				if(i < end)
				{
					TypeCode typ = TypeCode.Empty;
					// Strings
					if(z_expr[i] == '"')
					{
						z_valueStart = i + 1;
						for(int j = z_expr.IndexOf('"', z_valueStart); j >= 0 && j < end;
							j = z_expr.IndexOf('"', j))
							if(j < end - 1 && z_expr[j + 1] == '"')
								j += 2;
							else
							{
								z_parsed = j - z_start + 1;
								z_valueLength = j - z_valueStart;
								typ = TypeCode.String;
								return ConstFound(z_expr, z_start, z_length, z_parsed, typ);
							}
					}
					else
					{
						bool dot = false;
						// Numbers
						if((z_expr[i] == '+' || z_expr[i] == '-' ||
							char.IsDigit(z_expr[i]) || (dot = z_expr[i] == '.')))
						{
							z_valueStart = i;
							int z_digitCount = 0;

							if(!char.IsDigit(z_expr[i]))
							{
								i++;
								i += Utilities.CountSpaces(z_expr, i, end - i);
							}

							z_digitCount += Utilities.CountDigits(z_expr, i, end - i);
							if(z_digitCount == 0)
								return ConstNotFound(out z_valueStart, out z_valueLength, out z_parsed);

							typ = dot ? TypeCode.Double : TypeCode.Int32;
							i += z_digitCount;
							if(i >= end)
							{
								z_parsed = end - z_start;
								z_valueLength = i - z_valueStart;
								return ConstFound(z_expr, z_start, z_length, z_parsed, typ);
							}

							if(z_expr[i] == '.')
							{
								if(dot)
									return ConstNotFound(out z_valueStart, out z_valueLength, out z_parsed);
								i++;
								i += Utilities.CountDigits(z_expr, i, end - i);
								typ = TypeCode.Double;
							}
							if(i >= end)
							{
								z_parsed = i - z_start;
								z_valueLength = i - z_valueStart;
								typ = TypeCode.Double;
								return ConstFound(z_expr, z_start, z_length, z_parsed, typ);
							}

							if(z_expr[i] == 'e' || z_expr[i] == 'E')
							{
								i++;
								if(i >= end)
									return ConstNotFound(out z_valueStart, out z_valueLength, out z_parsed);
								if(z_expr[i] == '+' || z_expr[i] == '-')
									i++;

								z_digitCount = Utilities.CountDigits(z_expr, i, end - i);
								if(z_digitCount == 0)
									return ConstNotFound(out z_valueStart, out z_valueLength, out z_parsed);

								i += z_digitCount;
								z_valueLength = i - z_valueStart;
								z_parsed = i - z_start;
								typ = TypeCode.Double;
							}

							if(i < end && char.IsLetter(z_expr[i]))
								return ConstNotFound(out z_valueStart, out z_valueLength, out z_parsed);
							z_parsed = i - z_start;
							z_valueLength = i - z_valueStart;
							return ConstFound(z_expr, z_start, z_length, z_parsed, typ);
						}

						// Hexadecimal
						if(z_expr[i] == '$' || z_expr[i] == '#')
						{
							z_valueStart = i;
							i++;
							for(;i < end; i++)
							{
								c = z_expr[i];
								if((c < '0' || c > '9') &&
									(c < 'A' || c > 'F') && (c < 'a' || c > 'f'))
									break;
							}

							z_valueLength = i - z_valueStart;
							if(z_valueLength < 2 || i < end && char.IsLetter(z_expr[i]))
								return ConstNotFound(out z_valueStart, out z_valueLength, out z_parsed);

							z_parsed = i - z_start;
							typ = TypeCode.UInt32;
							return ConstFound(z_expr, z_start, z_length, z_parsed, typ);
						}

						// true
						if(Utilities.MatchWord(
							z_expr, i, "TRUE", StringComparison.OrdinalIgnoreCase))
						{
							z_parsed = i + 4 - z_start; ;
							z_valueLength = 4;
							z_valueStart = i;
							return TypeCode.Boolean;
						}

						// false
						if(Utilities.MatchWord(
							z_expr, i, "FALSE", StringComparison.OrdinalIgnoreCase))
						{
							z_parsed = i + 5 - z_start;
							z_valueLength = 5;
							z_valueStart = i;
							return TypeCode.Boolean;
						}

						// on
						if(Utilities.MatchWord(
							z_expr, i, "ON", StringComparison.OrdinalIgnoreCase))
						{
							z_parsed = i + 2 - z_start;
							z_valueLength = 2;
							z_valueStart = i;
							return TypeCode.Boolean;
						}

						// off
						if(Utilities.MatchWord(
							z_expr, i, "OFF", StringComparison.OrdinalIgnoreCase))
						{
							z_parsed = i + 3 - z_start;
							z_valueLength = 3;
							z_valueStart = i;
							return TypeCode.Boolean;
						}
					}
				}
			}

			return ConstNotFound(out z_valueStart, out z_valueLength, out z_parsed);
		}

		private static TypeCode ConstNotFound(out int z_valueStart,
			out int z_valueLength, out int z_parsed)
		{
			z_parsed = z_valueStart = z_valueLength = 0;
			return TypeCode.Empty;
		}

		private static TypeCode ConstFound(string z_expr, int z_start, int z_length,
			int z_parsed, TypeCode typ)
		{
			if(z_parsed < z_length && typ != TypeCode.String)
			{
				char c = z_expr[z_start + z_parsed];
				if(char.IsLetter(c))
					typ = TypeCode.Empty;
			}
			return typ;
		}
		#endregion

		#region References

		/// <summary>
		/// Search for reference start
		/// </summary>
		/// <param name="str">String to scan</param>
		/// <param name="start">Position in str to be start search.</param>
		/// <param name="length">Length of substring to scan</param>
		/// <returns>index of first detected UI reference</returns>
		public static int GetUIRefStart(string str, int start, int length)
		{
			int maxIndex = length < 0 ? str.Length - start : length;

			int i1 = str.IndexOf('%', start, maxIndex);
			if(i1 < 0)
				return str.IndexOf('{', start, maxIndex);

			int i2 = str.IndexOf('{', start, i1 - start);
			return i2 < 0 ? i1 : i2;
		}

		/// <summary>
		/// Search for reference end
		/// </summary>
		/// <param name="str">String to scan</param>
		/// <param name="refStart">Start point of the reference</param>
		/// <param name="maxEnd">maximum end position for search</param>
		/// <param name="depth">current depth of nesting</param>
		/// <param name="notify">call back for detected reference</param>
		/// <returns>index following the end of the reference, -1 on error</returns>
		/// <remarks>
		/// Called recursively. This means, that depth may increase. It
		/// also means, that depth updown transition for nested references
		/// would not be notified.
		/// </remarks>
		public static int GetUIRefEnd(string str, int refStart, int maxEnd, int depth,
			UIRefDetected notify)
		{
			if(refStart >= maxEnd)
				return -1;

			bool isType2 = str[refStart] == '{';
			int border = 1;
			int i = refStart + border;

			while(i < maxEnd)
				switch(str[i])
				{
					case '{':
						if((i = GetUIRefEnd(str, i, maxEnd, depth + 1, notify)) < 0)
							return -1;
						break;
					case '%':
						if(isType2)
							return -1;
						i++;
						if(notify != null)
							notify.Invoke(str, refStart, i, depth, border);
						return i;

					case '}':
						if(!isType2)
							return -1;
						i++;
						if(notify != null)
							notify.Invoke(str, refStart, i, depth, border);
						return i;

					default:
						i++;
						break;
				}

			return -1;
		}

		/// <summary>
		/// Detects references to display objects.
		/// </summary>
		/// <param name="str">String to scan</param>
		/// <param name="start">Position in str to be start search.</param>
		/// <param name="length">Length of substring to scan</param>
		/// <param name="maxCountLevel0">if number of references with depth == 0
		/// is more than maxCountLevel0, detection would be stopped.</param>
		/// <param name="includeEmpty">if true ("%%" or "{}" would be detected.</param>
		/// <returns>Reference map of detected references</returns>
		public static ReferenceParsedData DetectReferences(string str, int start,
			int length, int maxCountLevel0, bool includeEmpty)
		{
			if(length < 0)
				length = str.Length - start;

			ReferenceParsedData list = null;
			int countLevel0 = 0;

			UIRefDetected osn =
				delegate(string s, int ps, int pe, int d, int b)
				{
					if(includeEmpty || pe - ps > 2 * b)
					{
						if(list == null)
							list = new ExprParser.ReferenceParsedData();
						
						list.Add(new RefSpan
						{
							Span = new Segment(ps, pe - ps),
							depth = d,
							marginStart = b,
							marginEnd = b
						});

						if(d == 0)
							countLevel0++;
					}
				};

			int i1 = start;
			int end = i1 + length;
			int i2 = -1;
			int count2 = 0;

			while(i1 < end && countLevel0 < maxCountLevel0)
			{
				int i3 = GetUIRefStart(str, i1, end - i1);
				if(i3 < 0 || (i2 = GetUIRefEnd(str, i3, end, 0, osn)) <= 0)
					break;

				i1 = i2;
				count2 = list != null ? list.Count : 0;
			}

			if(i2 < 0 && list != null)
			{
				count2 = list.Count - count2;
				if(count2 > 0)
					list.RemoveRange(list.Count - count2, count2);
			}

			if(list != null && list.Count > 1)
				list.Sort((x, y) => 
					x.Span.start > y.Span.start ? 1 :
					 x.Span.start == y.Span.start ? 0 : -1);

			return list != null && list.Count > 0 ? list : null;
		}

		/// <summary>
		/// Splits a valid reference path to its components.
		/// </summary>
		/// <param name="path">String to extract path from</param>
		/// <param name="start">Start of path inside string</param>
		/// <param name="length">Length of path</param>
		/// <param name="result">Data structure containing the result</param>
		/// <returns>True if path is a valid non-empty reference</returns>
		/// <remarks>
		/// For access to control's property you should write:
		/// "%path%" where path can be simply a title of control or full path
		/// of type "[%][page:]title[.property]["
		/// where page is a number in book:page notation or a page title
		/// and property can be a property title in any case.
		/// It also can be a property type named by english language alias of
		/// corresponding enumeration UIPropertyType's value in lower case without
		/// "UIP_" prefix.
		/// For localization and not-localization senders you should use the "{}"
		/// sentence.
		/// </remarks>
		public static bool SplitPropPath(string path, int start, int length,
			ref PropPath result)
		{
			result.Reset();

			int i1 = start;
			int i2 = start + length;

			if(String.IsNullOrEmpty(path)) return false;

			if(path[i1] == '%')
			{
				i1++;
				if(path[i2 - 1] == '%')
					i2--;
				else
					return false;
				if(i1 < i2 && path[i1] == '(')
				{
					i1++;
					if(i1 < i2 && path[i2 - 1] == ')')
						i2--;
					else
						return false;
				}
			}

			if(i1 >= i2) return false;

			result.page.start = path.IndexOf(':', i1, i2 - i1);
			if(result.page.start >= 0)
			{
				result.page.length = result.page.start - i1;
				result.page.start = i1;
				i1 += result.page.length + 1;
			}

			result.property.start = path.LastIndexOf('.', i2 - 1, i2 - i1);
			if(result.property.start >= 0)
			{
				result.property.length = i2 - result.property.start - 1;
				result.property.start++;
				i2 = result.property.start - 1;
			}
			if(result.page.start >= 0 || result.property.start >= 0)
			{
				result.control.start = i1;
				result.control.length = i2 - i1;
			}
			else
				result.control.start = -1;

			return result.control.start >= 0 ||
				result.property.start >= 0 ||
				result.page.start >= 0;
		}

		#endregion

		#region Utilities

		public static List<Segment> GetCommaArgs(string expr, int start, int length)
		{
			List<Segment> list = null;
			int end = start + length;
			int i = start;
			int iStart = start;
			while(i < end)
			{
				if(expr[i] == '"')
				{
					i++;
					if(i >= end)
						break;
					i = expr.IndexOf('"', i, end - i);
					if(i < 0) return null;
					i++;
				}
				else if(expr[i] == '(')
				{
					i++;
					i = Utilities.MatchBracket(expr, i, end - i, true);
					if(i < 0) return null;
					i++;
				}
				else if(expr[i] == ',')
				{
					Segment s;
					s.start = iStart;
					s.length = i - iStart;
					if(list == null)
						list = new List<Segment>(2) ;
					list.Add(s);
					iStart = ++i;
				}
				else
					i++;
			}
			if(iStart < end)
			{
				Segment s;
				s.start = iStart;
				s.length = end - iStart;
				if(list == null)
					list = new List<Segment>(2) ;
				list.Add(s);
			}
			return list;
		}

		public static int NextWord(string expr, int start, int length, char sep)
		{
			int end = start + length;

			int sep0 = expr.IndexOf(sep, start);
			if(sep0 < 0 || sep0 >= end)
				return end - start;

			int count = 0;
			int quot = expr.IndexOf('"', start);
			for(;
				quot >= 0 && quot < sep0;
				quot = quot < end - 1 ? expr.IndexOf('"', quot + 1) : -1)
				count++;
			if(quot < 0)
				return ((count & 1) != 0) ? (end - start) : (sep0 - start);
			else
				return ((count & 1) != 0) ? (length) : (sep0 - start);
		}

		public static int FindEscaped(string str, int start, int length, char chr)
		{
			int curr = start;
			int maxIndex = length < 0 ? str.Length : start + length;
			while(curr < maxIndex && (curr = str.IndexOf(chr, curr, maxIndex - curr)) >= 0)
			{
				if(curr >= maxIndex - 1)
					break;
				curr++;

				if(str[curr] == chr)
					return curr - 1;
			}
			return -1;
		}

		public static string RemoveEscaped(string str, int start, int length)
		{
			int maxIndex = length < 0 ? str.Length : start + length;
			int j = ExprParser.FindEscaped(str, start, length, '%');
			int q = ExprParser.FindEscaped(str, start, length, '"');
			if(q >= 0 && maxIndex - start == 2)
				// fix emty quotation bug
				return str;
			if(j < 0 && q < 0)
			{
				if(start == 0 && (length < 0 || length == str.Length)) 
					return str;
				return str.Substring(start, maxIndex - start);
			}
			else
			{
				char c1 = '%';
				char c2 = '"';
				int old_start = start;
				StringBuilder sb = new StringBuilder(maxIndex - start);
				while(j >= 0 || q >= 0)
				{
					if(j < q || q < 0)
					{
						if(j >= 0)
						{
							sb.Append(str, old_start, j - old_start + 1);
							old_start = j + 2;
							j = ExprParser.FindEscaped(str, old_start, maxIndex - old_start, c1);
							continue;
						}
					}
					if(q >= 0)
					{
						sb.Append(str, old_start, q - old_start + 1);
						old_start = q + 2;
						q = ExprParser.FindEscaped(str, old_start, maxIndex - old_start, c2);
						continue;
					}
				}
				if(old_start < maxIndex)
					sb.Append(str, old_start, maxIndex - old_start);
				return sb.ToString();
			}
		}

		public static bool IsQuotedString(string str, int start, int length)
		{
			if(length == -1)
				length = str.Length - start;
			return length >= 2 && str[start] == '"' && str[start + length - 1] == '"';
		}

		/// <summary>
		/// Find a comment suffix in a line or a part of a string.
		/// </summary>
		/// <param name="s">A string to search in for a comment suffix.</param>
		/// <param name="start">Index of a character, where to start search.</param>
		/// <param name="eatSpaces">If true, found suffixes will start with
		/// an apostrophe, which is preceded by a white space. If false, all apostrophes
		/// not escaped by quotation marks would be selected to return.</param>
		/// <returns>-1 if no comment found.</returns>
		public static int FindCommentSuffix(string s, int start, bool eatSpaces, char commentStarter)
		{
			if(String.IsNullOrEmpty(s)) return -1;
			if(start < 0 || start >= s.Length) return -1;
			if(s.IndexOf(commentStarter, start) < 0) return -1;

			for(int i = start, l = s.Length; i < l; i++)
			{
				char c = s[i];

				if(c == commentStarter)
				{
					if(eatSpaces)
					{
						do
							if(--i < start)
								break;
						while(char.IsWhiteSpace(s[i]));

						i++;
					}
					return i;
				}
				if(c == '"')
					while(++i < l && s[i] != '"') ;
			}
			return -1;
		}

		/// <summary>
		/// Find a comment suffix in a line or a part of a string.
		/// </summary>
		/// <param name="s">A string to search in for a comment suffix.</param>
		/// <param name="start">Index of a character, where to start search.</param>
		/// <returns>-1 if no comment found.</returns>
		/// <remarks>Default comment starter is apostrophe and default eatSpaces is true</remarks>
		public static int FindCommentSuffix(string s, int start)
		{
			return FindCommentSuffix(s, start, true, '\'');
		}

		internal static LocalFunc DetectLocalFunc(string expr, int start,
			int length, out int minParams, out int maxParams)
		{
			LocalFunc res = LocalFunc.Unknown;
			char c = Char.ToUpper(expr[start], CultureInfo.InvariantCulture);
			minParams = maxParams = 1;

			switch(c)
			{
				case 'S':
					if(length == 3 && String.Compare(expr,start,
						"STR", 0, length, StringComparison.OrdinalIgnoreCase) == 0)
					{
						res = LocalFunc.STR;
						maxParams = 3;
					}
					break;

				case 'V':
					if(length == 3 && String.Compare(expr,start,
						"VAL", 0, length, StringComparison.OrdinalIgnoreCase) == 0)
						res = LocalFunc.VAL;
					break;

				case 'L':
					if(length == 3 && String.Compare(expr,start,
						"LEN", 0, length, StringComparison.OrdinalIgnoreCase) == 0)
						res = LocalFunc.LEN;
					else if(length == 4 && String.Compare(expr,start,
						"LEFT", 0, length, StringComparison.OrdinalIgnoreCase) == 0)
					{
						res = LocalFunc.LEFT;
						minParams = maxParams = 2;
					}
					else if(length == 5)
					{
							 if(String.Compare(expr,start,
						"LCASE", 0, length, StringComparison.OrdinalIgnoreCase) == 0)
								res = LocalFunc.LCASE;
					}
					else if(length == 6)
					{
						if(String.Compare(expr,start,
					"lcDate", 0, length, StringComparison.OrdinalIgnoreCase) == 0)
						{
							res = LocalFunc.lcDate;
							minParams = 0;
							maxParams = 3;
						}
						if(String.Compare(expr,start,
					"lcTime", 0, length, StringComparison.OrdinalIgnoreCase) == 0)
						{
							res = LocalFunc.lcTime;
							minParams = 0;
							maxParams = 3;
						}
					}
					else if(length == 7)
					{
						if(String.Compare(expr,start,
						"lcPages", 0, length, StringComparison.OrdinalIgnoreCase) == 0)
						{
							minParams = 1;
							maxParams = 2;
							res = LocalFunc.lcPages;
						}
					}
					else if(length == 8)
					{
						if(String.Compare(expr,start,
						"lcHijack", 0, length, StringComparison.OrdinalIgnoreCase) == 0)
						{
							minParams = 1;
							maxParams = 2;
							res = LocalFunc.lcHijack;
						}
					}
					else if(length == 9)
					{
						if(String.Compare(expr,start,
						"lcHasType", 0, length, StringComparison.OrdinalIgnoreCase) == 0)
						{
							minParams = 1;
							maxParams = 1;
							res = LocalFunc.lcHasType;
						}
					}
					else if(length == 10)
					{
						if(String.Compare(expr,start,
						"lcLoadFile", 0, length, StringComparison.OrdinalIgnoreCase) == 0)
						{
							minParams = 1;
							maxParams = 3;
							res = LocalFunc.lcLoadFile;
						}
						else
						if(String.Compare(expr,start,
						"lcSaveFile", 0, length, StringComparison.OrdinalIgnoreCase) == 0)
						{
							minParams = 1;
							maxParams = 2;
							res = LocalFunc.lcSaveFile;
						}
					}

					else if(length == 11)
					{
						if(String.Compare(expr,start,
						"lcEnumFiles", 0, length, StringComparison.OrdinalIgnoreCase) == 0)
						{
							minParams = 0;
							maxParams = 2;
							res = LocalFunc.lcEnumFiles;
						}
					}
					else if(length == 12)
					{
						if(String.Compare(expr,start,
						"lcDeleteFile", 0, length, StringComparison.OrdinalIgnoreCase) == 0)
						{
							minParams = 1;
							maxParams = 1;
							res = LocalFunc.lcDeleteFile;
						}
						if(String.Compare(expr,start,
						"lcStrElement", 0, length, StringComparison.OrdinalIgnoreCase) == 0)
						{
							minParams = 2;
							maxParams = 3;
							res = LocalFunc.lcStrElement;
						}
					}
					else if(length == 13)
					{
						if(String.Compare(expr,start,
						"lcEnumFolders", 0, length, StringComparison.OrdinalIgnoreCase) == 0)
						{
							minParams = 0;
							maxParams = 1;
							res = LocalFunc.lcEnumFolders;
						}
						if(String.Compare(expr,start,
						"lcHasProperty", 0, length, StringComparison.OrdinalIgnoreCase) == 0)
						{
							minParams = 1;
							maxParams = 2;
							res = LocalFunc.lcHasProperty;
						}
						if(String.Compare(expr,start,
						"lcHasFunction", 0, length, StringComparison.OrdinalIgnoreCase) == 0)
						{
							minParams = 1;
							maxParams = 1;
							res = LocalFunc.lcHasFunction;
						}
					}
					else if(length == 14)
					{
						if(String.Compare(expr,start,
						"lcFileReadText", 0, length, StringComparison.OrdinalIgnoreCase) == 0)
						{
							minParams = 1;
							maxParams = 1;
							res = LocalFunc.lcFileReadText;
						}
						if(String.Compare(expr,start,
						"lcCreateFolder", 0, length, StringComparison.OrdinalIgnoreCase) == 0)
						{
							minParams = 1;
							maxParams = 1;
							res = LocalFunc.lcCreateFolder;
						}
						if(String.Compare(expr,start,
						"lcDeleteFolder", 0, length, StringComparison.OrdinalIgnoreCase) == 0)
						{
							minParams = 1;
							maxParams = 1;
							res = LocalFunc.lcDeleteFolder;
						}
					}
					else if(length == 15)
					{
						if(String.Compare(expr,start,
						"lcFileWriteText", 0, length, StringComparison.OrdinalIgnoreCase) == 0)
						{
							minParams = 2;
							maxParams = 3;
							res = LocalFunc.lcFileWriteText;
						}
					}
					else if(length == 16)
					{
						if(String.Compare(expr,start,
						"lcUrpLoadProject", 0, length, StringComparison.OrdinalIgnoreCase) == 0)
						{
							minParams = 1;
							maxParams = 1;
							res = LocalFunc.lcUrpLoadProject;
						}
						if(String.Compare(expr,start,
						"lcUrpSaveProject", 0, length, StringComparison.OrdinalIgnoreCase) == 0)
						{
							minParams = 0;
							maxParams = 1;
							res = LocalFunc.lcUrpSaveProject;
						}
						if(String.Compare(expr,start,
						"lcUrpLoadProgram", 0, length, StringComparison.OrdinalIgnoreCase) == 0)
						{
							minParams = 1;
							maxParams = 2;
							res = LocalFunc.lcUrpLoadProgram;
						}
						if(String.Compare(expr,start,
						"lcUrpSaveProgram", 0, length, StringComparison.OrdinalIgnoreCase) == 0)
						{
							minParams = 1;
							maxParams = 2;
							res = LocalFunc.lcUrpSaveProgram;
						}
						if(String.Compare(expr,start,
						"lcDisplayConnect", 0, length, StringComparison.OrdinalIgnoreCase) == 0)
						{
							minParams = 0;
							maxParams = 0;
							res = LocalFunc.lcDisplayConnect;
						}
						if(String.Compare(expr,start,
						"lcDisplayOptions", 0, length, StringComparison.OrdinalIgnoreCase) == 0)
						{
							minParams = 0;
							maxParams = 1;
							res = LocalFunc.lcDisplayOptions;
						}
					}
					else if(length == 17)
					{
						if(String.Compare(expr,start,
						"lcUrpEnumProjects", 0, length, StringComparison.OrdinalIgnoreCase) == 0)
						{
							minParams = 0;
							maxParams = 1;
							res = LocalFunc.lcUrpEnumProjects;
						}
						if(String.Compare(expr,start,
						"lcUrpEnumPrograms", 0, length, StringComparison.OrdinalIgnoreCase) == 0)
						{
							minParams = 0;
							maxParams = 1;
							res = LocalFunc.lcUrpEnumPrograms;
						}
						if(String.Compare(expr,start,
						"lcStrElementCount", 0, length, StringComparison.OrdinalIgnoreCase) == 0)
						{
							minParams = 1;
							maxParams = 2;
							res = LocalFunc.lcStrElementCount;
						}
					}
					else if(length == 18)
					{
						if(String.Compare(expr,start,
						"lcUrpDeleteProgram", 0, length, StringComparison.OrdinalIgnoreCase) == 0)
						{
							minParams = 1;
							maxParams = 1;
							res = LocalFunc.lcUrpDeleteProgram;
						}
						if(String.Compare(expr,start,
						"lcUrpDeleteProject", 0, length, StringComparison.OrdinalIgnoreCase) == 0)
						{
							minParams = 1;
							maxParams = 1;
							res = LocalFunc.lcUrpDeleteProject;
						}
					}
					break;

				case 'R':
					if(length == 5 && String.Compare(expr,start,
						"RIGHT", 0, length, StringComparison.OrdinalIgnoreCase) == 0)
					{
						res = LocalFunc.RIGHT;
						minParams = maxParams = 2;
					}
					break;

				case 'C':
					if(length == 3 && String.Compare(expr,start,
						"CHR", 0, length, StringComparison.OrdinalIgnoreCase) == 0)
					{
						res = LocalFunc.CHR;
						minParams = 1;
						maxParams = 2;
					}
					break;

				case 'A':
					if(length == 3 && String.Compare(expr,start,
						"ASC", 0, length, StringComparison.OrdinalIgnoreCase) == 0)
					{
						res = LocalFunc.ASC;
						maxParams = 2;
					}
					else if(length == 3 && String.Compare(expr,start,
						"ABS", 0, length, StringComparison.OrdinalIgnoreCase) == 0)
					{
						res = LocalFunc.ABS;
						minParams = maxParams = 1;
					}
					break;

				case 'I':
					if(length == 3 && String.Compare(expr,start,
						"INT", 0, length, StringComparison.OrdinalIgnoreCase) == 0)
						res = LocalFunc.INT;
					else if(length == 5 && String.Compare(expr,start,
						"INSTR", 0, length, StringComparison.OrdinalIgnoreCase) == 0)
					{
						res = LocalFunc.INSTR;
						minParams = 2;
						maxParams = 4;
					}
					break;

				case 'M':
					if(length == 3 && String.Compare(expr,start,
						"MID", 0, length, StringComparison.OrdinalIgnoreCase) == 0)
					{
						res = LocalFunc.MID;
						minParams = 2;
						maxParams = 3;
					}
					break;

				case 'U':
					if(length == 5 && String.Compare(expr,start,
						"UCASE", 0, length, StringComparison.OrdinalIgnoreCase) == 0)
						res = LocalFunc.UCASE;
					break;
			}
			return res;
		}

		/// <summary>
		/// Extract next parameter from a string and convert it to specified type
		/// </summary>
		/// <param name="s">A string containing parameters</param>
		/// <param name="start">Parsed substring start</param>
		/// <param name="result">A parameter value</param>
		/// <returns>Start position of the next parameter</returns>
		public static int NextParam<T>(string s, int start, out T result)
		{
			return NextParam<T>(s, start, -1, out result);
		}

		public static int NextParam<T>(string s, int start, int end, out T result)
		{
			return NextParam<T>(s, start, end, ',', true, out result);
		}

		public static int NextParam<T>(string s, int start, int end, char delimiter,
			bool stripQuotes, out T result)
		{
			string s2;
			int i = Utilities.NextSubString(s, start, end, delimiter, stripQuotes, out s2);

			if(i < 0)
			{
				result = default(T);
				return -1;
			}

			try
			{
				result = (T)ObjectFactory.ChangeType(s2,
					typeof(T), CultureInfo.InvariantCulture, false);
				return i;
			}
			catch
			{
				result = default(T);
			}
			return -1;
		}

		#endregion
	}
}
