using System;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using jalvador.U2N;

namespace Jalvador.U2C
{
	public partial class U2C_EventInfo
	{
		/// <summary>
		/// Adds to the type being built an EventHandler event of the native name, kept in a private
		/// field of the same name (which U2C_PropInfo raises for its "Changed" events); add and remove
		/// swap the delegate with Interlocked.CompareExchange until no other thread interferes.
		/// </summary>
		private unsafe U2C_EventInfo(U2C_TypeInfo typeInfo, U2N_EventInfo* ei, U2C_DynBuildContext* buildContext)
		{
			_typeInfo = typeInfo;
			_ei = ei;
			_name = new string(U2N_EventInfo.U2N_EventInfo_GetName(ei));

			TypeBuilder typeBld = buildContext->typeBld;
			FieldBuilder fieldBld = typeBld.DefineField(_name, typeof(EventHandler), FieldAttributes.Private);
			buildContext->fieldBldEvent = fieldBld;
			EventBuilder eventBld = typeBld.DefineEvent(_name, EventAttributes.None, typeof(EventHandler));
			MethodAttributes accessorAttributes = MethodAttributes.Public | MethodAttributes.SpecialName | MethodAttributes.HideBySig;
			eventBld.SetAddOnMethod(DefineAccessor(typeBld, "add_" + _name, accessorAttributes, fieldBld, buildContext->methodInfoDelegateCombine, buildContext));
			eventBld.SetRemoveOnMethod(DefineAccessor(typeBld, "remove_" + _name, accessorAttributes, fieldBld, buildContext->methodInfoDelegateRemove, buildContext));
		}

		private static unsafe MethodBuilder DefineAccessor(TypeBuilder typeBld, string name, MethodAttributes attributes, FieldBuilder fieldBld,
			MethodInfo combineOrRemove, U2C_DynBuildContext* buildContext)
		{
			MethodBuilder methodBld = typeBld.DefineMethod(name, attributes, null, buildContext->typesEventHandler);
			ILGenerator il = methodBld.GetILGenerator();
			LocalBuilder previous = il.DeclareLocal(typeof(EventHandler));
			LocalBuilder current = il.DeclareLocal(typeof(EventHandler));
			LocalBuilder updated = il.DeclareLocal(typeof(EventHandler));
			Label retry = il.DefineLabel();

			// current = this.field; do { previous = current; updated = (EventHandler)Combine/Remove(previous, value);
			// current = CompareExchange(ref this.field, updated, previous); } while (current != previous);
			il.Emit(OpCodes.Ldarg_0);
			il.Emit(OpCodes.Ldfld, fieldBld);
			il.Emit(OpCodes.Stloc, current);
			il.MarkLabel(retry);
			il.Emit(OpCodes.Ldloc, current);
			il.Emit(OpCodes.Stloc, previous);
			il.Emit(OpCodes.Ldloc, previous);
			il.Emit(OpCodes.Ldarg_1);
			il.Emit(OpCodes.Call, combineOrRemove);
			il.Emit(OpCodes.Castclass, typeof(EventHandler));
			il.Emit(OpCodes.Stloc, updated);
			il.Emit(OpCodes.Ldarg_0);
			il.Emit(OpCodes.Ldflda, fieldBld);
			il.Emit(OpCodes.Ldloc, updated);
			il.Emit(OpCodes.Ldloc, previous);
			il.Emit(OpCodes.Call, buildContext->methodInfoInterlockedCompareExchange);
			il.Emit(OpCodes.Stloc, current);
			il.Emit(OpCodes.Ldloc, current);
			il.Emit(OpCodes.Ldloc, previous);
			il.Emit(OpCodes.Bne_Un_S, retry);
			il.Emit(OpCodes.Ret);
			return methodBld;
		}
	}
}
