namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// An event row in a property grid.
    /// </summary>
    public interface IEventItemDescriptor : IMemberItemDescriptor
    {
    }
}
