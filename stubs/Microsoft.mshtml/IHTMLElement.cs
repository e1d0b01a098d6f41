// Stand-in for mshtml's IHTMLElement (Windows' HTML engine, not on these machines): an element of a document.
namespace mshtml
{
    public interface IHTMLElement
    {
        void setAttribute(string strAttributeName, object AttributeValue, int lFlags = 1);
    }
}
