namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Interface that defines the help information that can be passed to any UI element or window
    /// </summary>
    public interface IHelp
    {
        /// <summary>
        /// Technical help key for any element provided with contextual keys
        /// </summary>
        string HelpKeyword { get; }
    }
}
