using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using jalvador.U2N;

namespace Jalvador.U2C
{
	public partial class U2C_PropInfo
	{
		/// <summary>
		/// Reads the native property, gives it a managed value type (a framework type by name, an enum
		/// nested in the type being built, or a U2C_Value subclass), and adds to the type being built
		/// a static field s_&lt;Name&gt; and a property &lt;Name&gt; whose accessors call GetValue /
		/// SetValue through that field.
		/// </summary>
		private unsafe U2C_PropInfo(U2C_TypeInfo typeInfo, U2N_PropInfo* pi, U2C_DynBuildContext* buildContext)
		{
			_typeInfo = typeInfo;
			_pi = pi;
			_name = new string(U2N_PropInfo.U2N_PropInfo_GetName(pi));
			_valueTypeName = new string(U2N_PropInfo.U2N_PropInfo_GetValueTypeName(pi));

			U2N_KnownType knownType = U2N_PropInfo.U2N_PropInfo_GetKnownType(pi);
			bool isEnum = (knownType & U2N_KnownType.Enum) != 0;
			_valueType = isEnum ? GetOrDefineEnum(knownType, buildContext) : FindManagedType(_valueTypeName);
			bool isValue = _valueType == null;
			if (isValue)
				_valueType = GetOrDefineValueType(buildContext);

			_valueHolder = U2N_PropInfo.U2N_PropInfo_CreateValueHolder(pi);
			_nativePropChangedHandler = OnPropertyChanged;
			U2N_PropInfo.U2N_PropInfo_SetChangedCallback(pi, typeInfo.Context.NativeContext, Marshal.GetFunctionPointerForDelegate(_nativePropChangedHandler), null);

			TypeBuilder typeBld = buildContext->typeBld;
			FieldBuilder fieldBld = typeBld.DefineField("s_" + _name, typeof(U2C_PropInfo), FieldAttributes.Private | FieldAttributes.Static);
			buildContext->fieldBldPropInfo = fieldBld;
			PropertyBuilder propBld = typeBld.DefineProperty(_name, PropertyAttributes.None, _valueType, null);
			MethodAttributes accessorAttributes = MethodAttributes.Public | MethodAttributes.SpecialName | MethodAttributes.HideBySig;

			MethodBuilder getBld = typeBld.DefineMethod("get_" + _name, accessorAttributes, _valueType, Type.EmptyTypes);
			ILGenerator il = getBld.GetILGenerator();
			il.Emit(OpCodes.Ldsfld, fieldBld);
			il.Emit(OpCodes.Ldarg_0);
			il.Emit(OpCodes.Callvirt, buildContext->methodInfoGetValue);
			il.Emit(OpCodes.Unbox_Any, _valueType);
			il.Emit(OpCodes.Ret);
			propBld.SetGetMethod(getBld);

			MethodBuilder setBld = typeBld.DefineMethod("set_" + _name, accessorAttributes, null, new Type[] { _valueType });
			il = setBld.GetILGenerator();
			il.Emit(OpCodes.Ldsfld, fieldBld);
			il.Emit(OpCodes.Ldarg_0);
			il.Emit(OpCodes.Ldarg_1);
			if (isEnum || _valueType.IsValueType)
				il.Emit(OpCodes.Box, _valueType);
			il.Emit(OpCodes.Callvirt, buildContext->methodInfoSetValue);
			il.Emit(OpCodes.Ret);
			propBld.SetSetMethod(setBld);

			propBld.SetCustomAttribute(buildContext->custAttribBldTGTExposed);
			if (isValue)
				propBld.SetCustomAttribute(new CustomAttributeBuilder(buildContext->ctorTypeConverterAttrib,
					new object[] { buildContext->typeU2C_ValueConverterGeneric.MakeGenericType(_valueType) }));

			sbyte* defaultValue = U2N_PropInfo.U2N_PropInfo_GetDefaultValue(pi);
			if (defaultValue != null && !isValue)
			{
				CustomAttributeBuilder attribBld = DefaultValueAttribute(new string(defaultValue), isEnum, buildContext);
				if (attribBld != null)
					propBld.SetCustomAttribute(attribBld);
			}
		}

		/// <summary>
		/// int, bool and string defaults are constants; enums and the types that cannot be constants
		/// (Font, Color, Size, Point, Rectangle) are given as type and text; other primitives are
		/// converted from the invariant text. Text that does not convert gives no default.
		/// </summary>
		private unsafe CustomAttributeBuilder DefaultValueAttribute(string text, bool isEnum, U2C_DynBuildContext* buildContext)
		{
			if (_valueType == typeof(string))
				return new CustomAttributeBuilder(buildContext->ctorCustAttribBldDefaultValueString, new object[] { text });
			int intValue;
			if (_valueType == typeof(int) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out intValue))
				return new CustomAttributeBuilder(buildContext->ctorCustAttribBldDefaultValueInt, new object[] { intValue });
			bool boolValue;
			if (_valueType == typeof(bool) && bool.TryParse(text, out boolValue))
				return new CustomAttributeBuilder(buildContext->ctorCustAttribBldDefaultValueBool, new object[] { boolValue });
			if (isEnum || buildContext->typesForTypeAndStringDefaultValue.Contains(_valueType))
				return new CustomAttributeBuilder(buildContext->ctorCustAttribBldDefaultValueTypedString, new object[] { _valueType, text });
			if (_valueType.IsPrimitive)
			{
				try
				{
					object value = TypeDescriptor.GetConverter(_valueType).ConvertFromInvariantString(text);
					return new CustomAttributeBuilder(buildContext->ctorCustAttribBldDefaultValueObject, new object[] { value });
				}
				catch (Exception)
				{
				}
			}
			return null;
		}

		/// <summary>
		/// Framework types by full name: mscorlib's, then System.Drawing's.
		/// </summary>
		private static Type FindManagedType(string name)
		{
			return Type.GetType(name, false) ?? typeof(System.Drawing.Color).Assembly.GetType(name, false);
		}

		/// <summary>
		/// One enum per native enum name, nested in the first type that uses it and shared by every
		/// later property of that name.
		/// </summary>
		private unsafe Type GetOrDefineEnum(U2N_KnownType knownType, U2C_DynBuildContext* buildContext)
		{
			foreach (var known in buildContext->nestedEnums)
			{
				if (known.fullNameString == _valueTypeName)
					return known.nestedEnumTypeBld;
			}

			var info = new U2C_DynBuildContext.EnumBuildInfo();
			info.fullName = U2N_PropInfo.U2N_PropInfo_GetValueTypeName(_pi);
			info.fullNameString = _valueTypeName;
			info.typeName = _typeInfo.FullName;
			int sep = Math.Max(_valueTypeName.LastIndexOf('.'), _valueTypeName.LastIndexOf(':'));
			info.enumName = _valueTypeName.Substring(sep + 1);
			info.flags = knownType;

			TypeBuilder enumBld = buildContext->typeBld.DefineNestedType(info.enumName, TypeAttributes.NestedPublic | TypeAttributes.Sealed, typeof(Enum));
			enumBld.DefineField("value__", typeof(int), FieldAttributes.Public | FieldAttributes.SpecialName | FieldAttributes.RTSpecialName);
			int count = U2N_PropInfo.U2N_PropInfo_GetEnumCount(_pi);
			for (int i = 0; i < count; i++)
			{
				FieldBuilder memberBld = enumBld.DefineField(new string(U2N_PropInfo.U2N_PropInfo_GetEnumName(_pi, i)), enumBld,
					FieldAttributes.Public | FieldAttributes.Static | FieldAttributes.Literal);
				memberBld.SetConstant(U2N_PropInfo.U2N_PropInfo_GetEnumValue(_pi, i));
			}
			if ((knownType & U2N_KnownType.Flags) != 0)
				enumBld.SetCustomAttribute(buildContext->custAttribBldFlags);

			info.nestedEnumTypeBld = enumBld;
			buildContext->nestedEnumTypeBld = enumBld;
			buildContext->nestedEnums.Add(info);
			return enumBld;
		}

		/// <summary>
		/// A native value type without a managed counterpart becomes a U2C_Value subclass of its
		/// name, made once.
		/// </summary>
		private unsafe Type GetOrDefineValueType(U2C_DynBuildContext* buildContext)
		{
			Type type = buildContext->moduleBld.GetType(_valueTypeName);
			if (type == null)
			{
				TypeBuilder valueBld = buildContext->moduleBld.DefineType(_valueTypeName, TypeAttributes.Public | TypeAttributes.Class, typeof(U2C_Value));
				ConstructorBuilder ctorBld = valueBld.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, Type.EmptyTypes);
				ILGenerator il = ctorBld.GetILGenerator();
				il.Emit(OpCodes.Ldarg_0);
				il.Emit(OpCodes.Call, buildContext->ctorInfoU2C_Value);
				il.Emit(OpCodes.Ret);
				type = valueBld;
			}
			return type is TypeBuilder builder ? builder.CreateType() : type;
		}

		/// <summary>
		/// The property of obj as its managed value (a value type's default when the runtime gives no
		/// value); throws when the runtime cannot read it.
		/// </summary>
		public unsafe object GetValue(U2C_Object obj)
		{
			string text;
			lock (this)
			{
				if (_valueHolder == null || !U2N_PropInfo.U2N_PropInfo_GetValue(_pi, _typeInfo.Context.NativeContext, obj.Instance, _valueHolder))
					throw new InvalidOperationException("Cannot read property " + _name);
				char* chars = U2N_ValueHolder.U2N_ValueHolder_GetString(_valueHolder);
				text = chars == null ? null : new string(chars);
			}

			if (text == null)
				return _valueType.IsValueType ? Activator.CreateInstance(_valueType) : null;
			if (_valueType == typeof(string))
				return text;
			if (typeof(U2C_Value).IsAssignableFrom(_valueType))
			{
				var value = (U2C_Value)Activator.CreateInstance(_valueType);
				value._stringValue = text;
				return value;
			}
			return TypeDescriptor.GetConverter(_valueType).ConvertFromInvariantString(text);
		}

		/// <summary>
		/// Writes value to the property of obj; throws when the runtime refuses it.
		/// </summary>
		public unsafe void SetValue(U2C_Object obj, object value)
		{
			string text;
			if (value == null || value is string)
				text = (string)value;
			else if (value is U2C_Value)
				text = ((U2C_Value)value)._stringValue;
			else
				text = TypeDescriptor.GetConverter(_valueType).ConvertToInvariantString(value);

			lock (this)
			{
				if (_valueHolder == null)
					throw new InvalidOperationException("Cannot write property " + _name);
				U2N_ValueHolder.U2N_ValueHolder_SetString(_valueHolder, text);
				if (!U2N_PropInfo.U2N_PropInfo_SetValue(_pi, _typeInfo.Context.NativeContext, obj.Instance, _valueHolder))
					throw new InvalidOperationException("Cannot write property " + _name);
			}
		}

		private unsafe void ReturnResources()
		{
			lock (this)
			{
				if (_valueHolder != null)
					U2N_PropInfo.U2N_PropInfo_DestroyValueHolder(_pi, _valueHolder);
				_valueHolder = null;
				_pi = null;
			}
		}
	}
}
