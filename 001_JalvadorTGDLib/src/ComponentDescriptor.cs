/*
 * Models one user-interface component as a node in a tree. Each node holds a control type, an
 * assembly, a name, and lists of properties, events, variables, styles and child components, and
 * each nested type carries its own XML and search logic. WriteToXML and ReadFromXML turn the tree
 * into and out of "component" elements, always placing a property named "Value" after the others.
 * Find, EnumFindReplaceTargets, NextPathNode and WalkChildren share one path scheme: each level
 * appends a SearchPath node whose name gives the member kind and whose Selected value gives the
 * member's name. Replace walks that same path back down, one index per level.
 */
using System;
using System.Collections;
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
    /// <summary>
    /// A descriptor of a single component.
    /// </summary>
    public class ComponentDescriptor : ValidatableBase, IFindReplace, IStyleSupport, IPathNode, IControlComponent, INamed
    {
        // The type of the platforn independent virtual keyboard class
        public const string tvbVirtualKeyboardClass = "Jalvador.HMI.Controls.TVBVirtKeyBoard";
        /// <summary>
        /// Written as an "assembly" element only when non-empty, and joined after the control type
        /// in AssemblyQualifiedTypeName.
        /// </summary>
        public string AssemblyName;
        /// <summary>
        /// Full control type name. Scale uses it to look up component metadata, IsPage and IsPanel
        /// use it to classify the component, and HasAutoGeneratedVariable matches it against the
        /// controls that have implicit variables.
        /// </summary>
        public string ControlType;
        /// <summary>
        /// Set by ReadFromXML on each child to the Name of the component whose "components" element
        /// contained it.
        /// </summary>
        public string Parent;
        public string HostName;
        /// <summary>
        /// Stays name-unique when filled through SetProperty or ReadProperties, since both update
        /// an existing entry with the same name instead of adding another.
        /// </summary>
        public List<Property> Properties = new List<Property>();
        public string Name { get; set; }
        public List<Event> Events = new List<Event>();
        /// <summary>
        /// Round-trips through the "e_flags" attribute. When the attribute is missing it reads back
        /// as an empty string, because XmlElement.GetAttribute returns empty for absent attributes.
        /// </summary>
        public string EditorFlags { get; set; }
        public List<Variable> Variables = new List<Variable>();
        /// <summary>
        /// Returns the same list instance as _styles, so changes made through this property,
        /// through IStyleSupport or through Clear all act on one list.
        /// </summary>
        public List<TGDData.Style> Styles
        {
            get { return _styles; }
        }

        private List<TGDData.Style> _styles = new List<TGDData.Style>();

        /// <summary>
        /// Never null: both constructors end by storing a non-null list here.
        /// </summary>
        public ComponentDescriptorList Children
        {
            get { return _children; }
        }
        ComponentDescriptorList _children;
        /// <summary>
        /// Raw value of the "mygroups" attribute; it is written only when it has non-whitespace
        /// text.
        /// </summary>
        public string GroupMembership;
        /// <summary>
        /// Filled only when ReadFromXML meets a "groups" element; otherwise it stays null.
        /// </summary>
        public GroupCollection Groups { get; private set; }
        /// <summary>
        /// Written as the "popup" attribute only when true, so a missing attribute means false.
        /// </summary>
        public bool IsPopup;

        /// <summary>
        /// Element and attribute names used in the component XML. The public ones are shared with
        /// code that builds or parses the same elements.
        /// </summary>
        public const string _keyComponent = "component";
        const string _keyType = "type";
        const string _keyAssembly = "assembly";
        const string _keyName = "name";
        const string _keyEditorFlags = "e_flags";
        const string _keyGroupMembership = "mygroups";
        public const string _keyProperties = "properties";
        public const string _keyEvents = "events";
        public const string _keyVariables = "variables";
        const string _keyPopup = "popup";

        /// <summary>
        /// Created on the first AddError call; null means no error has been recorded since the
        /// object was constructed.
        /// </summary>
        List<string> _privateErrors;

        /// <summary>
        /// Joins ControlType and AssemblyName with ", ". For example
        /// "Jalvador.HMI.Controls.TVBListBox" and "X" give "Jalvador.HMI.Controls.TVBListBox, X".
        /// With an empty AssemblyName the result ends in ", ".
        /// </summary>
        public string AssemblyQualifiedTypeName
        {
            get { return ControlType + ", " + AssemblyName; }
        }

        /// <summary>
        /// Starts the component with an empty child list.
        /// </summary>
        public ComponentDescriptor()
            : this(new ComponentDescriptorList())
        {
        }

        /// <summary>
        /// Rejects null so that Children, and every loop over it in this class, can rely on a list
        /// being present.
        /// </summary>
        public ComponentDescriptor(ComponentDescriptorList children)
        {
            if (children == null)
                throw new ArgumentNullException(null, Localizable.StrChildrenCannotBeNull);
            _children = children;
        }

        /// <summary>
        /// Clears this component descriptor.
        /// </summary>
        public virtual void Clear()
        {
            // Resets identity, the popup flag and the four member lists. Children, Parent,
            // HostName, EditorFlags, GroupMembership and Groups keep their values.
            ControlType = String.Empty;
            Name = String.Empty;
            AssemblyName = String.Empty;
            IsPopup = false;
            Properties.Clear();
            Events.Clear();
            Variables.Clear();
            Styles.Clear();
        }

        /// <summary>
        /// Inserts or updates a property by name. If an entry named p.Name exists, its Value and
        /// Binding data are overwritten from p and p itself is not stored, so references to the
        /// existing entry stay valid; otherwise p is appended. Example: a list holding Width=10,
        /// given p Width=20, still has one Width entry, now 20.
        /// </summary>
        public static void SetProperty(List<Property> list, Property p)
        {
            if (p == null)
                throw new ArgumentException("p");
            Property prop = GetPropertyByName(list, p.Name);
            if (prop != null)
                {
                // Assigns value
                prop.Value = p.Value;
                // Copies p's binding into the existing entry's binding. Binding is readonly on
                // Property, so it is updated in place rather than replaced.
                p.Binding.CopyDataTo(prop.Binding);
                }
            else
            {
                // Adds property
                list.Add(p);
            }
        }

        /// <summary>
        /// Name and type must both be non-empty. An existing property with this name only gets its
        /// Value replaced; its PropertyType and Binding stay as they were. A new property gets the
        /// given name, type and value and an empty binding.
        /// </summary>
        public static void SetProperty(List<Property> list, string name, string type, ITGDValueHolder value)
        {
            if (String.IsNullOrEmpty(name))
                throw new ArgumentException(Localizable.StrBadArgument_name_);
            if (String.IsNullOrEmpty(type))
                throw new ArgumentException(Localizable.StrBadArgument_type_);
            Property prop = GetPropertyByName(list, name);
            if (prop != null)
            {
                // Assigns value
                prop.Value = value;
            }
            else
            {
                // Adds property
                list.Add(
                    new Property
                    {
                        Name = name,
                        PropertyType = type,
                        Value = value
                    });
            }
        }

        /// <summary>
        /// Returns property with a given name.
        /// </summary>
        /// <param name="name">Name of the property.</param>
        /// <returns>
        /// <see cref="Property"/> with the given name, or null if not found.
        /// </returns>
        public static Property GetPropertyByName(List<Property> list, string name)
        {
            // Uses string equality, which is ordinal and case-sensitive, and returns the first
            // match. For example, "width" does not find "Width".
            return list.FirstOrDefault(x => x.Name == name);
        }

        /// <summary>
        /// Returns property with a given name.
        /// </summary>
        /// <param name="name">Name of the property.</param>
        /// <returns>
        /// <see cref="Property"/> with the given name, or null if not found.
        /// </returns>
        public Property GetProperty(string name)
        {
            return GetPropertyByName(Properties, name);
        }

        /// <summary>
        /// Returns event with a given name.
        /// </summary>
        /// <param name="name">Name of the event.</param>
        /// <returns>
        /// <see cref="Event"/> with the given name, or null if not found.
        /// </returns>
        public Event GetEvent(string name)
        {
            return Events.FirstOrDefault(x => x.Name == name);
        }

        /// <summary>
        /// Returns variable with a given name.
        /// </summary>
        /// <param name="name">Name of the variable.</param>
        /// <returns>
        /// <see cref="Variable"/> with the given name, or null if not found.
        /// </returns>
        public Variable GetVariable(string name)
        {
            return Variables.FirstOrDefault(x => x.Name == name);
        }

        /// <summary>
        /// Writes out graphical component descriptor into XML.
        /// </summary>
        public void WriteToXML(IXmlWriter writer, Version compatibility, bool writeChildren, HashSet<object> filter = null)
        {
            // doesn't call base because this ain't no TGD object
            writer.WriteStartElement(_keyComponent);

            // Attributes must be written before any child element of "component", so all three
            // optional attributes come first.
            if (!String.IsNullOrEmpty(EditorFlags))
                writer.WriteAttributeString(_keyEditorFlags, EditorFlags);

            if (IsPopup)
                writer.WriteAttributeString(_keyPopup, XmlConvert.ToString(IsPopup));

            if (!String.IsNullOrWhiteSpace(GroupMembership))
                writer.WriteAttributeString(_keyGroupMembership, GroupMembership);

            // Omitted when empty, so a component read back from such XML leaves AssemblyName
            // unset.
            if (!String.IsNullOrEmpty(AssemblyName))
            {
                writer.WriteStartElement(_keyAssembly);
                writer.WriteValue(AssemblyName);
                writer.WriteEndElement();
            }

            // The type and name elements are written unconditionally, even when their values are
            // empty.
            writer.WriteStartElement(_keyType);
            writer.WriteValue(ControlType);
            writer.WriteEndElement();

            writer.WriteStartElement(_keyName);
            writer.WriteValue(Name);
            writer.WriteEndElement();

            // A null filter writes every variable; otherwise only variables contained in the set
            // are written. The wrapper element is emitted whenever the list is non-empty, even if
            // the filter leaves no variable inside it.
            if (Variables.Count > 0)
            {
                writer.WriteStartElement(_keyVariables);
                foreach (Variable var in Variables)
                {
                    if (filter == null || filter.Contains(var))
                        var.WriteToXML(writer, filter);
                }
                writer.WriteEndElement();
            }

            // Properties go through the shared static writer so that the "Value" property is
            // placed last.
            WriteProperties(writer, Properties, compatibility, filter);

            if (Events.Count > 0)
            {
                writer.WriteStartElement(_keyEvents);
                foreach (Event eventInfo in Events)
                {
                    if (filter == null || filter.Contains(eventInfo))
                        eventInfo.WriteXml(writer);
                }
                writer.WriteEndElement();
            }

            if (Styles.Count > 0)
            {
                // A null compatibility version means no restriction. A target older than
                // Compatibility_Styling gets no styles element at all.
                if (compatibility == null || compatibility >= TGDData.Compatibility_Styling)
                {
                    writer.WriteStartElement("styles");
                    foreach (TGDData.Style style in Styles)
                    {
                        if ((filter == null) || filter.Contains(style))
                            style.WriteToXML(writer, filter);
                    }
                    writer.WriteEndElement();
                }
            }

            // Children are written only when requested, and only for targets at or above
            // Compatibility_Panels or with no version given.
            if (writeChildren && Children.Count > 0)
            {
                // NOTE: compatibility here implies 'desktop' - panels are not supported on desktop!
                if (compatibility == null || compatibility >= TGDData.Compatibility_Panels)
                    Children.WriteToXML(writer, compatibility, filter);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes a "properties" element, emitted even when the sequence is empty or the filter
        /// excludes every entry. Example: properties Name, Value, Width are written in the order
        /// Name, Width, Value.
        /// </summary>
        public static void WriteProperties(IXmlWriter writer, IEnumerable<Property> properties, Version compatibility, HashSet<object> filter = null)
        {
            // Write out all properties. Keep Value in the end so it can be matched with the type
            writer.WriteStartElement(_keyProperties);
            Property valueProperty = null;
            foreach (Property prop in properties)
            {
                if (filter == null || filter.Contains(prop))
                {
                    // The comparison is ordinal and case-sensitive, so only a property named
                    // exactly "Value" is deferred.
                    if (String.CompareOrdinal(prop.Name, "Value") == 0)
                        valueProperty = prop;
                    else
                        prop.WriteToXML(writer, filter);
                }
            }
            if (valueProperty != null)
                valueProperty.WriteToXML(writer, filter);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads in graphical component descriptor from XML.
        /// </summary>
        /// <param name="element">XmlElement containing graphical component information.</param>
        public void ReadFromXML(XmlElement element, TGDData.UknownXmlNodeHandler issueReport)
        {
            // Boolean.Parse accepts "true" or "false" in any letter case, which matches what
            // XmlConvert.ToString writes; any other text makes it throw.
            string attr = element.GetAttribute(_keyPopup);
            if (!String.IsNullOrEmpty(attr))
                IsPopup = Boolean.Parse(attr);

            EditorFlags = element.GetAttribute(_keyEditorFlags);
            GroupMembership = element.GetAttribute(_keyGroupMembership);

            // Each child element is handled by its name. The lists are appended to, or merged in
            // the case of properties, but never cleared, so reading into a descriptor that already
            // holds data adds to that data.
            foreach (XmlElement compNode in element.ChildNodes.OfType<XmlElement>())
            {
                switch (compNode.Name)
                {
                    case _keyName:
                        // Surrounding whitespace is trimmed from the name, type and assembly
                        // texts.
                        Name = compNode.InnerText.Trim();
                        break;
                    case _keyType:
                        ControlType = compNode.InnerText.Trim();
                        break;
                    case _keyAssembly:
                        AssemblyName = compNode.InnerText.Trim();
                        break;
                    case _keyProperties:
                        ReadProperties(compNode, Properties, issueReport);
                        break;
                    case _keyEvents:
                        // Events
                        foreach (XmlElement eventNode in compNode.ChildNodes.OfType<XmlElement>())
                        {
                            if (eventNode.Name == "event")
                            {
                                Event compEvent = new Event();
                                compEvent.ReadFromXML(eventNode, issueReport);
                                Events.Add(compEvent);
                            }
                        }
                        break;
                    case _keyVariables:
                        ReadVariables(compNode, Variables, issueReport);
                        break;
                    case "styles":
                        // Styles
                        foreach (XmlElement styleNode in compNode.ChildNodes.OfType<XmlElement>())
                        {
                            if (styleNode.Name == "style")
                            {
                                TGDData.Style style = new TGDData.Style();
                                style.ReadFromXML(styleNode, issueReport);
                                _styles.Add(style);
                            }
                        }
                        break;
                    // Each child's Parent comes from the Name read so far, so it is correct only
                    // when the "name" element comes before "components". WriteToXML writes the
                    // name before the children, so its own output meets this.
                    case "components":
                        Children.ReadFromXML(compNode, issueReport);
                        foreach (ComponentDescriptor cd in Children)
                            cd.Parent = Name;
                        break;
                    case "groups":
                        Groups = GroupCollection.FromXML(compNode, issueReport);
                        break;

                    // Any other element is passed to issueReport together with this element's
                    // name; when there is no handler, the element is skipped.
                    default:
                        if (issueReport != null && compNode.NodeType != XmlNodeType.Comment)
                            issueReport(compNode, element.Name);
                        break;
                }
            }
        }

        /// <summary>
        /// Merges "property" elements into the list through SetProperty, so a name already present
        /// is updated rather than duplicated. Other element names are ignored here without being
        /// reported.
        /// </summary>
        public static void ReadProperties(XmlElement element, List<Property> properties, TGDData.UknownXmlNodeHandler issueReport)
        {
            Property valueProp = null;
            foreach (XmlElement propNode in element.ChildNodes.OfType<XmlElement>())
            {
                if (propNode.Name == "property")
                {
                    Property prop = new Property();
                    prop.ReadFromXML(propNode, issueReport);
                    // "Value" is held back and applied after all the others, wherever it appears
                    // in the XML. Example: children Value, Min, Max are applied in the order Min,
                    // Max, Value.
                    if (String.CompareOrdinal(prop.Name, "Value") == 0)
                        valueProp = prop;  // Value should be the last element to process
                    else
                        SetProperty(properties, prop);
                }
            }
            if (valueProp != null)
                SetProperty(properties, valueProp);
        }

        /// <summary>
        /// Appends one Variable for each "variable" child element. Unlike properties, names are not
        /// merged, so duplicates stay as separate entries. Other element names are ignored.
        /// </summary>
        public static void ReadVariables(XmlElement element, List<Variable> variables, TGDData.UknownXmlNodeHandler issueReport)
        {
            foreach (XmlElement varNode in element.ChildNodes.OfType<XmlElement>())
            {
                if (varNode.Name == "variable")
                {
                    Variable var = new Variable();
                    var.ReadFromXML(varNode, issueReport);
                    variables.Add(var);
                }
            }
        }

        /// <summary>
        /// Tells if specified name is valid host component name.
        /// </summary>
        /// <param name="name">Name to check.</param>
        /// <returns><see langword="true"/> if name is valid.</returns>
        /// <remarks>
        /// Name is considered valid if it could be embedded in expressions. The rule is quite
        /// simple: it should consist of identifier characters only.
        /// </remarks>
        public static bool IsValidName(string name)
        {
            // The match must start at index 0 and cover the whole string. Example: "Pump_1"
            // passes; "Pump 1" matches only "Pump" (length 4 of 6) and fails; an empty string has
            // no match and fails.
            Match m = Regex.Match(name, @"\w+");
            return m.Success && m.Index == 0 && m.Length == name.Length;
        }

        #region IFindReplace Members

        /// <summary>
        /// Follows the path that Find recorded. The node at pathNode names the member kind and its
        /// Selected value names the member, and the call is passed on with pathNode + 1. A member
        /// that no longer exists, a "name" node or an unknown kind returns false without changing
        /// anything.
        /// </summary>
        public bool Replace(SearchPath path, int pathNode, Regex search, string replacement, IValidatorContext validator, string originalText, ReplaceHandler handler)
        {
            // ValuePath is indexed by pathNode, the position in the path that belongs to this
            // level of the tree.
            SearchPath.Node node = path.ValuePath[pathNode];
            if (node.NodeName == _keyName)
                return false;
            // Selected holds the member name that Find stored; ToString lets the boxed name be
            // compared as text.
            string selected = node.Selected.ToString();
            if (node.NodeName == "property")
            {
                Property property = Properties.FirstOrDefault(x => x.Name == selected);
                if (property == null)
                    return false;
                bool result = property.Replace(path, pathNode + 1, search, replacement, validator, originalText, handler);
                // After the replacement, a Name property whose simple value is no longer an
                // identifier is set back to originalText, and the call reports false.
                if (property.Name == "Name" &&
                    property.Value is SimpleValueHolder &&
                    !Utilities.IsIdentifier(((SimpleValueHolder)(property.Value)).Value))
                    {
                    // Don't allow insertion of invalid Name
                    ((SimpleValueHolder)(property.Value)).Value = originalText;
                    return false;
                    }
                // The comparison ignores case, so a change to the "Name" property also renames the
                // descriptor itself by applying the same search and replacement to Name. A null
                // result from TGDData.Replace returns false.
                if (result && String.Compare(property.Name, _keyName, true) == 0)
                {
                    // Specical case - name has changed. Need to apply it at a higher level
                    string newName = TGDData.Replace(Name, search, replacement, Name, typeof(string), handler);
                    if (newName == null)
                        return false;
                    Name = newName.Trim();
                }
                return result;
            }
            if (node.NodeName == "event")
            {
                Event eventInfo = Events.FirstOrDefault(x => x.Name == selected);
                if (eventInfo == null)
                    return false;
                return eventInfo.Replace(path, pathNode + 1, search, replacement, validator, originalText, handler);
            }
            if (node.NodeName == "variable")
            {
                Variable var = Variables.FirstOrDefault(x => x.Name == selected);
                if (var == null)
                    return false;
                return var.Replace(path, pathNode + 1, search, replacement, validator, originalText, handler);
            }
            if (node.NodeName == "style")
            {
                TGDData.Style style = Styles.FirstOrDefault(x => x.Name == selected);
                if (style == null)
                    return false;
                return style.Replace(path, pathNode + 1, search, replacement, validator, originalText, handler);
            }
            if (node.NodeName == _keyComponent)
            {
                // A child component is matched by Name and continues the same walk one level
                // deeper.
                ComponentDescriptor comp = Children.FirstOrDefault(x => x.Name == selected);
                if (comp == null)
                    return false;
                return comp.Replace(path, pathNode + 1, search, replacement, validator, originalText, handler);
            }
            return false;
        }

        /// <summary>
        /// Only a deep search does anything; a shallow call returns 0. One path node is appended,
        /// retargeted for each member in turn, and removed at the end, so the path is back to its
        /// original length on return. Matches are collected into results by the members, and the
        /// return value is their total count.
        /// </summary>
        public int Find(Regex search, SearchPath path, IValidatorContext validator, List<FindReplaceResult> results, MatchHandler handler, bool deep)
        {
            int scopedResults = 0;
            if (deep)
            {
                // Simple props
                SearchPath.Node selector = path.Add("property");
                foreach (Property property in Properties)
                {
                    selector.Selected = property.Name;
                    scopedResults += property.Find(search, path, validator, results, handler, true);
                }

                // The same node is reused by renaming it, so each member's Find sees a path ending
                // in a kind and a name, for example "event" and "Click".
                selector.NodeName = "event";
                foreach (Event eventInfo in Events)
                {
                    selector.Selected = eventInfo.Name;
                    scopedResults += eventInfo.Find(search, path, validator, results, handler, true);
                }

                selector.NodeName = "variable";
                foreach (Variable var in Variables)
                {
                    selector.Selected = var.Name;
                    scopedResults += var.Find(search, path, validator, results, handler, true);
                }

                selector.NodeName = "style";
                foreach (TGDData.Style style in Styles)
                {
                    selector.Selected = style.Name;
                    scopedResults += style.Find(search, path, validator, results, handler, true);
                }

                selector.NodeName = _keyComponent;
                foreach (ComponentDescriptor child in Children)
                {
                    selector.Selected = child.Name;
                    scopedResults += child.Find(search, path, validator, results, handler, true);
                }

                path.RemoveLast();
            }

            return scopedResults;
        }

        /// <summary>
        /// Lists the direct members as targets, each with its own cloned path ending in kind and
        /// name, so later changes to the caller's path do not affect them. The order is properties,
        /// events, variables, styles, then children.
        /// </summary>
        public IEnumerable<FindReplaceTarget> EnumFindReplaceTargets(SearchPath path)
        {
            List<FindReplaceTarget> result = new List<FindReplaceTarget>();
            foreach (Property property in Properties)
            {
                SearchPath clonedPath = path.Clone();
                clonedPath.Add("property", selected: property.Name);
                FindReplaceTarget ppt = new FindReplaceTarget(property, clonedPath);
                result.Add(ppt);
            }

            foreach (Event evt in Events)
            {
                SearchPath clonedPath = path.Clone();
                clonedPath.Add("event", selected: evt.Name);
                FindReplaceTarget ppt = new FindReplaceTarget(evt, clonedPath);
                result.Add(ppt);
            }

            foreach (Variable vbl in Variables)
            {
                SearchPath clonedPath = path.Clone();
                clonedPath.Add("variable", selected: vbl.Name);
                FindReplaceTarget ppt = new FindReplaceTarget(vbl, clonedPath);
                result.Add(ppt);
            }

            foreach (TGDData.Style style in Styles)
            {
                SearchPath clonedPath = path.Clone();
                clonedPath.Add("style", selected: style.Name);
                FindReplaceTarget ppt = new FindReplaceTarget(style, clonedPath);
                result.Add(ppt);
            }

            foreach (ComponentDescriptor child in Children)
            {
                SearchPath clonedPath = path.Clone();
                clonedPath.Add(_keyComponent, selected: child.Name);
                FindReplaceTarget ppt = new FindReplaceTarget(child, clonedPath);
                result.Add(ppt);
            }

            return result;
        }

        /// <summary>
        /// Resolves one path node to the member it names, the reverse of what Find and
        /// EnumFindReplaceTargets add. An unknown kind, a missing name or a non-string Selected
        /// value gives null.
        /// </summary>
        public IPathNode NextPathNode(SearchPath.Node node) {
            string selected = node.Selected as string;
            switch (node.NodeName) {
                    case _keyComponent:
                            return Children.FirstOrDefault(ch => ch.Name == selected);

                    case "property":
                            return Properties.FirstOrDefault(ph => ph.Name == selected);

                    case "event":
                            return Events.FirstOrDefault(eh => eh.Name == selected);

                    case "variable":
                            return Variables.FirstOrDefault(var => var.Name == selected);

                    case "style":
                            return Styles.FirstOrDefault(style => style.Name == selected);
            }
            return null;
        }
        
        /// <summary>
        /// Calls handler for each direct member in the order properties, events, variables, styles,
        /// children, with location ending in a node that names the current member. A Stop result
        /// ends the walk early. The return value is the last handler result, or Continue when there
        /// are no members.
        /// </summary>
        public TraverseResult WalkChildren(NodeWalkerDelegate handler, SearchPath location)
        {
            TraverseResult result = TraverseResult.Continue;
            // One node is added for all members and retargeted by SafeSet for each one; it is
            // removed at DONE on both the normal exit and the Stop exit.
            SearchPath.Node childNode = location.SafeAdd();
            foreach (Property property in Properties)
            {
                childNode.SafeSet("property", null, property.Name);
                result = handler(property, location);
                if (result == TraverseResult.Stop)
                    goto DONE;
            }
            foreach (Event evt in Events)
            {
                childNode.SafeSet("event", null, evt.Name);
                result = handler(evt, location);
                if (result == TraverseResult.Stop)
                    goto DONE;
            }
            foreach (Variable vbl in Variables)
            {
                childNode.SafeSet("variable", null, vbl.Name);
                result = handler(vbl, location);
                if (result == TraverseResult.Stop)
                    goto DONE;
            }
            foreach (TGDData.Style style in Styles)
            {
                childNode.SafeSet("style", null, style.Name);
                result = handler(style, location);
                if (result == TraverseResult.Stop)
                    goto DONE;
            }
            foreach (ComponentDescriptor child in Children)
            {
                childNode.SafeSet(_keyComponent, null, child.Name);
                result = handler(child, location);
                if (result == TraverseResult.Stop)
                    goto DONE;
            }
DONE:
            location.SafeRemoveLast();
            return result;
        }

        #endregion

        #region Validation

        /// <summary>
        /// Creates the error list lazily, so a component with no errors holds no list.
        /// </summary>
        void AddError(string error)
        {
            if (_privateErrors == null)
                _privateErrors = new List<string>();
            _privateErrors.Add(error);
        }

        /// <summary>
        /// Returns null rather than an empty list while no error has been added.
        /// </summary>
        public override IEnumerable<string> PrivateValidationErrors
        {
            get
            {
                return _privateErrors;
            }
        }

        /// <summary>
        /// Runs the base validation, then checks the Width and Height properties. If either holds a
        /// valid value whose constructed integer is 0, a zero-size error naming the component is
        /// added. Example: Width 0 with Height 40 adds the error and makes the method return false
        /// even when the base check passed. The base call receives null for the node delegate.
        /// </summary>
        public override bool ValidateAgainst(IValidatorContext validator, 
                                    string contextControlName,
                                    SearchPath location = null, 
                                    NodeValidationDelegate nvd = null)
        {
            bool result = base.ValidateAgainst(validator, contextControlName, location, null);
            // Check for zero width and height
            Property width = Properties.FirstOrDefault(x => x.Name == "Width");
            Property height = Properties.FirstOrDefault(x => x.Name == "Height");
            // ConstructValue(null) is cast to int, so these two properties are expected to
            // construct integer values.
            if ((width != null && width.Value.IsValid && (int)width.Value.ConstructValue(null) == 0) ||
                (height != null && height.Value.IsValid && (int)height.Value.ConstructValue(null) == 0))
                AddError(String.Format(Localizable.StrComponent0HasZeroSize, ComponentName));
            // True only when the base check succeeded and no private error is recorded.
            return result && (_privateErrors == null || _privateErrors.Count == 0);
        }

        public override bool ValidateNodeData(IValidatorContext validator, string contextControlName, SearchPath location)
        {
            // Clears errors left from earlier runs and returns true; the check that can fail is
            // done in ValidateAgainst.
            if(_privateErrors != null)
                _privateErrors.Clear();
                
            return true;
        }

        /// <summary>
        /// Variables "0" and "1" are implicit on some control types: "0" on the data grid, editor
        /// and list box, and "1" only on the data grid. Both are Numeric (an integer index).
        /// </summary>
        public bool HasAutoGeneratedVariable(string variableName, out VariableType valueType)
        {
            if (String.CompareOrdinal(variableName, "0") == 0)
            {
                if (String.CompareOrdinal(ControlType, "Jalvador.HMI.Controls.TVBDataGrid") == 0 ||
                    String.CompareOrdinal(ControlType, "Jalvador.HMI.Controls.TVBEditor") == 0 ||
                    String.CompareOrdinal(ControlType, "Jalvador.HMI.Controls.TVBListBox") == 0)
                    {
                        valueType = VariableType.Numeric;
                        return true;
                    }
            }
            else if (String.CompareOrdinal(variableName, "1") == 0)
            {
                if (String.CompareOrdinal(ControlType, "Jalvador.HMI.Controls.TVBDataGrid") == 0)
                {
                    valueType = VariableType.Numeric;
                    return true;
                }
            }
            // valueType is set to Numeric even when false is returned, because an out parameter
            // must be assigned.
            valueType = VariableType.Numeric;
            return false;
        }

        #endregion

        #region IStyleSupport Members

        /// <summary>
        /// Explicit interface implementation that exposes the same list as Styles.
        /// </summary>
        IEnumerable<TGDData.Style> IStyleSupport.Styles
        {
            get { return _styles; }
            set
            {
                // Skips the copy when given the list itself, because clearing _styles first and
                // then adding from that same list would leave it empty.
                if (_styles != value)
                {
                    _styles.Clear();
                    _styles.AddRange(value);
                }
            }
        }

        /// <summary>
        /// Scans the list in order using Style.MatchName. index receives the position of the first
        /// match, or -1 together with a null result when nothing matches.
        /// </summary>
        TGDData.Style GetStyleInternal(string styleID, out int index)
        {
            int i = 0;
            foreach (TGDData.Style s in _styles)
            {
                if (s.MatchName(styleID))
                {
                    index = i;
                    return s;
                }
                ++i;
            }
            index = -1;
            return null;
        }

        /// <summary>
        /// Adds a new style at the end. When a style matching the name exists but is not equal, it
        /// is replaced at the same index so list order is kept; an equal style leaves the list
        /// untouched.
        /// </summary>
        void IStyleSupport.AddStyle(TGDData.Style style)
        {
            if (style == null)
                throw new ArgumentNullException("style");
            int index;
            TGDData.Style s = GetStyleInternal(style.Name, out index);
            if (s == null)
            {
                _styles.Add(style);
            }
            else if (!s.Equals(style))
            {
                _styles.RemoveAt(index);
                _styles.Insert(index, style);
            }
        }

        /// <summary>
        /// Removes the first style that matches the given style's name, which need not be the same
        /// instance; nothing happens when none matches.
        /// </summary>
        void IStyleSupport.RemoveStyle(TGDData.Style style)
        {
            int index;
            GetStyleInternal(style.Name, out index);
            if (index < 0)
                return;
            _styles.RemoveAt(index);
        }

        TGDData.Style IStyleSupport.GetStyle(string styleID)
        {
            int index;
            return GetStyleInternal(styleID, out index);
        }

        int IStyleSupport.StyleCount
        {
            get { return _styles.Count; }
        }

        #endregion

        #region Misc

        /// <summary>
        /// Yields every descendant of parent but not parent itself: first all direct children,
        /// then, for each child in turn, that child's descendants by the same rule. Example: A with
        /// children B (which has child D) and C (which has child E) yields B, C, D, E.
        /// </summary>
        public static IEnumerable<ComponentDescriptor> WalkComponents(ComponentDescriptor parent)
        {
            foreach (ComponentDescriptor child in parent.Children)
                yield return child;
            foreach (ComponentDescriptor child in parent.Children)
            {
                foreach (ComponentDescriptor res in WalkComponents(child))
                    yield return res;
            }
        }

        /// <summary>
        /// Class's ComponentName.
        /// </summary>

        public string ComponentName
        {
            // Same value as Name; used when formatting validation messages such as the zero-size
            // error.
            get { return Name; }
        }

        /// <summary>
        /// Tells if component is a page.
        /// </summary>
        public virtual bool IsPage
        {
            // Decided from the control type alone, through PrivateTGT.
            get { return PrivateTGT.IsPage(ControlType); }
        }

        /// <summary>
        /// Tells if component is a panel.
        /// </summary>
        public virtual bool IsPanel
        {
            get { return PrivateTGT.IsPanel(ControlType); }
        }

        /// <summary>
        /// Scales all properties
        /// </summary>
        /// <remarks>
        /// Scaling can be either:
        /// - full screen, in which case all coordinates are scaled according to screen size ratio
        /// - upscale, in which case pixel coordinates are multiplied by an integer number. In
        /// this mode percentage values are left unchanged.
        /// </remarks>

        public void Scale(float scaleX, float scaleY, TGT propInfo, IControlContext valueContext)
        {
            // Determine component type
            Component comp = propInfo.FindComponent(ControlType);
            // An unknown control type stops the whole scaling with an exception, including for
            // children not yet processed.
            if (comp == null)
                throw new ApplicationException(String.Format("Component '{0}' is unknown", ControlType));

            // Set new sizes
            try
            {
                foreach (Property prop in Properties)
                {
                    // Looks up the property's metadata by name, passing the two false arguments as
                    // they stand.
                    Jalvador.TGDLib.Property info = comp.GetProperty(prop.Name, false, false);
                    // Skip unknown properties
                    if (info != null)
                    {
                        // Use scaling mode to decide how to scale
                        if (info.ScalingMode != HMIValueScaing.None)
                            prop.TransformValue(scaleX, 0, scaleY, 0, info.ScalingMode);
                    }
                }
            }
            finally
            {
            }

            // Scale child components
            foreach (ComponentDescriptor child in Children)
            {
                // Children are scaled with the same factors, so the whole subtree is scaled; a
                // child of unknown type throws.
                child.Scale(scaleX, scaleY, propInfo, valueContext);
            }
        }

        /// <summary>
        /// Replaces other controls' references with new control name.
        /// </summary>
        /// <param name="validator">Validator that checks the operation.</param>
        /// <param name="oldString">String to replace.</param>
        /// <param name="newString">String to replace with.</param>
        public void ReplaceUsage(IValidatorContext validator, string oldString, string newString)
        {
            // Escaping turns the old name into a literal pattern. Example: "Btn.1" becomes
            // "Btn\.1", which does not match "Btn21".
            string pattern = Regex.Escape(oldString);

            List<FindReplaceResult> results = new List<FindReplaceResult>(4);
            Regex search = new Regex(pattern, RegexOptions.CultureInvariant);
            // Finds every occurrence starting from an empty path, then replays each result's path
            // from index 0, so each replacement reaches the member where the search recorded the
            // match.
            if (Find(search, new SearchPath(), validator, results, null, true) > 0)
            {
                foreach (FindReplaceResult r in results)
                    Replace(r.Path, 0, search, newString, validator, oldString, null);
            }
        }

        #endregion

        /// <summary>
        /// A named, typed property value with an optional binding. It is stored as a "property"
        /// element in which the type element comes before the value.
        /// </summary>
        [DebuggerDisplay("{Name}")]
        public class Property : ValidatableBase, IFindReplace, IPathNode, INamed
        {
            public const string _keyProperty = "property";
            const string _keyName = "name";
            const string _keyType = "type";
            public const string _keyValue = "value";

            /// <summary>
            /// Type name passed to TGDValueHolderFactory when the "value" element is read, so it
            /// must already be set at that point; WriteElements writes "type" before "value" to
            /// keep this order.
            /// </summary>
            public string PropertyType;
            public ITGDValueHolder Value;
            /// <summary>
            /// Readonly and therefore never null; Clear, CopyDataTo and ReadFromXML change its
            /// contents in place.
            /// </summary>
            public readonly TGDData.Binding Binding = new TGDData.Binding();
            public string Name { get; set; }

            public virtual void Clear()
            {
                Name = String.Empty;
                PropertyType = String.Empty;
                Value = null;
                Binding.Clear();
            }

            public Property()
            {
            }

            /// <summary>
            /// Copies the name and type, shares the same Value reference, and copies the binding
            /// data into this property's own Binding.
            /// </summary>
            protected Property(Property toClone)
            {
                Name = toClone.Name;
                PropertyType = toClone.PropertyType;
                Value = toClone.Value;
                toClone.Binding.CopyDataTo(Binding);
            }

            /// <summary>
            /// Writes the name and type unconditionally, and the value and binding each only when
            /// the filter is null or contains that object. A null Value still produces an empty
            /// "value" element.
            /// </summary>
            protected void WriteElements(IXmlWriter writer, HashSet<object> filter = null)
            {
                writer.WriteElementString(_keyName, Name);
                writer.WriteElementString(_keyType, PropertyType);
                if (filter == null || filter.Contains(Value))
                {
                    writer.WriteStartElement(_keyValue);
                    if (Value != null)
                        Value.WriteToXML(writer);
                    writer.WriteEndElement(); // _keyValue
                }
                if (filter == null || filter.Contains(Binding))
                {
                    Binding.WriteToXML(writer);
                }
            }

            public virtual void WriteToXML(IXmlWriter writer, HashSet<object> filter = null)
            {
                writer.WriteStartElement(_keyProperty);
                WriteElements(writer, filter);
                writer.WriteEndElement(); // _keyProperty
            }

            /// <summary>
            /// Handles one child element of a "property" element; unknown names are reported as
            /// belonging to "property".
            /// </summary>
            protected void ReadElement(XmlElement element, TGDData.UknownXmlNodeHandler issueReport)
            {
                switch (element.Name)
                {
                    case _keyName:
                        Name = element.InnerText.Trim();
                        break;

                    case _keyType:
                        PropertyType = element.InnerText.Trim();
                        break;

                    case _keyValue:
                        Value = TGDValueHolderFactory.ReadFromXML(
                            element,
                            PropertyType,
                            issueReport);
                        break;

                    case "binding":
                        Binding.ReadFromXML(element, issueReport);
                        break;

                    default:
                        if (issueReport != null && element.NodeType != XmlNodeType.Comment)
                            issueReport(element, _keyProperty);
                        break;
                }
            }

            /// <summary>
            /// Clear runs first, so fields that are absent from the element end up empty instead of
            /// keeping old data.
            /// </summary>
            public virtual void ReadFromXML(XmlElement element, TGDData.UknownXmlNodeHandler issueReport)
            {
                Clear();
                foreach (XmlElement propElement in element.ChildNodes.OfType<XmlElement>())
                {
                    ReadElement(propElement, issueReport);
                }
            }

            #region Called Externally

            public Property Clone()
            {
                return new Property(this);
            }

            public bool IsCustomStyle
            {
                // Fully qualified so that it reaches the static helper on the library-level
                // Property type, not this nested class of the same name.
                get { return Jalvador.TGDLib.Property.IsCustomStyle(Name, PropertyType, false); }
            }

            #endregion // Called Externally

            #region Equality

            /// <summary>
            /// Two properties are equal when their names and types match ordinally, their values
            /// are equal by Object.Equals and their bindings are equal.
            /// </summary>
            public bool Equals(Property other)
            {
                if (String.CompareOrdinal(this.Name, other.Name) != 0 ||
                    String.CompareOrdinal(this.PropertyType, other.PropertyType) != 0 ||
                    !Object.Equals(this.Value, other.Value))
                    return false;
                if (!this.Binding.Equals(other.Binding))
                    return false;
                return true;
            }

            #endregion // Equality

            #region IFindReplace Members

            /// <summary>
            /// Handles the path nodes "Value" and "binding", the same names Find appends, and
            /// passes the call on with pathNode + 1. Any other node, a null value or an empty
            /// binding returns false.
            /// </summary>
            public bool Replace(SearchPath path, int pathNode, Regex search, string replacement, IValidatorContext validator, string originalText, ReplaceHandler handler)
            {
                SearchPath.Node node = path.ValuePath[pathNode];
                if (node.NodeName == "Value")
                {
                    if (Value == null)
                        return false;
                    return Value.Replace(path, pathNode + 1, search, replacement, validator, originalText, handler);
                }
                if (node.NodeName == "binding")
                {
                    if (Binding == null || !Binding.HasValue)
                        return false;
                    return Binding.Replace(path, pathNode + 1, search, replacement, validator, originalText, handler);
                }
                return false;
            }

            /// <summary>
            /// With deep set, searches the value and, when it holds data, the binding, each under
            /// its own temporary path node. Shallow calls return 0.
            /// </summary>
            public int Find(Regex search, SearchPath path, IValidatorContext validator, List<FindReplaceResult> results, MatchHandler handler, bool deep)
            {
                int scopedResults = 0;
                if (deep)
                {
                    if (Value != null)
                    {
                        path.Add("Value");
                        scopedResults += Value.Find(search, path, validator, results, handler, true);
                        path.RemoveLast();
                    }
                    if (Binding != null && Binding.HasValue)
                    {
                        path.Add("binding");
                        scopedResults += Binding.Find(search, path, validator, results, handler, true);
                        path.RemoveLast();
                    }
                }
                return scopedResults;
            }

            /// <summary>
            /// Returns targets for the value and for a non-empty binding, each with a cloned path
            /// ending in "Value" or "binding".
            /// </summary>
            public IEnumerable<FindReplaceTarget> EnumFindReplaceTargets(SearchPath path)
            {
                var result = new List<FindReplaceTarget>();
                if (Value != null)
                {
                    SearchPath clonedPath = path.Clone();
                    clonedPath.Add("Value");
                    FindReplaceTarget ppt = new FindReplaceTarget(Value, clonedPath);
                    result.Add(ppt);
                }
                if (Binding != null && Binding.HasValue)
                {
                    SearchPath clonedPath = path.Clone();
                    clonedPath.Add("binding");
                    FindReplaceTarget ppt = new FindReplaceTarget(Binding, clonedPath);
                    result.Add(ppt);
                }
                return result;
            }

            /// <summary>
            /// Returns the binding or the value for a matching node name; otherwise, or when the
            /// value is null, it returns null.
            /// </summary>
            public IPathNode NextPathNode(SearchPath.Node node)
            {
                switch(node.NodeName)
                {
                    case "binding":
                        if (Binding != null)
                            return Binding;
                        break;

                    case "Value":
                        if (Value != null)
                            return Value;
                        break;
                }
                return null;
            }

            /// <summary>
            /// Visits a non-empty binding first, then a non-null value. The path node is added only
            /// when there is something to visit and is removed before returning; a Stop after the
            /// binding skips the value.
            /// </summary>
            public TraverseResult WalkChildren(NodeWalkerDelegate handler, SearchPath location)
            {
                TraverseResult result = TraverseResult.Continue;
                SearchPath.Node childNode = null;
                if (Binding != null && Binding.HasValue)
                {
                    if (childNode == null)
                        childNode = location.SafeAdd();
                    childNode.SafeSet("binding", null, null);
                    result = handler(Binding, location);
                    if(result == TraverseResult.Stop)
                        goto DONE;
                }

                if (Value != null)
                {
                    if (childNode == null)
                        childNode = location.SafeAdd();
                    childNode.SafeSet("Value", null, null);
                    result = handler(Value, location);
                }

DONE:
                if (childNode != null)
                    location.SafeRemoveLast();
                return result;
            }

            #endregion IFindReplace Members

            #region Validation

            public override IEnumerable<string> PrivateValidationErrors
            {
                get
                {
                    return null;
                }
            }

            public override bool ValidateNodeData(IValidatorContext validator, string contextControlName, SearchPath location)
            {
                return true;
            }

            #endregion Validation

            #region Internal support functions

            /// <summary>
            /// Returns true when the value was transformed. The value holder tries first; if it
            /// declines, two string-formatted cases are rebuilt by parsing, scaling and formatting:
            /// a property named "GridLayout" and a Padding-typed property. Each replaces Value with
            /// a new SimpleValueHolder that keeps the old type name. Any other case, or a blank
            /// string, returns false.
            /// </summary>
            public bool TransformValue(float scaleX, float translateX, float scaleY, float translateY, HMIValueScaing mode)
            {
                if (Value == null)
                    return false;
                if (!Value.TransformValue(scaleX, translateX, scaleY, translateY, mode))
                {
                    // Some values need a more complicated transformation
                    string oldValue = Value.ConstructValue(null) as string;
                    if (!String.IsNullOrWhiteSpace(oldValue))
                    {
                        if (Name == "GridLayout")
                        {
                            // GridParams.FromString can return null; in that case the property is
                            // left unchanged and false is returned.
                            GridParams p = GridParams.FromString(oldValue);
                            if (p != null)
                            {
                                p.Scale(scaleX, scaleY);
                                Value = new SimpleValueHolder(p.ToString(), Value.TypeName);
                                return true;
                            }
                        }
                        else if (PropertyType == "Jalvador.HMI.Support.Padding")
                        {
                            Padding p = Padding.FromString(oldValue);
                            p = Padding.Scale(p, scaleX, scaleY);
                            Value = new SimpleValueHolder(p.ToString(), Value.TypeName);
                            return true;
                        }
                    }
                    return false;
                }
                return true;
            }

            #endregion Internal support functions
        }

        /// <summary>
        /// One action of an event, stored as a single string. Find, Replace and validation convert
        /// it through validator.MC, and actions starting with GotoPage_Token get special handling
        /// on renames.
        /// </summary>
        public class EventAction : ValidatableBase, IFindReplace, IPathNode, INameChangeDependant
        {
            public const string _keyAction = "action";
            public const string GotoPage_Token = "GotoPage;";

            public string Action;

            /// <summary>
            /// Rebuilt on every ValidateNodeData call.
            /// </summary>
            private List<string> _validationErrors = new List<string>();

            public void Clear()
            {
                Action = null;
            }

            public void WriteXml(IXmlWriter writer)
            {
                writer.WriteElementString(_keyAction, Action);
            }

            public void ReadFromXML(XmlElement element, TGDData.UknownXmlNodeHandler issueReport)
            {
                Clear();
                // The whole trimmed text of the element becomes the action; no child elements are
                // read.
                Action = element.InnerText.Trim();
            }

            #region Called Externally

            /// <summary>
            /// Only the Action text is copied; validation errors are not.
            /// </summary>
            public EventAction Clone()
            {
                return new EventAction()
                {
                    Action = Action
                };
            }

            #endregion // Called Externally

            #region IFindReplace Members

            /// <summary>
            /// Converts the action to expression text, applies the replacement there, and converts
            /// the result back. Only a successful round trip changes Action; a null replacement, a
            /// null conversion or any exception returns false and leaves Action unchanged.
            /// </summary>
            public bool Replace(SearchPath path, int pathNode, Regex search, string replacement, IValidatorContext validator, string originalText, ReplaceHandler handler)
            {
                if (path.ValuePath[pathNode].NodeName == _keyAction)
                {
                    try
                    {
                        string expression = validator.MC.TGDActionToExpression(Action);
                        string newValue = TGDData.Replace(expression, search, replacement, originalText, typeof(string), handler);
                        if (newValue == null)
                            return false;
                        string newAction = validator.MC.ExpressionToTGDAction(newValue);
                        if (newAction != null)
                        {
                            Action = newAction;
                            return true;
                        }
                    }
                    catch
                    {
                        // New simple string value failed to produce a valid TGD action - simply ignore
                    }
                    return false;
                }
                return false;
            }

            /// <summary>
            /// Reports at most one match for the whole action, counted as 1 and found in its
            /// expression form; a conversion error gives 0.
            /// </summary>
            public int Find(Regex search, SearchPath path, IValidatorContext validator, List<FindReplaceResult> results, MatchHandler handler, bool deep)
            {
                try
                {
                    string expression = validator.MC.TGDActionToExpression(Action);
                    if (FindReplaceResult.AddMatch(expression, typeof(string).Name, search, path, results, handler))
                        return 1;
                }
                catch
                {
                    // Validation exception
                }
                return 0;
            }

            /// <summary>
            /// An action is a leaf: it has no targets, no child nodes and nothing to walk.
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

            #endregion IFindReplace Members

            #region Validation

            public override IEnumerable<string> PrivateValidationErrors
            {
                get { return _validationErrors; }
            }

            /// <summary>
            /// Errors from the last run are cleared, then the action is converted to a validatable
            /// object and validated. An exception adds its message and returns false; a null
            /// conversion returns false with no message. The finally block adds the inner object's
            /// errors whenever that object exists and is invalid.
            /// </summary>
            public override bool ValidateNodeData(IValidatorContext validator, string contextControlName, SearchPath location)
            {
                _validationErrors.Clear();

                IValidatable validatable = null;
                try
                {
                    validatable = validator.MC.TGDActionToValidatable(Action);
                    return validatable != null && validatable.ValidateAgainst(validator, contextControlName, location, null);
                }
                catch (Exception e)
                {
                    _validationErrors.Add(e.Message);
                    return false;
                }
                finally
                {
                    if (validatable != null && !validatable.IsValid)
                        _validationErrors.AddRange(WalkerExtensions.ValidationErrors(validatable));
                }
            }

            #endregion Validation

            #region INameChangeDependant

            /// <summary>
            /// Returns true when Action changed. Both names must be non-empty and Action must be
            /// non-null. A GotoPage action changes only when the whole text after the token equals
            /// the old name, ignoring case and one trailing colon on the old name. Every other
            /// action is passed to Utilities.ApplyControlNameChange.
            /// </summary>
            public virtual bool ApplyControlNameChange(string oldName, string newName)
            {
                bool result = false;
                if (Action != null && !String.IsNullOrEmpty(oldName) && !String.IsNullOrEmpty(newName))
                {
                    if (Action.StartsWith(GotoPage_Token))
                    {
                        // Special case - only replace the name right after GotoPage
                        int len = oldName.Length;
                        // Example: Action "GotoPage;Main" with oldName "Main:" gives len 4. Since
                        // 13 minus the 9-character token is 4 and the texts match, Action becomes
                        // "GotoPage;" plus newName without its trailing colons.
                        // "GotoPage;MainMenu" fails the length test and is left alone.
                        if (oldName[oldName.Length - 1] == ':')
                            --len;
                        if (Action.Length - GotoPage_Token.Length == len &&
                            String.Compare(Action, GotoPage_Token.Length, oldName, 0, len, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            Action = GotoPage_Token + newName.TrimEnd(':');
                            return true;
                        }
                        return false;
                    }
                    result |= Utilities.ApplyControlNameChange(ref Action, oldName, newName);
                }
                return result;
            }

            #endregion INameChangeDependant
        }

        /// <summary>
        /// Derives from List, so it cannot also derive from ValidatableBase; it implements the
        /// validation interfaces itself and calls the static ValidatableBase.ValidateAgainst. Its
        /// path nodes are named "action", with "#" as selector and the item index as Selected.
        /// </summary>
        public class EventActionList : List<EventAction>, IFindReplace, IPathNode, IValidatable, IValid, INotifyPropertyChanged
        {
            protected virtual void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
            {
                PropertyChangedEventHandler changed = PropertyChanged;
                if (changed != null)
                    changed(this, new PropertyChangedEventArgs(propertyName));
            }

            /// <summary>
            /// Backing field for IsValid; it stays false until something sets it.
            /// </summary>
            private bool _isValid;

            #region IFindReplace Members

            /// <summary>
            /// The index comes from the node's Selected value, and an index at or past Count means
            /// the list has changed since the search, so it returns false. The same pathNode is
            /// passed on because EventAction.Replace checks that the current node is this "action"
            /// node.
            /// </summary>
            public bool Replace(SearchPath path, int pathNode, Regex search, string replacement, IValidatorContext validator, string originalText, ReplaceHandler handler)
            {
                SearchPath.Node node = path.ValuePath[pathNode];
                if (node.NodeName == "action")
                {
                    // Convert.ChangeType accepts a boxed int or numeric text; Find and
                    // EnumFindReplaceTargets store an int.
                    int actionIndex = (int)Convert.ChangeType(node.Selected, typeof(int));
                    if (actionIndex >= this.Count)
                        return false; // may have been removed, search is stale
                    return this[actionIndex].Replace(path, pathNode, search, replacement, validator, originalText, handler);
                }
                return false;
            }

            /// <summary>
            /// Always searches, whatever deep is. Each action is searched with a path ending in
            /// "action" and its zero-based index, and the node is removed afterwards.
            /// </summary>
            public int Find(Regex search, SearchPath path, IValidatorContext validator, List<FindReplaceResult> results, MatchHandler handler, bool deep)
            {
                int scopedResults = 0;
                SearchPath.Node childNode = path.Add("action", "#");
                int i = 0;
                foreach (EventAction action in this)
                {
                    // The index counts every action, including those without a match, so it always
                    // equals the list position.
                    childNode.Selected = i++;
                    scopedResults += action.Find(search, path, validator, results, handler, true);
                }

                path.RemoveLast();
                return scopedResults;
            }

            /// <summary>
            /// Each target gets a cloned path whose last node is "action" with that action's index.
            /// </summary>
            public IEnumerable<FindReplaceTarget> EnumFindReplaceTargets(SearchPath path)
            {
                var result = new List<FindReplaceTarget>();
                int i = 0;
                foreach (EventAction action in this)
                {
                    SearchPath clonedPath = path.Clone();
                    clonedPath.Add("action", "#").Selected = i++;
                    FindReplaceTarget ppt = new FindReplaceTarget(action, clonedPath);
                    result.Add(ppt);
                }
                return result;
            }

            /// <summary>
            /// Only an "action" node whose Selected is a boxed int in the range 0 to Count-1
            /// resolves. Example: Selected 2 on a list of two items gives null.
            /// </summary>
            public IPathNode NextPathNode(SearchPath.Node node)
            {
                int nextIndex;
                if (node.NodeName == "action" && node.Selected is int && int.TryParse(node.Selected.ToString(), out nextIndex) &&
                    nextIndex >= 0 && nextIndex < Count)
                    return this[nextIndex];
                return null;
            }

            /// <summary>
            /// Visits the actions in order, with location ending in "action" and the current index.
            /// The node is added only when the list is non-empty and is removed before returning.
            /// Returns the last handler result, or Continue when the list is empty.
            /// </summary>
            public TraverseResult WalkChildren(NodeWalkerDelegate handler, SearchPath location)
            {
                TraverseResult result = TraverseResult.Continue;
                SearchPath.Node childNode = null;
                if(Count > 0)
                {
                    int i = 0;
                    childNode = location.SafeAdd("action", "#");
                    foreach (EventAction a in this)
                    {
                        childNode.SafeSetSelected(i++);
                        result = handler(a, location);
                        if (result == TraverseResult.Stop)
                            break;
                    }
                }
                if(childNode != null)
                    location.SafeRemoveLast();
                return result;
            }//WalkChildren() -end

            #endregion IFindReplace Members

            #region Validation

            public virtual IEnumerable<string> PrivateValidationErrors
            {
                get { return null; }
            }

            #endregion Validation

            #region IValid Members

            /// <summary>
            /// Raises PropertyChanged for "IsValid" only when the value actually changes.
            /// </summary>
            public virtual bool IsValid
            {
                get { return _isValid; }
                set
                {
                    if (_isValid != value)
                    {
                        _isValid = value;
                        NotifyPropertyChanged("IsValid");
                    }
                }
            }

            #endregion

            #region Validation

            public virtual bool ValidateNodeData(IValidatorContext validator, string contextControlName, SearchPath location)
            {
                return true;
            }

            public virtual bool ValidateAgainst(IValidatorContext validator, string contextControlName, SearchPath location = null,
                NodeValidationDelegate nvd = null)
            {
                // The static helper does the work that ValidatableBase subclasses inherit; nvd is
                // passed through unchanged.
                return ValidatableBase.ValidateAgainst(this, validator, contextControlName, location, nvd);
            }

            #endregion
            
            public event PropertyChangedEventHandler PropertyChanged;
        }

        /// <summary>
        /// A named event with an ordered list of actions, an extra execution timeout and a
        /// continue-on-error flag. It is stored as an "event" element with the two settings as
        /// attributes.
        /// </summary>
        [DebuggerDisplay("{Name}")]
        public class Event : ValidatableBase, IFindReplace, IPathNode, INamed
        {
            public const string _keyEvent = "event";
            public const string _keyActions = "actions";
            const string _keyName = "name";
            const string _keyExtraExecTimeout = "exec_timeout";
            const string _keyContinueOnExecuteError = "continue_on_error";
            
            public string Name { get; set; }
            /// <summary>
            /// Readonly and therefore never null; Clear and CopyDataTo change its contents.
            /// </summary>
            public readonly EventActionList Actions = new EventActionList();
            public uint ExtraExecTimeout;
            public bool ContinueOnExecuteError;

            /// <summary>
            /// Name is kept; ReadFromXML relies on a "name" element to set it. Variable.Clear calls
            /// this, so ValueChanged keeps its name across clears.
            /// </summary>
            public void Clear()
            {
                Actions.Clear();
                ExtraExecTimeout = 0;
                ContinueOnExecuteError = false;
            }

            public void WriteXml(IXmlWriter writer)
            {
                writer.WriteStartElement(_keyEvent);
                // Settings equal to their defaults are not written, and a missing attribute reads
                // back as the default.
                if (ExtraExecTimeout != 0)
                    writer.WriteAttributeString(_keyExtraExecTimeout, ExtraExecTimeout.ToString());
                // bool.ToString writes "True", which bool.TryParse in ReadFromXML accepts.
                if (ContinueOnExecuteError)
                    writer.WriteAttributeString(_keyContinueOnExecuteError, ContinueOnExecuteError.ToString());
                writer.WriteElementString(_keyName, Name);
                if (Actions.Count > 0)
                {
                    writer.WriteStartElement(_keyActions);
                    foreach (EventAction action in Actions)
                    {
                        action.WriteXml(writer);
                    }
                    writer.WriteEndElement(); // _keyActions
                }
                writer.WriteEndElement(); // _keyEvent
            }

            public void ReadFromXML(XmlElement element, TGDData.UknownXmlNodeHandler issueReport)
            {
                Clear();

                string s = element.GetAttribute(_keyExtraExecTimeout);
                uint x;
                // A missing or unparsable attribute is ignored, leaving the value set by Clear.
                if (!String.IsNullOrEmpty(s) && uint.TryParse(s, out x))
                    ExtraExecTimeout = x;
                s = element.GetAttribute(_keyContinueOnExecuteError);
                bool b;
                if (!String.IsNullOrEmpty(s) && bool.TryParse(s, out b))
                    ContinueOnExecuteError = b;

                foreach (XmlElement eventNode in element.ChildNodes.OfType<XmlElement>())
                {
                    switch (eventNode.Name)
                    {
                        case _keyName:
                            Name = eventNode.InnerText.Trim();
                            break;

                        case _keyActions:
                            // Actions
                            foreach (XmlElement actionNode in eventNode.ChildNodes.OfType<XmlElement>())
                            {
                                // Every child element of "actions" becomes an action, whatever its
                                // element name.
                                EventAction action = new EventAction();
                                action.ReadFromXML(actionNode, issueReport);
                                Actions.Add(action);
                            }
                            break;

                        default:
                            if (issueReport != null && eventNode.NodeType != XmlNodeType.Comment)
                                issueReport(eventNode, element.Name);
                            break;
                    }
                }
            }

            #region Called Externally

            /// <summary>
            /// Copies into a fresh event whose action list is empty, so the clone holds exactly
            /// this event's actions.
            /// </summary>
            public Event Clone()
            {
                Event newEvent = new Event();
                CopyDataTo(newEvent);
                return newEvent;
            }

            /// <summary>
            /// Name, timeout and error flag are copied; each action is cloned and added to the
            /// target's actions.
            /// </summary>
            public void CopyDataTo(Event target)
            {
                target.Name = Name;
                target.ExtraExecTimeout = ExtraExecTimeout;
                target.ContinueOnExecuteError = ContinueOnExecuteError;
                foreach (EventAction action in Actions)
                {
                    target.Actions.Add(action.Clone());
                }
            }

            #endregion // Called Externally

            #region Equality

            /// <summary>
            /// Compares only the action texts, in order and ignoring case; the name, timeout and
            /// error flag take no part. Example: actions "Show" and "SHOW" compare equal.
            /// </summary>
            public bool Equals(Event other)
            {
                if (Actions.Count != other.Actions.Count)
                    return false;
                for (int i = 0; i < Actions.Count; i++)
                {
                    if (!String.Equals(Actions[i].Action, other.Actions[i].Action, StringComparison.OrdinalIgnoreCase))
                        return false;
                }
                return true;
            }

            #endregion // Equality

            #region IFindReplace Members

            public bool Replace(SearchPath path, int pathNode, Regex search, string replacement, IValidatorContext validator, string originalText, ReplaceHandler handler)
            {
                // The extra + 1 steps over the "@Actions" node that Find places between the event
                // and the action index, so EventActionList receives the "action" node.
                return Actions.Replace(path, pathNode + 1, search, replacement, validator, originalText, handler);
            }

            public int Find(Regex search, SearchPath path, IValidatorContext validator, List<FindReplaceResult> results, MatchHandler handler, bool deep)
            {
                int scopedResults = 0;
                if (deep)
                {
                    path.Add("@Actions");
                    scopedResults += Actions.Find(search, path, validator, results, handler, deep);
                    path.SafeRemoveLast();
                }
                return scopedResults;
            }

            public IEnumerable<FindReplaceTarget> EnumFindReplaceTargets(SearchPath path)
            {
                return Actions.EnumFindReplaceTargets(path);
            }

            public IPathNode NextPathNode(SearchPath.Node node)
            {
                switch (node.NodeName)
                {
                    case "@Actions":
                        return Actions;
                    case "action":
                        if (Actions != null)
                            return Actions.NextPathNode(node);
                        break;
                }
                return null;
            }

            /// <summary>
            /// Walking is delegated to the action list with the same location, so no node for the
            /// event itself is added here.
            /// </summary>
            public TraverseResult WalkChildren(NodeWalkerDelegate handler, SearchPath location)
            {
                TraverseResult result = TraverseResult.Continue;
                if (Actions != null)
                {
                    result = Actions.WalkChildren(handler, location);
                    if (result == TraverseResult.Stop)
                        return TraverseResult.Stop;
                }
                return result;
            }

            #endregion IFindReplace Members

            #region Validation

            public override bool ValidateNodeData(IValidatorContext validator, string contextControlName, SearchPath location)
            {
                // Do nothing
                return true;
            }

            public override IEnumerable<string> PrivateValidationErrors
            {
                get
                {
                    return null;
                }
            }

            #endregion Validation
        }

        /// <summary>
        /// A named, typed variable with a value, an optional binding and a built-in ValueChanged
        /// event. Its name can also be searched and renamed through a separate end point.
        /// </summary>
        [DebuggerDisplay("{Name}")]
        public class Variable : ValidatableBase, IFindReplace, IPathNode, INamed
        {
            public const string ValueChanged_EventName = "ValueChanged";

            public const string _keyVariable = "variable";
            public const string _keyName = "name";
            const string _keyType = "type";
            public const string _keyValue = "value";

            public string Name { get; set; }
            public string Type;
            public ITGDValueHolder Value;
            public readonly TGDData.Binding Binding = new TGDData.Binding();
            /// <summary>
            /// Always present and named "ValueChanged"; the name survives Clear because Event.Clear
            /// leaves it alone.
            /// </summary>
            public readonly Event ValueChanged = new Event() { Name = ValueChanged_EventName };

            /// <summary>
            /// Created on first use by EnsureFindReplace and reused afterwards.
            /// </summary>
            private FindReplaceEndPoint _findReplaceInName;

            public virtual void Clear()
            {
                Name = String.Empty;
                Type = String.Empty;
                Value = null;
                Binding.Clear();
                ValueChanged.Clear();
            }

            public Variable()
            {
            }

            /// <summary>
            /// ValueChanged actions are cloned into this variable's ValueChanged. Value is
            /// shared, not copied.
            /// </summary>
            protected Variable(Variable toClone)
            {
                // ValueChanged.CopyDataTo appends actions, and this new variable's event starts
                // empty, so it ends up with exactly the source's actions.
                Name = toClone.Name;
                Type = toClone.Type;
                Value = toClone.Value;
                toClone.Binding.CopyDataTo(Binding);
                toClone.ValueChanged.CopyDataTo(ValueChanged);
            }

            /// <summary>
            /// Uses the same order as Property (name, type, filtered value and binding), then
            /// writes the ValueChanged event only when it has actions, so variables without
            /// handlers carry no "event" element.
            /// </summary>
            protected void WriteElements(IXmlWriter writer, HashSet<object> filter = null)
            {
                writer.WriteElementString(_keyName, Name);
                writer.WriteElementString(_keyType, Type);
                if (filter == null || filter.Contains(Value))
                {
                    writer.WriteStartElement(_keyValue);
                    if (Value != null)
                        Value.WriteToXML(writer);
                    writer.WriteEndElement(); // _keyValue
                }
                if (filter == null || filter.Contains(Binding))
                {
                    Binding.WriteToXML(writer);
                }
                if (filter == null || filter.Contains(ValueChanged))
                {
                    if (ValueChanged.Actions.Count > 0)
                        ValueChanged.WriteXml(writer);
                }
            }

            public virtual void WriteToXML(IXmlWriter writer, HashSet<object> filter = null)
            {
                writer.WriteStartElement(_keyVariable);
                WriteElements(writer, filter);
                writer.WriteEndElement(); // _keyVariable
            }

            /// <summary>
            /// The "value" element is parsed with the Type read so far, so "type" must come before
            /// it. An "event" element is read into ValueChanged, which takes its name from that
            /// XML.
            /// </summary>
            protected void ReadElement(XmlElement element, TGDData.UknownXmlNodeHandler issueReport)
            {
                switch (element.Name)
                {
                    case _keyName:
                        Name = element.InnerText.Trim();
                        break;

                    case _keyType:
                        Type = element.InnerText.Trim();
                        break;

                    case _keyValue:
                        Value = TGDValueHolderFactory.ReadFromXML(element, Type, issueReport);
                        break;

                    case "binding":
                        Binding.ReadFromXML(element, issueReport);
                        break;

                    case "event":
                        ValueChanged.ReadFromXML(element, issueReport);
                        break;

                    default:
                        if (issueReport != null && element.NodeType != XmlNodeType.Comment)
                            issueReport(element, _keyVariable);
                        break;
                }
            }

            public virtual void ReadFromXML(XmlElement element, TGDData.UknownXmlNodeHandler issueReport)
            {
                Clear();
                foreach (XmlElement varElement in element.ChildNodes.OfType<XmlElement>())
                {
                    ReadElement(varElement, issueReport);
                }
            }

            #region Called Externally

            public Variable Clone()
            {
                return new Variable(this);
            }

            #endregion // Called Externally

            #region Equality

            /// <summary>
            /// Compares the name and type ordinally, the values by Object.Equals, the bindings, and
            /// the ValueChanged actions through Event.Equals.
            /// </summary>
            public bool Equals(Variable other)
            {
                if (String.CompareOrdinal(this.Name, other.Name) != 0 ||
                    String.CompareOrdinal(this.Type, other.Type) != 0 ||
                    !Object.Equals(this.Value, other.Value))
                    return false;
                if (!this.Binding.Equals(other.Binding))
                    return false;
                if (!this.ValueChanged.Equals(other.ValueChanged))
                    return false;
                return true;
            }

            #endregion // Equality

            #region IFindReplace Members

            // Renaming variables is a bit tricky
            private bool _ReplaceInName(SearchPath path, int pathNode, Regex search, string replacement, IValidatorContext validator,
                string originalText, ReplaceHandler handler)
            {
                // Applies the replacement to Name; a blank result is refused.
                string newName = TGDData.Replace(Name, search, replacement, originalText, typeof(string), handler);
                if (String.IsNullOrWhiteSpace(newName))
                    return false;

                string containerName;
                int componentIndex;
                // The container name is read from the "component" node of the path. Together with
                // the page name, it selects the set of variables that must not already contain
                // newName, so a rename to a name already in use is refused.
                containerName = path.FindSelectedValue(_keyComponent, path.ValuePath.Count - 1, out componentIndex, false);
                if (validator.GetVariablesOf(path.PageName, containerName).Contains(newName))
                    return false; // Name already in use

                Name = newName;
                return true;
            }

            /// <summary>
            /// Records the name under a temporary "name" node; at most one match is counted.
            /// </summary>
            private int _FindInName(Regex search, SearchPath path, IValidatorContext validator, List<FindReplaceResult> results, MatchHandler handler)
            {
                path.Add("name");
                int r = FindReplaceResult.AddMatch(Name, typeof(string).Name, search, path, results, handler) ? 1 : 0;
                path.RemoveLast();
                return r;
            }

            /// <summary>
            /// The end point wraps the two private methods above, so the name can be offered as a
            /// find/replace target of its own.
            /// </summary>
            void EnsureFindReplace()
            {
                if (_findReplaceInName == null)
                    _findReplaceInName = new FindReplaceEndPoint(_FindInName, _ReplaceInName);
            }

            /// <summary>
            /// Dispatches on the node kinds Find adds. "name" goes to the end point with the same
            /// pathNode, "Value" and "binding" go on with pathNode + 1, and "event" is handled only
            /// when its selector is ValueChanged's name. Empty targets and unknown kinds return
            /// false.
            /// </summary>
            public bool Replace(SearchPath path, int pathNode, Regex search, string replacement, IValidatorContext validator, string originalText, ReplaceHandler handler)
            {
                EnsureFindReplace();
                SearchPath.Node node = path.ValuePath[pathNode];
                // Find records the name under "name", and Replace checks for the same. NodeName
                // matching is ordinal.
                if (node.NodeName == _keyName)
                {
                    return _findReplaceInName.Replace(path, pathNode, search, replacement, validator, originalText, handler);
                }
                if (node.NodeName == "Value")
                {
                    if (Value == null)
                        return false;
                    return Value.Replace(path, pathNode + 1, search, replacement, validator, originalText, handler);
                }
                if (node.NodeName == "binding")
                {
                    if (!Binding.HasValue)
                        return false;
                    return Binding.Replace(path, pathNode + 1, search, replacement, validator, originalText, handler);
                }
                if (node.NodeName == "event" && node.Selector == ValueChanged.Name)
                {
                    if (ValueChanged.Actions.Count == 0)
                        return false;
                    return ValueChanged.Replace(path, pathNode + 1, search, replacement, validator, originalText, handler);
                }
                return false;
            }

            /// <summary>
            /// Deep only: searches the name, the value, a non-empty binding, and ValueChanged when
            /// it has actions, each under its own temporary path node.
            /// </summary>
            public int Find(Regex search, SearchPath path, IValidatorContext validator, List<FindReplaceResult> results, MatchHandler handler, bool deep)
            {
                int scopedResults = 0;
                if (deep)
                {
                    EnsureFindReplace();
                    scopedResults += _findReplaceInName.Find(search, path, validator, results, handler, deep);
                    if (Value != null)
                    {
                        path.Add("Value");
                        scopedResults += Value.Find(search, path, validator, results, handler, true);
                        path.RemoveLast();
                    }
                    if (Binding.HasValue)
                    {
                        path.Add("binding");
                        scopedResults += Binding.Find(search, path, validator, results, handler, true);
                        path.RemoveLast();
                    }
                    if (ValueChanged.Actions.Count > 0)
                    {
                        path.Add("event", ValueChanged.Name);
                        scopedResults += ValueChanged.Find(search, path, validator, results, handler, true);
                        path.RemoveLast();
                    }
                }
                return scopedResults;
            }

            /// <summary>
            /// The name and value targets use the caller's path unchanged, while the binding and
            /// event targets get a node appended.
            /// </summary>
            public IEnumerable<FindReplaceTarget> EnumFindReplaceTargets(SearchPath path)
            {
                var result = new List<FindReplaceTarget>();
                EnsureFindReplace();

                SearchPath clonedPath = path.Clone();
                FindReplaceTarget ppt = new FindReplaceTarget(_findReplaceInName, clonedPath);
                result.Add(ppt);

                clonedPath = path.Clone();
                ppt = new FindReplaceTarget(Value, clonedPath);
                result.Add(ppt);

                if (Binding.HasValue)
                {
                    clonedPath = path.Clone();
                    clonedPath.Add("binding");
                    ppt = new FindReplaceTarget(Binding, clonedPath);
                    result.Add(ppt);
                }

                if (ValueChanged.Actions.Count > 0)
                {
                    clonedPath = path.Clone();
                    clonedPath.Add("event", ValueChanged.Name);
                    ppt = new FindReplaceTarget(ValueChanged, clonedPath);
                    result.Add(ppt);
                }

                return result;
            }

            /// <summary>
            /// "event" resolves to ValueChanged whatever the node's selector is; "Value" returns
            /// the current value, which may be null.
            /// </summary>
            public IPathNode NextPathNode(SearchPath.Node node)
            {
                switch (node.NodeName)
                {
                    case "binding":
                        return Binding;
                    case "event":
                        return ValueChanged;
                    case "Value":
                        return Value;
                    default:
                        return null;
                }
            }

            /// <summary>
            /// Visits a non-empty binding, then ValueChanged, then a non-null value.
            /// ValueChanged.Actions is readonly and never null, so the event is visited even when
            /// it has no actions. Stop ends the walk, and the added node is removed on exit.
            /// </summary>
            public TraverseResult WalkChildren(NodeWalkerDelegate handler, SearchPath location)
            {
                TraverseResult result = TraverseResult.Continue;
                SearchPath.Node childNode = null;
                if (Binding != null && Binding.HasValue)
                {
                    if(childNode == null)
                        childNode = location.SafeAdd();
                    childNode.SafeSet("binding", null, null);
                    result = handler(Binding, location);
                    if(result == TraverseResult.Stop)
                        goto DONE;
                }

                if (ValueChanged.Actions != null)
                {
                    if (childNode == null)
                        childNode = location.SafeAdd();
                    childNode.SafeSet("event", ValueChanged.Name, null);
                    result = handler(ValueChanged, location);
                    if (result == TraverseResult.Stop)
                        goto DONE;
                }

                if (Value != null)
                {
                    if(childNode == null)
                        childNode = location.SafeAdd();
                    childNode.SafeSet("Value", null, null);
                    result = handler(Value, location);
                }

DONE:
                if(childNode != null)
                    location.SafeRemoveLast();
                return result;
            }

            #endregion IFindReplace Members

            #region Validation

            public override IEnumerable<string> PrivateValidationErrors
            {
                get
                {
                    return null;
                }
            }

            /// <summary>
            /// Returns true; a variable has no checks of its own at this level.
            /// </summary>
            public override bool ValidateNodeData(IValidatorContext validator, string contextControlName, SearchPath location)
            {
                return true;
            }

            #endregion Validation
        }
    }
}
