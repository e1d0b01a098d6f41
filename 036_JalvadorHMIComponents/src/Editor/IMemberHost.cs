namespace Jalvador.HMIComponents.Editor
{
    using Jalvador.TGDLib;

    /// <summary>
    /// Base interface for members not host.
    /// </summary>
    public interface IMemberHost : IPathNode
    {
        /// <summary>
        /// Host in which the member is contained.
        /// </summary>
        IContentHost Host { get; }
    }
}
