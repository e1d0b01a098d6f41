/*
 * Produces the position-profile move command. WriteHeaderTo stores the move type and axis as
 * properties, and WriteTo appends the elements of an embedded XML template after FormatFormulae
 * has filled in the axis.
 */
namespace Jalvador.ProfilesLib.Logic {
    using System.Linq;
    using System.Xml.Linq;

    using Jalvador.ProfilesLib.Models;
    using Jalvador.BaseLib;

    using static Jalvador.ProfilesLib.Logic.SectorWriter;

    class MoveCommandGeneratorPositionProfile : ICodeWriter {
        /// <summary>
        /// Read once per type from an embedded resource of this assembly on first use, then reused
        /// by all instances.
        /// </summary>
        static readonly string commandTemplate = XmlResourceLoader.LoadXmlResource(
            "Jalvador.ProfilesLib.Logic.CodeGeneration.MoveCommandWriters.MoveCommandGeneratorPositionProfile.xml",
            typeof(MoveCommandGeneratorPositionProfile).Assembly);

        Curve _sector;
        Movement_PositionProfile _move;

        public MoveCommandGeneratorPositionProfile(Movement_PositionProfile move, Curve sector) {
            _move = move;
            _sector = sector;
        }

        public void WriteHeaderTo(XElement stream) {
            WriteProperty(nameof(Curve.MoveType), MovementType.PositionProfile, stream, 1);
            WriteProperty(nameof(Movement_PositionProfile.MoveAxis), _move.MoveAxis, stream, 2);
        }

        public void WriteTo(XElement sw) {
            // Only XElement children of the formatted template are added, so stray text at the top
            // level is discarded.
            sw.Add(FormatFormulae(commandTemplate, _move.MoveAxis).Nodes()
                .OfType<XElement>());
        }
    }
}
