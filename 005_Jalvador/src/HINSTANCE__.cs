using System.Runtime.InteropServices;

/// <summary>
/// A loaded native module (the HINSTANCE that LoadLibrary returns), seen only through a pointer.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 1)]
internal struct HINSTANCE__
{
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern unsafe HINSTANCE__* LoadLibraryW(string lpLibFileName);

    [DllImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern unsafe bool FreeLibrary(HINSTANCE__* hLibModule);
}
