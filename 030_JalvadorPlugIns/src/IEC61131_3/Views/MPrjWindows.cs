namespace Jalvador.PlugIns.IEC61131_3.Views
{
    /// <summary>
    /// Window messages of the project's editor windows that the ST editor answers (constants, so
    /// that a switch on the message number can name them).
    /// </summary>
    public static class MPrjWindows
    {
        public const uint WM_COMMAND = 0x0111;
    }
}
