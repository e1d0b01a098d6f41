/*
 * Produces the velocity-profile move command. WriteHeaderTo writes the move type and axis as
 * properties, and WriteTo appends the elements of an embedded XML template completed by
 * FormatFormulae with the axis.
 */
namespace Jalvador.ProfilesLib.Logic {
    using System.Linq;
    using System.Xml.Linq;

    using Jalvador.ProfilesLib.Models;
    using Jalvador.BaseLib;

    using static Jalvador.ProfilesLib.Logic.SectorWriter;

    class MoveCommandGeneratorVelocityProfile : ICodeWriter {
        /// <summary>
        /// Loaded once per type, on first use, from an embedded resource of this assembly.
        /// </summary>
        static readonly string commandTemplate = XmlResourceLoader.LoadXmlResource(
            "Jalvador.ProfilesLib.Logic.CodeGeneration.MoveCommandWriters.MoveCommandGeneratorVelocityProfile.xml",
            typeof(MoveCommandGeneratorVelocityProfile).Assembly);

        Curve _sector;
        Movement_VelocityProfile _move;

        public MoveCommandGeneratorVelocityProfile(Movement_VelocityProfile move, Curve sector) {
            _move = move;
            _sector = sector;
        }

        public void WriteHeaderTo(XElement stream) {
            WriteProperty(nameof(Curve.MoveType), MovementType.VelocityProfile, stream, 1);
            WriteProperty(nameof(Movement_VelocityProfile.MoveAxis), _move.MoveAxis, stream, 2);
        }

        public void WriteTo(XElement sw) {
            // Only element children survive OfType; text or comment nodes at the template's top
            // level are not copied.
            sw.Add(FormatFormulae(commandTemplate, _move.MoveAxis).Nodes().OfType<XElement>());
        }
    }
}
