using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using jalvador.U2N;

namespace Jalvador.U2C
{
	public partial class U2C_TypeInfo
	{
		/// <summary>
		/// Builds the dynamic type of one native type: a public class named after the native full
		/// name, derived from the base type's dynamic type (or U2C_Widget / U2C_Object at the root),
		/// with a static s_typeInfo, a constructor (U2C_TypeInfo, U2C_Widget, int), one event per
		/// native event and one property per native property. The base type must be built already.
		/// </summary>
		internal unsafe U2C_TypeInfo(U2C_Context context, U2N_TypeInfo* ti, U2C_TypeInfo baseType, bool isWidget, U2C_DynBuildContext* buildContext)
		{
			_context = context;
			_ti = ti;
			_baseType = baseType;
			_fullName = new string(U2N_TypeInfo.U2N_TypeInfo_GetFullName(ti));
			_name = new string(U2N_TypeInfo.U2N_TypeInfo_GetName(ti));
			_ownProps = new List<U2C_PropInfo>();
			_ownEvents = new List<U2C_EventInfo>();

			Type parent = baseType != null ? baseType.DynType : (isWidget ? typeof(U2C_Widget) : typeof(U2C_Object));
			ConstructorInfo parentCtor = parent.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null,
				buildContext->types_U2C_TypeInfo_U2C_Widget_U2C_Instance, null);

			TypeBuilder typeBld = buildContext->moduleBld.DefineType(_fullName, TypeAttributes.Public | TypeAttributes.Class, parent);
			buildContext->typeBld = typeBld;
			if (isWidget)
				typeBld.SetCustomAttribute(buildContext->custAttribBldTGTExposed);
			buildContext->fieldBldTypeInfo = typeBld.DefineField("s_typeInfo", typeof(U2C_TypeInfo), FieldAttributes.Private | FieldAttributes.Static);

			ConstructorBuilder ctorBld = typeBld.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard,
				buildContext->types_U2C_TypeInfo_U2C_Widget_U2C_Instance);
			ILGenerator il = ctorBld.GetILGenerator();
			il.Emit(OpCodes.Ldarg_0);
			il.Emit(OpCodes.Ldarg_1);
			il.Emit(OpCodes.Ldarg_2);
			il.Emit(OpCodes.Ldarg_3);
			il.Emit(OpCodes.Call, parentCtor);
			il.Emit(OpCodes.Ret);
			buildContext->ctorBldWithParams = ctorBld;

			int count = U2N_TypeInfo.U2N_TypeInfo_GetEventCount(ti);
			for (int i = 0; i < count; i++)
				AddEvent(U2C_EventInfo.Create(this, U2N_TypeInfo.U2N_TypeInfo_GetEvent(ti, i), buildContext));
			count = U2N_TypeInfo.U2N_TypeInfo_GetPropCount(ti);
			for (int i = 0; i < count; i++)
				AddProp(U2C_PropInfo.Create(this, U2N_TypeInfo.U2N_TypeInfo_GetProp(ti, i), buildContext));

			// The type is finished before its nested enums, which ResolveValueType creates.
			_dynType = typeBld.CreateType();
			_dynType.GetField("s_typeInfo", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, this);
			foreach (var p in _ownProps)
			{
				_dynType.GetField("s_" + p.Name, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, p);
				p.ResolveValueType();
			}
			foreach (var p in _ownProps)
				p.FindPropChangedEvent();
			_ctorWithParams = _dynType.GetConstructor(buildContext->types_U2C_TypeInfo_U2C_Widget_U2C_Instance);
			_piName = FindProp("Name", true);
		}
	}
}
