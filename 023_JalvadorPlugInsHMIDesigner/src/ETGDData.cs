using System;
using System.IO;
using System.Xml;
using Jalvador.TGDLib;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// The content of an encrypted page (a ".TGD$" file). What the designer can read of it - the
    /// elements the page's author left readable - is its data; an unreadable page has none.
    /// </summary>
    public class ETGDData : TGDData
    {
        /// <summary>
        /// True when the page's file held readable content.
        /// </summary>
        public bool HasData { get; private set; }

        /// <summary>
        /// Reads an encrypted page's file; content the designer cannot decrypt leaves it empty.
        /// </summary>
        public static ETGDData Load(string file)
        {
            var data = new ETGDData();
            if (!File.Exists(file))
                return data;
            try
            {
                data.Load(file, null);
                data.HasData = true;
            }
            catch (XmlException)
            {
                // encrypted: nothing readable
            }
            catch (ApplicationException)
            {
            }
            return data;
        }
    }
}
