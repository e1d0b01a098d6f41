using System;
using System.Runtime.InteropServices;

/// <summary>
/// The module-level native functions the folder browser uses: operator new and delete.
/// </summary>
internal static class FolderBrowserNativeModule
{
	/// <summary>
	/// Allocates size bytes of native memory, or returns null when that fails.
	/// </summary>
	internal static unsafe void* @new(uint size)
	{
		if (size > int.MaxValue)
		{
			return null;
		}
		try
		{
			return Marshal.AllocHGlobal((int)size).ToPointer();
		}
		catch (OutOfMemoryException)
		{
			return null;
		}
	}

	internal static unsafe void delete(void* pointer, uint size)
	{
		if (pointer != null)
		{
			Marshal.FreeHGlobal((IntPtr)pointer);
		}
	}
}
