/*
 * Name lookups over an ITokenTable's token collection; every named lookup upper-cases the
 * requested name and compares it with token _name. Each query locks the collection returned by
 * Tokens and copies its results into a list before the lock is released. A null Tokens makes
 * lookups report no match. The IsSystemVariable overloads feed into two cores: one takes the first
 * system variable with that name together with its flags and modifier bits. The other also
 * requires a modifier match, with names and masks translated through GetModifierName and
 * GetModifierMask.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.CommunicationsLibrary;
using Dispatcher = System.Windows.Threading.Dispatcher;

namespace Jalvador.SharedLibrary
{
    public static class TokenTableExtensions
    {
        /// <summary>
        /// The first system variable with the name wins; when there is none, the outs stay false,
        /// false and zero.
        /// </summary>
        static bool IsSystemVariable(this ITokenTable tokenTable, string strName, out bool isWritable, out bool isDisabled, out uint modifierSet)
        {
            IEnumerable<TOKENTABLE.TokenBase_t> items = tokenTable.Tokens;
            isWritable = false;
            isDisabled = false;
            modifierSet = 0;

            if (items == null)
                return false;
            // FindToken locks the same collection again; the lock can be re-entered on the same
            // thread.
            lock (items)
            {
                string nameUpper = strName.ToUpper();
                TOKENTABLE.TokenSystemVariable_t variable = tokenTable.FindToken<TOKENTABLE.TokenSystemVariable_t>(t => t._name == nameUpper);
                if (variable == null)
                    return false;
                isWritable = variable._isWritable;
                isDisabled = variable._isDisabled;
                modifierSet = variable._modifierSet;
                return true;
            }
        }
        public static bool IsSystemVariable(this ITokenTable tokenTable, string strName, out bool isWritable, out bool isDisabled, out string modifier)
        {
            modifier = null;
            uint mask;
            bool isSystemVariable = tokenTable.IsSystemVariable(strName, out isWritable, out isDisabled, out mask);
            // A zero mask leaves modifier null instead of asking the table for a name.
            if (mask > 0)
                modifier = tokenTable.GetModifierName(mask);
            return isSystemVariable;
        }
        public static bool IsSystemVariable(this ITokenTable tokenTable, string strName, out bool isWritable, out bool isDisabled)
        {
            uint mask;
            return tokenTable.IsSystemVariable(strName, out isWritable, out isDisabled, out mask);
        }

        public static bool IsSystemVariable(this ITokenTable tokenTable, string strName, string modifierName, out bool isWritable, out bool isDisabled)
        {
            // The name is turned into a mask; a zero mask then matches only variables without
            // modifiers.
            uint mask = tokenTable.GetModifierMask(modifierName);
            return tokenTable.IsSystemVariable(strName, mask, out isWritable, out isDisabled);
        }
        public static bool IsSystemVariable(this ITokenTable tokenTable, string strName, uint modifierMask, out bool isWritable, out bool isDisabled)
        {
            IEnumerable<TOKENTABLE.TokenBase_t> items = tokenTable.Tokens;
            isWritable = false;
            isDisabled = false;
            string nameUpper;

            if (items == null)
                return false;
            lock (items)
            {
                nameUpper = strName.ToUpper();
                // With mask zero, only tokens whose modifier set is zero match; otherwise any
                // shared bit is enough. For example, mask 0x6 matches a set of 0x2 but not 0x1.
                TOKENTABLE.TokenSystemVariable_t variable = FindToken<TOKENTABLE.TokenSystemVariable_t>(tokenTable, t => t._name == nameUpper && (modifierMask == 0 ? t._modifierSet == 0 : (t._modifierSet & modifierMask) != 0));
                if (variable == null)
                    return false;
                isWritable = variable._isWritable;
                isDisabled = variable._isDisabled;
                return true;
            }
        }

        /// <summary>
        /// TRes narrows the token kind; a null Tokens gives a null FindToken result, so this
        /// returns false.
        /// </summary>
        public static bool HasToken<TRes>(this ITokenTable tokenTable, string tokenName) where TRes : TOKENTABLE.TokenBase_t
        {
            string nameUpper = tokenName.ToUpper();
            return tokenTable.FindToken<TRes>(token => token._name == nameUpper) != null;
        }

        /// <summary>
        /// Whether the table holds a token of that name, of any kind.
        /// </summary>
        public static bool HasToken(this ITokenTable tokenTable, string tokenName)
        {
            return tokenTable.HasToken<TOKENTABLE.TokenBase_t>(tokenName);
        }

        public static TRes FindToken<TRes>(this ITokenTable tokenTable, Func<TRes, bool> filter) where TRes : TOKENTABLE.TokenBase_t
        {
            IEnumerable<TRes> tokens = tokenTable.FilterTokens<TRes>(filter);
            // Null when Tokens is null, otherwise the first match or null if nothing matched.
            return tokens == null ? null : tokens.FirstOrDefault();
        }

        public static IEnumerable<TRes> FilterTokens<TRes>(this ITokenTable tokenTable, Func<TRes, bool> filter) where TRes : TOKENTABLE.TokenBase_t
        {
            IEnumerable<TOKENTABLE.TokenBase_t> items = tokenTable.Tokens;
            if (items == null)
                return null;
            lock (items)
            {
                // The query is enumerated into a list while the lock is held.
                return items.OfType<TRes>().Where(token => filter(token)).ToList();
            }
        }

        /// <summary>
        /// A snapshot list of every token of type TRes, taken under the collection lock.
        /// </summary>
        public static IEnumerable<TRes> FilterTokens<TRes>(this ITokenTable tokenTable) where TRes : TOKENTABLE.TokenBase_t
        {
            IEnumerable<TOKENTABLE.TokenBase_t> items = tokenTable.Tokens;
            if (items == null)
                return null;
            lock (items)
            {
                return items.OfType<TRes>().ToList();
            }
        }
    }
}
