// Stand-in for mshtml's HTMLDocument (Windows' HTML engine, not on these machines): the document a WebBrowser
// shows, as far as 049's ReleaseNotesControl reads it. Nothing here creates one.
namespace mshtml
{
    public interface HTMLDocument
    {
        IHTMLElement getElementById(string v);
    }
}
