/*
 * Produces the acceleration-profile move command. WriteHeaderTo records the move type and axis as
 * properties, and WriteTo appends the command elements built from an embedded XML template, with
 * the axis filled in by FormatFormulae.
 */
namespace Jalvador.ProfilesLib.Logic {
    using System.Linq;
    using System.Xml.Linq;

    using Jalvador.ProfilesLib.Models;
    using Jalvador.BaseLib;

    using static Jalvador.ProfilesLib.Logic.SectorWriter;

    class MoveCommandGeneratorAccelerationProfile : ICodeWriter {
        /// <summary>
        /// Loaded from an embedded resource of this assembly once per type, when the class is first
        /// used, and shared by every instance.
        /// </summary>
        static readonly string commandTemplate = XmlResourceLoader.LoadXmlResource(
            "Jalvador.ProfilesLib.Logic.CodeGeneration.MoveCommandWriters.MoveCommandGeneratorAccelerationProfile.xml",
            typeof(MoveCommandGeneratorAccelerationProfile).Assembly);

        Curve _sector;
        Movement_AccelerationProfile _move;

        public MoveCommandGeneratorAccelerationProfile(Movement_AccelerationProfile move, Curve sector) {
            _move = move;
            _sector = sector;
        }

        public void WriteHeaderTo(XElement stream) {
            WriteProperty(nameof(Curve.MoveType), MovementType.AccelerationProfile, stream, 1);
            WriteProperty(nameof(Movement_AccelerationProfile.MoveAxis), _move.MoveAxis, stream, 2);
        }

        public void WriteTo(XElement sw) {
            // Only the element children of the formatted template are appended; top-level text or
            // comment nodes are dropped by OfType.
            sw.Add(FormatFormulae(commandTemplate, _move.MoveAxis).Nodes().OfType<XElement>());
        }
    }
}
