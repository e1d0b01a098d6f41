/*
 * Handler for UI element previews, taking a sender and PreviewUIElementEventArgs.
 */
namespace Jalvador.SharedLibrary
{
    public delegate void ChangeUIElementPreview(object sender, PreviewUIElementEventArgs e);
}
