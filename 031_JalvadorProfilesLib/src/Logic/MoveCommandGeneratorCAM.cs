/*
 * Produces the move command for a CAM movement. WriteHeaderTo records the move type and three
 * movement properties. WriteTo fills a command template loaded from the assembly with the axis,
 * speed and distance, then appends its elements.
 */
using System.Linq;
using System.Xml.Linq;
using Jalvador.BaseLib;
using Jalvador.ProfilesLib.Models;

namespace Jalvador.ProfilesLib.Logic
{
    internal class MoveCommandGeneratorCAM : ICodeWriter
    {
        private Curve curve;
        private Movement_CAM move;

        public MoveCommandGeneratorCAM(Movement_CAM move, Curve curve)
        {
            this.move = move;
            this.curve = curve;
        }

        public void WriteHeaderTo(XElement stream)
        {
            // MoveType goes in with the last argument as 1, the other properties with 2.
            SectorWriter.WriteProperty("MoveType", MovementType.CAM, stream, 1);
            SectorWriter.WriteProperty("MoveAxis", (double)move.MoveAxis, stream, 2);
            SectorWriter.WriteProperty("LinkDistance", move.LinkDistance, stream, 2);
            SectorWriter.WriteProperty("LinkSpeed", move.LinkSpeed, stream, 2);
        }

        static readonly string commandTemplate = XmlResourceLoader.LoadXmlResource("Jalvador.ProfilesLib.Logic.CodeGeneration.MoveCommandWriters.MoveCommandGeneratorCAM.xml", typeof(MoveCommandGeneratorCAM).Assembly);

        public void WriteTo(XElement sw)
        {
            // Template arguments are MoveAxis, LinkSpeed, LinkDistance in that order, which is not
            // the order the header writes them; the position in this call is what the template
            // slots receive.
            XElement formatted = SectorWriter.FormatFormulae(commandTemplate, move.MoveAxis, move.LinkSpeed, move.LinkDistance);
            // cannot use one formatstring with curly brackets.
            sw.Add(formatted.Nodes().OfType<XElement>());
        }
    }
}
