/*
 * Generates a CAMBOX move that links the move axis to a link axis over the table range. The header
 * lists move type, axes, link distance, start-condition bits and repeat. WriteTo fills one
 * template with the sector's move prefix, the axes, distance, options and CamboxStartPos.
 */
using System.IO;
using Jalvador.ProfilesLib.CodeGeneration;
namespace Jalvador.ProfilesLib
{
    internal class MoveCommandGeneratorCAMBOX : ICommandCodeOutput
    {
        /// <summary>
        /// Words {4} to {6} become empty or "no" to build a readable comment line; {7} to {9} are
        /// masked flag integers that the generated code adds together to form options.
        /// </summary>
        private const string commandTemplate =
@"' set the variables
{0}tablestop = tablestart + points - 1
m_axis = {1}
l_axis = {2}
l_dist = {3}
' options = {4} reg_start + {5} pos_start + {6} repeat
options = {7} + {8} + {9}
start_pos = {10}
' perform the move
CAMBOX(tablestart,tablestop,1,l_dist,l_axis,options,start_pos) AXIS(m_axis)
";

        Sector _sector;
        Movement_CAMBOX _move;

        public MoveCommandGeneratorCAMBOX(Movement_CAMBOX move, Sector sector)
        {
            _move = move;
            _sector = sector;
        }

        public void WriteHeaderTo(StreamWriter stream)
        {
            BasicCodeHelper.WriteProperty("->MoveType", MovementType.CAMBOX, stream);
            BasicCodeHelper.WriteProperty("-->MoveAxis", _move.MoveAxis, stream);
            BasicCodeHelper.WriteProperty("-->LinkAxis", _move.LinkAxis, stream);
            BasicCodeHelper.WriteProperty("-->LinkDistance", _move.LinkDistance, stream);
            // The header writes the four start-condition flags as an integer. The program text
            // below adds all four start-condition flags and repeat to options.
            BasicCodeHelper.WriteProperty("-->LinkOptions", (int)(_move.LinkOptions & (LinkOptionsValues.start_on_mark | LinkOptionsValues.start_on_markb | LinkOptionsValues.start_on_r_mark | LinkOptionsValues.start_on_pos)), stream);
            // Repeat is written as a boolean, apart from the integer option bits above.
            BasicCodeHelper.WriteProperty("-->LinkRepeat", _move.LinkOptions.HasFlag(LinkOptionsValues.repeat), stream);
        }

        public void WriteTo(StreamWriter sw)
        {
            sw.Write(BasicCodeHelper.FormatFormulae(commandTemplate,
                    MoveCommandPrefixGenerator.GetMovePrefixFor(_sector),
                    _move.MoveAxis,
                    _move.LinkAxis,
                    _move.LinkDistance,
                    ((_move.LinkOptions & LinkOptionsValues.start_on_mark) == LinkOptionsValues.start_on_mark) ? string.Empty : "no",
                    ((_move.LinkOptions & LinkOptionsValues.start_on_pos) == LinkOptionsValues.start_on_pos) ? string.Empty : "no",
                    ((_move.LinkOptions & LinkOptionsValues.repeat) == LinkOptionsValues.repeat) ? string.Empty : "no",
                    (int)(_move.LinkOptions & (LinkOptionsValues.start_on_mark | LinkOptionsValues.start_on_markb | LinkOptionsValues.start_on_r_mark)),
                    (int)(_move.LinkOptions & LinkOptionsValues.start_on_pos),
                    (int)(_move.LinkOptions & LinkOptionsValues.repeat),
                    _move.CamboxStartPos));
        }
    }
}
