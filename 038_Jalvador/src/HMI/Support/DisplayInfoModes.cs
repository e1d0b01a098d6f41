namespace Jalvador.HMI.Support
{
    /// <summary>
    /// Values of the client configuration's DisplayInfoMode (PageManager.DisplayInfoMode); 0, the
    /// default, shows the pages as designed.
    /// </summary>
    static class DisplayInfoModes
    {
        public const int WithWidgetNames = 1;   // this build's own value
    }
}
