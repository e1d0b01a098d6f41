namespace Jalvador.PlugIns.IEC61131_3.Views
{
    /// <summary>
    /// Window messages the engine's editor windows send to their parent.
    /// </summary>
    public enum W5WndMessage : uint
    {
        WM_COMMAND = 0x0111
    }
}
