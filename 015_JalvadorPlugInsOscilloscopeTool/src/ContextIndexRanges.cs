/*
 * Builds, from a connected controller, the lists of index entries that scope parameters can be
 * paired with: axes, comms slots, motion processes, ports, digital and analogue input and output
 * lines, TABLE entries and DV entries. Axes and I/O lines come from the controller's live objects
 * when those are present. Otherwise plain numbered entries are derived from the controller's
 * static data. The TABLE list starts empty and is resized later through UpdateBlockValues. Dispose
 * disposes each entry and empties each list.
 */
using System;
using System.Collections.Generic;

using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.PlugIns.OscilloscopeTool {
    /// <summary>
    /// Holds the index ranges (axes, slots, processes, ports, I/O lines, TABLE and DV entries) that the scope
    /// parameters can be used with on the connected controller.
    /// </summary>
    public class ContextIndexRanges : IDisposable {
        #region Fields

        private const int _firstOP = 8;

        public readonly IList<IValueAndName> _AxisIndices;
        public readonly IList<IValueAndName> _SlotIndices;
        public readonly IList<IValueAndName> _ProcIndices;
        public readonly IList<IValueAndName> _PortIndices;
        public readonly IList<IValueAndName> _IN_Indices;
        public readonly IList<IValueAndName> _OUT_Indices;
        public readonly IList<IValueAndName> _AIN_Indices;
        public readonly IList<IValueAndName> _AOUT_Indices;
        public readonly IList<IValueAndName> _TABLE_Indices;
        public readonly IList<IValueAndName> _DV_Indices;

        #endregion

        public ContextIndexRanges(IController controller) {
            controllerStaticData_t status = controller.StaticData;

            #region Axis

            _AxisIndices = new List<IValueAndName>();
            IReadOnlyList<IAxis> axes = controller.Axes;
            if (axes != null) {
                foreach (IAxis axis in axes) {
                    _AxisIndices.Add(new ValueWithNameFromAxis(axis));
                }
            } else if (status.Axes != null) {
                // Fallback numbering covers every index up to the maximum: a MaxAxisIndex of 3
                // yields values 0, 1, 2, 3.
                InitSimpleValues(_AxisIndices, status.Axes.MaxAxisIndex + 1);
            }

            #endregion

            #region MotionProcesses

            // When the static data has no Programs section, _ProcIndices stays null, and so does
            // _SlotIndices without CommsBus; consumers must allow for null.
            if (status.Programs != null) {
                _ProcIndices = new List<IValueAndName>();
                InitSimpleValues(_ProcIndices, status.Programs.MaxProcesses);
            }

            #endregion

            #region IO

            if (status.CommsBus != null) {
                _SlotIndices = new List<IValueAndName>();
                // Slot numbering starts at -1 with one extra entry: CommsSlots 2 yields -1, 0, 1,
                // 2.
                InitSimpleValues(_SlotIndices, status.CommsBus.CommsSlots + 1, -1);
            }

            _PortIndices = new List<IValueAndName>();
            // Five fixed port entries, valued -1 through 3.
            InitSimpleValues(_PortIndices, 5, -1);

            _IN_Indices = new List<IValueAndName>();
            _OUT_Indices = new List<IValueAndName>();
            IEnumerable<IIOLine> digitalIOLines = controller.DigitalIOLines;
            if (digitalIOLines != null) {
                foreach (IIOLine digitalIOLine in digitalIOLines) {
                    var entry = new ValueWithNameFromIOLine(digitalIOLine);
                    // The two tests are not exclusive, so a line whose bank direction is neither
                    // In nor Out puts the same entry object into both the input and output lists.
                    if (digitalIOLine.Bank.direction != IOSPACE.Direction.Out)
                        _IN_Indices.Add(entry);
                    if (digitalIOLine.Bank.direction != IOSPACE.Direction.In)
                        _OUT_Indices.Add(entry);
                }
            } else if (status.IO != null && status.IO.Digital != null) {
                int total = status.IO.Digital.TotalChannels;
                InitSimpleValues(_IN_Indices, total);
                // Outputs skip the first eight channels: a total of 24 gives inputs 0 to 23 and
                // outputs 8 to 23.
                InitSimpleValues(_OUT_Indices, total - 8, 8);
            }

            _AIN_Indices = new List<IValueAndName>();
            _AOUT_Indices = new List<IValueAndName>();
            IEnumerable<IIOLine> analogueIOLines = controller.AnalogueIOLines;
            if (analogueIOLines != null) {
                foreach (IIOLine analogueIOLine in analogueIOLines) {
                    var entry = new ValueWithNameFromIOLine(analogueIOLine);
                    if (analogueIOLine.Bank.direction != IOSPACE.Direction.Out)
                        _AIN_Indices.Add(entry);
                    if (analogueIOLine.Bank.direction != IOSPACE.Direction.In)
                        _AOUT_Indices.Add(entry);
                }
            } else if (status.IO != null && status.IO.Analogue != null) {
                int total = status.IO.Analogue.TotalChannels;
                InitSimpleValues(_AIN_Indices, total);
                InitSimpleValues(_AOUT_Indices, total);
            }

            #endregion

            #region TABLE data

            // An observable collection rather than a List, left empty here and sized by
            // UpdateBlockValues.
            _TABLE_Indices = new ObservableCollectionEx<IValueAndName>();

            #endregion

            #region DV array

            // One numbered DV entry is created for each unit of RealDV, starting at 0.
            int realDV = controller.RealDV;

            _DV_Indices = new List<IValueAndName>();
            InitSimpleValues(_DV_Indices, realDV);

            #endregion
        }

        #region Init methods

        private static void InitSimpleValues(IList<IValueAndName> list, int count) {
            InitSimpleValues(list, count, 0);
        }

        /// <summary>
        /// Replaces any existing content with consecutive values from offset to offset + count - 1;
        /// a count of zero or less leaves the list empty.
        /// </summary>
        private static void InitSimpleValues(IList<IValueAndName> list, int count, int offset) {
            list.Clear();
            for (int i = 0; i < count; i++)
                list.Add(new ValueWithNameBase(i + offset));
        }

        #endregion

        /// <summary>
        /// Adjusts the TABLE index values to the given number of entries.
        /// </summary>
        public void UpdateBlockValues(int count) {
            IList<IValueAndName> blockValues = _TABLE_Indices;
            // Trims from the end by repeatedly removing position count, then appends entries whose
            // value equals their position: with 5 entries, count 3 removes the last two, and count
            // 7 adds values 5 and 6.
            while (blockValues.Count > count) {
                blockValues.RemoveAt(count);
            }
            while (blockValues.Count < count) {
                blockValues.Add(new ValueWithNameBase(blockValues.Count));
            }
        }

        public void Dispose() {
            // Null lists are skipped because the process and slot lists are only created when
            // their static data sections exist.
            foreach (IList<IValueAndName> iList in new[] {
                _AxisIndices, _SlotIndices, _ProcIndices, _PortIndices, _IN_Indices, _OUT_Indices, _AIN_Indices,
                _AOUT_Indices, _TABLE_Indices, _DV_Indices
            }) {
                if (iList == null) {
                    continue;
                }
                foreach (IValueAndName value in iList) {
                    value.Dispose();
                }
                // Clearing after disposal leaves no disposed entries reachable through these
                // lists.
                iList.Clear();
            }
        }
    }
}
