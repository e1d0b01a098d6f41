/*
 * Produces the move command for a CAMBOX movement. WriteHeaderTo records the move type, both axes,
 * the link distance and the link options split into masked bits and a repeat flag. WriteTo fills a
 * command template loaded from the assembly with the same values, with option flags as text and as
 * masked numbers, plus the start position. It then appends the resulting elements.
 */
using System.Linq;
using System.Xml.Linq;
using Jalvador.BaseLib;
using Jalvador.ProfilesLib.Models;

namespace Jalvador.ProfilesLib.Logic
{
    internal class MoveCommandGeneratorCAMBOX : ICodeWriter
    {
        private Curve curve;
        private Movement_CAMBOX move;

        public MoveCommandGeneratorCAMBOX(Movement_CAMBOX move, Curve curve)
        {
            this.move = move;
            this.curve = curve;
        }

        public void WriteHeaderTo(XElement stream)
        {
            SectorWriter.WriteProperty("MoveType", MovementType.CAMBOX, stream, 1);
            SectorWriter.WriteProperty("MoveAxis", (double)move.MoveAxis, stream, 2);
            SectorWriter.WriteProperty("LinkAxis", (double)move.LinkAxis, stream, 2);
            SectorWriter.WriteProperty("LinkDistance", move.LinkDistance, stream, 2);
            // Only bits 0x0303 reach LinkOptions; repeat is written separately as a boolean.
            SectorWriter.WriteProperty("LinkOptions", (double)(move.LinkOptions & (LinkOptionsValues)0x0303), stream, 2);
            SectorWriter.WriteProperty("LinkRepeat", move.LinkOptions.HasFlag(LinkOptionsValues.repeat), stream, 2);
        }

        static readonly string commandTemplate = XmlResourceLoader.LoadXmlResource("Jalvador.ProfilesLib.Logic.CodeGeneration.MoveCommandWriters.MoveCommandGeneratorCAMBOX.xml", typeof(MoveCommandGeneratorCAMBOX).Assembly);

        public void WriteTo(XElement sw)
        {
            // Arguments are taken by position, so their order must stay in step with the template.
            // Flags become "" when set and "no " when clear. The masks keep bit weights, so
            // options 0x0105 pass 0x0101, 0 and 4 for the three numeric slots. The start position
            // comes last.
            XElement formatted = SectorWriter.FormatFormulae(commandTemplate
                , move.MoveAxis
                , move.LinkAxis
                , move.LinkDistance
                , move.LinkOptions.HasFlag(LinkOptionsValues.start_on_mark) ? "" : "no "
                , move.LinkOptions.HasFlag(LinkOptionsValues.start_on_pos) ? "" : "no "
                , move.LinkOptions.HasFlag(LinkOptionsValues.repeat) ? "" : "no "
                , (int)move.LinkOptions & 0x0301
                , (int)move.LinkOptions & 0x02
                , (int)move.LinkOptions & 0x04
                , move.CamboxStartPos
            );
            // cannot use one formatstring with curly brackets.
            sw.Add(formatted.Nodes().OfType<XElement>());
        }
    }
}
