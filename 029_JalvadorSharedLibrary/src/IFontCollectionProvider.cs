/*
 * Hands out a System.Drawing FontCollection through a single parameterless method.
 */
using System.Drawing.Text;

namespace Jalvador.SharedLibrary
{
    public interface IFontCollectionProvider
    {
        FontCollection GetCollection();
    }
}
