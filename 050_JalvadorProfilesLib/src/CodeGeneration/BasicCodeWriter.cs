/*
 * Serialises a Sector to BASIC text and is the counterpart of BasicCodeReader. WriteSector frames
 * the output with the sector's start and end markers. Inside them a SectorWriter visitor writes,
 * for the concrete sector kind, the property comment lines, then the movement header, then the
 * output generator's code, and last the movement command code. MovementWriter picks the command
 * generator for the movement kind and writes either its header or its body. A string overload runs
 * the same path into an in-memory ASCII stream and returns the text.
 */
using System;
using System.IO;
using System.Text;

namespace Jalvador.ProfilesLib.CodeGeneration {
    /// <summary>
    /// A static class containing methods useful in the writing of any BASIC code
    /// </summary>
    static public class BasicCodeWriter {

        /// <summary>
        /// Writes the start marker, then the content through the visitor for the sector's concrete
        /// kind, then the end marker; both markers carry sector.Index.
        /// </summary>
        static public void WriteSector(Sector sector, StreamWriter writer, bool fullSource) {
            BasicCodeHelper.BeginSector(sector.Index, writer);
            SectorWriter sectorWriter = new SectorWriter(writer, fullSource);
            sector.ApplyOperator<SectorWriter>(sectorWriter);
            BasicCodeHelper.EndSector(sector.Index, writer);
        }

        /// <summary>
        /// ASCII encoding turns any character outside ASCII into '?' in the returned text.
        /// </summary>
        static public string WriteSector(Sector sector, bool fullSource) {
            using (Stream memoryStream = new MemoryStream()) {
                using (StreamWriter writer = new StreamWriter(memoryStream, Encoding.ASCII)) {
                    WriteSector(sector, writer, fullSource);
                    writer.Flush();
                    // Flush moves the buffered text into the stream and the seek rewinds it, so
                    // the reader starts at the first written byte.
                    writer.BaseStream.Seek(0, SeekOrigin.Begin);
                    using (StreamReader reader = new StreamReader(writer.BaseStream)) {
                        return reader.ReadToEnd();
                    }
                }
            }
        }

        /// <summary>
        /// Writes properties as '&lt;tag&gt;=&lt;value&gt; comment lines, using the tags and order
        /// that SectorReader reads back. fullSource decides whether the output generator's full
        /// code follows its header.
        /// </summary>
        private class SectorWriter : ISectorOperator {
            private StreamWriter _writer;
            private bool _fullSource;

            public SectorWriter(StreamWriter writer, bool fullSource) {
                this._fullSource = fullSource;
                this._writer = writer;
            }

            private void WriteCommonProperties(Sector sector) {
                BasicCodeHelper.WriteProperty(BasicCodeHelper.ProfileClass, sector.ProfileClass, this._writer);
                BasicCodeHelper.WriteProperty(BasicCodeHelper.ProfileName, sector.Name, this._writer);
                BasicCodeHelper.WriteProperty(BasicCodeHelper.OutputType, sector.OutputType, this._writer);
                BasicCodeHelper.WriteProperty(BasicCodeHelper.TableStart, sector.TableStart, this._writer);
                BasicCodeHelper.WriteProperty(BasicCodeHelper.TableLength, sector.TableLength, this._writer);
            }

            /// <summary>
            /// Writes nothing when the generator has no output. Otherwise it always writes the
            /// header, and writes the body only when fullSource is set.
            /// </summary>
            private void WriteOutput(Sector sector) {
                IOutputGenerator outputGenerator = sector.OutputGenerator;

                ICommandCodeOutput outputCode = outputGenerator.Output;
                if (outputCode != null) {
                    outputCode.WriteHeaderTo(this._writer);
                    if (_fullSource) {
                        outputCode.WriteTo(this._writer);
                    }
                }
            }

            /// <summary>
            /// The movement header comes before the sector's output and the movement command code
            /// comes after it. The movement code is written whether or not fullSource is set.
            /// </summary>
            private void WriteMove(Sector sector) {
                MovementWriter sectorMovementWriter = new MovementWriter(this._writer, sector, false);
                sector.Move.ApplyOperator<MovementWriter>(sectorMovementWriter);
            }

            private void WriteMoveHeader(Sector sector) {
                MovementWriter sectorMovementWriter = new MovementWriter(this._writer, sector, true);
                sector.Move.ApplyOperator<MovementWriter>(sectorMovementWriter);
            }

            #region ISectorOperator Members

            public void ApplyOn(SinCurveSector sector) {
                WriteCommonProperties(sector);
                // The excitation distance goes under ->MoveDistance here, and SectorReader's
                // SinCurveSector overload reads it back from that tag.
                BasicCodeHelper.WriteProperty(BasicCodeHelper.MoveDistance, sector.ExcitationDistance, this._writer);
                WriteMoveHeader(sector);
                WriteOutput(sector);
                WriteMove(sector);
            }

            public void ApplyOn(SinSpeedCurveSector sector) {
                WriteCommonProperties(sector);
                BasicCodeHelper.WriteProperty(BasicCodeHelper.BaseDistance, sector.BaseDistance, this._writer);
                BasicCodeHelper.WriteProperty(BasicCodeHelper.ExcitationDistance, sector.ExcitationDistance, this._writer);
                WriteMoveHeader(sector);
                WriteOutput(sector);
                WriteMove(sector);
            }

            public void ApplyOn(SinConstCurveSector sector) {
                WriteCommonProperties(sector);
                // For this kind ->MoveDistance carries BaseDistance instead.
                BasicCodeHelper.WriteProperty(BasicCodeHelper.MoveDistance, sector.BaseDistance, this._writer);
                BasicCodeHelper.WriteProperty(BasicCodeHelper.LeadIn, sector.LeadIn, this._writer);
                BasicCodeHelper.WriteProperty(BasicCodeHelper.LeadOut, sector.LeadOut, this._writer);
                WriteMoveHeader(sector);
                WriteOutput(sector);
                WriteMove(sector);
            }

            public void ApplyOn(OffsetSinCurveSector sector) {
                WriteCommonProperties(sector);
                BasicCodeHelper.WriteProperty(BasicCodeHelper.MoveDistance, sector.ExcitationDistance, this._writer);
                BasicCodeHelper.WriteProperty(BasicCodeHelper.LeadIn, sector.LeadIn, this._writer);
                BasicCodeHelper.WriteProperty(BasicCodeHelper.LeadOut, sector.LeadOut, this._writer);
                WriteMoveHeader(sector);
                WriteOutput(sector);
                WriteMove(sector);
            }

            public void ApplyOn(OffsetSinSpeedCurveSector sector) {
                WriteCommonProperties(sector);
                BasicCodeHelper.WriteProperty(BasicCodeHelper.MoveDistance, sector.BaseDistance, this._writer);
                BasicCodeHelper.WriteProperty(BasicCodeHelper.ExcitationDistance, sector.ExcitationDistance, this._writer);
                BasicCodeHelper.WriteProperty(BasicCodeHelper.LeadIn, sector.LeadIn, this._writer);
                BasicCodeHelper.WriteProperty(BasicCodeHelper.LeadOut, sector.LeadOut, this._writer);
                WriteMoveHeader(sector);
                WriteOutput(sector);
                WriteMove(sector);
            }

            public void ApplyOn(OffsetSinSpeedConstCurveSector sector) {
                WriteCommonProperties(sector);
                BasicCodeHelper.WriteProperty(BasicCodeHelper.MoveDistance, sector.BaseDistance, this._writer);
                BasicCodeHelper.WriteProperty(BasicCodeHelper.ExcitationDistance, sector.ExcitationDistance, this._writer);
                BasicCodeHelper.WriteProperty(BasicCodeHelper.LeadIn, sector.LeadIn, this._writer);
                BasicCodeHelper.WriteProperty(BasicCodeHelper.LeadOut, sector.LeadOut, this._writer);
                BasicCodeHelper.WriteProperty(BasicCodeHelper.IdleIn, sector.IdleIn, this._writer);
                BasicCodeHelper.WriteProperty(BasicCodeHelper.IdleOut, sector.IdleOut, this._writer);
                WriteMoveHeader(sector);
                WriteOutput(sector);
                WriteMove(sector);
            }

            /// <summary>
            /// Writes its own tag set without WriteCommonProperties. Each control point gets one
            /// -&gt;Segment line in list order, which is the order the reader rebuilds them in.
            /// </summary>
            public void ApplyOn(PiecewiseCurveSector sector) {
                BasicCodeHelper.WriteProperty(BasicCodeHelper.ProfileClass, sector.ProfileClass, this._writer);
                BasicCodeHelper.WriteProperty(BasicCodeHelper.ProfileName, sector.Name, this._writer);
                BasicCodeHelper.WriteProperty(BasicCodeHelper.OutputType, sector.OutputType, this._writer);
                BasicCodeHelper.WriteProperty(BasicCodeHelper.MinLogicalX, sector.MinLogicalX, this._writer);
                BasicCodeHelper.WriteProperty(BasicCodeHelper.MaxLogicalX, sector.MaxLogicalX, this._writer);
                // The cast routes CamLinkInput through the double overload, so DoubleToString
                // formats it.
                BasicCodeHelper.WriteProperty(BasicCodeHelper.CamLinkInput, (double)sector.CamLinkInput, this._writer);
                uint i = 0;
                foreach (PiecewiseCurveSector.PiecewiseProfileControlPoint point in sector.ControlPoints) {
                    // The running position i starts at 0 and goes up by one per point.
                    BasicCodeHelper.WriteProperty(BasicCodeHelper.Segment, point.ToString(i), this._writer);
                    i++;
                }
                BasicCodeHelper.WriteProperty(BasicCodeHelper.TableStart, sector.TableStart, this._writer);
                BasicCodeHelper.WriteProperty(BasicCodeHelper.TableLength, sector.TableLength, this._writer);
                WriteMoveHeader(sector);
                WriteOutput(sector);
                WriteMove(sector);
            }
            #endregion
        }

        /// <summary>
        /// Writes a movement's command code with a new CAM or CAMBOX command generator built from
        /// the movement and the sector. header selects WriteHeaderTo over WriteTo, and
        /// Movement_None writes nothing.
        /// </summary>
        private class MovementWriter : IMovementOperator {
            private Sector _sector;
            private StreamWriter _writer;
            private bool _header;

            public MovementWriter(StreamWriter writer, Sector sector, bool header) {
                this._writer = writer;
                this._sector = sector;
                this._header = header;
            }

            private void WriteCommandCode(ICommandCodeOutput codeGenerator) {
                if (_header) {
                    codeGenerator.WriteHeaderTo(_writer);
                }
                else {
                    codeGenerator.WriteTo(_writer);
                }
            }

            #region IMovementOperator Members

            public void ApplyOn(Movement_None move) {
            }

            public void ApplyOn(Movement_CAM move) {
                WriteCommandCode(new MoveCommandGeneratorCAM(move, _sector));
            }

            public void ApplyOn(Movement_CAMBOX move) {
                WriteCommandCode(new MoveCommandGeneratorCAMBOX(move, _sector));
            }

            #endregion
        }
    }
}
