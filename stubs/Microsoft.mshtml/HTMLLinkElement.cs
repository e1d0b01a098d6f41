// Stand-in for mshtml's HTMLLinkElement (Windows' HTML engine, not on these machines): a <link> element.
namespace mshtml
{
    public interface HTMLLinkElement : IHTMLElement
    {
    }
}
