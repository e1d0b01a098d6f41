using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.TOKENTABLE;
using Jalvador.PlugIns.OscilloscopeTool.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.OscilloscopeTool {
    /// <summary>
    /// Collects the parameters the scope can record on the connected controller and organizes them in a tree.
    /// </summary>
    public class ParamsInfos : IDisposable {
        #region Nested types

        /// <summary>
        /// A menu node. A node without children is a leaf; on the root, such leaves are the
        /// recent-parameter memory, while group nodes always have children.
        /// </summary>
        public class TreeParamItem {
            #region Properties

            public string Name { get; private set; }

            public IEnumerable<TreeParamItem> Children {
                get { return _children; }
            }

            /// <summary>
            /// The remembered memory size (number of items).
            /// </summary>
            public int MaxRecent {
                get { return _maxRecent; }
                // Lowering the limit at once drops the oldest leaves beyond the new size.
                set {
                    if (_maxRecent != value) {
                        _maxRecent = value;
                        RemoveLeastRecent();
                    }
                }
            }

            #endregion

            #region Fields

            private ObservableCollectionEx<TreeParamItem> _children;
            private int _recentAge;

            /// <summary>
            /// Four recent parameters are kept unless MaxRecent is changed.
            /// </summary>
            private int _maxRecent = 4;

            private const string _keyRecentParamNames = "RecentParamNames";
            private const string _keyParam = "Param";
            private const string _keyName = "Name";
            private const string _keyAge = "Age";

            #endregion

            public TreeParamItem(string name) {
                Name = UppercaseWords(name);
            }

            /// <summary>
            /// Creates new child item and adds it to <see cref="_children"/>.
            /// </summary>
            /// <returns>The new child item.</returns>
            public TreeParamItem Add(string childName) {
                if (_children == null) {
                    _children = new ObservableCollectionEx<TreeParamItem>();
                }

                var childItem = new TreeParamItem(childName);
                _children.Add(childItem);
                return childItem;
            }

            public void AddRange(IEnumerable<string> childrenNames) {
                foreach (string name in childrenNames) {
                    Add(name);
                }
            }

            /// <summary>
            /// We use the tree's root item as a memory to remember the recently used parameter values, so we can
            /// present them as quick access.
            /// </summary>
            /// <param name="name">The new item.</param>
            /// <param name="age">The age of the new item.</param>
            public void AddToRecent(string name, int age) {
                // With MaxRecent at zero or below nothing is added, and RemoveLeastRecent below
                // then drops every leaf.
                if (MaxRecent > 0) {
                    if (_children != null) {
                        bool needsToBeAdded = true;
                        for (int i = 0; i < _children.Count; i++) {
                            TreeParamItem child = _children[i];
                            // Group nodes are skipped; only leaves are aged and compared, so a new
                            // name is placed in alphabetical order among the leaves only.
                            if (child._children == null) {
                                // Guaranteed to be a Value item:
                                child._recentAge++;
                                // Names compare case-insensitively, so "speed" and "SPEED" share a
                                // single recent entry.
                                int comparison = string.Compare(child.Name, name, StringComparison.InvariantCultureIgnoreCase);
                                if (comparison == 0) {
                                    // The right item is already there, so just adjust its age:
                                    child._recentAge = age;
                                    needsToBeAdded = false;
                                } else if (comparison > 0 && needsToBeAdded) {
                                    // The name omes before the current item's Name, so insert it here:
                                    _children.Insert(i, new TreeParamItem(name) { _recentAge = age });
                                    needsToBeAdded = false;
                                    // Skip the current item, already aged, now moved to i + 1:
                                    i++;
                                }
                            }
                        }

                        if (needsToBeAdded) {
                            // Add new TreeParamItem as last:
                            TreeParamItem newItem = Add(name);
                            newItem._recentAge = age;
                        }
                    } else {
                        TreeParamItem newItem = Add(name);
                        newItem._recentAge = age;
                    }
                }
                RemoveLeastRecent();
            }

            private void RemoveLeastRecent() {
                if (_children == null) {
                    return;
                }
                // Sorted by ascending age, the newest first, so Skip(MaxRecent) picks exactly the
                // oldest leaves to drop.
                IOrderedEnumerable<TreeParamItem> haveAge = _children.Where(child => child._children == null)
                    .OrderBy(child => child._recentAge); // Sorted so that the most recent is first!
                // The query runs again on each use; ToArray takes a snapshot before removal,
                // because removing while the query enumerates _children would throw.
                if (haveAge.Count() > MaxRecent) {
                    // Cut off extra leaves to ensure defined tree size:
                    foreach (TreeParamItem extraLeaf in haveAge.Skip(MaxRecent).ToArray()) {
                        _children.Remove(extraLeaf);
                    }
                }
            }

            /// <summary>
            /// Sets the first letter of every word in the <paramref name="input"/> to uppercase.
            /// Based on:
            /// http://stackoverflow.com/questions/4405239/upper-case-first-letter-of-every-word-in-a-string
            /// </summary>
            private static string UppercaseWords(string input) {
                // A null or empty name, as given to the root, is returned as it is.
                if (string.IsNullOrEmpty(input)) {
                    return input;
                }

                char[] chars = null;
                var nextCharShallBeUpper = true;
                for (int i = 0; i < input.Length; i++) {
                    char c = input[i];
                    if (char.IsWhiteSpace(c)) {
                        nextCharShallBeUpper = true;
                    } else if (nextCharShallBeUpper) {
                        nextCharShallBeUpper = false;
                        if (char.IsLower(c)) {
                            // The array is only made at the first change, so a name that needs no
                            // change is returned as the same string.
                            chars = chars ?? input.ToCharArray();
                            chars[i] = char.ToUpper(c);
                        }
                    }
                }
                return chars == null ? input : new string(chars);
            }

            /// <summary>
            /// Returns null when there is no recent leaf, so the caller can skip writing an empty
            /// element.
            /// </summary>
            public XElement ToXML() {
                if (_children == null) {
                    return null;
                }

                IEnumerable<XElement> xelements = _children.Where(child => child._children == null)
                    .Select(child => new XElement(_keyParam, new XAttribute(_keyName, child.Name),
                        new XAttribute(_keyAge, child._recentAge)));
                return xelements.Count() > 0 ? new XElement(_keyRecentParamNames, xelements) : null;
            }

            /// <summary>
            /// Leaves are dropped and then re-added through AddToRecent, so the stored ages and the
            /// MaxRecent limit apply again.
            /// </summary>
            public void OnFromXML(XElement xeContent) {
                if (_children == null) {
                    return;
                }

                // Erase memory clue (as it shall be rebuilt from <paramref name="xeContent"/>):
                foreach (TreeParamItem child in _children.Where(child => child._children == null).ToArray()) {
                    _children.Remove(child);
                }

                XElement xeRecentParamNames = xeContent.Element(_keyRecentParamNames);
                if (xeRecentParamNames != null) {
                    IEnumerable<XElement> xeParams = xeRecentParamNames.Elements(_keyParam);
                    if (xeParams != null && xeParams.Count() > 0) {
                        foreach (XElement xeParam in xeParams) {
                            string name = xeParam.GetAttributeValueOrDefault(_keyName, default(string));
                            int age = xeParam.GetAttributeValueOrDefault(_keyAge, -1);
                            // Entries with no name or with a missing or negative age are ignored.
                            if (!string.IsNullOrEmpty(name) && age >= 0) {
                                AddToRecent(name, age);
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region Constants

        internal const string _pnIN = "IN";
        internal const string _pnOUT = "OUT";
        internal const string _pnAIN = "AIN";
        internal const string _pnAINBI = "AINBI";
        internal const string _pnAOUT = "AOUT";
        internal const string _pnTABLE = "TABLE";

        #endregion

        #region Properties

        /// <summary>
        /// Returns all <see cref="ParamInfoBase"/> items in a flat (non-hierarchical) list.
        /// Needed only temporarily to build the hierarchical tree from <see cref="Root"/>.
        /// </summary>
        public IEnumerable<ParamInfoBase> FlatList {
            get { return _flatList; }
        }

        /// <summary>
        /// This hierarchical tree structure is needed for the Combobox to get its drop-down Popup menu content to
        /// show organized by item types and subtypes.
        /// </summary>
        public TreeParamItem Root {
            get { return _root; }
        }

        /// <summary>
        /// Contains various index values and descriptions over a wide spectrum of values.
        ///
        /// The Combobox item goes there to find a suitable index range for the new scope parameter selected.
        /// </summary>
        public ContextIndexRanges CIR {
            get { return _cir; }
        }

        #endregion

        #region Fields

        private List<ParamInfoBase> _flatList = new List<ParamInfoBase>();
        private TreeParamItem _root = new TreeParamItem(null);
        private ContextIndexRanges _cir;

        /// <summary>
        /// Matches the names of the AIN, AINBI, AOUT and INPUTS families that are added separately
        /// below. The pattern is not anchored, so it also matches within longer names.
        /// </summary>
        private static readonly Regex _regexKnownParam = new Regex(@"((AIN|AINBI|AOUT)[0-3]|INPUTS[01])",
            RegexOptions.Compiled | RegexOptions.CultureInvariant);

        #endregion

        /// <summary>
        /// Order matters: the index ranges must exist before the parameters that refer to them, and
        /// the tree is only built from the full flat list at the end.
        /// </summary>
        public ParamsInfos(IController controller) {
            _cir = new ContextIndexRanges(controller);


            Add(new ParamInfoDigitalInput(_cir._IN_Indices));
            if (controller.SupportsFeature("ScopeCanUseREAD_OP")) {
                Add(new ParamInfoDigitalOutput(_cir._OUT_Indices));
            }

            bool scopeCanUseAIN = controller.SupportsFeature("ScopeCanUseAIN");
            Add(new ParamInfoAnalogueInputChannel("AIN", scopeCanUseAIN, _cir._AIN_Indices));
            // AIN and AINBI both use the analogue input range.
            Add(new ParamInfoAnalogueInputChannel(_pnAINBI, scopeCanUseAIN, _cir._AIN_Indices));

            bool scopeCanUseAOUT = controller.SupportsFeature("ScopeCanUseAOUT");
            Add(new ParamInfoAnalogueOutputChannel(scopeCanUseAOUT, _cir._AOUT_Indices));

            Add(new ParamInfoTABLE(_cir._TABLE_Indices));

            if (controller.SupportsFeature("DeviceVars")) {
                foreach (Known.DeviceVar dv in Known.DeviceVars) {
                    Add(new ParamInfoDV_Channel(dv.Name, _cir._DV_Indices));
                }
            }

            #region Add SYSTEM VARIABLES

            var tt = controller.TokenTable;
            // The result is discarded; the call only forces the tokens to be enumerated before the
            // filters below run.
            tt.Tokens.Count();

            IEnumerable<TokenModifier_t> modifiers = tt.FilterTokens<TokenModifier_t>();
            IEnumerable<TokenSystemVariable_t> sv_tokens = tt.FilterTokens<TokenSystemVariable_t>(
                sv => sv._isScopeVariable && !IsKnownParam(sv._name));

            bool supportsScopableTokenTableFlag = controller.SupportsFeature("ScopableTokenTableFlag");

            // Without the scope flag or any matching variable, only the variables whose modifier
            // set equals the AXIS mask alone are offered.
            if (supportsScopableTokenTableFlag && sv_tokens.Count() > 0) {
                // Iterate the BIG list of all system variables
                foreach (TokenSystemVariable_t token in sv_tokens) {
                    uint modifierSetForToken = token._modifierSet;
                    if (modifierSetForToken == 0) {
                        // The easy path: This variabble has no modifiers. Add it.
                        Add(new ParamInfoSystemVariable(token._name));
                    } else {
                        // Find and add modifier for this variable:
                        // (This is a hack to overcome the fact that the various axis values etc. have not been transferred
                        // in the context block setup.  We have detected each modifier to be used with each variable by their
                        // bit positions, and can then set them in each context, i.e. for each immediate variable.
                        foreach (var modifier in modifiers) {
                            // _modifierSet is a bit mask, so a variable can match several
                            // modifiers and is added once per modifier, with that modifier's index
                            // range.
                            if ((modifierSetForToken & modifier._modifierSet) != 0) {
                                switch (modifier._name) {
                                    case "AXIS":
                                        Add(new ParamInfoSystemVariableWithModifier(token._name,
                                            Localizable.StrAxis,
                                            modifier._name, _cir._AxisIndices));
                                        break;
                                    case "SLOT":
                                        Add(new ParamInfoSystemVariableWithModifier(token._name,
                                            Localizable.StrSlot,
                                            modifier._name, _cir._SlotIndices));
                                        break;
                                    case "PROC":
                                        Add(new ParamInfoSystemVariableWithModifier(token._name,
                                            Localizable.StrProcess,
                                            modifier._name, _cir._ProcIndices));
                                        break;
                                    case "PORT":
                                        Add(new ParamInfoSystemVariableWithModifier(token._name,
                                            Localizable.StrPort, modifier._name,
                                            _cir._PortIndices));
                                        break;
                                    default:
                                        Logger.LogMessage(LogMessageType.Warning,
                                            String.Format(Localizable.StrSystemVariable_0_SkippedForUnknownModifier_1_,
                                                token._name, modifier._modifierSet));
                                        break;
                                }
                            }
                        }
                    }
                }
            } else { // scopableTokenTableFlag not supported
                uint modifierAxis = tt.GetModifierMask("AXIS");
                foreach (TokenSystemVariable_t token in tt.FilterTokens<TokenSystemVariable_t>(
                    sv => sv._modifierSet == modifierAxis)) {
                    Add(new ParamInfoSystemVariableWithModifier(token._name, Localizable.StrAxis, "AXIS",
                        _cir._AxisIndices));
                }
            }

            #endregion

            // Groups are sorted by their localized type name, so the order of the top-level menu
            // follows the UI language.
            foreach (IGrouping<string, ParamInfoBase> gruppedByType in _flatList.GroupBy(pi => pi.Type)
                .OrderBy(pig_ => pig_.Key)) {
                if (gruppedByType.Key == Localizable.StrAxis) {
                    TreeParamItem axisItem = _root.Add(gruppedByType.Key);
                    // The "All" node lists every axis parameter, so a parameter also shown in a
                    // layout group appears twice in the tree.
                    axisItem.Add(Localizable.StrAll).AddRange(CreateSubNodes(gruppedByType));

                    AxisParametersLayout.Group[] axisGroups = AxisParametersLayout.Instance.Groups;
                    foreach (AxisParametersLayout.Group grp in axisGroups.OrderBy(gr => gr.Name)) {
                        if (grp.Params != null && grp.Params.Length > 0 && grp.IsVisible) {
                            // An inner join: layout parameters that the controller does not offer
                            // are left out, and a group without matches gets no node.
                            IEnumerable<string> subNodes = grp.Params.Select(pg => new { pg, pg.Name })
                                .Join(gruppedByType, a => a.Name, pi => pi.Name,
                                    (a, pi) => new { pg = a, pi = pi })
                                .OrderBy(a => a.pg.Name).Select(a => a.pi.Name);
                            if (subNodes.Count() > 0) {
                                axisItem.Add(grp.Name).AddRange(subNodes);
                            }
                        }
                    }

                    IEnumerable<string> extras = gruppedByType.Select(pi => new { pi, name = pi.Name })
                        .Where(a => axisGroups.All(grp => grp.Params == null || grp.Params.All(param => param.Name != a.name)))
                        .OrderBy(a => a.name).Select(a => a.name);
                    if (extras.Any()) {
                        axisItem.Add(Localizable.StrOther).AddRange(extras);
                    }
                } else {
                    _root.Add(gruppedByType.Key).AddRange(CreateSubNodes(gruppedByType));
                }
            }
        }

        private static IEnumerable<string> CreateSubNodes(IEnumerable<ParamInfoBase> pig) {
            return pig.Select(pi => new { pi, name = pi.Name }).OrderBy(a => a.name).Select(a => a.name);
        }

        private void Add(ParamInfoBase paramInfo) {
            _flatList.Add(paramInfo);
        }


        /// <summary>
        /// Exclude parameters that are already suggested; they would add useless duplicates.
        /// </summary>
        private static bool IsKnownParam(string name) {
            return !string.IsNullOrEmpty(name) && _regexKnownParam.IsMatch(name);
        }

        #region Forwardings of "QuickAccess" memory

        public void AddToRecent(string name) {
            // Age 0 marks the entry as the newest; the others age as AddToRecent passes them.
            _root.AddToRecent(name, 0);
        }

        public XElement ToXML() {
            return _root.ToXML();
        }

        public void OnFromXML(XElement xeContent) {
            _root.OnFromXML(xeContent);
        }

        #endregion



        public void Dispose() {
            // Only the parameter objects are released; the tree and its recent memory stay as they
            // are.
            _cir.Dispose();
            _flatList?.Clear();
        }
    }
}
