/*
 * Creates a config editor page for a given controller.
 */
namespace Jalvador.SharedLibrary
{
    public interface IMCConfigEditorPageFactory
    {
        IMCConfigEditorPage CreatePage(IController controller);
    }
}
