/*
 * Callback receiving the main window and the document control that opened.
 */
namespace Jalvador.SharedLibrary
{
    public delegate void DocumentContentOpenedHandler(IMainWindow mw, IDocumentControl dc);
}
