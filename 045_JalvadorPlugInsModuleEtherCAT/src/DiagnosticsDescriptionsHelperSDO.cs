/*
 * Builds a lookup from an object index and sub index pair to description text, read from the
 * resource strings whose keys start with SDO_. The constructor's parser and the indexer pack the
 * pair into one int the same way: the index shifted left 8 bits, plus the sub index in the low
 * byte. The lookup is therefore an exact dictionary hit.
 */
using System.Collections.Generic;
using System.Globalization;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT {

    class DiagnosticsDescriptionsHelperSDO {

        private Dictionary<int, string> _map;
        public DiagnosticsDescriptionsHelperSDO() {
            _map = ResourceMapExtensions.LoadValueToStringMap<int>(
                Properties.DiagnosticsDescriptions.ResourceManager, "SDO_",
                (string sValue, out int value) => {

                    value = 0;

                    int index = sValue.IndexOf('_');

                    if(index >= 0) {

                        // first or the last char fail
                        if(index == 0 || index == sValue.Length - 1)
                            return false;

                        // Suffix 1018_02 gives (0x1018 << 8) + 0x02 = 0x101802; value starts at 0,
                        // so += simply assigns.
                        if(!int.TryParse(sValue.Substring(0, index), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int hi))
                            return false;
                        if(!int.TryParse(sValue.Substring(index + 1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int lo))
                            return false;

                        // add the moved hi and lo to value
                        value += (hi << 8) + lo;

                        return true;
                    }

                    // no underscore in the string
                    if(int.TryParse(sValue, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value)) {
                        value <<= 8; // leave the lower byte for the sub index
                        return true;
                    }

                    return false;
                });
        }

        public string this[int index, int sub_index] {
            get {

                // Uses the same packing as the parser, and a key written without a sub index was
                // stored with sub index 0. A pair with no entry yields null.
                int key = (index << 8) + sub_index;
                return _map.TryGetValue(key, out string result) ? result : null;

            }
        }

    }
}
