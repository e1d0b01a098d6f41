using System;
using System.Collections.Generic;

namespace Jalvador.PlugIns.OscilloscopeTool {

    public abstract class ParamInfoBase : Jalvador.BaseLib.INamed {

        public string Name { get; }
        public string Type { get; }
        public IEnumerable<IValueAndName> Indices { get; }

        /// <summary>
        /// Provide name, use of array index or not, maximum index and the command to use in the scope for the parameter.
        /// </summary>
        /// <param name="name">The user fiendly name of the parameter.</param>
        /// <param name="type">The parameter type name.</param>
        public ParamInfoBase(string name, string type, IEnumerable<IValueAndName> indices) {
            Name = name;
            Type = type;
            Indices = indices;
        }

        private int cachedIndex;
        private string cachedCommand;

        /// <summary>
        /// Only the last index and command are cached, so alternating indices rebuild the command
        /// on each call.
        /// </summary>
        public virtual string FormatForSCOPE(int? index) {
            if (!index.HasValue) {
                throw new ArgumentNullException(nameof(index));
            }
            int realIndex = index.Value;

            // The cache starts at index 0 with no command, and the empty check forces the first
            // build even for index 0.
            if (realIndex != cachedIndex || string.IsNullOrEmpty(cachedCommand)) {
                cachedCommand = FormatForSCOPECore(realIndex);
                cachedIndex = realIndex;
            }
            return cachedCommand;
        }

        /// <summary>
        /// Allow for custom fomatting of the command with cached command string.
        /// </summary>
        /// <param name="index">Index that has changed OR -ve then don't care.</param>
        /// <returns>Command to use in the scope.</returns>
        protected abstract string FormatForSCOPECore(int index);

        /// <summary>
        /// A hook to allow processing of the values before presentation.
        /// This has been done to cope with the condition where the value is given as a quotient pair of longs.
        /// </summary>
        /// <param name="data">The values array to be tranformed in place.</param>
        /// <param name="offset">The index of the first value.</param>
        /// <param name="count">The number of values in the array.</param>
        /// <param name="index">Provides the index parameter to enable building the command string.</param>
        public virtual void ProcessValues(double?[] data, int offset, int count, int? index) {
            /* Do nothing */
        }
    }

}
