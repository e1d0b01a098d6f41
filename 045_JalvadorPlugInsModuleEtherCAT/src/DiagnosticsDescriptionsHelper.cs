/*
 * Turns resource strings whose keys start with a given prefix into a lookup from a code to a
 * description text. The constructor parses each key suffix as hex into a long. The indexer scans
 * those longs for the first entry that matches an integer, either exactly or under a bit mask
 * stored in the upper 32 bits.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT {

    class DiagnosticsDescriptionsHelper {

        private Dictionary<long, string> _map;
        public DiagnosticsDescriptionsHelper(string prefix) {

            _map = ResourceMapExtensions.LoadValueToStringMap<long>(
                Properties.DiagnosticsDescriptions.ResourceManager, prefix,
                (string sValue, out long value) => {

                    value = 0;

                    // Only the first underscore splits the suffix. The text before it is the
                    // expected value and the text after it is the mask, so "10_F0" gives value
                    // 0x10 and mask 0xF0.
                    int index = sValue.IndexOf('_');

                    if(index >= 0) {

                        // first or the last char fail
                        if(index == 0 || index == sValue.Length - 1)
                            return false;

                        if(!long.TryParse(sValue.Substring(0, index), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
                            return false;
                        long lo;
                        if(!long.TryParse(sValue.Substring(index + 1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out lo))
                            return false;

                        // combine the moved lo with value
                        value |= lo << 32;

                        return true;
                    }

                    // no underscore in the string --> just parse the whole string
                    return long.TryParse(sValue, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value);
                });
        }


        public string this[int input] {
            get {
                // Entries are tried in the dictionary's enumeration order and the first match
                // wins; null means no entry matched.
                foreach(var kvp in _map) {

                    long key = kvp.Key;
                    int hi = (int)(key >> 32);
                    int lo = (int)(key & 0xFFFFFFFFL);

                    if(hi == 0 && lo == input)
                        return kvp.Value;

                    // A mask entry matches when the masked input equals the stored value: for
                    // 10_F0, input 0x1A gives 0x1A & 0xF0 = 0x10, a match.
                    if(hi != 0 && (input & hi) == lo)
                        return kvp.Value;

                }

                return null;
            }
        }

    }
}
