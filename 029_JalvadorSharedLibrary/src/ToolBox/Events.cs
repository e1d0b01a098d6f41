/*
 * Handler signature that passes the sender and the selected tool box component.
 */
namespace Jalvador.SharedLibrary.ToolBox
{
    public delegate void ToolSelectedEventHandler(object sender, IToolBoxComponent component);
}
