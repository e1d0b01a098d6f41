/*
 * Exposes an integer value with a name and description, and implementers must also provide
 * Dispose.
 */
namespace Jalvador.PlugIns.OscilloscopeTool {
    public interface IValueAndName : System.IDisposable
    {
        int Value { get; }
        string Name { get; }
        string Description { get; }
    }
}
