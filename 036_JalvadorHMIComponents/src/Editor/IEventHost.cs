namespace Jalvador.HMIComponents.Editor
{
    /// <summary>
    /// An event of a content host, as IContentHost.EventHosts lists them.
    /// </summary>
    public interface IEventHost : IMemberHost
    {
    }
}
