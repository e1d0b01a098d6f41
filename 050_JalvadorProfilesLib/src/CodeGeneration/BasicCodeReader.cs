/*
 * Rebuilds a Sector from BASIC text written with the BasicCodeHelper tags. ReadSector collects the
 * non-blank lines with leading apostrophes removed and picks the sector kind from the
 * ->ProfileClass line. It creates the sector through the factory and hands the lines to a
 * SectorReader visitor, whose ApplyOn overload for that kind pulls each tag it knows and passes
 * movement tags to a MovementReader. Each lookup removes the line it used, so repeated tags such
 * as ->Segment are consumed in file order. Finally the sector goes through SectorConverter and its
 * output generator is refreshed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;

namespace Jalvador.ProfilesLib.CodeGeneration {
    /// <summary>
    /// A static class containing methods useful in the reading of any BASIC code
    /// </summary>
    static public class BasicCodeReader {

        static public double ReadDouble(string doubleValue) {
            return Command.FromStringFromControllerToDouble(doubleValue);
        }

        static public string ReadString(string stringValue) {
            return stringValue;
        }

        /// <summary>
        /// int.Parse, uint.Parse and bool.Parse throw on malformed text. ReadSector does not catch
        /// this while reading properties, so one bad value aborts reading the whole sector.
        /// </summary>
        static public int ReadInt(string intValue) {
            return int.Parse(intValue);
        }

        static public uint ReadUInt(string intValue) {
            return uint.Parse(intValue);
        }

        static public bool ReadBool(string boolValue) {
            return bool.Parse(boolValue);
        }

        /// <summary>
        /// Enum.Parse is case-sensitive here and also accepts numeric text. An unknown name throws
        /// ArgumentException.
        /// </summary>
        static public T ReadEnum<T>(string enumValue) {
            return (T)Enum.Parse(typeof(T), enumValue);
        }

        /// <summary>
        /// Reads the reader to its end and treats all of that text as one sector. Returns null when
        /// there is no -&gt;ProfileClass line or when the factory creates no sector for that name.
        /// </summary>
        static public Sector ReadSector(StreamReader reader) {
            List<string> lines = new List<string>();

            string line = null;
            string sectorClassName = string.Empty;

            while ((line = reader.ReadLine()) != null) {
                int i = 0;
                // Drops leading whitespace and apostrophes, turning the comment line '->Name=X
                // into ->Name=X. Lines made only of those characters are skipped, while code lines
                // are kept as well.
                while (i < line.Length && (char.IsWhiteSpace(line[i]) || line[i] == '\'')) {
                    i++;
                }

                if (i != line.Length) {
                    line = line.Substring(i);
                    lines.Add(line);
                    // Only the first ->ProfileClass line counts. For ->ProfileClass=X the text
                    // after the tag is =X, and trimming '=' leaves X. An '=' with a space before
                    // it is not removed, so the no-space form that WriteProperty writes is the one
                    // expected.
                    if (string.IsNullOrEmpty(sectorClassName) && line.StartsWith(BasicCodeHelper.ProfileClass, StringComparison.InvariantCultureIgnoreCase)) {
                        sectorClassName = line.Substring(BasicCodeHelper.ProfileClass.Length).Trim(new char[] { '=' }).Trim();
                    }
                }
            }

            if (string.IsNullOrEmpty(sectorClassName)) {
                return null;
            }

            Sector sector = Sector.Factory.CreateSector(sectorClassName, false);
            if (sector == null) {
                return null;
            }

            // All properties are assigned inside the SuppressEvents scope, which ends when the
            // using block disposes it, before conversion and the output update.
            using (sector.SuppressEvents(false)) {
                SectorReader sectorReader = new SectorReader(lines);
                sector.ApplyOperator<SectorReader>(sectorReader);
            }

            // For some kinds SectorConverter returns a new offset-type sector with the properties
            // copied, so the object filled above is not always the one returned.
            Sector convertedSector = SectorConverter.Convert(sector);

            // If regenerating the output fails, the error is logged and the sector is still
            // returned.
            try {
                convertedSector.OutputGenerator.Update();
            } catch (Exception ex) {
                Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
            }
            return convertedSector;
        }

        /// <summary>
        /// Fills movement properties from the same line list through the owning SectorReader, so
        /// these tags are removed from the list as they are read.
        /// </summary>
        private class MovementReader : IMovementOperator {
            private SectorReader _reader;

            public MovementReader(SectorReader reader) {
                this._reader = reader;
            }
            #region IMovementOperator Members

            public void ApplyOn(Movement_None move) {
            }

            public void ApplyOn(Movement_CAM move) {
                move.MoveAxis = _reader.ReadProperty(BasicCodeHelper.MoveAxis, move.MoveAxis);
                move.LinkDistance = _reader.ReadProperty(BasicCodeHelper.LinkDistance, move.LinkDistance);
                move.LinkSpeed = _reader.ReadProperty(BasicCodeHelper.LinkSpeed, move.LinkSpeed);
            }

            public void ApplyOn(Movement_CAMBOX move) {
                move.MoveAxis = _reader.ReadProperty(BasicCodeHelper.MoveAxis, move.MoveAxis);
                move.LinkAxis = _reader.ReadProperty(BasicCodeHelper.LinkAxis, move.LinkAxis);
                move.LinkDistance = _reader.ReadProperty(BasicCodeHelper.LinkDistance, move.LinkDistance);
                // Only the -->LinkRepeat line decides the repeat bit. The options are first read
                // as an integer, then the bit is set or cleared, so a missing -->LinkRepeat line
                // clears the bit even if the integer had it set.
                move.LinkOptions = (LinkOptionsValues)_reader.ReadProperty(BasicCodeHelper.LinkOptions, (int)move.LinkOptions);
                bool repeat = _reader.ReadProperty(BasicCodeHelper.LinkRepeat, false);
                if (repeat) {
                    move.LinkOptions |= LinkOptionsValues.repeat;
                }
                else {
                    move.LinkOptions &= (~LinkOptionsValues.repeat);
                }
                // This tag is the literal start_pos, not one of the BasicCodeHelper constants.
                move.CamboxStartPos = _reader.ReadProperty("start_pos", move.CamboxStartPos);
            }

            #endregion
        }

        private class SectorReader : ISectorOperator {
            /// <summary>
            /// Group 1 is greedy, so the match splits a line at its last '='. For '-&gt;Name=a=b'
            /// the value is b. Only group 2 is used, and the caller trims it.
            /// </summary>
            private static Regex _regexPropertyValue = new Regex("^\\s*(.+)\\s*=\\s*(.*)\\s*", RegexOptions.Compiled | RegexOptions.CultureInvariant);
            private List<string> _lines;

            /// <summary>
            /// Extract the named property from the current local source of BASIC code. The named property should be spelled exactly as it appears in "the source"
            /// </summary>
            /// <param name="propertyName">The property to be parsed and returned, spelled exactly as it appears in the "source"</param>
            /// <param name="property">The value returned when the property cannot be found in the source</param>
            /// <returns>The value of the property read from the source, or the given value if it is not found</returns>
            public double ReadProperty(string propertyName, double property) {
                string propertyLine = PopProperty(propertyName);
                // An empty result means either that no line matched or that the line had nothing
                // after '='. In both cases the passed-in current value is kept, and the other
                // overloads follow the same rule.
                if (!string.IsNullOrEmpty(propertyLine)) {
                    return ReadDouble(propertyLine);
                }
                return property;
            }

            public string ReadProperty(string propertyName, string property) {
                string propertyLine = PopProperty(propertyName);
                if (!string.IsNullOrEmpty(propertyLine)) {
                    return ReadString(propertyLine);
                }
                return property;
            }

            public int ReadProperty(string propertyName, int property) {
                string propertyLine = PopProperty(propertyName);
                if (!string.IsNullOrEmpty(propertyLine)) {
                    return ReadInt(propertyLine);
                }
                return property;
            }

            public uint ReadProperty(string propertyName, uint property) {
                string propertyLine = PopProperty(propertyName);
                if (!string.IsNullOrEmpty(propertyLine)) {
                    return ReadUInt(propertyLine);
                }
                return property;
            }

            public bool ReadProperty(string propertyName, bool property) {
                string propertyLine = PopProperty(propertyName);
                if (!string.IsNullOrEmpty(propertyLine)) {
                    return ReadBool(propertyLine);
                }
                return property;
            }

            public T ReadEnumProperty<T>(string propertyName, T property) {
                string propertyLine = PopProperty(propertyName);
                if (!string.IsNullOrEmpty(propertyLine)) {
                    return ReadEnum<T>(propertyLine);
                }
                return property;
            }

            /// <summary>
            /// Returns the value of the first line that starts with the tag, compared
            /// case-insensitively, and removes that line. A later lookup for the same tag therefore
            /// finds the next such line. A matching line with no '=' fails the regex and is left in
            /// place. Returns an empty string when nothing matches.
            /// </summary>
            public string PopProperty(string propertyName) {
                foreach (string line in this._lines) {
                    if (line.StartsWith(propertyName, StringComparison.InvariantCultureIgnoreCase)) {
                        Match mtc = _regexPropertyValue.Match(line);
                        if (mtc.Success) {
                            string value = mtc.Groups[2].Value.Trim();
                            // Returning right after the removal keeps the foreach from advancing
                            // over the changed list, which would throw.
                            _lines.Remove(line);
                            return value;
                        }
                    }
                }
                return string.Empty;
            }

            public SectorReader(List<string> lines) {
                this._lines = lines;
            }

            private void ReadCommonProperties(Sector sector) {
                sector.Name = this.ReadProperty(BasicCodeHelper.ProfileName, sector.Name);
                sector.OutputType = this.ReadEnumProperty(BasicCodeHelper.OutputType, sector.OutputType);
                sector.TableStart = this.ReadProperty(BasicCodeHelper.TableStart, sector.TableStart);
                sector.TableLength = this.ReadProperty(BasicCodeHelper.TableLength, sector.TableLength);
            }

            /// <summary>
            /// Reads MoveType first, then lets a MovementReader fill whatever movement object
            /// sector.Move holds after that assignment.
            /// </summary>
            private void ReadMove(Sector sector) {
                sector.MoveType = this.ReadEnumProperty(BasicCodeHelper.MoveType, sector.MoveType);
                MovementReader movementReader = new MovementReader(this);
                sector.Move.ApplyOperator(movementReader);
            }

            /// <summary>
            /// Must run after ReadCommonProperties, because link tags are read only when the
            /// OutputType just read is FlexLink. Lines are removed as they are read, so a
            /// --&gt;MoveAxis or --&gt;LinkDistance line already used by ReadMove's CAM or CAMBOX
            /// reader is not seen here; only a second such line is.
            /// </summary>
            private void ReadFlexLinkOptions(BaseSinCurveSector sector) {
                if (sector.OutputType == OutputType.FlexLink) {
                    sector.MoveAxis = this.ReadProperty(BasicCodeHelper.MoveAxis, sector.MoveAxis);
                    sector.LinkAxis = this.ReadProperty(BasicCodeHelper.LinkAxis, sector.LinkAxis);
                    sector.LinkDistance = this.ReadProperty(BasicCodeHelper.LinkDistance, sector.LinkDistance);
                    sector.LinkOptions = (LinkOptionsValues)this.ReadProperty(BasicCodeHelper.LinkOptions, (int)sector.LinkOptions);
                    bool repeat = ReadProperty(BasicCodeHelper.LinkRepeat, false);
                    if (repeat) {
                        sector.LinkOptions |= LinkOptionsValues.repeat;
                    }
                    else {
                        sector.LinkOptions &= (~LinkOptionsValues.repeat);
                    }
                    sector.LinkStartPos = this.ReadProperty(BasicCodeHelper.LinkStartPos, sector.LinkStartPos);
                }
            }

            #region ISectorOperator Members

            /// <summary>
            /// Here -&gt;MoveDistance holds ExcitationDistance, matching the writer. In the
            /// SinConst, OffsetSinSpeed and OffsetSinSpeedConst overloads the same tag holds
            /// BaseDistance.
            /// </summary>
            public void ApplyOn(SinCurveSector sector) {
                ReadCommonProperties(sector);
                sector.ExcitationDistance = ReadProperty(BasicCodeHelper.MoveDistance, sector.ExcitationDistance);
                ReadMove(sector);
            }

            public void ApplyOn(SinSpeedCurveSector sector) {
                ReadCommonProperties(sector);
                sector.BaseDistance = this.ReadProperty(BasicCodeHelper.BaseDistance, sector.BaseDistance);
                sector.ExcitationDistance = ReadProperty(BasicCodeHelper.ExcitationDistance, sector.ExcitationDistance);
                ReadMove(sector);
                ReadFlexLinkOptions(sector);
            }

            public void ApplyOn(SinConstCurveSector sector) {
                ReadCommonProperties(sector);
                sector.BaseDistance = ReadProperty(BasicCodeHelper.MoveDistance, sector.BaseDistance);
                sector.LeadIn = ReadProperty(BasicCodeHelper.LeadIn, sector.LeadIn);
                sector.LeadOut = ReadProperty(BasicCodeHelper.LeadOut, sector.LeadOut);
                ReadMove(sector);
                ReadFlexLinkOptions(sector);
            }

            public void ApplyOn(OffsetSinCurveSector sector) {
                ReadCommonProperties(sector);
                sector.ExcitationDistance = ReadProperty(BasicCodeHelper.MoveDistance, sector.ExcitationDistance);
                sector.LeadIn = ReadProperty(BasicCodeHelper.LeadIn, sector.LeadIn);
                sector.LeadOut = ReadProperty(BasicCodeHelper.LeadOut, sector.LeadOut);
                ReadMove(sector);
                ReadFlexLinkOptions(sector);
            }

            public void ApplyOn(OffsetSinSpeedCurveSector sector) {
                ReadCommonProperties(sector);
                sector.BaseDistance = ReadProperty(BasicCodeHelper.MoveDistance, sector.BaseDistance);
                sector.ExcitationDistance = ReadProperty(BasicCodeHelper.ExcitationDistance, sector.ExcitationDistance);
                sector.LeadIn = ReadProperty(BasicCodeHelper.LeadIn, sector.LeadIn);
                sector.LeadOut = ReadProperty(BasicCodeHelper.LeadOut, sector.LeadOut);
                ReadMove(sector);
                ReadFlexLinkOptions(sector);
            }

            /// <summary>
            /// Maps the type names Start and End to Point and passes any other name on to
            /// Enum.Parse unchanged.
            /// </summary>
            private string ConvertPointType(string pointType) {
                switch (pointType) {
                    case "Start":
                        return ProfilePointType.Point.ToString();
                    case "End":
                        return ProfilePointType.Point.ToString();
                    default:
                        return pointType;
                }
            }

            /// <summary>
            /// Reads its own property set instead of calling ReadCommonProperties, and rebuilds
            /// ControlPoints from scratch with one point per -&gt;Segment line.
            /// </summary>
            public void ApplyOn(PiecewiseCurveSector sector) {
                sector.Name = this.ReadProperty(BasicCodeHelper.ProfileName, sector.Name);
                sector.OutputType = this.ReadEnumProperty(BasicCodeHelper.OutputType, sector.OutputType);
                sector.MinLogicalX = ReadProperty(BasicCodeHelper.MinLogicalX, sector.MinLogicalX);
                sector.MaxLogicalX = ReadProperty(BasicCodeHelper.MaxLogicalX, sector.MaxLogicalX);
                sector.CamLinkInput = ReadProperty(BasicCodeHelper.CamLinkInput, sector.CamLinkInput);
                sector.ControlPoints.Clear();
                string segment;
                // Pops ->Segment lines in file order until none is left or one has an empty value.
                while (!string.IsNullOrEmpty((segment = PopProperty(BasicCodeHelper.Segment)))) {
                    string[] parameters = segment.Split(';');
                    // Fields are separated by ';'. Field 0 is not used, fields 1 to 4 are read as
                    // doubles and field 5 as the point type. A line with fewer than six fields is
                    // consumed and dropped.
                    if (parameters.Length >= 6) {
                        PiecewiseCurveSector.PiecewiseProfileControlPoint point =
                            new PiecewiseCurveSector.PiecewiseProfileControlPoint(sector,
                                ReadDouble(parameters[1]), ReadDouble(parameters[2]), ReadDouble(parameters[3]),
                                ReadDouble(parameters[4]), ReadEnum<ProfilePointType>(ConvertPointType(parameters[5])));
                        sector.ControlPoints.Add(point);
                    }
                }
                sector.TableStart = ReadProperty(BasicCodeHelper.TableStart, sector.TableStart);
                sector.TableLength = ReadProperty(BasicCodeHelper.TableLength, sector.TableLength);
                // If the first point is of the LineEnd type, the start point was lost in the file, so change its type to a plain point
                if (sector.ControlPoints.Count > 0 && sector.ControlPoints.First().Type == ProfilePointType.LineEnd) {
                    sector.ControlPoints.First().Type = ProfilePointType.Point;
                }
                ReadMove(sector);
            }

            public void ApplyOn(OffsetSinSpeedConstCurveSector sector) {
                ReadCommonProperties(sector);
                sector.BaseDistance = ReadProperty(BasicCodeHelper.MoveDistance, sector.BaseDistance);
                sector.ExcitationDistance = ReadProperty(BasicCodeHelper.ExcitationDistance, sector.ExcitationDistance);
                sector.LeadIn = ReadProperty(BasicCodeHelper.LeadIn, sector.LeadIn);
                sector.LeadOut = ReadProperty(BasicCodeHelper.LeadOut, sector.LeadOut);
                sector.IdleIn = ReadProperty(BasicCodeHelper.IdleIn, sector.IdleIn);
                sector.IdleOut = ReadProperty(BasicCodeHelper.IdleOut, sector.IdleOut);
                ReadMove(sector);
                ReadFlexLinkOptions(sector);
            }

            #endregion
        }
    }
}
