namespace Jalvador.HMIComponents.Editor
{
    /// <summary>
    /// Represents the method that will handle an event related with ControlHost operations.
    /// </summary>
    /// <param name="obj">The Editor or ControlHost.</param>
    /// <param name="args">Parameters.</param>
    public delegate void ControlHostEventHandler(object obj, ControlHostEventArgs args);
}
