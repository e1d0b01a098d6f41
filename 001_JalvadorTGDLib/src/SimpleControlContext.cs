/*
 * Resolves control names, images and the font collection for a control by looking first in its own
 * copy of a sibling list and otherwise deferring to a parent context; it also passes image-update
 * notifications to any subscribers.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Linq;
using System.Windows.Forms;

namespace Jalvador.TGDLib
{
    public class SimpleControlContext : IControlContext
    {
        private readonly List<Control> _siblings;
        private readonly IControlContext _parent;

        public SimpleControlContext(IEnumerable<Control> siblings, IControlContext parent)
        {
            if (siblings != null)
            {
                _siblings = new List<Control>(siblings);
            }

            _parent = parent;
        }

        public object FindSiblingControl(string name)
        {
            // A non-null sibling list, even an empty one, answers alone, so an unmatched name
            // returns null without asking the parent.
            if (_siblings != null)
            {
                return _siblings.FirstOrDefault(c => c.Name == name);
            }

            return _parent == null ? null : _parent.FindSiblingControl(name);
        }

        public Bitmap FindImage(string name)
        {
            return _parent == null ? null : _parent.FindImage(name);
        }

        public event ImageUpdatedHandler ImageUpdated;

        public void FireImageUpdated(Image oldImage, Image newImage)
        {
            // Does nothing when no handler is subscribed.
            if (ImageUpdated != null)
            {
                ImageUpdated(oldImage, newImage);
            }
        }

        public FontCollection FontCollection
        {
			get { return _parent == null ? null : _parent.FontCollection; }
        }
    }
}
