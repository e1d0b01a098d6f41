namespace Jalvador.PlugIns.IEC61131_3.Views
{
    /// <summary>
    /// Window messages of the project's editor windows that the ST editor answers.
    /// </summary>
    public enum MPrjWindows : uint
    {
        WM_COMMAND = 0x0111
    }
}
