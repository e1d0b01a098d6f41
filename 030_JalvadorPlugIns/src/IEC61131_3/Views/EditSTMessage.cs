namespace Jalvador.PlugIns.IEC61131_3.Views
{
    /// <summary>
    /// Notifications of the engine's ST editor window: the user asked to select a symbol (the
    /// value is this build's own).
    /// </summary>
    public enum EditSTMessage : uint
    {
        MESSAGESELECTSYMBOL = 0x0501
    }
}
