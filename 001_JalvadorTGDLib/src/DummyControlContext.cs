using System.Drawing;
using System.Drawing.Text;

namespace Jalvador.TGDLib
{
    /// <summary>
    /// A context for working on the design data alone, with no page behind it: it knows no
    /// controls, images or fonts.
    /// </summary>
    public class DummyControlContext : IControlContext
    {
        public object FindSiblingControl(string name)
        {
            return null;
        }

        public Bitmap FindImage(string name)
        {
            return null;
        }

        public event ImageUpdatedHandler ImageUpdated;

        public void FireImageUpdated(Image oldImage, Image newImage)
        {
            if (ImageUpdated != null)
            {
                ImageUpdated(oldImage, newImage);
            }
        }

        public FontCollection FontCollection
        {
            get { return null; }
        }
    }
}
