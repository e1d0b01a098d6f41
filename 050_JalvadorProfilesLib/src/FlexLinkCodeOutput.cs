/*
 * Produces the BASIC text for a FLEXLINK move from a base-sine curve sector and six distance and
 * ramp values given by the caller. The header lists the sector's move axis, link axis, link
 * distance, the four start-condition flags as one integer, the repeat flag as a boolean and the
 * start position. WriteTo fills one template that assigns each FLEXLINK argument to a variable and
 * then issues the command on the move axis. Link options are written twice: as a readable comment
 * naming which flags are on, and as a sum of masked flag values.
 */
using System.IO;
using Jalvador.ProfilesLib.CodeGeneration;
namespace Jalvador.ProfilesLib
{
    internal class FlexLinkCodeOutput : ICommandCodeOutput
    {
        /// <summary>
        /// Placeholders {8} to {13} become an empty string or "no" in the comment line, so a set
        /// flag reads as its bare name; {14} to {19} are each flag masked on its own, zero when
        /// clear, and their sum is the options value for those six flags.
        /// </summary>
        private const string Formulae = @"basedist = {0}
excitedist = {1}
linkdist = {2}
basein = {3}
baseout = {4}
exciteacc = {5}
excitedec = {6}
linkaxis = {7}
' options = {8} start_on_mark + {9} start_on_markb + {10} start_on_rmark + {11} start_on_pos + {12} disable_ve_link + {13} repeat
options = {14} + {15} + {16} + {17} + {18} + {19}
startpos = {20}
moveaxis = {21}

' perform the move
FLEXLINK(basedist,excitedist,linkdist,basein,baseout,exciteacc,excitedec,linkaxis,options,startpos) AXIS(moveaxis)
";

        private BaseSinCurveSector _sector;
        /// <summary>
        /// Profile values supplied through the constructor; unlike the link settings they are not
        /// read from the sector.
        /// </summary>
        private double _base_dist;
        private double _excite_dist;
        private double _base_in;
        private double _base_out;
        private double _excite_acc;
        private double _excite_dec;

        public FlexLinkCodeOutput(BaseSinCurveSector sector,
                                  double base_dist, double excite_dist,
                                  double base_in, double base_out,
                                  double excite_acc, double excite_dec)
        {
            _sector = sector;
            _base_dist = base_dist;
            _excite_dist = excite_dist;
            _base_in = base_in;
            _base_out = base_out;
            _excite_acc = excite_acc;
            _excite_dec = excite_dec;
        }

        public void WriteHeaderTo(StreamWriter stream)
        {
            BasicCodeHelper.WriteProperty("-->MoveAxis", _sector.MoveAxis, stream);
            BasicCodeHelper.WriteProperty("-->LinkAxis", _sector.LinkAxis, stream);
            BasicCodeHelper.WriteProperty("-->LinkDistance", _sector.LinkDistance, stream);
            // The mask drops disable_ve_link, repeat and any other bits, so only the four
            // start-condition bits go into this integer; repeat is written separately on the next
            // line.
            BasicCodeHelper.WriteProperty("-->LinkOptions", (int)(_sector.LinkOptions & (LinkOptionsValues.start_on_mark |
                                                                                         LinkOptionsValues.start_on_markb |
                                                                                         LinkOptionsValues.start_on_r_mark |
                                                                                         LinkOptionsValues.start_on_pos)), stream);
            BasicCodeHelper.WriteProperty("-->LinkRepeat", _sector.LinkOptions.HasFlag(LinkOptionsValues.repeat), stream);
            BasicCodeHelper.WriteProperty("-->LinkStartPos", _sector.LinkStartPos, stream);
        }

        public void WriteTo(StreamWriter stream)
        {
            // Argument order must match the placeholder numbers in Formulae: distances and ramps
            // first, then link distance and axis, six comment words, six flag values, start
            // position and move axis.
            string line = BasicCodeHelper.FormatFormulae(Formulae,  _base_dist,
                                                                    _excite_dist,
                                                                    _sector.LinkDistance,
                                                                    _base_in,
                                                                    _base_out,
                                                                    _excite_acc,
                                                                    _excite_dec,
                                                                    _sector.LinkAxis,
                                                                    ((_sector.LinkOptions & LinkOptionsValues.start_on_mark) == LinkOptionsValues.start_on_mark) ? string.Empty : "no",
                                                                    ((_sector.LinkOptions & LinkOptionsValues.start_on_markb) == LinkOptionsValues.start_on_markb) ? string.Empty : "no",
                                                                    ((_sector.LinkOptions & LinkOptionsValues.start_on_r_mark) == LinkOptionsValues.start_on_r_mark) ? string.Empty : "no",
                                                                    ((_sector.LinkOptions & LinkOptionsValues.start_on_pos) == LinkOptionsValues.start_on_pos) ? string.Empty : "no",
                                                                    ((_sector.LinkOptions & LinkOptionsValues.disable_ve_link) == LinkOptionsValues.disable_ve_link) ? string.Empty : "no",
                                                                    ((_sector.LinkOptions & LinkOptionsValues.repeat) == LinkOptionsValues.repeat) ? string.Empty : "no",
                                                                    (int)(_sector.LinkOptions & LinkOptionsValues.start_on_mark),
                                                                    (int)(_sector.LinkOptions & LinkOptionsValues.start_on_markb),
                                                                    (int)(_sector.LinkOptions & LinkOptionsValues.start_on_r_mark),
                                                                    (int)(_sector.LinkOptions & LinkOptionsValues.start_on_pos),
                                                                    (int)(_sector.LinkOptions & LinkOptionsValues.disable_ve_link),
                                                                    (int)(_sector.LinkOptions & LinkOptionsValues.repeat),
                                                                    _sector.LinkStartPos,
                                                                    _sector.MoveAxis);
            BasicCodeHelper.WriteCode(line, stream);
        }
    }
}
