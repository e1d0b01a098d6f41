// Stand-in for PdfSharp's ProductVersionInfo (not served): the About box lists the assembly that holds it,
// so the type is all that is used.
namespace PdfSharp
{
    public static class ProductVersionInfo
    {
    }
}
