/*
 * Generates a CAM move: the header records the move type together with axis, link distance and
 * link speed, and WriteTo fills a template that sets the axis speed and runs CAM over the table
 * range.
 */
using System.IO;
using Jalvador.ProfilesLib.CodeGeneration;
namespace Jalvador.ProfilesLib
{
    internal class MoveCommandGeneratorCAM : ICommandCodeOutput
    {
        /// <summary>
        /// The template never assigns tablestart or points; {0} takes the sector's move prefix
        /// ahead of them, and tablestop is the last index, e.g. tablestart 1000 and points 200 give
        /// 1199.
        /// </summary>
        private const string commandTemplate =
@"' set the variables
{0}tablestop = tablestart + points - 1
moveax = {1}
linkspeed = {2}
linkdist = {3}
' Set the speed on the axis to be moved
SPEED AXIS(moveax) = linkspeed

' perform the move
CAM(tablestart,tablestop,1,linkdist) AXIS(moveax)
";

        Sector _sector;
        Movement_CAM _move;

        public MoveCommandGeneratorCAM(Movement_CAM move, Sector sector)
        {
            _move = move;
            _sector = sector;
        }

        public void WriteHeaderTo(StreamWriter stream)
        {
            BasicCodeHelper.WriteProperty("->MoveType", MovementType.CAM, stream);
            BasicCodeHelper.WriteProperty("-->MoveAxis", _move.MoveAxis, stream);
            BasicCodeHelper.WriteProperty("-->LinkDistance", _move.LinkDistance, stream);
            BasicCodeHelper.WriteProperty("-->LinkSpeed", _move.LinkSpeed, stream);
        }

        public void WriteTo(StreamWriter sw)
        {
            sw.Write(BasicCodeHelper.FormatFormulae(commandTemplate,
                    MoveCommandPrefixGenerator.GetMovePrefixFor(_sector),
                    _move.MoveAxis,
                    _move.LinkSpeed,
                    _move.LinkDistance));
        }
    }
}
