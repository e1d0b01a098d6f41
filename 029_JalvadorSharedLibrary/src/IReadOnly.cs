namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// An object that can be read-only.
    /// </summary>
    public interface IReadOnly
    {
        bool IsReadOnly { get; }
    }
}
