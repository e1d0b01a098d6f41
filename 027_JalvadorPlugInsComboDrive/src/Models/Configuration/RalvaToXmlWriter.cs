/*
 * Writes the combo-drive part of a drive's tuning data as XML, in the element layout that
 * RalvaToXmlReader reads back.
 */
using Jalvador.DrivesLib.Models;
using System.Xml.Linq;

namespace Jalvador.PlugIns.ComboDrive.Models.Configuration
{
    /// <summary>
    /// thrws the part of drive configuration affected by the combo drive
    /// </summary>
    class RalvaToXmlWriter : DrivesLib.Models.Configuration.XmlWriter
    {
        public RalvaToXmlWriter() { }

        protected override bool Write(Component_Tuning module)
        {
            // Only RalvaToComponent_Tuning modules get the OnlineTuning/ManualTuning element with
            // the AutoShrinkDiagrams flag; other modules add nothing, yet the method still returns
            // true.
            if(module is RalvaToComponent_Tuning)
            {
                CurrentContent.Add(
                    new XElement("OnlineTuning", 
                        new XElement("ManualTuning", 
                            new XAttribute("AutoShrinkDiagrams", (module as RalvaToComponent_Tuning).AutoShrinkDiagramsInManualTuning))));

                base.Write(module);
            }
            return true;
        }
    }
}
