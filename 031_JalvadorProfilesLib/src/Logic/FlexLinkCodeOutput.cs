/*
 * Produces the FlexLink code for a base-sine curve sector. The constructor stores the sector
 * together with six distance and excitation values that come from the caller, not from the sector.
 * WriteHeaderTo records the move and link properties of the sector. WriteTo fills a template
 * loaded from the assembly with those values and with flags derived from LinkOptions, then appends
 * the resulting elements.
 */
using System.Linq;
using System.Xml.Linq;
using Jalvador.BaseLib;
using Jalvador.ProfilesLib.Models;

namespace Jalvador.ProfilesLib.Logic
{
    internal class FlexLinkCodeOutput : ICodeWriter
    {		
        /// <summary>
        /// These values come only from the constructor and are used solely as template arguments in
        /// WriteTo; the header does not use them.
        /// </summary>
        private BaseSinCurve _sector;	
        private double _base_dist;	
        private double _excite_dist;	
        private double _base_in;	
        private double _base_out;	
        private double _excite_acc;
        private double _excite_dec;

        public FlexLinkCodeOutput(BaseSinCurve sector, double base_dist, double excite_dist, double base_in, double base_out, double excite_acc, double excite_dec)
        {
            _sector = sector;
            _base_dist = base_dist;
            _excite_dist = excite_dist;
            _base_in = base_in;
            _base_out = base_out;
            _excite_acc = excite_acc;
            _excite_dec = excite_dec;
        }

        public void WriteHeaderTo(XElement stream)
        {			
            SectorWriter.WriteProperty("MoveAxis", (double)_sector.MoveAxis, stream, 2);
            SectorWriter.WriteProperty("LinkAxis", (double)_sector.LinkAxis, stream, 2);
            SectorWriter.WriteProperty("LinkDistance", _sector.LinkDistance, stream, 2);
            // Only bits 0x0303 of the options go into LinkOptions; the repeat flag is written on
            // its own as LinkRepeat. For example, options 0x0321 are written as 0x0301.
            SectorWriter.WriteProperty("LinkOptions", (double)(_sector.LinkOptions & (LinkOptionsValues)0x0303), stream, 2);
            SectorWriter.WriteProperty("LinkRepeat",_sector.LinkOptions.HasFlag(LinkOptionsValues.repeat),stream, 2);
            SectorWriter.WriteProperty("LinkStartPos",_sector.LinkStartPos, stream, 2);
        }

        /// <summary>
        /// Loaded once per type and reused for every instance.
        /// </summary>
        static readonly string Formulae = XmlResourceLoader.LoadXmlResource("Jalvador.ProfilesLib.Logic.CodeGeneration.CodeWriters.FlexLinkCodeOutput.xml", typeof(FlexLinkCodeOutput).Assembly);

        public void WriteTo(XElement stream)
        {

            // The template receives its arguments by position, so reordering or inserting a value
            // changes what every later slot gets. Each flag becomes an empty string when set and
            // "no " when clear. The masked values keep their bit weight, so a set 0x0100 bit
            // passes 256, not 1.
            XElement writer = SectorWriter.FormatFormulae(
                Formulae,
                _base_dist,
                _excite_dist,
                _sector.LinkDistance,
                _base_in,
                _base_out,
                _excite_acc,
                _excite_dec,
                _sector.LinkAxis,
                _sector.LinkOptions.HasFlag(LinkOptionsValues.start_on_mark) ? "" : "no ",
                _sector.LinkOptions.HasFlag(LinkOptionsValues.start_on_markb) ? "" : "no ",
                _sector.LinkOptions.HasFlag(LinkOptionsValues.start_on_r_mark) ? "" : "no ",
                _sector.LinkOptions.HasFlag(LinkOptionsValues.start_on_pos) ? "" : "no ",
                _sector.LinkOptions.HasFlag(LinkOptionsValues.disable_ve_link) ? "" : "no ",
                _sector.LinkOptions.HasFlag(LinkOptionsValues.repeat) ? "" : "no ",
                (int)_sector.LinkOptions & 0x01,
                (int)_sector.LinkOptions & 0x0100,
                (int)_sector.LinkOptions & 0x0200,
                (int)_sector.LinkOptions & 0x02,
                (int)_sector.LinkOptions & 0x20,
                (int)_sector.LinkOptions & 0x04,
                _sector.LinkStartPos,
                _sector.MoveAxis
            );
            // cannot use one formatstring with curly brackets.
            stream.Add(writer.Nodes().OfType<XElement>());
        }
    }
}
