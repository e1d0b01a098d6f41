/*
 * Rebuilds a Curve from source text. ReadSector parses the text through the supplied transform
 * into an XML element and takes its "ProfileClass" property to have CurveFactory create the curve.
 * It then lets SectorReaderImpl visit the curve, and MovementReader visit the curve's movement,
 * copying named property elements into fields. Every read removes the element it used, so the XML
 * tree is shared, consumed state: a second read of the same name finds the next occurrence, and an
 * earlier read can hide a value from a later one. A property that is absent or has an empty value
 * leaves the field at its current value. After reading, the curve passes through SectorConverter
 * and UpdateCurve, and errors from UpdateCurve are logged rather than thrown.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

using Jalvador.CommunicationsLibrary;
using Jalvador.ProfilesLib.Factories;
using Jalvador.ProfilesLib.Models;
using Jalvador.SharedLibrary;

#nullable enable

namespace  Jalvador.ProfilesLib.Logic {

    /// <summary>
    /// Besides the reader, holds the string-to-value helpers used for property values and for the
    /// fields inside "Segment" strings.
    /// </summary>
    public static class SectorReader {
        /// <summary>
        /// Visits a curve's Move object and reads the fields of each movement type through the
        /// owning SectorReaderImpl, so it consumes properties from the same tree. Every ApplyOn
        /// returns true.
        /// </summary>
        private class MovementReader : IMovementOperator<bool> {
            private SectorReaderImpl _reader;

            public MovementReader(SectorReaderImpl reader) {
                this._reader = reader;
            }

            /// <summary>
            /// A movement of type None has no properties to read.
            /// </summary>
            public bool ApplyOn(Movement_None move) {
                return true;
            }

            public bool ApplyOn(Movement_CAM move) {
                move.MoveAxis = _reader.ReadProperty("MoveAxis", move.MoveAxis);
                move.LinkDistance = _reader.ReadProperty("LinkDistance", move.LinkDistance);
                move.LinkSpeed = _reader.ReadProperty("LinkSpeed", move.LinkSpeed);
                return true;
            }

            public bool ApplyOn(Movement_CAMBOX move) {
                move.MoveAxis = this._reader.ReadProperty("MoveAxis", move.MoveAxis);
                move.LinkAxis = this._reader.ReadProperty("LinkAxis", move.LinkAxis);
                move.LinkDistance = this._reader.ReadProperty("LinkDistance", move.LinkDistance);
                // LinkOptions is read as an integer and cast to the flags enum; the separate
                // "LinkRepeat" flag then always decides the repeat bit. Example: LinkOptions text
                // that has the repeat bit set, with no LinkRepeat property, ends with the bit
                // cleared, because the fallback is false.
                move.LinkOptions = (LinkOptionsValues)this._reader.ReadProperty("LinkOptions", (int)move.LinkOptions);
                if (this._reader.ReadProperty("LinkRepeat", false))
                    move.LinkOptions |= LinkOptionsValues.repeat;
                else
                    move.LinkOptions &= ~LinkOptionsValues.repeat;
                // This movement reads its start position from "start_pos", while
                // ReadFlexLinkOptions uses "LinkStartPos" for the curve's own start position.
                move.CamboxStartPos = this._reader.ReadProperty("start_pos", move.CamboxStartPos);
                return true;
            }

            public bool ApplyOn(Movement_AccelerationProfile move) {
                move.MoveAxis = this._reader.ReadProperty("MoveAxis", move.MoveAxis);
                return true;
            }

            public bool ApplyOn(Movement_VelocityProfile move) {
                move.MoveAxis = this._reader.ReadProperty("MoveAxis", move.MoveAxis);
                return true;
            }

            public bool ApplyOn(Movement_PositionProfile move) {
                move.MoveAxis = this._reader.ReadProperty("MoveAxis", move.MoveAxis);
                return true;
            }
        }

        /// <summary>
        /// Visits a curve of each concrete type and fills it from the root element's "property"
        /// children. Because PopProperty removes what it reads, an instance works through its tree
        /// once and is not reusable for a second curve.
        /// </summary>
        private class SectorReaderImpl : ICurveOperator<bool> {
            private XElement _root;

            public SectorReaderImpl(XElement root) {
                this._root = root;
            }

            /// <summary>
            /// In each overload the second argument is the fallback returned when the property is
            /// missing or empty; otherwise the text goes through the matching parse helper, which
            /// may throw. Example: ReadProperty("ID", 5) returns 5 with no ID element, 12 for value
            /// "12", and throws for "abc".
            /// </summary>
            public double ReadProperty(string propertyName, double property) {
                string val = PopProperty(propertyName);
                return string.IsNullOrEmpty(val) ? property : ReadDouble(val);
            }

            public string ReadProperty(string propertyName, string property) {
                string val = PopProperty(propertyName);
                return string.IsNullOrEmpty(val) ? property : ReadString(val);
            }

            public int ReadProperty(string propertyName, int property) {
                string val = PopProperty(propertyName);
                return string.IsNullOrEmpty(val) ? property : ReadInt(val);
            }

            public uint ReadProperty(string propertyName, uint property) {
                string val = PopProperty(propertyName);
                return string.IsNullOrEmpty(val) ? property : ReadUInt(val);
            }

            public bool ReadProperty(string propertyName, bool property) {
                string val = PopProperty(propertyName);
                return string.IsNullOrEmpty(val) ? property : ReadBool(val);
            }

            /// <summary>
            /// Given a separate name so the generic type comes from the fallback argument; parsing
            /// is done by ReadEnum.
            /// </summary>
            public T ReadEnumProperty<T>(string propertyName, T property) {
                string val = PopProperty(propertyName);
                return string.IsNullOrEmpty(val) ? property : ReadEnum<T>(val);
            }

            private static Regex _regexPropertyValue = new Regex(@"^\s*(.+)\s*=\s*(.*)\s*", RegexOptions.Compiled | RegexOptions.CultureInvariant);

            /// <summary>
            /// Walks the root's direct "property" children in document order and matches "name"
            /// case-insensitively, so "movetype" finds "MoveType". The first match is removed and
            /// its "value" attribute is returned. The method returns right after the removal, so
            /// the loop never continues over the changed children. No match, or a match without a
            /// value, yields an empty string, which callers treat as absent; a matched empty-valued
            /// element is still removed.
            /// </summary>
            public string PopProperty(string propertyName) {
                foreach (var element in this._root.Elements(XName.Get("property"))) {
                    string name = element.GetAttributeValueOrDefault("name", string.Empty);
                    if (!string.IsNullOrEmpty(name) && string.Compare(name, propertyName, true) == 0) {
                        element.Remove();
                        return element.GetAttributeValueOrDefault("value", string.Empty);
                    }
                }

                return string.Empty;
            }

            /// <summary>
            /// Reads the properties shared by the sine-style curves; the curve name comes from the
            /// "ProfileName" key.
            /// </summary>
            private void ReadCommonProperties(Curve sector) {
                sector.Name = this.ReadProperty("ProfileName", sector.Name);
                sector.ID = this.ReadProperty("ID", sector.ID);
                sector.OutputType = this.ReadEnumProperty("OutputType", sector.OutputType);
                sector.TableStart = this.ReadProperty("TableStart", sector.TableStart);
                sector.TableLength = this.ReadProperty("TableLength", sector.TableLength);
                sector.ProgrammingLanguage = this.ReadProperty("ProgrammingLanguage", sector.ProgrammingLanguage);
            }

            /// <summary>
            /// MoveType is assigned before the visitor runs, so the visitor acts on sector.Move as
            /// it stands after that assignment.
            /// </summary>
            private void ReadMove(Curve sector) {
                sector.MoveType = this.ReadEnumProperty("MoveType", sector.MoveType);
                var moveReader = new MovementReader(this);
                sector.Move.ApplyOperator(moveReader);
            }

            /// <summary>
            /// Reads these properties only for FlexLink output; otherwise they stay unread in the
            /// tree. Every caller runs ReadMove first. If the movement already consumed "MoveAxis",
            /// "LinkAxis" or "LinkDistance" (for example a CAMBOX movement), the read here finds no
            /// element and keeps the curve's current value.
            /// </summary>
            private void ReadFlexLinkOptions(BaseSinCurve sector) {
                if (sector.OutputType == OutputType.FlexLink) {
                    sector.MoveAxis = this.ReadProperty("MoveAxis", sector.MoveAxis);
                    sector.LinkAxis = this.ReadProperty("LinkAxis", sector.LinkAxis);
                    sector.LinkDistance = this.ReadProperty("LinkDistance", sector.LinkDistance);
                    sector.LinkOptions = (LinkOptionsValues)this.ReadProperty("LinkOptions", (int)sector.LinkOptions);
                    if (this.ReadProperty("LinkRepeat", false))
                        sector.LinkOptions |= LinkOptionsValues.repeat;
                    else
                        sector.LinkOptions &= ~LinkOptionsValues.repeat;
                    sector.LinkStartPos = this.ReadProperty("LinkStartPos", sector.LinkStartPos);
                }
            }

            /// <summary>
            /// For this curve type, "MoveDistance" fills ExcitationDistance, and no flex-link
            /// options are read.
            /// </summary>
            public bool ApplyOn(SinCurve sector) {
                this.ReadCommonProperties(sector);
                sector.ExcitationDistance = this.ReadProperty("MoveDistance", sector.ExcitationDistance);
                this.ReadMove(sector);
                return true;
            }

            public bool ApplyOn(SinSpeedCurve sector) {
                this.ReadCommonProperties(sector);
                sector.BaseDistance = this.ReadProperty("BaseDistance", sector.BaseDistance);
                sector.ExcitationDistance = this.ReadProperty("ExcitationDistance", sector.ExcitationDistance);
                this.ReadMove(sector);
                this.ReadFlexLinkOptions(sector);
                return true;
            }

            public bool ApplyOn(SinConstCurve sector) {
                this.ReadCommonProperties(sector);
                // Here "MoveDistance" fills BaseDistance, whereas SinCurve and OffsetSinCurve map
                // the same key to ExcitationDistance.
                sector.BaseDistance = this.ReadProperty("MoveDistance", sector.BaseDistance);
                sector.LeadIn = this.ReadProperty("LeadIn%", sector.LeadIn);
                sector.LeadOut = this.ReadProperty("LeadOut%", sector.LeadOut);
                this.ReadMove(sector);
                this.ReadFlexLinkOptions(sector);
                return true;
            }

            public bool ApplyOn(OffsetSinCurve sector) {
                this.ReadCommonProperties(sector);
                sector.ExcitationDistance = this.ReadProperty("MoveDistance", sector.ExcitationDistance);
                sector.LeadIn = this.ReadProperty("LeadIn%", sector.LeadIn);
                sector.LeadOut = this.ReadProperty("LeadOut%", sector.LeadOut);
                this.ReadMove(sector);
                this.ReadFlexLinkOptions(sector);
                return true;
            }

            public bool ApplyOn(OffsetSinSpeedCurve sector) {
                this.ReadCommonProperties(sector);
                sector.BaseDistance = this.ReadProperty("MoveDistance", sector.BaseDistance);
                sector.ExcitationDistance = this.ReadProperty("ExcitationDistance", sector.ExcitationDistance);
                sector.LeadIn = this.ReadProperty("LeadIn%", sector.LeadIn);
                sector.LeadOut = this.ReadProperty("LeadOut%", sector.LeadOut);
                this.ReadMove(sector);
                this.ReadFlexLinkOptions(sector);
                return true;
            }

            private string ConvertPointType(string pointType) {
                // Start and End point types are converted to Point for back compatibility.
                if (pointType == "Start")
                    return "Point";
                if (pointType == "End")
                    return "Point";
                // The result goes to ReadEnum, so any other text must be a ProfilePointType name
                // in exact case or a number.
                return pointType;
            }

            /// <summary>
            /// Piecewise curves store their points as repeated "Segment" properties instead of
            /// distance and lead values. They have no LeadIn/LeadOut keys and add MinLogicalX,
            /// MaxLogicalX and CamLinkInput.
            /// </summary>
            public bool ApplyOn(PiecewiseCurve sector) {
                sector.Name = this.ReadProperty("ProfileName", sector.Name);
                sector.ID = this.ReadProperty("ID", sector.ID);
                sector.OutputType = this.ReadEnumProperty("OutputType", sector.OutputType);
                sector.MinLogicalX = this.ReadProperty("MinLogicalX", sector.MinLogicalX);
                sector.MaxLogicalX = this.ReadProperty("MaxLogicalX", sector.MaxLogicalX);
                sector.CamLinkInput = this.ReadProperty("CamLinkInput", sector.CamLinkInput);
                sector.ProgrammingLanguage = this.ReadProperty("ProgrammingLanguage", sector.ProgrammingLanguage);

                // Existing points are dropped so the curve holds only the points read from the
                // source.
                sector.ControlPoints.Clear();
                string segment;
                // Each PopProperty call consumes one "Segment" in document order. The loop stops
                // at the first segment that is missing or has an empty value, even if more follow.
                while (!string.IsNullOrEmpty(segment = this.PopProperty("Segment"))) {
                    var values = segment.Split(new char[] { ';' });
                    // Segment text is semicolon-separated: field 0 is unused, fields 1–4 are
                    // doubles, field 5 is the point type and an optional field 6 is the segment
                    // type. Example: "a;1;2;3;4;Start" gives a point (1, 2, 3, 4) of type Point.
                    // Segments with fewer than 6 fields are consumed but skipped.
                    if (values.Length >= 6) {
                        var ctrlPoint = new PiecewiseProfileControlPoint(sector, ReadDouble(values[1]), ReadDouble(values[2]), ReadDouble(values[3]), ReadDouble(values[4]), ReadEnum<ProfilePointType>(ConvertPointType(values[5])));
                        if (values.Length >= 7) {
                            PiecewiseCurve.SegmentType customType = SectorReader.ReadEnum<PiecewiseCurve.SegmentType>(values[6]);
                            ctrlPoint.CustomSegmentType = customType;
                        }

                        sector.ControlPoints.Add(ctrlPoint);
                    }
                }

                sector.TableStart = this.ReadProperty("TableStart", sector.TableStart);
                sector.TableLength = this.ReadProperty("TableLength", sector.TableLength);

                // A first point of type LineEnd becomes a plain Point.
                if (sector.ControlPoints.Count > 0 && sector.ControlPoints.First().Type == ProfilePointType.LineEnd)
                    sector.ControlPoints.First().Type = ProfilePointType.Point;

                // With no points, the current ProfileType is kept. Otherwise the mode starts as
                // the first point's type and becomes Custom only when a later point differs and is
                // Linear. Example: if the first point is Linear, no later point can trigger
                // Custom, so the mode stays Linear; differing non-Linear points leave the first
                // point's type in place.
                PiecewiseCurve.SegmentType mode = sector.ProfileType;
                if (sector.ControlPoints.Count > 0) {
                    mode = sector.ControlPoints.First().CustomSegmentType;
                    foreach (BasePiecewiseProfileControlPoint ctrp in sector.ControlPoints) {
                        if (ctrp.CustomSegmentType != mode) {
                            if (ctrp.CustomSegmentType == PiecewiseCurve.SegmentType.Linear) {
                                mode = PiecewiseCurve.SegmentType.Custom;
                                break;
                            }
                        }
                    }
                }

                sector.ProfileType = mode;

                // The movement is read last, after the points and table range.
                this.ReadMove(sector);

                return true;
            }

            public bool ApplyOn(OffsetSinSpeedConstCurve sector) {
                this.ReadCommonProperties(sector);
                sector.BaseDistance = this.ReadProperty("MoveDistance", sector.BaseDistance);
                sector.ExcitationDistance = this.ReadProperty("ExcitationDistance", sector.ExcitationDistance);
                sector.LeadIn = this.ReadProperty("LeadIn%", sector.LeadIn);
                sector.LeadOut = this.ReadProperty("LeadOut%", sector.LeadOut);
                sector.IdleIn = this.ReadProperty("IdleIn%", sector.IdleIn);
                sector.IdleOut = this.ReadProperty("IdleOut%", sector.IdleOut);
                this.ReadMove(sector);
                this.ReadFlexLinkOptions(sector);
                return true;
            }

            /// <summary>
            /// StartInfo chooses which start property is read, and the default case shares the
            /// Fixed branch, so any other value reads FixedStart. Only TableStart is read for this
            /// curve, not TableLength.
            /// </summary>
            public bool ApplyOn(AccelerationCurve sector) {
                sector.Name = this.ReadProperty("ProfileName", sector.Name);
                sector.ID = this.ReadProperty("ID", sector.ID);
                sector.OutputType = this.ReadEnumProperty("OutputType", sector.OutputType);
                sector.ProgrammingLanguage = this.ReadProperty("ProgrammingLanguage", sector.ProgrammingLanguage);
                sector.StartAt = this.ReadEnumProperty("StartInfo", sector.StartAt);
                switch (sector.StartAt) {
                    case TimeLockedIntervalPiecewiseCurve.StartInfo.Fixed:
                    default:
                        sector.FixedStart = this.ReadProperty("FixedStart", sector.FixedStart);
                        break;
                    case TimeLockedIntervalPiecewiseCurve.StartInfo.Previous:
                        sector.PreviousProfileID = this.ReadProperty("PreviousID", sector.PreviousProfileID);
                        break;
                }

                sector.ControlPoints.Clear();
                // Every acceleration curve begins with a point at (0, 0), and source segments are
                // appended after it.
                sector.ControlPoints.Add(new AccelerationControlPoint(sector, 0, 0));
                string segment;
                while (!string.IsNullOrEmpty(segment = this.PopProperty("Segment"))) {
                    var values = segment.Split(new char[] { ';' });
                    // Fields 1 and 2 become the point's two values; field 0 is ignored. Example:
                    // "s;0.5;10" adds (0.5, 10) after the origin point. Segments with fewer than 3
                    // fields are consumed but skipped.
                    if (values.Length >= 3) {
                        sector.ControlPoints.Add(new AccelerationControlPoint(sector, ReadDouble(values[1]), ReadDouble(values[2])));
                    }
                }

                sector.TableStart = this.ReadProperty("TableStart", sector.TableStart);

                this.ReadMove(sector);

                return true;
            }

            /// <summary>
            /// Follows the same steps as the acceleration curve: the start choice, an origin point
            /// at (0, 0), appended segments, then TableStart and the movement.
            /// </summary>
            public bool ApplyOn(SpeedCurve sector) {
                sector.Name = this.ReadProperty("ProfileName", sector.Name);
                sector.ID = this.ReadProperty("ID", sector.ID);
                sector.OutputType = this.ReadEnumProperty("OutputType", sector.OutputType);
                sector.ProgrammingLanguage = this.ReadProperty("ProgrammingLanguage", sector.ProgrammingLanguage);
                sector.StartAt = this.ReadEnumProperty("StartInfo", sector.StartAt);
                switch (sector.StartAt) {
                    case TimeLockedIntervalPiecewiseCurve.StartInfo.Fixed:
                    default:
                        sector.FixedStart = this.ReadProperty("FixedStart", sector.FixedStart);
                        break;
                    case TimeLockedIntervalPiecewiseCurve.StartInfo.Previous:
                        sector.PreviousProfileID = this.ReadProperty("PreviousID", sector.PreviousProfileID);
                        break;
                }

                sector.ControlPoints.Clear();
                sector.ControlPoints.Add(new SpeedControlPoint(sector, 0, 0));
                string segment;
                while (!string.IsNullOrEmpty(segment = this.PopProperty("Segment"))) {
                    var values = segment.Split(new char[] { ';' });
                    if (values.Length >= 3) {
                        sector.ControlPoints.Add(new SpeedControlPoint(sector, ReadDouble(values[1]), ReadDouble(values[2])));
                    }
                }

                sector.TableStart = this.ReadProperty("TableStart", sector.TableStart);

                this.ReadMove(sector);

                return true;
            }

            /// <summary>
            /// Follows the same steps again for position points, with the same segment format and
            /// start handling.
            /// </summary>
            public bool ApplyOn(PositionCurve sector) {
                sector.Name = this.ReadProperty("ProfileName", sector.Name);
                sector.ID = this.ReadProperty("ID", sector.ID);
                sector.OutputType = this.ReadEnumProperty("OutputType", sector.OutputType);
                sector.ProgrammingLanguage = this.ReadProperty("ProgrammingLanguage", sector.ProgrammingLanguage);
                sector.StartAt = this.ReadEnumProperty("StartInfo", sector.StartAt);
                switch (sector.StartAt) {
                    case TimeLockedIntervalPiecewiseCurve.StartInfo.Fixed:
                    default:
                        sector.FixedStart = this.ReadProperty("FixedStart", sector.FixedStart);
                        break;
                    case TimeLockedIntervalPiecewiseCurve.StartInfo.Previous:
                        sector.PreviousProfileID = this.ReadProperty("PreviousID", sector.PreviousProfileID);
                        break;
                }

                sector.ControlPoints.Clear();
                sector.ControlPoints.Add(new PositionControlPoint(sector, 0, 0));
                string segment;
                while (!string.IsNullOrEmpty(segment = this.PopProperty("Segment"))) {
                    var values = segment.Split(new char[] { ';' });
                    if (values.Length >= 3) {
                        sector.ControlPoints.Add(new PositionControlPoint(sector, ReadDouble(values[1]), ReadDouble(values[2])));
                    }
                }

                sector.TableStart = this.ReadProperty("TableStart", sector.TableStart);

                this.ReadMove(sector);

                return true;
            }
        }

        /// <summary>
        /// Numbers are converted by the communications library's Command conversion rather than by
        /// double.Parse; this applies to numeric properties and to segment fields alike.
        /// </summary>
        public static double ReadDouble(string doubleValue) {
            return Command.FromStringFromControllerToDouble(doubleValue);
        }

        public static string ReadString(string stringValue) {
            return stringValue;
        }

        /// <summary>
        /// Int32.Parse follows the current culture and throws FormatException for text such as
        /// "1.5" and OverflowException beyond the Int32 range.
        /// </summary>
        public static int ReadInt(string intValue) {
            return Int32.Parse(intValue);
        }

        /// <summary>
        /// UInt32.Parse throws OverflowException for negative text such as "-1".
        /// </summary>
        public static uint ReadUInt(string intValue) {
            return UInt32.Parse(intValue);
        }

        /// <summary>
        /// bool.Parse accepts "true" or "false" in any case, with surrounding whitespace, and
        /// throws for "1" or "yes".
        /// </summary>
        public static bool ReadBool(string boolValue) {
            return bool.Parse(boolValue);
        }

        /// <summary>
        /// Enum.Parse is case-sensitive here and also accepts numeric text, even a number with no
        /// named member.
        /// </summary>
        public static T ReadEnum<T>(string enumValue) {
            return (T)Enum.Parse(typeof(T), enumValue);
        }

        /// <summary>
        /// Returns null when the source has no ProfileClass or the factory knows no such class;
        /// parse errors from the transform and from the value helpers propagate to the caller.
        /// </summary>
        public static Curve? ReadSector(string source, IXmlTransform transform, ICurveContainer container) {
            var shape = transform.Parse(source);
            string sectorType = string.Empty;
            foreach (var element in shape.Elements(XName.Get("property"))) {
                string name = element.GetAttributeValueOrDefault("name", string.Empty);
                if (!string.IsNullOrEmpty(name) && string.Compare(name, "ProfileClass", true) == 0) {
                    sectorType = element.GetAttributeValueOrDefault("value", string.Empty);
                    // Removing ProfileClass before the visitor runs keeps it out of the curve's
                    // own property reads.
                    element.Remove();
                    break;
                }
            }

            if (string.IsNullOrEmpty(sectorType))
                return null;

            Curve? sector = CurveFactory.CreateSector(sectorType, container);
            if (sector == null)
                return null;

            // All property assignments happen inside the scope returned by SuppressEvents(false),
            // which is disposed before conversion and UpdateCurve run.
            using (sector.SuppressEvents(false)) {
                var reader = new SectorReaderImpl(shape);
                sector.ApplyOperator(reader);
            }

            // Convert the sector (if needed) to a higher version of itself and then return the converted sector
            sector = sector.ApplyOperator(new SectorConverter(container));

            // A failed UpdateCurve is only logged, so callers can still receive a curve whose
            // update threw.
            try {
                sector.UpdateCurve();
            }
            catch (Exception err) {
                Logger.LogMessage(LogMessageType.ManagedCode, err.Message, err);
            }

            return sector;
        }
    }
}
