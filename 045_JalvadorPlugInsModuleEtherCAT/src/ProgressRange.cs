/*
 * Splits a progress span into weighted sub-ranges and reports positions within it through a
 * setter. Next moves past the current sub-range and reports the new position. GetSubRange makes a
 * child that covers the current sub-range and shares the same setter, so nested work reports in
 * the parent's units.
 */
using System;
using System.Linq;

namespace Jalvador.PlugIns.ModuleEtherCAT {
    class ProgressRange {
        private readonly Action<double> _setter;
        private readonly double _start;
        private readonly double _range;
        private readonly int[] _sub_ranges;
        private readonly int _total_steps;

        int _current_sub_range;
        int _current_step;

        public ProgressRange(ProgressRange parent, Action<double> setter, double start, double range, int[] sub_ranges) {
            _setter = setter;
            _start = start;
            _range = range;
            _sub_ranges = sub_ranges;
            // Max with 1 keeps the divisions below finite when the weights sum to zero.
            _total_steps = Math.Max(1, sub_ranges.Sum());
        }

        private static int[] GetEqualSubRanges(int numSteps) {
            int[] result = new int[numSteps];
            for(int i = 0; i < numSteps; i++)
                result[i] = 1;

            return result;
        }

        public ProgressRange GetSubRange(int numSteps) {
            return new ProgressRange(this, _setter, Position, SubRange, GetEqualSubRanges(numSteps));
        }

        public ProgressRange GetSubRange(int[] sub_ranges) {
            return new ProgressRange(this, _setter, Position, SubRange, sub_ranges);
        }

        private double Position { get { return _start + _range * _current_step / _total_steps; } }
        /// <summary>
        /// Example: start 0, range 100, weights {1,3} give total 4, so the first sub-range spans 25
        /// and a child of it reports within 0 to 25.
        /// </summary>
        private double SubRange { get { return _range * _sub_ranges[_current_sub_range] / _total_steps; } }

        public void Next() {
            // Consider a cut somewhere between Start and End at Position = (_start + _range * _current_step / _total_steps)
            // There is always the last tiny cut at _start + _range
            if(_current_sub_range < _sub_ranges.Length - 1) {
                _current_step += _sub_ranges[_current_sub_range++];
                _setter(Position);
            }
        }
    }
}
