using System;
using System.Runtime.InteropServices;

namespace jalvador.U2N
{
	/// <summary>
	/// The native widget runtime of U2N.dll, seen only through a pointer. U2C_Context loads the DLL from
	/// its path first, so these entry points bind to that copy.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 1)]
	internal struct U2N_Context
	{
		private const string Dll = "U2N.dll";

		[DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
		public static extern void U2N_GetApiVersion(out int major, out int minor);

		[DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe U2N_Context* U2N_CreateContext(float dpiX, float dpiY);

		[DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void U2N_DestroyContext(U2N_Context* context);

		/// <summary>
		/// created and destroyed are cdecl callbacks; context comes back to them unchanged.
		/// </summary>
		[DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void U2N_SetInstanceCallbacks(U2N_Context* context, IntPtr created, IntPtr destroyed, void* callbackContext);

		[DllImport(Dll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		public static extern unsafe void U2N_SetImagesDir(U2N_Context* context, string imagesDir);

		[DllImport(Dll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		public static extern unsafe void U2N_UpdateCachedImage(U2N_Context* context, string imageFileName);

		[DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe int U2N_GetWidgetTypeCount(U2N_Context* context);

		[DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe U2N_TypeInfo* U2N_GetWidgetType(U2N_Context* context, int index);

		[DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe int U2N_GetObjectTypeCount(U2N_Context* context);

		[DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe U2N_TypeInfo* U2N_GetObjectType(U2N_Context* context, int index);

		/// <summary>
		/// Returns the new instance handle (negative for pages), 0 on failure.
		/// </summary>
		[DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe int U2N_CreateInstance(U2N_Context* context, U2N_TypeInfo* typeInfo);

		[DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void U2N_DestroyInstance(U2N_Context* context, int instance);

		/// <summary>
		/// A parent of 0 detaches the instance.
		/// </summary>
		[DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern unsafe bool U2N_SetParent(U2N_Context* context, int instance, int parent);

		[DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe int U2N_GetZOrder(U2N_Context* context, int instance);

		[DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void U2N_SetZOrder(U2N_Context* context, int instance, int index);

		/// <summary>
		/// Draws into 32-bit BGRA pixels of the given width, stride (bytes) and height.
		/// </summary>
		[DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern unsafe bool U2N_DrawInstanceImage(U2N_Context* context, int instance, byte* pixels, int width, int stride, int height, [MarshalAs(UnmanagedType.U1)] bool children);

		[DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void U2N_PostponeLayoutUpdate(U2N_Context* context, int instance, [MarshalAs(UnmanagedType.U1)] bool value);
	}
}
