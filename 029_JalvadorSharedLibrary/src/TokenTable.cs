/*
 * Holds a parsed token table and sorts its tokens into named groups. Set tokenizes the text and
 * records modifier tokens by name for GetModifierMask and GetModifierName. It then places each
 * token: tokens named in the axis parameter layout go to that layout group in layout order, and
 * the rest go to a group called "other". Set and Reset both lock on the token list. TokenGroups is
 * a read-only view over the internal group dictionary, so a later Set or Reset shows through an
 * existing view.
 */
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
	public class TokenTable : ITokenTable
	{
		private List<TOKENTABLE.TokenBase_t>                            _tokens = new List<TOKENTABLE.TokenBase_t>();
		private Dictionary<string, uint>                                _modifiers = new Dictionary<string, uint>();
		private Dictionary<string, IEnumerable<TOKENTABLE.TokenBase_t>> _tokenGroupsInternal = new Dictionary<string, IEnumerable<TOKENTABLE.TokenBase_t>>();
		    
		public IEnumerable<TOKENTABLE.TokenBase_t> Tokens => _tokens;

		public uint GetModifierMask(string modifierName)
		{
			// Names defined by the loaded table take precedence over the built-in masks below.
			if (   modifierName != null
			    && _modifiers.ContainsKey(modifierName))
			{
				return _modifiers[modifierName];
			}
			// Null and empty both mean no modifier and give a zero mask.
			if (   modifierName == ""
			    || modifierName is null)
			{
				return 0x0;
			}
			if (modifierName == "Any")
			{
				return 0xFFFFFFFF;
			}
			if (modifierName == "AXIS")
			{
				return 0x1;
			}
			if (modifierName == "PROC")
			{
				return 0x2;
			}
			if (modifierName == "SLOT")
			{
				return 0x4;
			}
			// Any name that is neither in the table nor listed here gets the all-ones mask, the
			// same as "Any".
			return modifierName == "PORT" ? (uint)0x8 : 0xFFFFFFFF;
		}

		public string GetModifierName(uint modifierIdx)
		{
			string result = null;
			// Returns the first name whose mask equals the argument exactly, or null if none does.
			// This is a match on the mask value, not a position.
			foreach (KeyValuePair<string, uint> modifier in _modifiers)
			{
				if (modifier.Value == modifierIdx)
				{
					result = modifier.Key;
					break;
				}
			}
			return result;
		}

		private Dictionary<string, uint> Modifiers => _modifiers;

		private ReadOnlyDictionary<string, IEnumerable<TOKENTABLE.TokenBase_t>> _tokenGroups = null;
		public ReadOnlyDictionary<string, IEnumerable<TOKENTABLE.TokenBase_t>> TokenGroups
		{
			get
			{
				// The view wraps the internal dictionary instead of copying it, so it only needs
				// to be built once and stays current.
				if (_tokenGroups == null)
				{
					_tokenGroups = new ReadOnlyDictionary<string, IEnumerable<TOKENTABLE.TokenBase_t>>(_tokenGroupsInternal);
				}
				return _tokenGroups;
			}

		}

		~TokenTable()
		{
			Reset();
		}

		public bool Set(string tokenTable)
        {
			lock (_tokens)
            {
                // Clearing first means a failed parse leaves the table empty rather than partly
                // filled.
                Reset();
				var ctx = new SimpleCommunicationsContext();
                if (!TOKENTABLE.Tokenize(tokenTable, _tokens, ctx))
                {
                    Reset();
                    return false;
                }
				// Buckets tokens by their first character cast to byte, so each layout name is
				// only compared against tokens that share that first byte.
				var nameIndex = new List<TOKENTABLE.TokenBase_t>[256];
				foreach (var token in Tokens)
				{
					if (token is TOKENTABLE.TokenModifier_t tokenModifier)
					{
						// If a modifier name repeats in the table, Add throws.
						_modifiers.Add(tokenModifier._name, tokenModifier._modifierSet);
					}
					var firstLetter = (byte)token._name[0];
					if (nameIndex[firstLetter] == null)
					{
						nameIndex[firstLetter] = new List<TOKENTABLE.TokenBase_t>();
					}
					nameIndex[firstLetter].Add(token);
				}

                var tempGroups = new Dictionary<string, List<TOKENTABLE.TokenBase_t>>();
				// First add all parameters found in the axis parameters layout
				// These tokens will form the main groups
				foreach (var layoutGroup in AxisParametersLayout.Instance.Groups)
				{
					List<TOKENTABLE.TokenBase_t> tempGroup = null;
					foreach (var parameter in layoutGroup.Params)
					{
						var firstLetter = (byte)parameter.Name[0];
						if (nameIndex[firstLetter] is List<TOKENTABLE.TokenBase_t> candidates)
						{
							// The match is exact and case-sensitive. The matched token is then
							// removed from its bucket, so a token named in several layout groups
							// joins only the first of them.
							if (candidates.FirstOrDefault(r => { return string.CompareOrdinal(r._name, parameter.Name) == 0; }) is TOKENTABLE.TokenBase_t candidate)
							{
								// A group's list is created on its first matched parameter, so
								// layout groups with no tokens in the table get no entry. A layout
								// group name seen earlier reuses its list.
								if (tempGroup == null && tempGroups.TryGetValue(layoutGroup.Name, out tempGroup) == false)
								{
									tempGroup = new List<TOKENTABLE.TokenBase_t>();
									tempGroups[layoutGroup.Name] = tempGroup;
								}
								tempGroup.Add(candidate);
								nameIndex[firstLetter].Remove(candidate);
							}
						}
					}
				}

				// Any remaining parameters from the table we don't have descriptions for, add to a common sub-group
                List<TOKENTABLE.TokenBase_t> otherGroup = null;
				// Leftovers are appended bucket by bucket, so "other" is ordered by first byte and
				// then by table order. For example, with tokens "XA", "AB" and "VL" and a layout
				// listing only "VL", "other" holds "AB" then "XA".
				foreach (var remaining in nameIndex)
				{
					if (remaining != null && remaining.Count > 0)
					{
						if (otherGroup == null)
						{
							otherGroup = new List<TOKENTABLE.TokenBase_t>();
							tempGroups["other"] = otherGroup;
						}
						otherGroup.AddRange(remaining);
					}
				}

				_tokenGroupsInternal.Clear();

				foreach (var pair in tempGroups)
				{
					_tokenGroupsInternal.Add(pair.Key, pair.Value);
				}

                // After the groups are rebuilt, the view is replaced with a fresh one over the
                // same dictionary.
                _tokenGroups = new ReadOnlyDictionary<string, IEnumerable<TOKENTABLE.TokenBase_t>>(_tokenGroupsInternal);

                return true;
            }
        }

		public void Reset()
		{
			lock (_tokens)
			{
				_tokens.Clear();
				_modifiers.Clear();
				_tokenGroupsInternal.Clear();
			}
		}
    }
}
