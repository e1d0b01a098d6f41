/*
 * Models three kinds of persisted page data: a binding that ties a property to an MC source
 * expression, a style that holds an ordered list of property, event and variable setters, and a
 * list of key hooks that map key codes to down and up events. Each type clears its state, reads
 * itself from an XmlElement, writes itself through IXmlWriter and can clone itself. For search and
 * replace, Find pushes named nodes onto a SearchPath while matching, and Replace later walks the
 * same node names back down with a rising pathNode index, so the names used on both sides must
 * agree. NextPathNode and WalkChildren expose the same child structure for path lookup and tree
 * traversal. Validation collects per-node error strings through the ValidatableBase pattern.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Xml;

using Jalvador.BaseLib;
using static Jalvador.CommunicationsLibrary.EDPROG;
using Jalvador.TGDLib.Properties;


namespace Jalvador.TGDLib
{
    partial class TGDData
    {
        /// <summary>
        /// Links a property to an MC source expression. An empty source means there is no binding,
        /// and WriteToXML then emits nothing at all. The source is kept apart from any trailing
        /// comment, which sits in _comment, so search, replace, validation and control renaming
        /// work only on the expression text.
        /// </summary>
        [DebuggerDisplay("{_mcSource}")]
        public class Binding : ValidatableBase, IFindReplace, IValidatable, INameChangeDependant, IPathNode
        {
            /// <summary>
            /// Written to XML only when greater than zero, so the default of zero leaves the
            /// element out. TGDData.Save sets this to zero on the bindings of its direct components
            /// before writing them.
            /// </summary>
            public int _refreshTime;

            public const int DefaultRefreshTime = 0;

            public const HMIBindingMode DefaultBindingMode = HMIBindingMode.ReadOnly;

            public const string DefaultWriteEvent = "LostFocus";

            /// <summary>
            /// Persisted only when the mode is ReadWrite. In other modes the value stays in memory
            /// but is dropped on save, and reading the file back leaves whatever value the instance
            /// already had.
            /// </summary>
            public string _writeEvent = DefaultWriteEvent;
            /// <summary>
            /// A null source and an empty source both count as no binding.
            /// </summary>
            public bool HasValue
            {
                get { return !string.IsNullOrEmpty(_mcSource); }
            }
            public string _mcSource;

            public HMIBindingMode _mode;

            /// <summary>
            /// Holds the comment that SplitExpressionAndComment separates from the source on read.
            /// On write it is appended straight after the source, and this class adds no separator
            /// between them.
            /// </summary>
            public string _comment;

            /// <summary>
            /// Element name for the whole binding. It is also passed as the context string when an
            /// unknown child element is reported.
            /// </summary>
            public const string _keyBinding = "binding";

            private const string _keyRefreshTime = "refreshtime";
            private const string _keyMode = "mode";
            private const string _keyWriteEvent = "write_event";
            public const string _keyMCSource = "mcsource";

            /// <summary>
            /// Created on the first validation and cleared at the start of each later one. Until
            /// then it is null, and PrivateValidationErrors returns that null as it is.
            /// </summary>
            private List<string> _validationErrors;

            // Element name already consumed.
            protected virtual void WriteElementsXML(IXmlWriter writer)
            {
                // Writes the children in a fixed order: source plus comment, then mode, then
                // refresh time only when above zero, then write event only for ReadWrite. Example:
                // a ReadOnly binding with refresh time 0 produces only the mcsource and mode
                // elements.
                writer.WriteStartElement(_keyMCSource);
                writer.WriteValue(_mcSource + _comment);
                writer.WriteEndElement();
                writer.WriteStartElement(_keyMode);
                writer.WriteValue(_mode.ToString());
                writer.WriteEndElement();
                if (_refreshTime > 0)
                {
                    writer.WriteStartElement(_keyRefreshTime);
                    writer.WriteValue(_refreshTime.ToString());
                    writer.WriteEndElement();
                }
                if (_mode == HMIBindingMode.ReadWrite)
                {
                    writer.WriteStartElement(_keyWriteEvent);
                    writer.WriteValue(_writeEvent);
                    writer.WriteEndElement();
                }
            }

            /// <summary>
            /// Handles one child element by its exact name. Any name other than the four known keys
            /// goes to issueReport when one is supplied, so an unknown element does not fail the
            /// read.
            /// </summary>
            protected virtual void ParseXMLElement(XmlElement element, UknownXmlNodeHandler issueReport)
            {
                switch (element.Name)
                {
                    case _keyMCSource:
                        // Splits the trimmed text back into expression and comment. This reverses
                        // the concatenation done in WriteElementsXML.
                        Utilities.SplitExpressionAndComment(element.InnerText.Trim(), 0, out _mcSource, out _comment);
                        break;

                    case _keyMode:
                        try
                        {
                            // Enum.Parse is case-sensitive here. A failure is rethrown as
                            // ApplicationException with the localized prefix, and the original
                            // exception is kept as the inner exception.
                            _mode =
                                (HMIBindingMode) Enum.Parse(typeof (HMIBindingMode), element.InnerText.Trim());
                        }
                        catch (Exception ex)
                        {
                            throw new ApplicationException(Localizable.StrErrorReadingBindingMode + ex.Message, ex);
                        }
                        break;

                    case _keyRefreshTime:
                        int         r;
                        // A refresh time that is not an integer aborts the whole read with an
                        // exception. Zero and negative values are accepted here, but neither is
                        // written back on save.
                        if (! int.TryParse(element.InnerText.Trim(), out r))
                            throw new ApplicationException(Localizable.StrErrorParsingBindingRefreshTime);
                        _refreshTime = r;
                        break;

                    case _keyWriteEvent:
                        _writeEvent = element.InnerText.Trim();
                        break;

                    default:
                        if (issueReport != null)
                            issueReport(element, _keyBinding);
                        break;
                }
            }

            // Element name already consumed, attributes not.
            public virtual void ReadFromXML(XmlElement element, UknownXmlNodeHandler issueReport)
            {
                // Clear resets only the refresh time and the source. Mode, write event and comment
                // keep their current values unless the XML supplies them. Only element children
                // are parsed, so text and comment nodes are passed over.
                Clear();
                foreach (XmlElement xmlElement in element.ChildNodes.OfType<XmlElement>())
                {
                    ParseXMLElement(xmlElement, issueReport);
                }
            }

            public virtual void WriteToXML(IXmlWriter writer)
            {
                // A binding with no source is left out completely. Reading the output back
                // therefore yields a property with no binding element.
                if (HasValue)
                {
                    writer.WriteStartElement(_keyBinding);
                    WriteElementsXML(writer);
                    writer.WriteEndElement();
                }
            }

            public virtual void Clear()
            {
                _refreshTime = DefaultRefreshTime;
                _mcSource = string.Empty;
            }

            public Binding Clone()
            {
                Binding     binding = new Binding();
                CopyDataTo(binding);
                return binding;
            }

            public void CopyDataTo(Binding target)
            {
                target._mcSource = _mcSource;
                target._mode = _mode;
                target._refreshTime = _refreshTime;
                target._writeEvent = _writeEvent;
            }

            /// <summary>
            /// Compares source, mode, refresh time and write event ordinally and returns false at
            /// the first difference. This is an overload, not an override of object.Equals, so
            /// collections that use default equality never call it.
            /// </summary>
            public bool Equals(Binding other)
            {
                if (string.CompareOrdinal(other._mcSource, _mcSource) != 0)
                    return false;
                if (other._mode != _mode)
                    return false;
                if (other._refreshTime != _refreshTime)
                    return false;
                return string.CompareOrdinal(other._writeEvent, _writeEvent) == 0;
            }

            /// <summary>
            /// Acts only when the path node at pathNode is the mcsource node that Find records. The
            /// source is turned into its expression form, the replacement is applied there, and the
            /// result is converted back. A null from TGDData.Replace or from the conversion back
            /// means no change and a false result.
            /// </summary>
            public bool Replace(SearchPath path, int pathNode, Regex search, string replacement,
                IValidatorContext validator, string originalText, ReplaceHandler handler)
            {
                if (path.ValuePath[pathNode].NodeName == _keyMCSource)
                {
                    try
                    {
                        var source = TGDData.Replace(validator.MC.MCSourceToExpression(_mcSource), search, replacement,
                            originalText, typeof (string), handler);
                        if (null == source)
                            return false;
                        var newMCSource = validator.MC.ExpressionToMCSource(source);
                        if (null != newMCSource)
                        {
                            _mcSource = newMCSource;
                            return true;
                        }
                    }
                    catch
                    {
                        
                    }
                    // Reached when the conversion back gave null or any step threw. In both cases
                    // the source is left unchanged.
                    return false;
                }
                return false;
            }

            public int Find(Regex search, SearchPath path, IValidatorContext validator,
                List<FindReplaceResult> results, MatchHandler handler, bool deep)
            {
                // Reports at most one match. It searches the expression form of the source under a
                // temporary mcsource path node and removes that node again, and any exception
                // counts as no match.
                int m = 0;

                try
                {
                    path.Add(_keyMCSource);
                    if (FindReplaceResult.AddMatch(validator.MC.MCSourceToExpression(_mcSource), typeof(string).Name, search,
                        path, results, handler))
                        ++m;
                    path.RemoveLast();
                }
                catch
                {
                }
                return m;
            }

            /// <summary>
            /// A binding has no children for find and replace, path lookup or traversal. These
            /// three members therefore return null, null and Continue.
            /// </summary>
            public IEnumerable<FindReplaceTarget> EnumFindReplaceTargets(SearchPath path)
            {
                return null;
            }

            public IPathNode NextPathNode(SearchPath.Node node)
            {
                return null;
            }

            public TraverseResult WalkChildren(NodeWalkerDelegate handler, SearchPath location)
            {
                return TraverseResult.Continue;
            }

            public override IEnumerable<string> PrivateValidationErrors
            {
                get { return _validationErrors; }
            }

            /// <summary>
            /// Rebuilds the error list on every call. The result is false when the source cannot
            /// become a validatable object, when that object fails validation, or when an exception
            /// occurs, in which case its message becomes the error. A null validatable gives false
            /// without adding any message.
            /// </summary>
            public override bool ValidateNodeData(IValidatorContext validator, string contextControlName,
                SearchPath location)
            {
                if (null == _validationErrors)
                    _validationErrors = new List<string>();
                _validationErrors.Clear();
                IValidatable validatable = null; // Need a reference to this in finally to add warnings to _validationErrors
                try
                {
                    validatable = validator.MC.MCSourceToValidatable(_mcSource);
                    return validatable != null && validatable.ValidateAgainst(validator, contextControlName, location);
                }
                catch (Exception ex)
                {
                    _validationErrors.Add(ex.Message);
                    return false;
                }
                finally
                {
                    // A valid result could contain warnings. E.g: Use of constants should always be a warning as we can
                    // only index them, not reference them.
                    if (null != validatable && ! validatable.IsValid)
                        _validationErrors.AddRange(validatable.ValidationErrors());
                }
            }

            /// <summary>
            /// Rewrites control references inside the source through Utilities and reports whether
            /// anything changed. A null source is skipped and gives false.
            /// </summary>
            public virtual bool ApplyControlNameChange(string oldName, string newName)
            {
                bool result = false;
                if (_mcSource != null)
                    result |= Utilities.ApplyControlNameChange(ref _mcSource, oldName, newName);
                return result;
            }
        }

        /// <summary>
        /// Named style with an optional base style name and an ordered list of setters. The style's
        /// own name and base style are find and replace leaves, reached through FindReplaceEndPoint
        /// objects. Each setter is reached through a path node named by its SearchNodeName and
        /// selected by its Name.
        /// </summary>
        public class Style : ValidatableBase, IFindReplace, INamed, IPathNode
        {
            /// <summary>
            /// The TGD Style
            /// </summary>
            public string Name { get; set; }
            public string BaseStyle { get; set; }
            /// <summary>
            /// Order is kept through write, read and Clone, and it matters in Equals.
            /// </summary>
            public readonly List<ISetter> Setters = new List<ISetter>();

            /// <summary>
            /// Matches a selector string against a setter's target and member names. Without a dot,
            /// the whole string must equal name, or memberName when name is null or empty. With a
            /// dot, the text after the first dot is compared with memberName and the text before it
            /// with name, where a null or empty name matches an empty prefix. Example: name btn1,
            /// member Click and selector btn1.Click give offset 5 and member length 5, both parts
            /// are equal, and the result is true. With no name, the selector .Click matches.
            /// </summary>
            public static bool MatchTarget(string name, string memberName, string targetStr)
            {
                if (null == targetStr)
                    return false;
                int offset = targetStr.IndexOf('.');
                if (offset < 0)
                {
                    if (!string.IsNullOrEmpty(name))
                        return string.CompareOrdinal(targetStr, name) == 0;
                    return string.CompareOrdinal(targetStr, memberName) == 0;
                }
                ++offset;
                int memberLen = targetStr.Length - offset;
                if (string.CompareOrdinal(memberName, 0, targetStr, offset, memberLen) == 0)
                {
                    return string.CompareOrdinal(string.IsNullOrEmpty(name) ? string.Empty : name, 0, targetStr, 0,
                        offset - 1) == 0;
                }
                return false;
            }

            /// <summary>
            /// Resets this instance to empty.
            /// </summary>
            public void Clear()
            {
                // BaseStyle is not reset here. ReadFromXML overwrites it from the attribute
                // straight after calling Clear.
                Name = string.Empty;
                Setters.Clear();
            }

            // Form: property name types can be 'event' or 'variable' which map to structures EventSetter and VarSetter.
            public const string _keyStyle = "style";
            private const string _keyName = "name";
            private const string _keySetters = "setters";
            private const string _keyBaseStyle = "basestyle";
            /// <summary>
            /// Writes this Style to XML for UI persistence.
            /// </summary>
            /// <param name="writer">The XmlWriter.</param>
            /// <param name="filter">The filter.</param>
            public void  WriteToXML(IXmlWriter writer, HashSet<object> filter = null)
            {
                // The style element is written even when filter does not contain the style. The
                // filter only decides which setters go inside, and a null filter means all
                // setters. BaseStyle becomes an attribute and is left out when it is null or
                // empty.
                writer.WriteStartElement(_keyStyle);
                if (!string.IsNullOrEmpty(BaseStyle))
                    writer.WriteAttributeString(_keyBaseStyle, BaseStyle);
                writer.WriteElementString(_keyName, Name);
                writer.WriteStartElement(_keySetters);
                foreach (ISetter setter in Setters)
                {
                    if (filter == null || filter.Contains(setter))
                        setter.WriteToXML(writer, filter);
                }
                writer.WriteEndElement();

                writer.WriteEndElement();
            }

            /// <summary>
            /// Loads this Style from XML for UI persistence.
            /// </summary>
            /// <param name="element">The XmlElement containing this Style.</param>
            /// <param name="issueReport">The issue report.</param>
            public void ReadFromXML(XmlElement element, UknownXmlNodeHandler issueReport)
            {
                Clear();
                // GetAttribute returns an empty string when the attribute is absent, so BaseStyle
                // is never null after a read.
                BaseStyle = element.GetAttribute(_keyBaseStyle);
                foreach (XmlElement el in element.ChildNodes.OfType<XmlElement>())
                {
                    // Only the name and setters children are handled. Any other child of the style
                    // element falls through the switch without a report.
                    switch (el.Name)
                    {
                        case _keyName:
                            Name = el.InnerText.Trim();
                            break;
                        case _keySetters:
                            foreach (XmlElement setterEl in el.ChildNodes.OfType<XmlElement>())
                            {
                                // Setter element names are matched case-insensitively here, unlike
                                // the ordinal matches used elsewhere in these classes. Each setter
                                // reads its own content and is appended in document order.
                                if (string.Compare(setterEl.Name, PropSetter._keyPropSetter, true) == 0)
                                {
                                    PropSetter    pSetter = new PropSetter();
                                    pSetter.ReadFromXML(setterEl, issueReport);
                                    Setters.Add(pSetter);
                                }
                                else if (string.Compare(setterEl.Name, EventSetter._keyEventSetter, true) == 0)
                                {
                                    EventSetter eSetter = new EventSetter();
                                    eSetter.ReadFromXML(setterEl, issueReport);
                                    Setters.Add(eSetter);
                                }
                                else if (string.Compare(setterEl.Name, VarSetter._keyVarSetter, true) == 0)
                                {
                                    VarSetter   vSetter = new VarSetter();
                                    vSetter.ReadFromXML(setterEl, issueReport);
                                    Setters.Add(vSetter);
                                }
                                else if(issueReport != null && el.NodeType != XmlNodeType.Comment)
                                {
                                    issueReport(el, _keyStyle); // Unexpected child element in Style.
                                }
                            }
                            break;
                    }
                }
            }

            /// <summary>
            /// Clones this Style.
            /// </summary>
            public Style Clone()
            {
                // Setters are copied through ISetter.Clone, so the copy shares no setter objects
                // with the original.
                Style s = new Style();
                s.Name = Name;
                s.BaseStyle = BaseStyle;
                foreach (ISetter setter in Setters)
                {
                    s.Setters.Add(setter.Clone());
                }
                return s;
            }

            /// <summary>
            /// Matches the name of this Style to the target.
            /// </summary>
            /// <param name="name">The name.</param>
            public bool MatchName(string name)
            {
                // Ordinal, case-sensitive match. A null Name equals only a null argument.
                return string.Compare(Name, name, StringComparison.Ordinal) == 0;
            }

            /// <summary>
            /// Two styles are equal when their name, base style and the setter at each position all
            /// match. Setters of different concrete types never match, because each ISetter.Equals
            /// casts to its own type and returns false on a null result. This is an overload, not
            /// an override of object.Equals.
            /// </summary>
            public bool Equals(Style s)
            {
                if (ReferenceEquals(s, this))
                    return true;

                if (string.CompareOrdinal(s.Name, Name) != 0)
                    return false;

                if (string.CompareOrdinal(s.BaseStyle, BaseStyle) != 0)
                    return false;

                if (s.Setters.Count != this.Setters.Count)
                    return false;
                List<ISetter>.Enumerator ourSetter = Setters.GetEnumerator();
                List<ISetter>.Enumerator otherSetter = s.Setters.GetEnumerator();
                while (ourSetter.MoveNext())
                {
                    if (!otherSetter.MoveNext())
                        return false; // Other is shorter
                    if (!ourSetter.Current.Equals(otherSetter.Current))
                        return false;
                }
                return true;
            }

            /// <summary>
            /// Compares two style sequences in order. The same reference, or both sequences null or
            /// empty, counts as a match. Otherwise each pair must be equal and the lengths must
            /// agree. Example: [A, B] against [A] compares A with A, and then the final MoveNext on
            /// the first sequence finds B and returns false.
            /// </summary>
            public static bool MatchStyles(IEnumerable<Style> one, IEnumerable<Style> other)
            {
                if (ReferenceEquals(one, other))
                    return true;
                if ((null == one || !one.Any()) && (null == other || !other.Any()))
                    return true;

                var a = other.GetEnumerator();
                var b = one.GetEnumerator();

                while (a.MoveNext())
                {
                    if (!b.MoveNext())
                        return false;
                    if (!b.Current.Equals(a.Current))
                        return false;
                }
                return !b.MoveNext();
            }

            /// <summary>
            /// Created on demand by EnsureFindReplace and then kept. The same endpoint object is
            /// handed out by EnumFindReplaceTargets and used by Replace.
            /// </summary>
            private FindReplaceEndPoint _findReplaceInName;
            private FindReplaceEndPoint _findReplaceInBaseStyle;

            /// <summary>
            /// A null from TGDData.Replace, or a result that is blank after trimming, leaves Name
            /// unchanged and returns false. Otherwise the trimmed text becomes the new name.
            /// </summary>
            private bool _ReplaceName(SearchPath path, int pathNode, Regex search, string replacement,
                IValidatorContext validator, string originalText, ReplaceHandler handler)
            {
                var newStr = TGDData.Replace(Name, search, replacement, originalText,
                    typeof (string), handler);
                if (null == newStr)
                    return false;
                newStr = newStr.Trim(); // Done at editing time too. Here only for replacements.
                if (string.IsNullOrWhiteSpace(newStr))
                    return false; // Empty names not supported.
                Name = newStr;
                return true;
            }

            /// <summary>
            /// Unlike the name, a blank result is accepted here, and it clears the base style to
            /// null.
            /// </summary>
            private bool _ReplaceBaseStyle(SearchPath path, int pathNode, Regex search, string replacement,
                IValidatorContext validator, string originalText, ReplaceHandler handler)
            {
                var newStr = TGDData.Replace(BaseStyle, search, replacement, originalText,
                    typeof(string), handler);
                if (null == newStr)
                    return false;
                newStr = newStr.Trim();
                if (string.IsNullOrWhiteSpace(newStr))
                    newStr = null; // No base style is a valid option!
                BaseStyle = newStr;
                return true;
            }

            /// <summary>
            /// _FindName and _FindBaseStyle push the node names Name and BaseStyle, which Replace
            /// dispatches on, and each counts at most one match.
            /// </summary>
            int _FindName(Regex search, SearchPath path, IValidatorContext validator,
                List<FindReplaceResult> results, MatchHandler handler)
            {
                path.Add("Name");
                bool found = FindReplaceResult.AddMatch(Name, typeof (string).Name, search,
                    path, results, handler);
                path.RemoveLast();
                return found ? 1 : 0;
            }

            int _FindBaseStyle(Regex search, SearchPath path, IValidatorContext validator,
                List<FindReplaceResult> results, MatchHandler handler)
            {
                path.Add("BaseStyle");
                bool found = FindReplaceResult.AddMatch(BaseStyle, typeof(string).Name, search,
                    path, results, handler);
                path.RemoveLast();
                return found ? 1 : 0;
            }

            void EnsureFindReplace()
            {
                if (null == _findReplaceInName)
                {
                    _findReplaceInName = new FindReplaceEndPoint(_FindName, _ReplaceName);
                }
                if (null == _findReplaceInBaseStyle)
                {
                    _findReplaceInBaseStyle = new FindReplaceEndPoint(_FindBaseStyle, _ReplaceBaseStyle);
                }
            }

            /// <summary>
            /// Dispatches on the node at pathNode. Name and BaseStyle go to their endpoints at the
            /// same index. Setter nodes pick a setter by the node's Selected value and continue at
            /// pathNode + 1. The first property or variable setter with that name wins, so a later
            /// setter with the same name is never reached.
            /// </summary>
            public bool Replace(SearchPath path, int pathNode, Regex search, string replacement,
                IValidatorContext validator, string originalText, ReplaceHandler handler)
            {
                var node = path.ValuePath[pathNode];
                EnsureFindReplace();
                if (node.NodeName == "Name")
                    return _findReplaceInName.Replace(path, pathNode, search, replacement, validator,
                        originalText, handler);
                if (node.NodeName == "BaseStyle")
                    return _findReplaceInBaseStyle.Replace(path, pathNode, search, replacement, validator,
                        originalText, handler);
                // Selected is turned into text once here for all three setter branches.
                var selected = node.Selected.ToString();
                if (node.NodeName == "property")
                {
                    var setter = Setters.OfType<PropSetter>().FirstOrDefault(x => x.Name == selected);
                    if (null == setter)
                        return false;
                    return setter.Replace(path, pathNode+1, search, replacement, validator,
                        originalText, handler);
                }
                // Event setters are also matched on the node's Selector, which must equal the
                // setter's explicit target, with an empty target counted as null. Two setters for
                // the same event on different targets therefore stay distinct.
                if (node.NodeName == "event")
                {
                    foreach (var eSetter in Setters.OfType<EventSetter>())
                    {
                        var target = string.IsNullOrEmpty(eSetter.ExplicitTarget) ? (string) null : eSetter.ExplicitTarget;
                        if (eSetter.Name == selected && target == node.Selector)
                        {
                            return ((IFindReplace) eSetter).Replace(path, pathNode + 1, search, replacement, validator,
                                originalText, handler);
                        }
                    }
                    return false;
                }
                if (node.NodeName == "variable")
                {
                    var setter = Setters.OfType<VarSetter>().FirstOrDefault(x => x.Name == selected);
                    if (null == setter)
                        return false;
                    return setter.Replace(path, pathNode+1, search, replacement, validator,
                    originalText, handler);
                }
                return false;
            }

            /// <summary>
            /// Searches nothing unless deep is true. One extra path node is added, then retagged
            /// for each setter with its SearchNodeName, Name and explicit target, and finally
            /// removed. Each setter therefore searches under the same node shape that Replace later
            /// reads.
            /// </summary>
            public int Find(Regex search, SearchPath path, IValidatorContext validator,
                List<FindReplaceResult> results, MatchHandler handler, bool deep)
            {
                int m = 0;

                if (deep)
                {
                    EnsureFindReplace();
                    m += _findReplaceInName.Find(search, path, validator,
                        results, handler, deep);
                    m += _findReplaceInBaseStyle.Find(search, path, validator,
                        results, handler, deep);
                    // node and path.LastNode are the same newly added node, so setting values
                    // through either one changes that single node.
                    var node = path.Add(string.Empty);
                    foreach (var setter in Setters)
                    {
                        node.NodeName = setter.SearchNodeName;
                        path.LastNode.Selected = setter.Name;
                        path.LastNode.Selector = setter.ExplicitTarget;
                        m += setter.Find(search, path, validator, results, handler, true);
                    }
                    path.RemoveLast();
                }

                return m;
            }

            /// <summary>
            /// Each target gets its own clone of path, so a later change to one path does not
            /// affect another. Setter targets carry the node name and Selected value but no
            /// Selector.
            /// </summary>
            public IEnumerable<FindReplaceTarget> EnumFindReplaceTargets(SearchPath path)
            {
                List<FindReplaceTarget> targets = new List<FindReplaceTarget>();
                EnsureFindReplace();
                var ourPath = path.Clone();
                FindReplaceTarget target = new FindReplaceTarget(_findReplaceInName, ourPath); // Never null.
                targets.Add(target);
                ourPath = path.Clone();
                target = new FindReplaceTarget(_findReplaceInBaseStyle, ourPath); // Never null.
                targets.Add(target);
                foreach (var setter in Setters)
                {
                    ourPath = path.Clone();
                    var node = ourPath.Add(setter.SearchNodeName); // Known node structure on setters.
                    node.Selected = setter.Name;
                    target = new FindReplaceTarget(setter, ourPath);
                    targets.Add(target);
                }
                return targets;
            }

            /// <summary>
            /// Resolves a setter path node. A Selected value without a dot is a plain setter name,
            /// and one with a dot is matched through MatchTarget. Example: Selected btn1.Click
            /// finds the first setter whose explicit target is btn1 and whose name is Click. Other
            /// node names and empty selections give null.
            /// </summary>
            public IPathNode NextPathNode(SearchPath.Node node)
            {
                string selected = node.Selected as string;
                switch (node.NodeName)
                {
                    case "property":
                    case "event":
                    case "variable":
                        if (string.IsNullOrEmpty(selected))
                            return null; // No sub-entity matches.
                        if (selected.IndexOf('.') < 0)
                            return Setters.FirstOrDefault(s => s.Name == selected);
                        return Setters.FirstOrDefault(s => s.MatchTarget(selected));
                    default:
                        break;
                }
                return null;
            }

            /// <summary>
            /// Adds one path node and retags it for each setter with the selector .Name or
            /// Target.Name, the form that NextPathNode resolves through MatchTarget. The loop stops
            /// early when the handler returns Stop. The node is removed only if SafeAdd produced
            /// one. The last handler result is returned, which is Continue when there are no
            /// setters.
            /// </summary>
            public TraverseResult WalkChildren(NodeWalkerDelegate handler, SearchPath location)
            {
                TraverseResult result = TraverseResult.Continue;
                var node = location.SafeAdd(null);
                foreach (var setter in Setters)
                {
                    node.SafeSet(setter.SearchNodeName, null, string.IsNullOrEmpty(setter.ExplicitTarget)
                        ? "."+setter.Name : setter.ExplicitTarget+"."+setter.Name);
                    result = handler(setter, location);
                    if (result == TraverseResult.Stop)
                        break;
                }
                if (node != null)
                    location.SafeRemoveLast();
                return result;
            }

            public override IEnumerable<string> PrivateValidationErrors
            {
                get { return null; }
            }

            /// <summary>
            /// A style adds no validation errors of its own and reports itself valid here.
            /// </summary>
            public override bool ValidateNodeData(IValidatorContext validator, string contextControlName,
                SearchPath location)
            {
                return true;
            }

            /// <summary>
            /// The property setter
            /// </summary>
            public class PropSetter : Property, ISetter, INameChangeDependant
            {
                /// <summary>
                /// Written as a target element only when non-empty. ReadFromXML stores the trimmed
                /// element text, and Clear resets the value to null.
                /// </summary>
                public string ExplicitTarget { get; set; }

                private const string _keyTarget = "target";

                //  "propsetter"
                public const string _keyPropSetter = "propsetter";

                /// <summary>
                /// Created with the instance and cleared at the start of each validation.
                /// </summary>
                private List<string> _validationErrors = new List<string>();

                /// <summary>
                /// Node name under which Style.Find and EnumFindReplaceTargets place this setter,
                /// and on which Style.Replace and NextPathNode dispatch.
                /// </summary>
                public string SearchNodeName
                {
                    get { return _keyProperty; }
                }

                public PropSetter()
                {

                }

                /// <summary>
                /// Copies the base Property data through its copy constructor, then copies the
                /// target.
                /// </summary>
                private PropSetter(PropSetter toClone) : base(toClone)
                {
                    ExplicitTarget = toClone.ExplicitTarget;
                }

                /// <summary>
                /// Writes the optional target first, then the base property's elements, passing the
                /// filter on to them.
                /// </summary>
                public override void WriteToXML(IXmlWriter writer, HashSet<object> filter = null)
                {
                    writer.WriteStartElement(_keyPropSetter);

                    // The explicit target
                    if (!string.IsNullOrEmpty(ExplicitTarget))
                        writer.WriteElementString(_keyTarget, ExplicitTarget);

                    WriteElements(writer, filter); // name, value/binding combination.
                    writer.WriteEndElement();
                }

                public override void Clear()
                {
                    base.Clear();
                    ExplicitTarget = null;
                }

                public override void ReadFromXML(XmlElement element, UknownXmlNodeHandler issueReport)
                {
                    Clear();
                    // Only element children are read; comment and text children are skipped.
                    foreach (XmlElement el in element.ChildNodes.OfType<XmlElement>())
                    {
                        if (string.CompareOrdinal(el.Name, _keyTarget) == 0 && el.NodeType == XmlNodeType.Element)
                        {
                            // Read the explicit target
                            ExplicitTarget = el.InnerText.Trim();
                            continue;
                        }
                        // Every other child, unknown ones included, is handed to the base Property
                        // reader.
                        ReadElement(el, issueReport);
                    }
                }

                /// <summary>
                /// Hides the base Clone, so a caller holding a PropSetter gets a PropSetter back.
                /// The explicit ISetter.Clone routes here.
                /// </summary>
                public new PropSetter Clone()
                {
                    return new PropSetter(this);
                }

                ISetter ISetter.Clone()
                {
                    return Clone();
                }


                public bool MatchTarget(string targetStr)
                {
                    return TGDData.Style.MatchTarget(ExplicitTarget, Name, targetStr);
                }

                /// <summary>
                /// A null other gives false. Targets are compared ordinally, with null equal to
                /// null, and then the base property comparison runs.
                /// </summary>
                public bool Equals(PropSetter other)
                {
                    if (ReferenceEquals(null, other)) return false;
                    return string.Equals(ExplicitTarget, other.ExplicitTarget) && base.Equals(other);
                }

                bool ISetter.Equals(ISetter other)
                {
                    return Equals(other as PropSetter);
                }

                /// <summary>
                /// A target node replaces the explicit target, and a result that is blank after
                /// trimming clears it to null. Any other node goes to the base Property at the same
                /// index. Style.Replace reaches this method through a PropSetter-typed variable.
                /// </summary>
                public new bool Replace(SearchPath path, int pathNode, Regex search, string replacement,
                    IValidatorContext validator, string originalText, ReplaceHandler handler)
                {
                    if (path.ValuePath[pathNode].NodeName == _keyTarget)
                    {
                        var newStr = TGDData.Replace(ExplicitTarget, search, replacement, originalText,
                            typeof (string), handler);
                        if (null == newStr)
                            return false;
                        newStr = newStr.Trim();
                        if (string.IsNullOrWhiteSpace(newStr))
                            newStr = null;
                        ExplicitTarget = newStr;
                        return true;
                    }

                    return base.Replace(path, pathNode, search, replacement, validator, originalText, handler);
                }

                /// <summary>
                /// Searches the target under a target node whenever it is not null, even when it is
                /// empty, and then adds the base property's matches.
                /// </summary>
                public new int Find(Regex search, SearchPath path, IValidatorContext validator,
                    List<FindReplaceResult> results, MatchHandler handler, bool deep)
                {
                    int m = 0;

                    if (ExplicitTarget != null)
                    {
                        path.Add(_keyTarget);
                        if (FindReplaceResult.AddMatch(ExplicitTarget, typeof (string).Name, search, path,
                            results, handler))
                            ++m;
                        path.RemoveLast();
                    }

                    m += base.Find(search, path, validator, results, handler, deep);

                    return m;
                }

                public override IEnumerable<string> PrivateValidationErrors
                {
                    get { return _validationErrors; }
                }

                public override bool ValidateNodeData(IValidatorContext validator, string contextControlName,
                    SearchPath location)
                {
                    // A target that is not null must name an existing control. The
                    // non-short-circuit & makes the base validation run even when that check
                    // fails, so both sets of errors are collected.
                    _validationErrors.Clear();
                    bool res = true;
                    if (null != ExplicitTarget)
                        res = validator.HasControl(ExplicitTarget, _validationErrors);
                    return base.ValidateNodeData(validator, contextControlName, location) & res;
                }

                /// <summary>
                /// Renames the explicit target through Utilities when it refers to oldName, and
                /// reports whether it changed. A null or empty target is left alone.
                /// </summary>
                public virtual bool ApplyControlNameChange(string oldName, string newName)
                {
                    bool result = false;
                    string newExplicitTarget;
                    if (!string.IsNullOrEmpty(ExplicitTarget) && 
                        Utilities.ReplaceControlName(ExplicitTarget, oldName, newName, out newExplicitTarget))
                    {
                        ExplicitTarget = newExplicitTarget;
                        result = true;
                    }
                    return result;
                }
            }

            /// <summary>
            /// The event setter
            /// </summary>
            public class EventSetter : ValidatableBase, ISetter, INameChangeDependant
            {

                /// <summary>
                /// Created on demand by EnsureFindReplace. It pairs _FindExplicitTarget with
                /// _ReplaceExplicitTarget.
                /// </summary>
                private FindReplaceEndPoint _findReplaceInExplicitTarget;

                public string ExplicitTarget { get; set; }

                private const string _keyTarget = "target";
                /// <summary>
                /// The setter's name is the wrapped event's name, so it can only change through
                /// EventData.
                /// </summary>
                public string Name
                {
                    get { return EventData.Name; }
                }

                /// <summary>
                /// The reference is readonly, but the contents are not: Clear and ReadFromXML
                /// change this event in place.
                /// </summary>
                public readonly ComponentDescriptor.Event EventData;

                // "eventsetter"
                public const string _keyEventSetter = "eventsetter";

                public string SearchNodeName { get { return "event"; } }

                public EventSetter()
                {
                    EventData = new ComponentDescriptor.Event();
                }

                /// <summary>
                /// Clones the event data, so the copy does not share the event object with the
                /// original.
                /// </summary>
                private EventSetter(EventSetter toClone)
                {
                    ExplicitTarget = toClone.ExplicitTarget;
                    EventData = toClone.EventData.Clone();
                }

                /// <summary>
                /// Writes the optional target and then the event data's own element. The filter is
                /// not passed to the event data.
                /// </summary>
                public void WriteToXML(IXmlWriter writer, HashSet<object> filter = null)
                {
                    writer.WriteStartElement(_keyEventSetter);

                    // The explicit target
                    if (!string.IsNullOrEmpty(ExplicitTarget))
                        writer.WriteElementString(_keyTarget, ExplicitTarget);

                    EventData.WriteXml(writer);

                    writer.WriteEndElement();
                }


                public void Clear()
                {
                    EventData.Clear();
                    ExplicitTarget = null;
                }

                /// <summary>
                /// Reads the target child and the event child by exact, ordinal name. A repeated
                /// target overwrites the previous one, and a repeated event is read into the same
                /// event data. Any other element is reported with the event setter context.
                /// </summary>
                public void ReadFromXML(XmlElement element, UknownXmlNodeHandler issueReport)
                {
                    Clear();
                    foreach (XmlElement el in element.ChildNodes.OfType<XmlElement>())
                    {
                        if (string.CompareOrdinal(el.Name, _keyTarget) == 0)
                        {
                            // Read the Explicit source
                            ExplicitTarget = el.InnerText.Trim();
                        }
                        else if (string.Equals(el.Name, "event", StringComparison.Ordinal))
                        {
                            // Read the event data
                            EventData.ReadFromXML(el, issueReport);
                        }
                        else if(issueReport != null && el.NodeType != XmlNodeType.Comment)
                            issueReport(el, Localizable.StrEventSetterContent);
                    }
                }

                public EventSetter Clone()
                {
                    return new EventSetter(this);
                }

                ISetter ISetter.Clone()
                {
                    return Clone();
                }


                public bool MatchTarget(string targetStr)
                {
                    return TGDData.Style.MatchTarget(ExplicitTarget, Name, targetStr);
                }

                public bool Equals(EventSetter other)
                {
                    if (ReferenceEquals(null, other)) return false;
                    return string.Equals(ExplicitTarget, other.ExplicitTarget) && EventData.Equals(other.EventData);
                }

                bool ISetter.Equals(ISetter other)
                {
                    return Equals(other as EventSetter);
                }

                /// <summary>
                /// Gives false when there is no target. A result that is blank after trimming
                /// clears the target to null.
                /// </summary>
                private bool _ReplaceExplicitTarget(SearchPath path, int pathNode, Regex search, string replacement,
                    IValidatorContext validator, string originalText, ReplaceHandler handler)
                {
                    if (null == ExplicitTarget)
                        return false;
                    var newStr = TGDData.Replace(ExplicitTarget, search, replacement, originalText,
                        typeof(string), handler);
                    if (null == newStr)
                        return false;
                    newStr = newStr.Trim();
                    if (string.IsNullOrWhiteSpace(newStr))
                        newStr = null;
                    ExplicitTarget = newStr;
                    return true;
                }

                /// <summary>
                /// A null or empty target produces no match and adds no path node.
                /// </summary>
                int _FindExplicitTarget(Regex search, SearchPath path, IValidatorContext validator,
                    List<FindReplaceResult> results, MatchHandler handler)
                {
                    if (!string.IsNullOrEmpty(ExplicitTarget))
                    {
                        path.Add(_keyTarget);
                        bool found = FindReplaceResult.AddMatch(ExplicitTarget, typeof(string).Name, search, path, results, handler);
                        path.RemoveLast();
                        return found ? 1 : 0;
                    }
                    return 0;
                }

                void EnsureFindReplace()
                {
                    if (null == _findReplaceInExplicitTarget)
                    {
                        _findReplaceInExplicitTarget = new FindReplaceEndPoint(_FindExplicitTarget,
                            _ReplaceExplicitTarget);
                    }
                }


                /// <summary>
                /// Non-target nodes go to the event data at the same pathNode, not at pathNode + 1,
                /// because Find searches the event data under the path exactly as given.
                /// </summary>
                public bool Replace(SearchPath path, int pathNode, Regex search, string replacement, IValidatorContext validator, string originalText,
                    ReplaceHandler handler)
                {
                    var node = path.ValuePath[pathNode];
                    EnsureFindReplace();
                    // Replacing under "target" changes the explicit target, as Find records it.
                    if (node.NodeName == _keyTarget)
                        return _findReplaceInExplicitTarget.Replace(path, pathNode, search, replacement, validator, originalText, handler);
                    return EventData.Replace(path, pathNode, search, replacement, validator, originalText, handler);
                }

                /// <summary>
                /// Searches only when deep is true. The target is searched first, then the event
                /// data.
                /// </summary>
                public int Find(Regex search, SearchPath path, IValidatorContext validator, List<FindReplaceResult> results, MatchHandler handler, bool deep)
                {
                    int m = 0;

                    if (deep)
                    {
                        EnsureFindReplace();
                        m += _findReplaceInExplicitTarget.Find(search, path, validator, results, handler, deep);
                        m += EventData.Find(search, path, validator, results, handler, deep);
                    }

                    return m;
                }

                /// <summary>
                /// Both targets use unchanged clones of path. The event data gets no extra node,
                /// which matches what Find does.
                /// </summary>
                public IEnumerable<FindReplaceTarget> EnumFindReplaceTargets(SearchPath path)
                {
                    List<FindReplaceTarget> targets = new List<FindReplaceTarget>();

                    EnsureFindReplace();
                    var ourPath = path.Clone();
                    FindReplaceTarget target = new FindReplaceTarget(_findReplaceInExplicitTarget, ourPath);
                    targets.Add(target);

                    ourPath = path.Clone();
                    target = new FindReplaceTarget(EventData, ourPath);
                    targets.Add(target);

                    return targets;
                }

                /// <summary>
                /// Path lookup, traversal and validation are handed entirely to the event data. The
                /// explicit target is not checked during validation.
                /// </summary>
                public IPathNode NextPathNode(SearchPath.Node node)
                {
                    return EventData.NextPathNode(node);
                }

                public TraverseResult WalkChildren(NodeWalkerDelegate handler, SearchPath location)
                {
                    return EventData.WalkChildren(handler, location);
                }

                public override IEnumerable<string> PrivateValidationErrors
                {
                    get { return EventData.PrivateValidationErrors; }
                }

                public override bool ValidateNodeData(IValidatorContext validator, string contextControlName, SearchPath location)
                {
                    return EventData.ValidateNodeData(validator, contextControlName, location);
                }

                public virtual bool ApplyControlNameChange(string oldName, string newName)
                {
                    bool result = false;
                    string newExplicitTarget;
                    if (!string.IsNullOrEmpty(ExplicitTarget) && 
                        Utilities.ReplaceControlName(ExplicitTarget, oldName, newName, out newExplicitTarget))
                    {
                        ExplicitTarget = newExplicitTarget;
                        result = true;
                    }
                    return result;
                }
            }

            /// <summary>
            /// The VariableSeter
            /// </summary>
            public class VarSetter : Variable, ISetter
            {
                /// <summary>
                /// Created on the first validation and null until then. IsValid treats null as no
                /// errors.
                /// </summary>
                private List<string> _validationErrors;

                public string ExplicitTarget { get; set; }

                private const string _keyTarget = "target";

                // "varsetter"
                public const string _keyVarSetter = "varsetter";

                /// <summary>
                /// Node name under which Style.Find places this setter, and on which Style.Replace
                /// and NextPathNode dispatch.
                /// </summary>
                public string SearchNodeName
                {
                    get { return _keyVariable; }
                }

                public VarSetter()
                {

                }

                /// <summary>
                /// Copies the base Variable data through its copy constructor, then copies the
                /// target.
                /// </summary>
                private VarSetter(VarSetter toClone) : base(toClone)
                {
                    ExplicitTarget = toClone.ExplicitTarget;
                }

                /// <summary>
                /// Writes the optional target first, then the base variable's elements with the
                /// filter.
                /// </summary>
                public override void WriteToXML(IXmlWriter writer, HashSet<object> filter = null)
                {
                    writer.WriteStartElement(_keyVarSetter);

                    // The explicit target
                    if (!string.IsNullOrEmpty(ExplicitTarget))
                        writer.WriteElementString(_keyTarget, ExplicitTarget);

                    WriteElements(writer, filter);

                    writer.WriteEndElement();
                }

                public override void Clear()
                {
                    base.Clear();
                    ExplicitTarget = null;
                }

                public override void ReadFromXML(XmlElement element, UknownXmlNodeHandler issueReport)
                {
                    Clear();
                    // Only element children are read; comment and text children are skipped.
                    foreach (XmlElement el in element.ChildNodes.OfType<XmlElement>())
                    {
                        if (string.CompareOrdinal(el.Name, _keyTarget) == 0 && el.NodeType == XmlNodeType.Element)
                        {
                            // Read the explicit target
                            ExplicitTarget = el.InnerText.Trim();
                            continue;
                        }
                        // Every other child, unknown ones included, is handed to the base Variable
                        // reader.
                        ReadElement(el, issueReport);
                    }
                }

                /// <summary>
                /// Hides the base Clone, so a caller holding a VarSetter gets a VarSetter back. The
                /// explicit ISetter.Clone routes here.
                /// </summary>
                public new VarSetter Clone()
                {
                    return new VarSetter(this);
                }

                ISetter ISetter.Clone()
                {
                    return Clone();
                }


                public bool MatchTarget(string targetStr)
                {
                    return TGDData.Style.MatchTarget(ExplicitTarget, Name, targetStr);
                }

                /// <summary>
                /// A null other gives false. Targets are compared ordinally, with null equal to
                /// null, and then the base variable comparison runs.
                /// </summary>
                public bool Equals(VarSetter other)
                {
                    if (ReferenceEquals(null, other)) return false;
                    return string.Equals(ExplicitTarget, other.ExplicitTarget) && base.Equals(other);
                }

                bool ISetter.Equals(ISetter other)
                {
                    return Equals(other as VarSetter);
                }

                /// <summary>
                /// A target node replaces the explicit target, and a result that is blank after
                /// trimming clears it to null. Any other node goes to the base Variable at the same
                /// index.
                /// </summary>
                public new bool Replace(SearchPath path, int pathNode, Regex search, string replacement,
                    IValidatorContext validator, string originalText, ReplaceHandler handler)
                {
                    if (path.ValuePath[pathNode].NodeName == _keyTarget)
                    {
                        var newStr = TGDData.Replace(ExplicitTarget, search, replacement, originalText,
                            typeof(string), handler);
                        if (null == newStr)
                            return false;
                        newStr = newStr.Trim();
                        if (string.IsNullOrWhiteSpace(newStr))
                            newStr = null;
                        ExplicitTarget = newStr;
                        return true;
                    }

                    return base.Replace(path, pathNode, search, replacement, validator, originalText, handler);
                }

                /// <summary>
                /// Searches the target only when it is non-empty, then adds the base variable's
                /// matches.
                /// </summary>
                public new int Find(Regex search, SearchPath path, IValidatorContext validator,
                    List<FindReplaceResult> results, MatchHandler handler, bool deep)
                {
                    int m = 0;

                    if (!string.IsNullOrEmpty(ExplicitTarget))
                    {
                        path.Add(_keyTarget);
                        if (FindReplaceResult.AddMatch(ExplicitTarget, typeof(string).Name, search, path, results,
                            handler))
                            ++m;
                        path.RemoveLast();
                    }

                    m += base.Find(search, path, validator, results, handler, deep);

                    return m;
                }

                /// <summary>
                /// Combines the base validity with this setter's own control-variable errors. A
                /// failure on either side makes the setter invalid.
                /// </summary>
                public override bool IsValid
                {
                    get
                    {
                        return base.IsValid && (_validationErrors == null || _validationErrors.Count == 0);
                    }
                }


                public override IEnumerable<string> PrivateValidationErrors
                {
                    get { return _validationErrors; }
                }

                /// <summary>
                /// The control checked is the explicit target, or the context control when no
                /// target is set. When a control name is known, that control must have a variable
                /// called Name. Example: with no target and contextControlName Gauge1, the check
                /// looks for the variable on Gauge1. With neither name set, no lookup is made.
                /// </summary>
                public override bool ValidateNodeData(IValidatorContext validator, string contextControlName,
                    SearchPath location)
                {
                    if (null == _validationErrors)
                        _validationErrors = new List<string>();
                    _validationErrors.Clear();
                    bool res = true;
                    string ctrlName = string.IsNullOrEmpty(ExplicitTarget) ? contextControlName : ExplicitTarget;

                    if (!string.IsNullOrEmpty(ctrlName))
                    {
                        VariableType vType;
                        res = validator.HasControlVariable(ctrlName, Name, out vType, _validationErrors);
                    }

                    // The base validation receives the resolved control name rather than the
                    // original context. The non-short-circuit & keeps it running after a failed
                    // lookup.
                    return base.ValidateNodeData(validator, ctrlName, location) & res;
                }

                public virtual bool ApplyControlNameChange(string oldName, string newName)
                {
                    bool result = false;
                    string newExplicitTarget;
                    // Renames the explicit target through Utilities when it refers to oldName. A
                    // null or empty target is left unchanged and gives false.
                    if (!string.IsNullOrEmpty(ExplicitTarget) &&
                        Utilities.ReplaceControlName(ExplicitTarget, oldName, newName, out newExplicitTarget))
                    {
                        ExplicitTarget = newExplicitTarget;
                        result = true;
                    }
                    return result;
                }
            }

            /// <summary>
            /// Base class for Style Setters
            /// </summary>
            public interface ISetter : IFindReplace, IValidatable, IPathNode
            {
                /// <summary>
                /// Node name used in search paths for this kind of setter. Style dispatches Replace
                /// and NextPathNode on it.
                /// </summary>
                string SearchNodeName { get; }

                string Name { get; }
                string ExplicitTarget { get; set; }

                void WriteToXML(IXmlWriter writer, HashSet<object> filter = null);

                ISetter Clone();

                /// <summary>
                /// The implementations in this document return false when other is a different
                /// setter type.
                /// </summary>
                bool Equals(ISetter other);

                /// <summary>
                /// Matches a selector such as Target.Name or .Name, the forms that
                /// Style.WalkChildren builds.
                /// </summary>
                bool MatchTarget(string targetStr);
            }
        }

        /// <summary>
        /// List of keys that activate tasks or functions
        /// </summary>
        public class KeyHookList : List<KeyHook>, ITGDValueHolder, INotifyPropertyChanged
        {
            /// <summary>
            /// Element name that wraps the hooks. It is also the path node name used by Find,
            /// Replace and EnumFindReplaceTargets.
            /// </summary>
            public const string _keyKeyHookList = "keyhooklist";

            public event PropertyChangedEventHandler PropertyChanged;
            
            /// <summary>
            /// Raises PropertyChanged with the calling member's name unless a name is passed in.
            /// IsValid passes its name explicitly.
            /// </summary>
            protected virtual void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }


            public KeyHookList()
            {
                
            }

            public KeyHookList(IEnumerable<KeyHook> items) : base(items)
            {
                
            }

            // Name was already written.
            public void WriteToXML(IXmlWriter writer)
            {
                // Writes one keyhook element per entry in list order, inside a keyhooklist
                // element.
                writer.WriteStartElement(_keyKeyHookList);
                foreach (var kh in this)
                {
                    kh.WriteXml(writer);
                }
                writer.WriteEndElement();
            }

            /// <summary>
            /// Serialises the list to a string. The string is read only after the writer's using
            /// block has ended and the writer has been disposed.
            /// </summary>
            public string WriteToXmlString()
            {

                using (StringWriter stringWriter = new StringWriter())
                {
                    using (TGDXmlWriter writer = new TGDXmlWriter(stringWriter, new XmlWriterSettings()))
                    {
                        WriteToXML(writer);
                    }
                    return stringWriter.ToString();
                }
            }            

            /// <summary>
            /// Replaces the contents with one KeyHook for each keyhook child, in document order.
            /// Any other element is reported with this element's name as the context.
            /// </summary>
            public void ReadFromXML(XmlElement element, UknownXmlNodeHandler issueReport)
            {
                Clear();
                foreach (var node in element.ChildNodes.OfType<XmlElement>())
                {
                    if (node.Name == KeyHook._keyKeyHook)
                    {
                        KeyHook     hook = new KeyHook();
                        hook.ReadFromXML(node, issueReport);
                        Add(hook);
                    }
                    else if (issueReport != null && node.NodeType != XmlNodeType.Comment)
                        issueReport(node, element.Name);
                }
            }

            /// <summary>
            /// Clones every hook, so the new list shares no KeyHook objects with this one.
            /// </summary>
            public KeyHookList Clone()
            {
                KeyHookList kh = new KeyHookList();
                foreach (var k in this)
                    kh.Add(k.Clone());
                return kh;
            }

            /// <summary>
            /// Returns value when it is a KeyHookList, and null for anything else.
            /// </summary>
            public static ITGDValueHolder Creator(object value)
            {
                return value as KeyHookList;
            }

            // Name known, type known.
            // Element is the list name, e.g. "keyhooklist"
            public static ITGDValueHolder ReadFromXML(XmlElement element, string propType, UknownXmlNodeHandler issueReport)
            {
                // Returns null when propType is not a key hooks type or the element has no
                // children. The first keyhooklist child is read and returned. Non-comment nodes
                // before it, text included, are reported, and nothing after it is examined.
                if (! propType.IsKeyHooksType())
                    return null;
                if (! element.HasChildNodes)
                    return null;
                foreach (XmlNode node in element.ChildNodes)
                {
                    XmlElement     xmlElement = node as XmlElement;
                    if (xmlElement != null && xmlElement.Name == _keyKeyHookList)
                    {
                        KeyHookList     list = new KeyHookList();
                        list.ReadFromXML(xmlElement, issueReport);
                        return list;
                    }
                    if (issueReport != null && node.NodeType != XmlNodeType.Comment)
                        issueReport(node, element.Name);
                }
                return null;
            }

            /// <summary>
            /// The list itself is the runtime value; no copy is made.
            /// </summary>
            public object ConstructValue(IControlContext context)
            {
                return this;
            }

            public void ExecuteActionRecursive(Action<ITGDValueHolder> action)
            {
                action(this);
            }

            public string TypeName
            {
                get { return typeof(KeyHookList).FullName; }
            }

            public bool TransformValue(float scaleX, float translateX, float scaleY, float translateY,
                HMIValueScaing mode)
            {
                // Nope! Can't do this on a key hook list!
                return false;
            }

            ITGDValueHolder ITGDValueHolder.Clone()
            {
                return Clone();
            }


            /// <summary>
            /// Expects a keyhooklist node whose Selected holds the key code; Convert.ChangeType
            /// throws if that value cannot become an int. The first hook with that code takes the
            /// replacement at pathNode + 1, so with duplicate codes the later hooks are never
            /// reached.
            /// </summary>
            public bool Replace(SearchPath path, int pathNode, Regex search, string replacement, IValidatorContext validator, string originalText,
                ReplaceHandler handler)
            {
                var node = path.ValuePath[pathNode];

                if (node.NodeName == _keyKeyHookList)
                {
                    int keyCode = (int) Convert.ChangeType(node.Selected, typeof (int));
                    var keyHook = this.FirstOrDefault(x => x.KeyCode == keyCode);
                    if (null == keyHook)
                        return false;
                    return keyHook.Replace(path, pathNode+1, search, replacement, validator, originalText, handler);
                }
                return false;
            }

            /// <summary>
            /// Searches only when deep is true. One node with the #KeyCode selector is added, its
            /// Selected is set to each hook's code in turn before that hook is searched, and the
            /// node is removed afterwards.
            /// </summary>
            public int Find(Regex search, SearchPath path, IValidatorContext validator,
                List<FindReplaceResult> results, MatchHandler handler, bool deep)
            {
                int m = 0;

                if (deep)
                {
                    var node = path.Add(_keyKeyHookList, "#KeyCode");
                    foreach (var keyHook in this)
                    {
                        node.Selected = keyHook.KeyCode;
                        m += keyHook.Find(search, path, validator, results, handler, deep);
                    }
                    path.RemoveLast();
                }

                return m;
            }

            /// <summary>
            /// Each hook gets its own cloned path ending in a keyhooklist node that selects the
            /// hook's code.
            /// </summary>
            public IEnumerable<FindReplaceTarget> EnumFindReplaceTargets(SearchPath path)
            {
                List<FindReplaceTarget> targets = new List<FindReplaceTarget>();
                foreach (var t in this)
                {
                    var ourPath = path.Clone();
                    var node = ourPath.Add(_keyKeyHookList, "#KeyCode");
                    node.Selected = t.KeyCode;
                    FindReplaceTarget target = new FindReplaceTarget(t, ourPath);
                    targets.Add(target);
                }
                return targets;
            }

            /// <summary>
            /// Only nodes with the #KeyCode selector resolve. A Selected value that SelectedToUInt
            /// cannot convert, or a code that no hook has, gives null. With duplicate codes the
            /// first hook is returned.
            /// </summary>
            public IPathNode NextPathNode(SearchPath.Node node)
            {
                KeyHook result = null;

                if (node.Selector == "#KeyCode")
                {
                    uint code;
                    if (node.SelectedToUInt(out code))
                        result = this.FirstOrDefault(x => x.KeyCode == code);
                }
                return result;
            }

            /// <summary>
            /// Tags one node with each hook's code in turn and stops when the handler returns Stop.
            /// The node is removed only if SafeAdd produced one.
            /// </summary>
            public TraverseResult WalkChildren(NodeWalkerDelegate handler, SearchPath location)
            {
                TraverseResult result = TraverseResult.Continue;
                var node = location.SafeAdd(_keyKeyHookList, "#KeyCode");
                foreach (var keyHook in this)
                {
                    node.SafeSetSelected(keyHook.KeyCode);
                    result = handler(keyHook, location);
                    if (result == TraverseResult.Stop)
                        break;
                }
                if (node != null)
                    location.SafeRemoveLast();
                return result;
            }
            
            public virtual IEnumerable<string> PrivateValidationErrors
            {
                get { return null; }
            }
            /// <summary>
            /// Backing value for IsValid. It starts false until something sets it.
            /// </summary>
            private bool _isValid;

            /// <summary>
            /// Is this node validation currently marked as valid?
            /// </summary>
            public virtual bool IsValid
            {
                get
                {
                    return _isValid;
                }

                set
                {
                    // PropertyChanged is raised only when the value actually changes.
                    if (_isValid != value)
                    {
                        _isValid = value;
                        NotifyPropertyChanged("IsValid");
                    }
                }
            }

            /// <summary>
            /// Validates
            /// </summary>
            /// <param name="validator">The validator.</param>
            /// <param name="contextControlName">Name of the context control.</param>
            /// <param name="location">The location.</param>
            public virtual bool ValidateNodeData(IValidatorContext validator, string contextControlName, SearchPath location)
            {
                // The list adds no checks of its own and reports valid.
                return true;
            }

            /// <summary>
            /// Recursively validates the node and checks for errors and informational warnings
            /// </summary>
            /// <param name="validator">The validator.</param>
            /// <param name="contextControlName">Name of the context control.</param>
            /// <param name="location">The location.</param>
            /// <param name="nvd">The NodeValidationDelegate</param>
            public virtual bool ValidateAgainst(IValidatorContext validator, string contextControlName, SearchPath location = null, NodeValidationDelegate nvd = null)
            {
                // Runs the shared ValidatableBase.ValidateAgainst with this list as the node.
                return ValidatableBase.ValidateAgainst(this, validator, contextControlName, location, null);
            }
        }

        /// <summary>
        /// What should occur when a key is pressed or released
        /// </summary>
        public class KeyHook : ValidatableBase, IFindReplace, IValidatable, IPathNode
        {
            /// <summary>
            /// Stored unsigned. It is read with uint.Parse and written as decimal text.
            /// </summary>
            public uint KeyCode;
            /// <summary>
            /// Either event may be null. A null event is skipped on write, clone, find, target
            /// listing and traversal.
            /// </summary>
            public ComponentDescriptor.Event UpEvent;
            public ComponentDescriptor.Event DownEvent;

            public const string _keyKeyHook = "keyhook";

            private const string _keyCode = "keycode";

            /// <summary>
            /// Clears any existing events in place rather than dropping them. A hook read from XML
            /// that lacks an up or down event therefore keeps the earlier, now empty, event object.
            /// </summary>
            public void Clear()
            {
                KeyCode = 0;
                if (UpEvent != null)
                    UpEvent.Clear();
                if (DownEvent != null)
                    DownEvent.Clear();

            }

            /// <summary>
            /// Writes keycode first, then the down event, then the up event.
            /// </summary>
            public void WriteXml(IXmlWriter writer)
            {
                writer.WriteStartElement(_keyKeyHook);
                writer.WriteElementString(_keyCode, KeyCode.ToString());
                if (DownEvent != null)
                    DownEvent.WriteXml(writer);
                if (UpEvent != null)
                    UpEvent.WriteXml(writer);
                writer.WriteEndElement();
            }

            /// <summary>
            /// The event slot is chosen by the event's own name, compared with the EventType names
            /// Down and Up. An event with any other name is reported and discarded. A malformed key
            /// code throws from uint.Parse.
            /// </summary>
            public void ReadFromXML(XmlElement element, UknownXmlNodeHandler issueReport)
            {
                string     downEventName = Enum.GetName(typeof (EventType), EventType.Down);
                string     upEventName = Enum.GetName(typeof (EventType), EventType.Up);

                Clear();
                foreach (var elem in element.ChildNodes.OfType<XmlElement>())
                {
                    switch (elem.Name)
                    {
                        case _keyCode:
                            KeyCode = uint.Parse(elem.InnerText.Trim());
                            break;
                        case "event":
                            ComponentDescriptor.Event e = new ComponentDescriptor.Event();
                            e.ReadFromXML(elem, issueReport);
                            if (e.Name == downEventName)
                                DownEvent = e;
                            else if (e.Name == upEventName)
                                UpEvent = e;
                            else if (issueReport != null && elem.NodeType != XmlNodeType.Comment)
                                issueReport(elem, Localizable.StrKeyEventContent);
                            break;
                        default:
                            if (issueReport != null && elem.NodeType != XmlNodeType.Comment)
                                issueReport(elem, Localizable.StrKeyHookContent);
                            break;
                    }
                }
            }

            /// <summary>
            /// Clones both events when they are present, so the copy shares no event objects with
            /// this hook.
            /// </summary>
            public KeyHook Clone()
            {
                KeyHook h = new KeyHook();
                h.KeyCode = KeyCode;
                if (UpEvent != null)
                    h.UpEvent = UpEvent.Clone();
                if (DownEvent != null)
                    h.DownEvent = DownEvent.Clone();
                return h;
            }

            /// <summary>
            /// Applies the replacement to the decimal text of the key code, then parses the result
            /// as Int32 and stores it as uint. Text that does not parse leaves the code unchanged.
            /// Example: code 13 with 1 replaced by 2 becomes 23.
            /// </summary>
            private bool _ReplaceKeyCode(SearchPath path, int pathNode, Regex search, string replacement,
                IValidatorContext validator, string originalText, ReplaceHandler handler)
            {
                var newStr = KeyCode.ToString();
                newStr = TGDData.Replace(newStr, search, replacement, originalText,
                    KeyCode.GetType(), handler);
                if (null == newStr)
                    return false;
                int newVal;
                if (!Serializers.TryParseInt32(newStr, false, out newVal))
                    return false;
                KeyCode = (uint) newVal;
                return true;
            }

            /// <summary>
            /// Matches against the decimal text of the code under a keycode path node, and counts
            /// at most one match.
            /// </summary>
            int _FindKeyCode(Regex search, SearchPath path, IValidatorContext validator,
                List<FindReplaceResult> results, MatchHandler handler)
            {
                var val = KeyCode.ToString();
                path.Add(_keyCode);
                bool found = FindReplaceResult.AddMatch(val, typeof(uint).Name, search, path, results, handler);
                path.RemoveLast();
                return found ? 1 : 0;
            }

            FindReplaceEndPoint _findReplaceInKeyCode;

            void EnsureFindReplace()
            {
                if (null == _findReplaceInKeyCode)
                {
                    _findReplaceInKeyCode = new FindReplaceEndPoint(_FindKeyCode, _ReplaceKeyCode);
                }
            }

            public bool Replace(SearchPath path, int pathNode, Regex search, string replacement,
                IValidatorContext validator, string originalText, ReplaceHandler handler)
            {
                // We do not have to validate path nodes here as they are known.  Four cases:
                // path[0] == KeyCode(uint)
                // path[0] == "@UpEvent"
                // path[0] == "@DownEvent"
                // Let Component Descriptor handle the Up/Down event paths.
                EnsureFindReplace();
                // Event branches continue at pathNode + 1, because Find adds the @UpEvent or
                // @DownEvent node before it searches that event. A missing event gives false.
                var node = path.ValuePath[pathNode];
                if (node.NodeName == _keyCode)
                    return _findReplaceInKeyCode.Replace(path, pathNode, search, replacement,
                        validator, originalText, handler);
                if (node.NodeName == "@UpEvent")
                {
                    if (null == UpEvent)
                        return false;
                    return UpEvent.Replace(path, pathNode + 1, search, replacement, validator,
                        originalText, handler);
                }
                if (node.NodeName == "@DownEvent")
                {
                    if (null == DownEvent)
                        return false;
                    return DownEvent.Replace(path, pathNode + 1, search, replacement, validator,
                        originalText,
                        handler);
                }
                return false;
            }

            /// <summary>
            /// Searches only when deep is true: first the key code, then the up event and the down
            /// event, each under its own temporary node.
            /// </summary>
            public int Find(Regex search, SearchPath path, IValidatorContext validator,
                List<FindReplaceResult> results, MatchHandler handler, bool deep)
            {
                int m = 0;

                if (deep)
                {
                    EnsureFindReplace();
                    m += _findReplaceInKeyCode.Find(search, path, validator, results, handler,
                        deep);
                    if (null != UpEvent)
                    {
                        path.Add("@UpEvent");
                        m += UpEvent.Find(search, path, validator, results, handler,
                            deep);
                        path.RemoveLast();
                    }
                    if (null != DownEvent)
                    {
                        path.Add("@DownEvent");
                        m += DownEvent.Find(search, path, validator, results, handler,
                            deep);
                        path.RemoveLast();
                    }
                }

                return m;
            }

            public IEnumerable<FindReplaceTarget> EnumFindReplaceTargets(SearchPath path)
            {
                List<FindReplaceTarget> targets = new List<FindReplaceTarget>();
                EnsureFindReplace();
                var ourPath = path.Clone();
                FindReplaceTarget target = new FindReplaceTarget(_findReplaceInKeyCode,  ourPath); // Never null.
                targets.Add(target);
                if (null != UpEvent)
                {
                    ourPath = path.Clone();
                    ourPath.Add("@UpEvent");
                    target = new FindReplaceTarget(UpEvent, ourPath);
                    targets.Add(target);
                }
                if (null != DownEvent)
                {
                    ourPath = path.Clone();
                    ourPath.Add("@DownEvent");
                    target = new FindReplaceTarget(DownEvent, ourPath);
                    targets.Add(target);
                }
                return targets;
            }

            /// <summary>
            /// Returns the matching event, which is null when that event is absent.
            /// </summary>
            public IPathNode NextPathNode(SearchPath.Node node)
            {
                switch (node.NodeName)
                {
                    case "@UpEvent":
                        return UpEvent;
                    case "@DownEvent":
                        return DownEvent;
                    default:
                        return null;
                }
            }

            /// <summary>
            /// Visits only events that exist and have at least one action, the up event before the
            /// down event. A Stop returned for the up event skips the down event.
            /// </summary>
            public TraverseResult WalkChildren(NodeWalkerDelegate handler, SearchPath location)
            {
                TraverseResult result = TraverseResult.Continue;
                var node = location.SafeAdd(null);
                if (UpEvent != null && UpEvent.Actions != null && UpEvent.Actions.Count > 0)
                {
                    node.SafeSetName("@UpEvent");
                    result = handler(UpEvent, location);
                }

                if (result != TraverseResult.Stop &&
                    DownEvent != null && DownEvent.Actions != null && DownEvent.Actions.Count > 0)
                {
                    node.SafeSetName("@DownEvent");
                    result = handler(DownEvent, location);
                }
                if (node != null)
                    location.SafeRemoveLast();
                return result;
            }

            public override IEnumerable<string> PrivateValidationErrors
            {
                get { return null; }
            }

            /// <summary>
            /// A key hook adds no validation errors and reports valid.
            /// </summary>
            public override bool ValidateNodeData(IValidatorContext validator, string contextControlName,
                SearchPath location)
            {
                return true;
            }

            /// <summary>
            /// The member names are the event names that ReadFromXML looks for.
            /// </summary>
            public enum EventType
            {
                Down,
                Up
            }
        }
    }
}
