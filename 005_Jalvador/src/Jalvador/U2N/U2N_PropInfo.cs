using System;
using System.Runtime.InteropServices;

namespace jalvador.U2N
{
	/// <summary>
	/// A native property of a U2N type, seen only through a pointer. Values travel as text through a
	/// U2N_ValueHolder; names are native (char*) strings owned by the DLL.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 1)]
	internal struct U2N_PropInfo
	{
		private const string Dll = "U2N.dll";

		[DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe sbyte* U2N_PropInfo_GetName(U2N_PropInfo* propInfo);

		/// <summary>
		/// The managed name of the value type (e.g. "System.Int32", "System.Drawing.Color"), or the name
		/// of an enum or of a native value type.
		/// </summary>
		[DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe sbyte* U2N_PropInfo_GetValueTypeName(U2N_PropInfo* propInfo);

		[DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe U2N_KnownType U2N_PropInfo_GetKnownType(U2N_PropInfo* propInfo);

		/// <summary>
		/// The default value as text; null when the property has none.
		/// </summary>
		[DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe sbyte* U2N_PropInfo_GetDefaultValue(U2N_PropInfo* propInfo);

		/// <summary>
		/// Members of the property's enum (U2N_KnownType.Enum).
		/// </summary>
		[DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe int U2N_PropInfo_GetEnumCount(U2N_PropInfo* propInfo);

		[DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe sbyte* U2N_PropInfo_GetEnumName(U2N_PropInfo* propInfo, int index);

		[DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe int U2N_PropInfo_GetEnumValue(U2N_PropInfo* propInfo, int index);

		[DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe U2N_ValueHolder* U2N_PropInfo_CreateValueHolder(U2N_PropInfo* propInfo);

		[DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void U2N_PropInfo_DestroyValueHolder(U2N_PropInfo* propInfo, U2N_ValueHolder* valueHolder);

		/// <summary>
		/// Reads the property of an instance into the holder.
		/// </summary>
		[DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern unsafe bool U2N_PropInfo_GetValue(U2N_PropInfo* propInfo, U2N_Context* context, int instance, U2N_ValueHolder* valueHolder);

		/// <summary>
		/// Writes the holder's value to the property of an instance.
		/// </summary>
		[DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern unsafe bool U2N_PropInfo_SetValue(U2N_PropInfo* propInfo, U2N_Context* context, int instance, U2N_ValueHolder* valueHolder);

		/// <summary>
		/// changed is a cdecl callback (instance, callbackContext) raised after the property of an
		/// instance changed.
		/// </summary>
		[DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void U2N_PropInfo_SetChangedCallback(U2N_PropInfo* propInfo, U2N_Context* context, IntPtr changed, void* callbackContext);
	}
}
