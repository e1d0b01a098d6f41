using System.Xml.Linq;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// A licence file of the HMI client (".TLF"): its XML ("device" names the panel it is for).
    /// Licences come from the maker's licensing, which this build does not have: Generate makes
    /// none, so a simulator is offered the ordinary licensing modes like any panel.
    /// </summary>
    public class TLF
    {
        private TLF(XElement xml)
        {
            XML = xml;
        }

        public XElement XML { get; private set; }

        /// <summary>
        /// A licence for the client at clientExe, made by the maker's licence generator; this
        /// build has none, so there is never one (null).
        /// </summary>
        public static TLF Generate(string clientExe, string authority, string options, string device, string timestamp)
        {
            return null;
        }

        /// <summary>
        /// A licence read from a file.
        /// </summary>
        public static TLF Load(string file)
        {
            return new TLF(XElement.Load(file));
        }
    }
}
