using System.Runtime.InteropServices;

namespace jalvador.U2N
{
	/// <summary>
	/// A native buffer for one property value, seen only through a pointer; it is read and written as
	/// text.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 1)]
	internal struct U2N_ValueHolder
	{
		private const string Dll = "U2N.dll";

		/// <summary>
		/// Null when the value is null.
		/// </summary>
		[DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe char* U2N_ValueHolder_GetString(U2N_ValueHolder* valueHolder);

		[DllImport(Dll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		public static extern unsafe void U2N_ValueHolder_SetString(U2N_ValueHolder* valueHolder, string value);
	}
}
