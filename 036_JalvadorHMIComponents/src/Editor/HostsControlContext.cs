namespace Jalvador.HMIComponents.Editor
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Jalvador.TGDLib;

    /// <summary>
    /// The control context used while a set of hosts is created (page load, paste, import):
    /// sibling controls are looked up by name among those hosts first, then in the editor's own
    /// context, which also answers for images and fonts.
    /// </summary>
    internal class HostsControlContext : IControlContext
    {
        private readonly List<ControlHost> _hosts;
        private readonly IControlContext _outer;

        public HostsControlContext(IEnumerable<ControlHost> hosts, IControlContext outer)
        {
            _hosts = hosts.Where(h => h != null).ToList();
            _outer = outer;
        }

        public object FindSiblingControl(string name)
        {
            var host = _hosts.FirstOrDefault(h => string.Equals(h.ContentName, name, StringComparison.OrdinalIgnoreCase));
            if (host != null)
                return host.Content;
            return _outer?.FindSiblingControl(name);
        }

        public System.Drawing.Bitmap FindImage(string name)
        {
            return _outer?.FindImage(name);
        }

        public event ImageUpdatedHandler ImageUpdated
        {
            add { if (_outer != null) _outer.ImageUpdated += value; }
            remove { if (_outer != null) _outer.ImageUpdated -= value; }
        }

        public void FireImageUpdated(System.Drawing.Image oldImage, System.Drawing.Image newImage)
        {
            _outer?.FireImageUpdated(oldImage, newImage);
        }

        public System.Drawing.Text.FontCollection FontCollection
        {
            get { return _outer?.FontCollection; }
        }
    }
}
