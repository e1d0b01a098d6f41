/*
 * Caches the reflection handles that code emitting dynamic types reuses: methods, constructors, a
 * field, one-element parameter-type arrays and attribute builders. It also holds slots for the
 * builders of the type currently being generated. Init fills only the cached handles and stores
 * the context; the builder fields (moduleBld, typeBld, enumBld and the rest) stay at their
 * defaults until other code assigns them. It also declares an empty marker attribute, which
 * custAttribBldTGTExposed applies to emitted members.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using jalvador.U2N;

namespace Jalvador.U2C
{
	/// <summary>
	/// Contains all temporary data typically used to build the dynamic type when processing a managed type info.
	/// </summary>
	internal struct U2C_DynBuildContext
	{
		/// <summary>
		/// Back reference to the owning context, set by Init.
		/// </summary>
		public U2C_Context context;

		public MethodInfo methodInfoGetValue;
		public MethodInfo methodInfoSetValue;
		public MethodInfo methodInfoDelegateCombine;
		public MethodInfo methodInfoDelegateRemove;
		/// <summary>
		/// Holds CompareExchange closed over EventHandler, or null if Init finds no matching
		/// overload.
		/// </summary>
		public MethodInfo methodInfoInterlockedCompareExchange;
		public ConstructorInfo ctorInfoU2C_Value;

		public Type typeU2C_ValueConverterGeneric;
		public FieldInfo fieldInfoStringValue;
		public Type[] typesBool;
		public Type[] typesInt;
		public Type[] typesObj;
		public Type[] typesType;
		public Type[] typesString;
		public Type[] typesEventHandler;
		/// <summary>
		/// Parameter list of three types, the last an int, kept ready for a reflection lookup by
		/// signature.
		/// </summary>
		public Type[] types_U2C_TypeInfo_U2C_Widget_U2C_Instance;

		public ModuleBuilder moduleBld;

		public EnumBuilder enumBld;
		public CustomAttributeBuilder custAttribBldFlags; // [Flags]
		public CustomAttributeBuilder custAttribBldTGTExposed; // [TGTExported]
		public ConstructorInfo ctorCustAttribBldDefaultValueInt;
		public ConstructorInfo ctorCustAttribBldDefaultValueBool;
		public ConstructorInfo ctorCustAttribBldDefaultValueObject;
		public ConstructorInfo ctorCustAttribBldDefaultValueString;
		public ConstructorInfo ctorCustAttribBldDefaultValueTypedString;
		public ConstructorInfo ctorTypeConverterAttrib;
		/// <summary>
		/// The five System.Drawing types that Init puts in a List, so callers can test membership
		/// with Contains.
		/// </summary>
		public List<Type> typesForTypeAndStringDefaultValue;

		// Nested enums for widgets
		public class EnumBuildInfo
		{
			public unsafe sbyte* fullName;
			public string fullNameString;
			public string typeName;
			public string enumName;
			public U2N_KnownType flags;
			public TypeBuilder nestedEnumTypeBld;
		}
		/// <summary>
		/// Per-widget enum descriptions; each entry carries its own nestedEnumTypeBld slot.
		/// </summary>
		public List<EnumBuildInfo> nestedEnums;

		// The type info
		public TypeBuilder typeBld; //< The dynamic type
		public TypeBuilder nestedEnumTypeBld;
		public FieldBuilder fieldBldTypeInfo; //s_typeInfo
		public ConstructorBuilder ctorBldWithParams;
		public FieldBuilder fieldBldPropInfo;
		public FieldBuilder fieldBldEvent;

		public void Init(U2C_Context context)
		{
			this.context = context;

			typesBool = new Type[1] { typeof(bool) };
			typesInt = new Type[1] { typeof(int) };
			typesObj = new Type[1] { typeof(object) };
			typesType = new Type[1] { typeof(Type) };
			typesString = new Type[1] { typeof(string) };
			typesEventHandler = new Type[1] { typeof(EventHandler) };
			types_U2C_TypeInfo_U2C_Widget_U2C_Instance = new Type[3] { typeof(U2C_TypeInfo), typeof(U2C_Widget), typeof(int) };

			// Looking a method up by name alone needs exactly one public method of that name on
			// U2C_PropInfo, or reflection throws AmbiguousMatchException.
			methodInfoGetValue = typeof(U2C_PropInfo).GetMethod("GetValue");
			methodInfoSetValue = typeof(U2C_PropInfo).GetMethod("SetValue");
			ctorInfoU2C_Value = typeof(U2C_Value).GetConstructor(Type.EmptyTypes);
			// GetField with default flags finds only a public instance field, so this is null
			// unless _stringValue is public.
			fieldInfoStringValue = typeof(U2C_Value).GetField("_stringValue");
			Type[] args2_Delegate_Delegate = new Type[2] { typeof(Delegate), typeof(Delegate) };
			methodInfoDelegateCombine = typeof(Delegate).GetMethod("Combine", args2_Delegate_Delegate);
			methodInfoDelegateRemove = typeof(Delegate).GetMethod("Remove", args2_Delegate_Delegate);

			// Interlocked has many non-generic CompareExchange overloads. The test for a generic
			// method with three parameters picks CompareExchange<T>(ref T, T, T), and the loop
			// stops at the first match.
			foreach (MethodInfo mi in typeof(System.Threading.Interlocked).GetMethods(BindingFlags.Public | BindingFlags.Static))
			{
				if (mi.Name == "CompareExchange" && mi.IsGenericMethod && mi.GetParameters().Length == 3)
				{
					Type[] typeArgsFor_Interlocked_CompareExchange = new Type[] { typeof(EventHandler) };
					methodInfoInterlockedCompareExchange = mi.MakeGenericMethod(typeArgsFor_Interlocked_CompareExchange);
					break;
				}
			}

			ConstructorInfo ctorInfoFlags = typeof(FlagsAttribute).GetConstructor(Type.EmptyTypes);
			// The attribute's constructor takes no arguments, so the argument array is empty.
			custAttribBldFlags = new CustomAttributeBuilder(ctorInfoFlags, new object[] { });

			ConstructorInfo ctorInfoTGTExposed = typeof(TGTExportedAttribute).GetConstructor(Type.EmptyTypes);
			custAttribBldTGTExposed = new CustomAttributeBuilder(ctorInfoTGTExposed, new object[] { });
			// Each DefaultValueAttribute overload is selected by its exact parameter types,
			// reusing the arrays built above.
			ctorCustAttribBldDefaultValueInt = typeof(DefaultValueAttribute).GetConstructor(typesInt);
			ctorCustAttribBldDefaultValueBool = typeof(DefaultValueAttribute).GetConstructor(typesBool);
			ctorCustAttribBldDefaultValueObject = typeof(DefaultValueAttribute).GetConstructor(typesObj);
			ctorCustAttribBldDefaultValueString = typeof(DefaultValueAttribute).GetConstructor(typesString);
			Type[] typesTypeAndStr = new Type[2] { typeof(Type), typeof(string) };
			ctorCustAttribBldDefaultValueTypedString = typeof(DefaultValueAttribute).GetConstructor(typesTypeAndStr);
			typeU2C_ValueConverterGeneric = typeof(U2C_ValueConverter<>);

			ctorTypeConverterAttrib = typeof(TypeConverterAttribute).GetConstructor(typesType);
			typesForTypeAndStringDefaultValue = (new Type[] { typeof(System.Drawing.Font), typeof(System.Drawing.Color), typeof(System.Drawing.Size), typeof(System.Drawing.Point), typeof(System.Drawing.Rectangle) }).ToList();
		}
	}

	/// <summary>
	/// Carries no data; only its presence on a member matters.
	/// </summary>
	public class TGTExportedAttribute : Attribute
	{
		public TGTExportedAttribute()
		{
		}
	}
}
