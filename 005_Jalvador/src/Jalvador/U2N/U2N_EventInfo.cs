using System.Runtime.InteropServices;

namespace jalvador.U2N
{
	/// <summary>
	/// A native event of a U2N type, seen only through a pointer.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 1)]
	internal struct U2N_EventInfo
	{
		private const string Dll = "U2N.dll";

		[DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe sbyte* U2N_EventInfo_GetName(U2N_EventInfo* eventInfo);
	}
}
