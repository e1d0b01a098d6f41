namespace Jalvador.PlugIns.IEC61131_3.Views
{
    /// <summary>
    /// Mouse notifications the engine's SFC editor window sends to its parent in WM_COMMAND (the
    /// control handle word): a double click, and a right click on the notes, the P1, N and P0
    /// action blocks of a step. The values are this build's own.
    /// </summary>
    public enum W5EditLV2Flag
    {
        W5EDITLV2_LBUTTONDBLCLK = 1,
        W5EDITLV2_RBUTTON_NOTES = 2,
        W5EDITLV2_RBUTTON_P1 = 3,
        W5EDITLV2_RBUTTON_N = 4,
        W5EDITLV2_RBUTTON_P0 = 5
    }
}
