using Jalvador.BaseLib;
using Jalvador.HMIComponents.Editor;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// The name of a control as the validators take their control context: always the host's
    /// current content name, so a rename is followed.
    /// </summary>
    public class ContentHostNameProxy : INamed
    {
        private readonly ContentHost _host;

        public ContentHostNameProxy(ContentHost host)
        {
            _host = host;
        }

        public string Name => _host?.ContentName;
    }
}
