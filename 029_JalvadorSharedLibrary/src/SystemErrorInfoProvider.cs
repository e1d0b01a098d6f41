/*
 * Turns the bits of a system error register into Flag objects whose text comes from the
 * SystemErrors resource table. Flag.Get builds one Flag per code value and keeps it in a static
 * cache shared by all callers, so the resource lookups for a code run only once. GetMultiple
 * splits a whole register value into its set bits and passes each bit to Get, lowest bit first.
 */
using System.Collections.Generic;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
	public class SystemErrorInfoProvider
    {
        // inner class implementation of a single flag
        public class Flag
        {
            #region private and public implementation

            /// <summary>
            /// Holds one Flag per distinct code value. Get fills it on first request, and nothing
            /// here clears it.
            /// </summary>
            private static Dictionary<uint, Flag> _cache = new Dictionary<uint, Flag>();

            public readonly uint CodeBit;

            public string Code { get; private set; }
            public string Name { get; private set; }
            public string Description { get; private set; }
            public string Recovery { get; private set; }

            public string Group { get; private set; }

            private string GetResourceString(string key)
            {
                // Any failure in the resource lookup becomes null, the same result as a missing
                // key, so the constructor falls back to the undefined name.
                try
                {
                    return Properties.SystemErrors.ResourceManager.GetString(key, Properties.SystemErrors.Culture);
                }
                catch (System.Exception)
                {
                    return null;
                }
            }

            private Flag(uint codeBit)
            {
                CodeBit = codeBit;
                // X2 pads to at least two hex digits: bit 4 gives "0x04" and bit 0x100 gives
                // "0x100". This text is the Code and also the suffix of every resource key.
                string code = string.Format("0x{0:X2}", codeBit);
                Code = code;
                Name = GetResourceString(string.Format("StrSysErr{0}", code));
                if (Name == null)
                {
                    Name = Properties.SystemErrors.StrSysErrUndefined;
                }
                else
                {
                    // Description and Recovery are only looked up for codes that have a name; for
                    // unknown codes they stay null.
                    Description = GetResourceString(string.Format("StrSysErrDescr{0}", code));
                    Recovery = GetResourceString(string.Format("StrSysErrRecovery{0}", code));
                }
                string group;
                // The lowest byte holding any set bit picks the group: 0x0200 fails the first test
                // and lands in the 0xff00 group. Codes with bits only above 0xFFFFFF fall to the
                // undefined group.
                if ((codeBit & 0xFF) != 0) group = Properties.SystemErrors.StrSysErrGroup0xff;
                else if ((codeBit & 0xFF00) != 0) group = Properties.SystemErrors.StrSysErrGroup0xff00;
                else if ((codeBit & 0xFF0000) != 0) group = Properties.SystemErrors.StrSysErrGroup0xff0000;
                else group = Properties.SystemErrors.StrSysErrGroupUndefined;
                Group = string.Format("{0} ({1})", group, code);
            }
            /// <summary>
            /// Returns the `SystemErrorInfoProvider.Flag` instance describing the given register bit.
            /// Result is cached
            /// </summary>
            /// <param name="codeBit">single bit flag value inside the system register</param>
            /// <returns>
            /// an instance of `SystemErrorInfoProvider.Flag` describing the flag
            /// </returns>
            public static Flag Get(uint codeBit)
            {
                if (_cache.TryGetValue(codeBit, out Flag result))
                {
                    return result;
                }
                _cache[codeBit] = result = new Flag(codeBit);
                return result;
            }
            /// <summary>
            /// Returns an enumeration over all set flags in this register
            /// </summary>
            /// <param name="codeMask">the bit mask value of the register</param>
            /// <returns>
            /// Returns an enumeration over all set flags in this register
            /// </returns>
            public static IEnumerable<Flag> GetMultiple(uint codeMask)
            {
                // A zero register yields null, not an empty sequence, so callers must check for
                // null.
                if (codeMask == 0)
                {
                    return null;
                }
                // The variable is declared first and assigned on the next line so the lambda can
                // call itself through it. For example, count_bits(0x0105) sums to 3, and that
                // sizes the list.
                System.Func<uint, int> count_bits =
                    default(System.Func<uint, int>);
                count_bits = (uint i) => i == 0 ? 0 : (int)(i & 1) + count_bits(i >> 1);
                var list = new List<Flag>(count_bits(codeMask));
                // k walks 1, 2, 4 and so on up to bit 31, so flags come out in ascending bit
                // order: 0x0105 gives Get(0x01), Get(0x04), Get(0x100).
                for (uint i = 0, k = 1; i < 32; ++i, k <<= 1)
                {
                    if ((codeMask & k) != 0)
                    {
                        list.Add(Get(k));
                    }
                }
                return list;
            }
            #endregion
        }
    }
}
