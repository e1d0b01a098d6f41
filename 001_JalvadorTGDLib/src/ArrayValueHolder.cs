using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Jalvador.TGDLib {
    /// <summary>
    /// An array value (type name "T[]"), kept as one value holder per element. In the file it is
    /// &lt;array dims="n[,m...]"&gt; with an &lt;element index="i"&gt; per element that has a
    /// value, the index being the flat position that the HMI client splits back into indices.
    /// </summary>
    public class ArrayValueHolder : ValidatableBase, ITGDValueHolder, IFindReplace {
        private const string _keyArray = "array";
        private const string _keyDims = "dims";
        private const string _keyElement = "element";
        private const string _keyIndex = "index";

        private string _typeName;
        private int[] _dims;
        private ITGDValueHolder[] _items;

        public string TypeName { get { return _typeName; } }

        private string ElementTypeName {
            get { return _typeName.Substring(0, _typeName.LastIndexOf('[')); }
        }

        private ArrayValueHolder(string typeName, int[] dims, ITGDValueHolder[] items) {
            _typeName = typeName;
            _dims = dims;
            _items = items;
        }

        /// <summary>
        /// An array of typeName with no element set yet; dims as in the file, e.g. "3" or "2,4".
        /// </summary>
        public ArrayValueHolder(string dims, string typeName)
            : this(typeName, dims.Split(',').Select(d => int.Parse(d.Trim())).ToArray(), null) {
            _items = new ITGDValueHolder[_dims.Aggregate(1, (a, d) => a * d)];
        }

        /// <summary>
        /// The elements by flat index; enumerating gives the elements that have a value, in index
        /// order.
        /// </summary>
        public ElementList Elements {
            get { return new ElementList(_items); }
        }

        public class ElementList : IEnumerable<KeyValuePair<int, ITGDValueHolder>> {
            private readonly ITGDValueHolder[] _items;

            internal ElementList(ITGDValueHolder[] items) {
                _items = items;
            }

            public ITGDValueHolder this[int index] {
                get { return _items[index]; }
                set { _items[index] = value; }
            }

            public IEnumerator<KeyValuePair<int, ITGDValueHolder>> GetEnumerator() {
                for (int i = 0; i < _items.Length; i++) {
                    if (_items[i] != null) {
                        yield return new KeyValuePair<int, ITGDValueHolder>(i, _items[i]);
                    }
                }
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
                return GetEnumerator();
            }
        }

        /// <summary>
        /// Splits a flat index into one index per dimension the way the HMI client does.
        /// </summary>
        private static int[] GetIndices(int[] dims, int flatIndex) {
            int rank = dims.Length;
            int[] indices = new int[rank];
            for (int i = 0; i < rank; i++) {
                indices[rank - i - 1] = flatIndex % dims[rank - i - 1];
                flatIndex /= dims[rank - i - 1];
            }
            return indices;
        }

        /// <summary>
        /// Returns null when there is no "array" child, or the type name is no array type, so the
        /// factory can go on to the next reader.
        /// </summary>
        public static ITGDValueHolder ReadFromXML(System.Xml.XmlElement element, string targetType, TGDData.UknownXmlNodeHandler issueReport) {
            var arrayXml = element[_keyArray];
            if (arrayXml == null || targetType == null || !targetType.IsArrayType() || targetType.LastIndexOf('[') <= 0) {
                return null;
            }

            int[] dims;
            try {
                dims = arrayXml.GetAttribute(_keyDims).Split(',').Select(d => int.Parse(d.Trim())).ToArray();
            }
            catch (FormatException) {
                if (issueReport != null) {
                    issueReport(arrayXml, _keyArray);
                }
                return null;
            }

            var holder = new ArrayValueHolder(targetType, dims, new ITGDValueHolder[dims.Aggregate(1, (a, d) => a * d)]);
            foreach (var child in arrayXml.ChildNodes.OfType<System.Xml.XmlElement>()) {
                int index;
                if (child.Name != _keyElement || !int.TryParse(child.GetAttribute(_keyIndex), out index) ||
                    index < 0 || index >= holder._items.Length) {
                    if (issueReport != null) {
                        issueReport(child, _keyArray);
                    }
                    continue;
                }
                holder._items[index] = TGDValueHolderFactory.ReadFromXML(child, holder.ElementTypeName, issueReport);
            }
            return holder;
        }

        /// <summary>
        /// Takes arrays only; anything else gives null so the next creator is tried.
        /// </summary>
        public static ITGDValueHolder Creator(object currentValue) {
            var array = currentValue as Array;
            if (array == null) {
                return null;
            }

            int[] dims = new int[array.Rank];
            for (int i = 0; i < dims.Length; i++) {
                dims[i] = array.GetLength(i);
            }
            string elementTypeName = array.GetType().GetElementType().FullName;
            var items = new ITGDValueHolder[array.Length];
            for (int i = 0; i < items.Length; i++) {
                items[i] = TGDValueHolderFactory.Create(array.GetValue(GetIndices(dims, i)), elementTypeName);
            }
            return new ArrayValueHolder(array.GetType().FullName, dims, items);
        }

        /// <summary>
        /// Null when the element type cannot be resolved.
        /// </summary>
        public object ConstructValue(IControlContext context) {
            var elementType = LoadedAssembly.ResolveType(null, ElementTypeName);
            if (elementType == null) {
                return null;
            }
            var array = Array.CreateInstance(elementType, _dims);
            for (int i = 0; i < _items.Length; i++) {
                if (_items[i] != null) {
                    array.SetValue(_items[i].ConstructValue(context), GetIndices(_dims, i));
                }
            }
            return array;
        }

        public void WriteToXML(IXmlWriter writer) {
            writer.WriteStartElement(_keyArray);
            writer.WriteAttributeString(_keyDims, String.Join(",", _dims));
            for (int i = 0; i < _items.Length; i++) {
                if (_items[i] != null) {
                    writer.WriteStartElement(_keyElement);
                    writer.WriteAttributeString(_keyIndex, i.ToString());
                    _items[i].WriteToXML(writer);
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
        }

        public void ExecuteActionRecursive(Action<ITGDValueHolder> action) {
            action(this);
            foreach (var item in _items) {
                if (item != null) {
                    item.ExecuteActionRecursive(action);
                }
            }
        }

        public bool TransformValue(float scaleX, float translateX, float scaleY, float translateY, HMIValueScaing mode) {
            bool transformed = false;
            foreach (var item in _items) {
                if (item != null && item.TransformValue(scaleX, translateX, scaleY, translateY, mode)) {
                    transformed = true;
                }
            }
            return transformed;
        }

        public ITGDValueHolder Clone() {
            return new ArrayValueHolder(_typeName, (int[])_dims.Clone(), _items.Select(x => x != null ? x.Clone() : null).ToArray());
        }

        private ITGDValueHolder ItemAt(SearchPath.Node node) {
            int index;
            if (node.NodeName == SearchPath.nArray && node.SelectedToInt(out index) && index >= 0 && index < _items.Length) {
                return _items[index];
            }
            return null;
        }

        #region IFindReplace
        public bool Replace(SearchPath path, int pathNode, Regex search, string replacement, IValidatorContext validator, string originalText, ReplaceHandler handler) {
            var item = ItemAt(path.ValuePath[pathNode]);
            return item != null && item.Replace(path, pathNode + 1, search, replacement, validator, originalText, handler);
        }

        /// <summary>
        /// The elements are searched only in a deep search; each gets an "@Array" node with its
        /// index.
        /// </summary>
        public int Find(Regex search, SearchPath path, IValidatorContext validator, List<FindReplaceResult> results, MatchHandler handler, bool deep) {
            int m = 0;
            if (deep) {
                for (int i = 0; i < _items.Length; i++) {
                    if (_items[i] != null) {
                        path.Add(SearchPath.nArray, SearchPath.sIndex, i);
                        m += _items[i].Find(search, path, validator, results, handler, true);
                        path.RemoveLast();
                    }
                }
            }
            return m;
        }

        public IEnumerable<FindReplaceTarget> EnumFindReplaceTargets(SearchPath path) {
            var targets = new List<FindReplaceTarget>();
            for (int i = 0; i < _items.Length; i++) {
                if (_items[i] != null) {
                    var itemPath = path.Clone();
                    itemPath.Add(SearchPath.nArray, SearchPath.sIndex, i);
                    targets.Add(new FindReplaceTarget(_items[i], itemPath));
                }
            }
            return targets;
        }
        #endregion // IFindReplace

        #region IPathNode
        public IPathNode NextPathNode(SearchPath.Node node) {
            return ItemAt(node);
        }
        #endregion // IPathNode

        #region IWalkChildren
        public TraverseResult WalkChildren(NodeWalkerDelegate handler, SearchPath location) {
            TraverseResult result = TraverseResult.Continue;
            SearchPath.Node childNode = location.SafeAdd();
            for (int i = 0; i < _items.Length; i++) {
                if (_items[i] != null) {
                    childNode.SafeSet(SearchPath.nArray, SearchPath.sIndex, i);
                    result = handler(_items[i], location);
                    if (result == TraverseResult.Stop) {
                        break;
                    }
                }
            }
            location.SafeRemoveLast();
            return result;
        }
        #endregion // IWalkChildren

        #region ValidatableBase
        public override IEnumerable<string> PrivateValidationErrors {
            get { return null; }
        }
        public override bool ValidateNodeData(IValidatorContext validator, string contextControlName, SearchPath location) {
            return true;
        }
        #endregion // ValidatableBase
    }
}
