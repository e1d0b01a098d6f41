using System;
using Jalvador.DrivesLib.Models;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ComboDrive.Models.Configuration
{
    /// <summary>
    /// A class to read exclusively the combo drive part data of a drive
    /// </summary>
    class RalvaToXmlReader : DrivesLib.Models.Configuration.XmlReader
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public RalvaToXmlReader() { }

        /// <summary>
        /// Read drive data restricted to the combo drive data
        /// </summary>
        /// <param name="module">the drive the data are for</param>
        /// <returns>Indication if all data was read</returns>
        protected override bool Read(Component_Tuning module)
        {
            // Other tuning component types are left unread, yet the method still returns true.
            if (module is RalvaToComponent_Tuning)
            {
                try
                {
                    // When OnlineTuning is missing, nothing is read, including the one-click
                    // tuning data read by the base.
                    var src = CurrentContent.Element("OnlineTuning");
                    if (src != null)
                    {
                        // read for manual tuning
                        var content = src.Element("ManualTuning");
                        // When ManualTuning is missing, the auto-shrink setting keeps its current
                        // value. When only the attribute is missing, it becomes true.
                        if (content != null)
                        {
                            (module as RalvaToComponent_Tuning).AutoShrinkDiagramsInManualTuning =
                                content.GetAttributeValueOrDefault("AutoShrinkDiagrams", true);
                        }

                        // base class reads for one click tuning
                        base.Read(module);
                    }
                }
                catch (Exception theException)
                {
                    // A read error is logged as a warning and not rethrown, so loading continues.
                    Logger.LogMessage(LogMessageType.Warning, theException.Message, theException, 0);
                }
            }
            return true;
        }
    }
}
