/*
 * Provides the value-holder layer for configuration values. It has type-name checks, a ranked
 * registry of reader and creator delegates that turns XML or live objects into value holders, and
 * three holder kinds: plain serialized strings, embedded component descriptors and opaque XML
 * elements. TGDValueHolderFactory tries the registered delegates from highest rank down and falls
 * back to an XmlElementValueHolder or a SimpleValueHolder. Tree helpers gather validation errors,
 * resolve search paths and register references by walking children through IPathNode. A thin XML
 * writer wrapper and parsers for alias groups make up the rest.
 */
using System; // Delegates


using System.Collections; // Support stuff
using System.Collections.Generic; // Lists
using System.Linq;
using System.Text; // StringBuilder
using System.Text.RegularExpressions;


namespace Jalvador.TGDLib {
    /// <summary>
    /// Compares full type names as strings, ignoring case, so callers can classify values without
    /// loading the types. The String.Equals checks return false for a null name.
    /// </summary>
    public static class TypeCheckExtensions {
        public const string StringTypeName = "System.String";
        public const string Int32TypeName = "System.Int32";
        public const string ImageTypeName = "System.Drawing.Image";
        public const string BitmapTypeName = "System.Drawing.Bitmap";
        public const string ImageArrayTypeName = "System.Drawing.Image[]";
        public const string BitmapArrayTypeName = "System.Drawing.Bitmap[]";
        public const string ColorTypeName = "System.Drawing.Color";
        public const string FontTypeName = "System.Drawing.Font";
        public const string ControlTypeName = "System.Windows.Forms.Control";

        public const string JalvadorPadding = "Jalvador.HMI.Support.Padding";
        public const string JalvadorCellLocation = "Jalvador.HMI.Support.CellLocation";

        public const string JalvadorKeyhookListEditor = "Jalvador.TGDLib.TGDData+KeyHookList";
        public const string JalvadorKeyhookListClient = "Jalvador.HMI.Support.KeyHookList";

        public const string JalvadorDataGridName = "Jalvador.HMI.Controls.TVBDataGrid";
        public const string JalvadorAlarmListName = "Jalvador.HMI.Controls.TVBAlarmList";
        public const string JalvadorRecipeListName = "Jalvador.HMI.Controls.TVBRecipeList";

        public const string JalvadorDataGridBaseColumnName = "Jalvador.HMI.Controls.TVBDataGridColumnBase";
        public const string JalvadorDataGridColumn_BaseName = "Jalvador.HMI.Support.TVBDataGridColumn";
        public const string JalvadorDataGridTextColumnName = "Jalvador.HMI.Support.TVBDataGridColumnTextBound";
        public const string JalvadorDataGridImageAndLabelColumnName = "Jalvador.HMI.Support.TVBDataGridColumnImageWithLabelBound";
        public const string JalvadorDataGridProgressBarColumnName = "Jalvador.HMI.Support.TVBDataGridColumnProgressBarBound";
        public const string JalvadorDataGridDateTimeColumnName = "Jalvador.HMI.Support.TVBDataGridColumnDateTime";

        /// <summary>
        /// True only for the three exact grid control names; a derived or differently named type
        /// does not match.
        /// </summary>
        public static bool IsDataGridType(this string typeName) { 
            return
                String.Equals(typeName, JalvadorDataGridName, StringComparison.OrdinalIgnoreCase) ||
                String.Equals(typeName, JalvadorAlarmListName, StringComparison.OrdinalIgnoreCase) ||
                String.Equals(typeName, JalvadorRecipeListName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Prefix match, so any name that begins with the column base name also matches, for
        /// example the text, image-with-label, progress-bar and date-time column names above. A
        /// null typeName throws.
        /// </summary>
        public static bool IsDataGridColumnType(this string typeName) { 
            return
                typeName.StartsWith(JalvadorDataGridColumn_BaseName, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsArrayType(this string typeName) {
            // Any name ending in "]" counts as an array, so "System.Drawing.Image[]" is true and
            // "System.Drawing.Image" is false. A null name throws.
            return typeName.EndsWith("]");
        }
        public static bool IsArrayType(this ITGDValueHolder valueHolder) {
            return IsArrayType(valueHolder.TypeName);
        }

        public static bool IsImageType(this string typeName) {
            return String.Equals(typeName, ImageTypeName, StringComparison.OrdinalIgnoreCase) ||
                String.Equals(typeName, BitmapTypeName, StringComparison.OrdinalIgnoreCase);
        }
        public static bool IsImageType(this ITGDValueHolder valueHolder) {
            return IsImageType(valueHolder.TypeName);
        }

        public static bool IsImageArrayType(this string typeName) {
            return String.Equals(typeName, ImageArrayTypeName, StringComparison.OrdinalIgnoreCase) ||
                String.Equals(typeName, BitmapArrayTypeName, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsControlType(this string typeName) {
            return String.Equals(typeName, ControlTypeName, StringComparison.OrdinalIgnoreCase);
        }
        public static bool IsControlType(this ITGDValueHolder valueHolder) {
            return IsControlType(valueHolder.TypeName);
        }

        public static bool IsColorType(this string typeName) {
            return String.Equals(typeName, ColorTypeName, StringComparison.OrdinalIgnoreCase);
        }
        public static bool IsColorType(this ITGDValueHolder valueHolder) {
            return IsColorType(valueHolder.TypeName);
        }

        public static bool IsKeyHooksType(this string typeName) {
            return
                String.Equals(typeName, JalvadorKeyhookListClient, StringComparison.OrdinalIgnoreCase) ||
                String.Equals(typeName, JalvadorKeyhookListEditor, StringComparison.OrdinalIgnoreCase);
        }
    }

    public static class TGDValueHolderFactory {
        /// <summary>
        /// Keeps values sorted by rank, highest first, with each value held at most once. Equality
        /// is decided by the value's Equals, which for delegates compares the target and method.
        /// </summary>
        private class ValueWithRank<TValue> : IEnumerable<Tuple<int,TValue>> {
            private List<Tuple<int, TValue>> _list = new List<Tuple<int, TValue>>();

            public void RegisterValue(int rank, TValue value) {
                // Looks for the value already registered. Registering it again with the same rank
                // changes nothing, and a different rank moves it.
                var entry = _list.FirstOrDefault(p => p.Item2.Equals(value));
                if( entry != null ) { 
                    if( entry.Item1 == rank ) { 
                        return;
                    }
                    _list.Remove(entry);
                }
                _list.Add(Tuple.Create(rank, value));
                // Sorts in descending order of rank, so an entry of rank int.MaxValue comes before
                // one of rank 0. List.Sort is not stable, so the order among equal ranks is not
                // guaranteed.
                _list.Sort((l,r) => r.Item1-l.Item1);
            }

            public IEnumerator<Tuple<int, TValue>> GetEnumerator() {
                return _list.GetEnumerator();
            }
            IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        }

        /// <summary>
        /// Readers turn an XML element into a holder, or return null to let the next reader try.
        /// </summary>
        private static ValueWithRank<Func<System.Xml.XmlElement, string, TGDData.UknownXmlNodeHandler, ITGDValueHolder>> _readers = 
            new ValueWithRank<Func<System.Xml.XmlElement, string, TGDData.UknownXmlNodeHandler, ITGDValueHolder>>();
        /// <summary>
        /// Creators wrap a live object in a holder, or return null when they do not handle it.
        /// </summary>
        private static ValueWithRank<Func<object, ITGDValueHolder>> _creators = 
            new ValueWithRank<Func<object, ITGDValueHolder>>();

        /// <summary>
        /// Registers the key-hook list handlers at int.MaxValue so they run before the array and
        /// component handlers at rank 0.
        /// </summary>
        static TGDValueHolderFactory() { 
            RegisterReader(int.MaxValue, TGDData.KeyHookList.ReadFromXML);
            RegisterReader(0, ArrayValueHolder.ReadFromXML);
            RegisterReader(0, ComponentValueHolder.ReadFromXML);

            RegisterCreator(int.MaxValue, TGDData.KeyHookList.Creator);
            RegisterCreator(0, ArrayValueHolder.Creator);
        }

        public static void RegisterCreator(int rank, Func<object, ITGDValueHolder> creator) {
            _creators.RegisterValue(rank, creator);
        }

        public static void RegisterReader(int rank, Func<System.Xml.XmlElement, string, TGDData.UknownXmlNodeHandler, ITGDValueHolder> reader) { 
            _readers.RegisterValue(rank, reader);
        }

        /// <summary>
        /// Tries each reader in rank order and returns the first non-null result. If none claims
        /// the element, one with child elements is kept whole as an XmlElementValueHolder, and one
        /// with non-empty text becomes a SimpleValueHolder of targetType. Otherwise it returns
        /// null. For example, &lt;v&gt;12&lt;/v&gt; with no reader match gives a SimpleValueHolder
        /// holding "12".
        /// </summary>
        public static ITGDValueHolder ReadFromXML(System.Xml.XmlElement element, string targetType, TGDData.UknownXmlNodeHandler issueReport) {
            foreach(var entry in _readers) { 
                var reading = entry.Item2(element, targetType, issueReport);
                if( reading != null ) {
                    return reading;
                }
            }

            if (element.ChildNodes.OfType<System.Xml.XmlElement>().Any()) { 
                // pass through xml element
                return new XmlElementValueHolder(element);
            }

            var valueText = element.InnerText;
            if( !String.IsNullOrEmpty(valueText) ) { 
                return new SimpleValueHolder(valueText, targetType);
            }

            return null;
        }

        /// <summary>
        /// A null value gives null before any creator runs. Otherwise the first creator that
        /// returns non-null wins, and the fallback serializes the object as a SimpleValueHolder
        /// with the given type name.
        /// </summary>
        public static ITGDValueHolder Create(object currentValue, string typeName) {
            if (currentValue == null) {
                return null;
            }
            
            foreach(var entry in _creators) { 
                var reading = entry.Item2(currentValue);
                if( reading != null ) {
                    return reading;
                }
            }

            return new SimpleValueHolder(currentValue, typeName);
        }
    }

    /// <summary>
    /// Holds a value as its serialized string plus a target type name. ConstructValue parses the
    /// string back into an object when it is needed.
    /// </summary>
    public class SimpleValueHolder : ValidatableBase, ITGDValueHolder, IFindReplace, INameChangeDependant {
        public string TypeName { get { return _targetTypeName; } }

        public string Value;

        private string _targetTypeName;

        /// <summary>
        /// At least one argument must be non-null; a null typeName falls back to the runtime type's
        /// full name. A string value with a type name binds to the other constructor, which stores
        /// the text without serializing it.
        /// </summary>
        public SimpleValueHolder(object value, string typeName = null) {
            if( value == null && typeName == null ) {
                throw new ArgumentNullException("value");
            }

            _targetTypeName = typeName ?? value.GetType().FullName;

            this.Value = Serializers.SerializeValue(value);
        }

        public SimpleValueHolder(string valueString, string typeName) {
            this._targetTypeName = typeName;
            this.Value = valueString;
        }

        /// <summary>
        /// If the type name does not resolve, the raw string is returned instead of a parsed
        /// object.
        /// </summary>
        public object ConstructValue(IControlContext context) { 
            var type = LoadedAssembly.ResolveType(null, _targetTypeName);
            if( type != null ) { 
                return Serializers.ParseValue(this.Value, type, context);
            }

            return this.Value;
        }

        public void WriteToXML(IXmlWriter writer) {
            // xml:space="preserve" can only be added while the start tag is still open, which is
            // what WriteState.Element means. It keeps whitespace in the value from being lost when
            // the file is read back.
            if( writer.WriteState == System.Xml.WriteState.Element && Utilities.HasWhiteSpaces(Value) ) { 
                writer.WriteAttributeString("xml", "space", null, "preserve");
            }
            writer.WriteValue(Value);
        }

        public bool TransformValue(float scaleX, float translateX, float scaleY, float translateY, HMIValueScaing mode) {
            object value;
            // The value is rebuilt with a null context, transformed, and serialized again only
            // when the transform reports a change; otherwise Value stays as it was.
            var transformed = Serializers.TransformValue(ConstructValue(null), scaleX, translateX, scaleY, translateY, mode, out value);
            if( transformed ) {
                this.Value = Serializers.SerializeValue(value);
            }
            return transformed;
        }


        public ITGDValueHolder Clone() {
            // Uses the string constructor, so the stored text is copied as-is without a parse and
            // re-serialize round trip.
            return new SimpleValueHolder(Value, TypeName);
        }


        public void ExecuteActionRecursive(Action<ITGDValueHolder> action) {
            action(this);
        }
        
        #region IFindReplace
        public bool Replace(SearchPath path, int pathNode, System.Text.RegularExpressions.Regex search, string replacement, IValidatorContext validator, string originalText, ReplaceHandler handler) {
            try { 
                // A null result means there was nothing to replace.
                var replaced = TGDData.Replace(Value, search, replacement, originalText, _targetTypeName, handler);
                if ( replaced == null ) { 
                    return false;
                }
                var type = LoadedAssembly.ResolveType(null, TypeName);
                // The new text is accepted only if it parses to a non-null value of the resolved
                // type. An unresolved type or a failed parse leaves Value unchanged and returns
                // false.
                if( type != null && Serializers.ParseValue(replaced, type, null) != null ) { 
                    Value = replaced;
                    return true;
                }
            }
            catch { 
                // if something's wrong with the parsing or regex magic, 
                // do not return an error to caller -- any value can be 
                // a string, so just pass parsed XML text on to xml editor
            }
            return false;
        }

        public int Find(Regex search, SearchPath path, IValidatorContext validator, List<FindReplaceResult> results, MatchHandler handler, bool deep) {
            // A leaf can match at most once, so the count is 1 or 0.
            return FindReplaceResult.AddMatch(Value, _targetTypeName, search, path, results, handler) ? 1 : 0;
        }

        public IEnumerable<FindReplaceTarget> EnumFindReplaceTargets(SearchPath path) {
            return null; // not a container node
        }
        #endregion // IFindReplace

        #region IPathNode
        public IPathNode NextPathNode(SearchPath.Node node) {
            return null;
        }
        #endregion // IPathNode

        #region IWalkChildren
        public TraverseResult WalkChildren(NodeWalkerDelegate handler, SearchPath location) {
            return TraverseResult.Continue;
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

        #region INameChangeDependant
        public virtual bool ApplyControlNameChange(string oldName, string newName) {
            var changed = false;
            if( !String.IsNullOrEmpty(Value) ) {
                var value = Value;
                // Value is copied to a local because a property-backed field cannot be passed by
                // ref directly, and it is written back only when a rename happened.
                if( Utilities.ApplyControlNameChange(ref value, oldName, newName) ) {
                    Value = value;
                    changed = true;
                }
            }
            return changed;
        }
        #endregion // INameChangeDependant
    }

    /// <summary>
    /// Wraps a nested component descriptor so a whole component can be stored as a property value.
    /// Searching, path resolution and child walking all pass through to the descriptor.
    /// </summary>
    public class ComponentValueHolder : ValidatableBase, ITGDValueHolder, IFindReplace {
        /// <summary>
        /// Reports the descriptor's control type, or null when there is no descriptor.
        /// </summary>
        public string TypeName {
            get {
                if ( Descriptor != null ) {
                    return Descriptor.ControlType;
                }
                return null;
            }
        }

        public ComponentDescriptor Descriptor {
            get;
            set;
        }

        public ComponentValueHolder(ComponentDescriptor descriptor) {
            Descriptor = descriptor;
        }

        public object ConstructValue(IControlContext context) {
            return null;
        }

        public void WriteToXML(IXmlWriter writer) {
            if (Descriptor != null) {
                Descriptor.WriteToXML(writer, TGDData.Compatibility_ValueHolder, true, null);
            }
        }

        /// <summary>
        /// Claims the element only when it has a child element named "component"; otherwise it
        /// returns null so the factory goes on to the next reader.
        /// </summary>
        public static ITGDValueHolder ReadFromXML(System.Xml.XmlElement element, string targetType, TGDData.UknownXmlNodeHandler issueReport) {
            var descriptorXml = element["component"];
            if (descriptorXml == null) {
                return null;
            }

            var descriptor = new ComponentDescriptor();
            descriptor.ReadFromXML(descriptorXml, issueReport);
            return new ComponentValueHolder(descriptor);
        }

        /// <summary>
        /// Runs the action on this holder and then on the value holder of every property found
        /// recursively through the descriptor's children. Descriptor must be non-null here.
        /// </summary>
        public void ExecuteActionRecursive(Action<ITGDValueHolder> action) {
            action(this);
            ExecuteActionRecursiveForDescriptor(Descriptor, action);
        }

        public void ExecuteActionRecursiveForDescriptor(ComponentDescriptor descriptor, Action<ITGDValueHolder> action) { 
            if (descriptor.Properties != null ) { 
                foreach(var property in descriptor.Properties) { 
                    if( property.Value != null) { 
                        property.Value.ExecuteActionRecursive(action);
                    }
                }
            }
            if( descriptor.Children != null ) { 
                foreach (var child in descriptor.Children) { 
                    ExecuteActionRecursiveForDescriptor(child, action);
                }
            }
        }

        public bool TransformValue(float scaleX, float translateX, float scaleY, float translateY, HMIValueScaing mode) {
            return false;
        }

        public ITGDValueHolder Clone() {
            // The clone refers to the same descriptor object, so changes through either holder are
            // seen by both.
            return new ComponentValueHolder(Descriptor);
        }

        #region IFindReplace
        /// <summary>
        /// Path segment that EnumFindReplaceTargets appends and Replace expects, which links the
        /// two.
        /// </summary>
        private const string _keyDescriptor = "Descriptor";

        /// <summary>
        /// Replaces only when the current path node names the descriptor, then passes the next node
        /// index on to the descriptor.
        /// </summary>
        public bool Replace(SearchPath path, int pathNode, System.Text.RegularExpressions.Regex search, string replacement, IValidatorContext validator, string originalText, ReplaceHandler handler) {
            return 
                path.ValuePath[pathNode].NodeName == _keyDescriptor &&
                Descriptor.Replace(path, pathNode+1, search, replacement, validator, originalText, handler);
        }

        public int Find(Regex search, SearchPath path, IValidatorContext validator, List<FindReplaceResult> results, MatchHandler handler, bool deep) {
            // Searches inside the component only when deep is true; a shallow search reports no
            // matches.
            return deep ? Descriptor.Find(search, path, validator, results, handler, deep) : 0;
        }

        public IEnumerable<FindReplaceTarget> EnumFindReplaceTargets(SearchPath path) {
            List<FindReplaceTarget> targets = new List<FindReplaceTarget>();
            var descriptorPath = path.Clone();
            descriptorPath.Add(_keyDescriptor);
            FindReplaceTarget descriptorTarget = new FindReplaceTarget(Descriptor, descriptorPath);
            targets.Add(descriptorTarget);

            return targets;
        }
        #endregion // IFindReplace

        #region IPathNode
        public IPathNode NextPathNode(SearchPath.Node node) {
            return Descriptor.NextPathNode(node);
        }
        #endregion // IPathNode

        #region IWalkChildren
        public TraverseResult WalkChildren(NodeWalkerDelegate handler, SearchPath location) {
            return Descriptor.WalkChildren(handler, location);
        }
        #endregion // IWalkChildren.

        #region ValidatableBase 
        public override IEnumerable<string> PrivateValidationErrors {
            get { return null; }
        }
        public override bool ValidateNodeData(IValidatorContext validator, string contextControlName, SearchPath location) { 
            return true;
        }
        #endregion // ValidatableBase
    }

    /// <summary>
    /// Keeps an XML element that no reader understood, so it can be written back without being
    /// interpreted. It takes part in no search, replace, transform or validation.
    /// </summary>
    public class XmlElementValueHolder : ValidatableBase, ITGDValueHolder, IFindReplace {
        private System.Xml.XmlElement _element;

        public string TypeName { 
            get { return null; } 
        }

        public XmlElementValueHolder(System.Xml.XmlElement element) {
            _element = element;
        }
        public object ConstructValue(IControlContext context) {
            return null;
        }

        public void WriteToXML(IXmlWriter writer) {
            // Writes the element's whole markup through the writer's value path rather than as
            // child nodes.
            writer.WriteValue(_element.OuterXml);
        }

        public void ExecuteActionRecursive(Action<ITGDValueHolder> action) {
            action(this);
        }

        public bool TransformValue(float scaleX, float translateX, float scaleY, float translateY, HMIValueScaing mode) {
            return false;
        }

        public ITGDValueHolder Clone() {
            // XmlNode.Clone copies the element with all its descendants, so the clone does not
            // share nodes with the original.
            return new XmlElementValueHolder(_element != null ? (System.Xml.XmlElement)_element.Clone() : null);
        }
        #region IFindReplace

        public bool Replace(SearchPath path, int pathNode, System.Text.RegularExpressions.Regex search, string replacement, IValidatorContext validator, string originalText, ReplaceHandler handler) {
            return false;
        }

        public int Find(Regex search, SearchPath path, IValidatorContext validator, List<FindReplaceResult> results, MatchHandler handler, bool deep) {
            return 0;
        }

        public IEnumerable<FindReplaceTarget> EnumFindReplaceTargets(SearchPath path) {
            return null;   // this node is not a container
        }
        #endregion // IFindReplace

        #region IPathNode
        public IPathNode NextPathNode(SearchPath.Node node) {
            return null;
        }
        #endregion // IPathNode

        #region IWalkChildren
        public TraverseResult WalkChildren(NodeWalkerDelegate handler, SearchPath location) {
            return TraverseResult.Continue;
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

    public static class WalkerExtensions {
        /// <summary>
        /// Starts with the node's own errors, then for each child that WalkChildren reports, adds
        /// that child's errors by calling this method recursively. Sequences are joined lazily with
        /// Concat. Returns null when nothing reports errors.
        /// </summary>
        public static IEnumerable<string> ValidationErrors(this IValid root) {
            IEnumerable<string> result = root.PrivateValidationErrors;
            var walkable = root as IPathNode;
            if (walkable != null) {
                walkable.WalkChildren((child, childPath) => {
                    var validatableChild = child as IValid;
                    if (validatableChild != null) {
                        var childErrors = validatableChild.ValidationErrors();
                        if (result == null) {
                            result = childErrors;
                        }
                        else if (childErrors != null) {
                            result = result.Concat(childErrors);
                        }
                    }

                    return TraverseResult.Continue;
                }, null);
            }

            return result;
        }

        public static void DmpValidation(this object vnode, string nodeName = null) {
        }

        /// <summary>
        /// Follows the path one step at a time and records each node reached with the step that
        /// reached it. It stops at the first step with no next node. For a three-step path whose
        /// second step fails, the list holds one entry; if the first step fails, the result is
        /// null.
        /// </summary>
        public static List<Tuple<IPathNode, SearchPath.Node>> ResolvePath(this IPathNode root, IEnumerable<SearchPath.Node> path) {
            List<Tuple<IPathNode, SearchPath.Node>> result = null;
            var currentNode = root;
            foreach(var step in path) {
                currentNode = currentNode.NextPathNode(step);
                if (currentNode == null) {
                    break;
                }
                if( result == null) { 
                    result = new List<Tuple<IPathNode, SearchPath.Node>>();
                }

                result.Add(Tuple.Create(currentNode, step));
            }
            return result;
        }

        /// <summary>
        /// Reports this node's own references, then each child that is also a reporter registers
        /// its references recursively in the same way.
        /// </summary>
        public static void RegisterReferences(this ITGDReferenceReporter target, ITGDReferenceRegistry registry) {
            target.ReportReferences(registry);

            var walkable = target as IPathNode;
            if (walkable != null) {
                walkable.WalkChildren((s, p) => {
                    var reporter = s as ITGDReferenceReporter;
                    if (reporter != null) {
                        reporter.RegisterReferences(registry);
                    }
                    return TraverseResult.Continue;
                }, null);
            }
        }
    }

    #region TGDXmlWriter ...
    /// <summary>
    /// Adapts an XmlWriter to IXmlWriter, and each method forwards to it unchanged. The stream
    /// constructor writes UTF-8 with two-space indentation; the TextWriter constructor uses the
    /// caller's settings.
    /// </summary>
    public class TGDXmlWriter : IXmlWriter, IDisposable {
        private System.Xml.XmlWriter _writer;

        public TGDXmlWriter(System.IO.Stream stream) {
            _writer = new System.Xml.XmlTextWriter(stream, System.Text.Encoding.UTF8) {
                Formatting = System.Xml.Formatting.Indented,
                Indentation = 2
            };
        }

        public TGDXmlWriter(System.IO.TextWriter stream, System.Xml.XmlWriterSettings settings) {
            _writer = System.Xml.XmlWriter.Create(stream, settings);
        }

        public void WriteStartDocument() {
            _writer.WriteStartDocument();
        }

        public void WriteEndDocument() {
            _writer.WriteEndDocument();
        }

        public void WriteStartElement(string element) {
            _writer.WriteStartElement(element);
        }

        public void WriteStartElement(string element, string name_space) {
            _writer.WriteStartElement(element, name_space);
        }

        public void WriteElementString(string element, string value) { 
            _writer.WriteElementString(element, value);
        }

        public void WriteEndElement() {
            _writer.WriteEndElement();
        }

        public void WriteValue(string value) {
            _writer.WriteValue(value);
        }

        public void WriteCData(string text) {
            _writer.WriteCData(text);
        }

        public void WriteComment(string text) {
            _writer.WriteComment(text);
        }

        public void WriteAttributeString(string attribute, string value) {
            _writer.WriteAttributeString(attribute, value);
        }

        public void WriteAttributeString(string prefix, string localName, string ns, string value) {
            _writer.WriteAttributeString(prefix, localName, ns, value);
        }

        public System.Xml.WriteState WriteState {
            get { return _writer.WriteState; }
        }

        public void Flush() {
            _writer.Flush();
        }

        /// <summary>
        /// Closes the inner writer, which also closes its underlying stream, and then drops the
        /// reference; any call after Dispose throws NullReferenceException.
        /// </summary>
        public void Dispose() {
            _writer.Close();
            _writer = null;
        }
    }
    #endregion // TGDXmlWriter

    #region PropertyAlias
    /// <summary>
    /// A PropertyAlias instance maps a short name to long(er) form
    /// Of a property accessors
    /// </summary>
    public class PropertyAlias {
        
        public const string _keyAlias = "alias";
        private const string _keyAka = "aka";
        private const string _keyFullName = "fullname";


        // The long form
        public string FullName { get; set; }

        // The short name
        public string Aka { get; set; }

        /// <summary>
        /// Both attributes are required. GetAttribute returns an empty string for a missing
        /// attribute, so a missing, empty or whitespace-only value reports the element through
        /// issueReport, when one is given, and returns null.
        /// </summary>
        public static PropertyAlias FromXML(System.Xml.XmlElement element, TGDData.UknownXmlNodeHandler issueReport) {
            var aka = element.GetAttribute(_keyAka);
            var fullname = element.GetAttribute(_keyFullName);
            if (String.IsNullOrWhiteSpace(aka) || String.IsNullOrWhiteSpace(fullname)) {
                if (issueReport != null) {
                    issueReport(element, null);
                }
                return null;
            }
            return new PropertyAlias() { Aka = aka, FullName = fullname};
        }
    }
    #endregion // PropertyAlias

    #region GroupCollection
    public class GroupCollection : List<Group> {
        
        public const string _keyGroups = "groups";

        public GroupCollection() {}

        /// <summary>
        /// GetElementsByTagName matches group elements at any depth below element, not only direct
        /// children. Groups that fail to parse are left out.
        /// </summary>
        public static GroupCollection FromXML(System.Xml.XmlElement element, TGDData.UknownXmlNodeHandler issueReport) {
            var meantr = new GroupCollection();

            foreach (System.Xml.XmlElement child in element.GetElementsByTagName(Group._keyGroup)) {
                var group = Group.FromXML(child, issueReport);
                if (group != null) {
                    meantr.Add(group);
                }
            }
            return meantr;
        }
    }
    #endregion // GroupCollection

    #region Group
    /// <summary>
    /// Defines a group of aliases, referenced by its id.
    /// </summary>
    public class Group {
        public const string _keyGroup = "group";
        private const string _keyId = "id";
        private const string _keyAliases = "aliases";

        // The id used to reference this instance
        public string Id { get; set; }

        // The alias database
        public List<PropertyAlias>  Aliases { get; set; } = new List<PropertyAlias>();

        /// <summary>
        /// A group without a usable id is reported and dropped, and its aliases are not read.
        /// </summary>
        public static Group FromXML(System.Xml.XmlElement element, TGDData.UknownXmlNodeHandler issueReport) {
            var id = element.GetAttribute(_keyId);
            if (String.IsNullOrWhiteSpace(id)) {
                if (issueReport != null) {
                    issueReport(element, null);
                }
                return null;
            }
            var meantr = new Group { Id = id };

            //Now slurp all the aliases into database
            var xmlAliases = element[_keyAliases];
            if (xmlAliases != null) {
                foreach (System.Xml.XmlElement child in xmlAliases.GetElementsByTagName(PropertyAlias._keyAlias)) {
                    var alias = PropertyAlias.FromXML(child, issueReport);
                    if (alias != null) {
                        meantr.Aliases.Add(alias);
                    }
                }
            }

            return meantr;
        }
    }
    #endregion // Group
}
