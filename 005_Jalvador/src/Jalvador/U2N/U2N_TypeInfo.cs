using System.Runtime.InteropServices;

namespace jalvador.U2N
{
	/// <summary>
	/// A native widget or object type of U2N.dll, seen only through a pointer. Names are native
	/// (char*) strings owned by the DLL.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 1)]
	internal struct U2N_TypeInfo
	{
		private const string Dll = "U2N.dll";

		[DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe sbyte* U2N_TypeInfo_GetName(U2N_TypeInfo* typeInfo);

		[DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe sbyte* U2N_TypeInfo_GetFullName(U2N_TypeInfo* typeInfo);

		/// <summary>
		/// Null for a root type.
		/// </summary>
		[DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe U2N_TypeInfo* U2N_TypeInfo_GetBaseType(U2N_TypeInfo* typeInfo);

		/// <summary>
		/// Own properties only; the base type's are reached through the base type.
		/// </summary>
		[DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe int U2N_TypeInfo_GetPropCount(U2N_TypeInfo* typeInfo);

		[DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe U2N_PropInfo* U2N_TypeInfo_GetProp(U2N_TypeInfo* typeInfo, int index);

		[DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe int U2N_TypeInfo_GetEventCount(U2N_TypeInfo* typeInfo);

		[DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe U2N_EventInfo* U2N_TypeInfo_GetEvent(U2N_TypeInfo* typeInfo, int index);
	}
}
