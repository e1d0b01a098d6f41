/*
 * Describes one component type as a list of properties and events, plus its name, assembly,
 * minimum version and help keyword, owned by a TGT that supplies enum descriptors. The data comes
 * from XML via Load or from a .NET Type via reflection, and goes back out via Save or SaveInTGM.
 * Reflection imports in LoadPropertiesFromType and MergePropertiesFromType build ImportAction
 * trees of deferred changes. With a null parent action, every change runs at once. With a parent
 * tree, nothing changes until that tree is executed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text.RegularExpressions;
using System.Xml;
using Jalvador.BaseLib;
using Jalvador.TGDLib.Properties;

namespace Jalvador.TGDLib
{
    [DebuggerDisplay("{Name} ({TypeName})")]
    public class Component : NotifyPropertyChangedBase
    {
        protected bool _isVisible;

        protected bool _isUsed;
        protected bool _isInternal;

        protected string _name = string.Empty;
        protected string _assemblyFullName = string.Empty;
        protected string _typeName = string.Empty;
        protected string _minVersion = string.Empty;
        protected string _helpKeyword = string.Empty;

        /// <summary>
        /// Lookups by name (GetProperty, MergePropertiesFromType) take the first entry with a
        /// matching name, so an earlier duplicate shadows a later one.
        /// </summary>
        protected ObservableCollection<Property> _properties = new ObservableCollection<Property>();

        protected ObservableCollection<Event> _events = new ObservableCollection<Event>();

        /// <summary>
        /// Source of the enum descriptors that UpdatePropertyTypes links and that enum-typed
        /// properties request during a reflection import.
        /// </summary>
        protected TGT _owner;

        /// <summary>
        /// These strings are the XML element names shared by Load and Save; renaming one makes
        /// previously saved files unreadable for that field.
        /// </summary>
        public const string s_KeyIsUsed = "IsUsed";
        public const string s_KeyIsInternal = "IsInternal";
        public const string s_KeyName = "Name";
        public const string s_KeyType = "Type";
        public const string s_KeyProperties = "Properties";
        public const string s_KeyProperty = "Property";
        public const string s_KeyEvents = "Events";
        public const string s_KeyEvent = "Event";
        public const string s_KeyAssembly = "Assembly";
        public const string s_KeyMinVersion = "MinVersion";
        public const string s_HelpKeyword = "HelpKeyword";

        /// <summary>
        /// Setting Assembly here also derives MinVersion from the assembly string, because
        /// MinVersion is still empty at this point.
        /// </summary>
        public Component(TGT owner, string assemblyName)
        {
            _owner = owner;
            Assembly = assemblyName;

            if (string.IsNullOrEmpty(assemblyName))
            {
                throw new ArgumentException("assemblyName");
            }
        }

        /// <summary>
        /// Passes a null parent action to LoadPropertiesFromType, so every reflected property and
        /// event is added and updated immediately rather than queued for review.
        /// </summary>
        public Component(TGT owner, Type type, ResourceManager rm)
        {
            _owner = owner;
            Assembly = type.Assembly.FullName;
            _typeName = type.FullName;

            this.LoadPropertiesFromType(type, rm, false, null);
        }

        /// <summary>
        /// Chains to the assembly constructor, so MinVersion is taken from the source's assembly
        /// string rather than from its _minVersion field. Properties and events are cloned one by
        /// one, so the copy does not share member objects with src.
        /// </summary>
        public Component(TGT owner, Component src) : this(owner, src.Assembly)
        {
            _isInternal = src._isInternal;
            _isUsed = src._isUsed;
            _isVisible = src._isVisible;
            _name = src._name;
            _typeName = src._typeName;

            foreach (Property prop in src.Properties)
            {
                this.Properties.Add((Property)prop.Clone());
            }

            foreach (Event evt in src.Events)
            {
                this.Events.Add((Event)evt.Clone());
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                // Raises the change notification only when the text actually differs.
                if (string.Compare(_name, value) != 0)
                {
                    _name = value;
                    NotifyPropertyChanged(s_KeyName);
                }
            }
        }

        public string TypeName
        {
            get { return _typeName; }
            // Changed only by this class: the Type constructor, Load and Reset.
            private set { _typeName = value; }
        }

        public string Assembly
        {
            get { return _assemblyFullName; }
            protected set
            {
                _assemblyFullName = value;

                int idx = _assemblyFullName.IndexOf(',');
                // When there is no comma, or the comma is the first character (idx 0), the whole
                // string is used as the short name.
                _assemblyShortName = ((idx > 0) ? _assemblyFullName.Substring(0, idx) : _assemblyFullName);

                // MinVersion is derived only while it is empty, so a later change of assembly does
                // not overwrite a version that is already set.
                if (string.IsNullOrEmpty(this.MinVersion))
                {
                    UpdateMinVersionFromAssembly();
                }
            }
        }

        public string MinVersion
        {
            get { return _minVersion; }
            protected set
            {
                if (_minVersion != value)
                {
                    _minVersion = value;

                    NotifyPropertyChanged(s_KeyMinVersion);
                }
            }
        }

        public string HelpKeyword
        {
            get { return _helpKeyword; }
            set
            {
                if (_helpKeyword != value)
                {
                    _helpKeyword = value;

                    NotifyPropertyChanged(s_HelpKeyword);
                }
            }
        }

        public string AssemblyName
        {
            get { return _assemblyShortName; }
        }

        public string AssemblyQualifiedTypeName
        {
            get { return _typeName + ", " + _assemblyFullName; }
        }

        public ObservableCollection<Property> Properties
        {
            get { return _properties; }
        }

        public ObservableCollection<Event> Events
        {
            get { return _events; }
        }

        private static Regex s_regexVersion = new Regex(@"Version\s*=\s*(?'ver'[\d.]+)", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);

        private string _assemblyShortName;

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (value != _isVisible)
                {
                    _isVisible = value;

                    NotifyPropertyChanged("IsVisible");
                }
            }
        }

        public bool IsUsed
        {
            get { return _isUsed; }
            set
            {
                if (value != _isUsed)
                {
                    _isUsed = value;
                    NotifyPropertyChanged(s_KeyIsUsed);
                }
            }
        }

        public bool IsInternal
        {
            get { return _isInternal; }
            set
            {
                if (value != _isInternal)
                {
                    _isInternal = value;

                    NotifyPropertyChanged(s_KeyIsInternal);
                }
            }
        }

        /// <summary>
        /// Leaves MinVersion unchanged when the assembly string has no Version part. An empty
        /// string, for example, matches nothing.
        /// </summary>
        public void UpdateMinVersionFromAssembly()
        {
            Match match = s_regexVersion.Match(_assemblyFullName);
            if (match.Success)
            {
                if (match.Groups["ver"].Success)
                {
                    this.MinVersion = match.Groups["ver"].Value.Trim();
                }
            }
        }

        /// <summary>
        /// Linear search; returns the first property with this exact name that also passes the
        /// requested filters. availableOnly requires IsUsed and bindableOnly requires IsBindable.
        /// Returns null when nothing matches.
        /// </summary>
        public Property GetProperty(string name, bool availableOnly = false, bool bindableOnly = false)
        {
            foreach (Property prop in _properties)
            {
                if (prop.Name == name && (!availableOnly || prop.IsUsed) && (!bindableOnly || prop.IsBindable))
                {
                    return prop;
                }
            }

            return null;
        }

        /// <summary>
        /// Same search as GetProperty but for events, with only the IsUsed filter.
        /// </summary>
        public Event GetEvent(string name, bool availableOnly)
        {
            foreach (Event evt in _events)
            {
                if (evt.Name == name && (!availableOnly || evt.IsUsed))
                {
                    return evt;
                }
            }

            return null;
        }

        private void Reset()
        {
            IsUsed = false;
            IsInternal = false;
            IsVisible = false;
            Name = string.Empty;
            TypeName = string.Empty;
            // Assembly is cleared before MinVersion. Since MinVersion is still set at that moment,
            // the setter does not re-derive it, and the next line then empties it.
            Assembly = string.Empty;
            MinVersion = string.Empty;

            this.Properties.Clear();
            this.Events.Clear();
        }

        /// <summary>
        /// Reads the child elements of the current component node through the ReadXmlNode callback.
        /// Each handled element returns Success and unknown ones return NotRead. Returns false when
        /// loadMode is OnlyUsed and the component is not used; the caller is then expected to drop
        /// this instance.
        /// </summary>
        public bool Load(XmlReader reader, TGT.LoadMode loadMode)
        {
            bool skip = false;

            reader.ReadXmlNode(null, r =>
            {
                // After an unused component is detected, every remaining element is left unread,
                // so its properties and events are never loaded.
                if (skip) return XmlNodeReadResult.NotRead;

                switch (r.Name)
                {
                    case s_KeyName:
                        // A missing text value becomes an empty string, whereas MinVersion and
                        // HelpKeyword below keep their current value instead.
                        this.Name = reader.ReadXmlNodeText() ?? string.Empty;
                        break;
                    case s_KeyType:
                        this.TypeName = reader.ReadXmlNodeText() ?? string.Empty;
                        break;
                    case s_KeyAssembly:
                        this.Assembly = reader.ReadXmlNodeText() ?? string.Empty;
                        break;
                    case s_KeyMinVersion:
                        this.MinVersion = reader.ReadXmlNodeText() ?? this.MinVersion;
                        break;
                    case s_HelpKeyword:
                        this.HelpKeyword = reader.ReadXmlNodeText() ?? this.HelpKeyword;
                        break;
                    case s_KeyIsUsed:
                        // Throws when the text is not "True" or "False" (case-insensitive), which
                        // aborts the whole load.
                        this.IsUsed = bool.Parse(reader.ReadXmlNodeText());
                        // Save writes IsUsed first, so for saved files this check fires before
                        // Properties and Events are reached.
                        skip = ((loadMode == TGT.LoadMode.OnlyUsed) && !this.IsUsed);
                        break;
                    case s_KeyIsInternal:
                        this.IsInternal = bool.Parse(reader.ReadXmlNodeText());
                        break;
                    case s_KeyProperties:
                        // Properties may only appear after Type and Assembly have been read. Save
                        // writes both before the Properties element, so files in its layout pass
                        // this check.
                        if (string.IsNullOrEmpty(_typeName) || string.IsNullOrEmpty(_assemblyFullName))
                        {
                            throw new ApplicationException(Localizable.StrTypeAndAssemblyShouldBeKnown);
                        }

                        reader.ReadXmlNode(null, r1 =>
                        {
                            // Child element names are compared case-insensitively; other children
                            // are left unread.
                            if (string.Compare(r1.Name, s_KeyProperty, true) == 0)
                            {
                                Property prop = new Property();

                                // Only properties whose own Load returns true are kept, which lets
                                // loadMode filter them.
                                if (prop.Load(r1, loadMode))
                                {
                                    this.Properties.Add(prop);
                                }

                                return XmlNodeReadResult.Success;
                            }

                            return XmlNodeReadResult.NotRead;
                        });
                        break;
                    case s_KeyEvents:
                        // Same ordering precondition as for Properties.
                        if (string.IsNullOrEmpty(_typeName) || string.IsNullOrEmpty(_assemblyFullName))
                        {
                            throw new ApplicationException(Localizable.StrTypeAndNameShouldBeKnown);
                        }

                        reader.ReadXmlNode(null, r1 =>
                        {
                            if (string.Compare(r1.Name, s_KeyEvent, true) == 0)
                            {
                                Event evt = new Event();

                                if (evt.Load(r1, loadMode))
                                {
                                    this.Events.Add(evt);
                                }

                                return XmlNodeReadResult.Success;
                            }

                            return XmlNodeReadResult.NotRead;
                        });
                        break;
                    default:
                        return XmlNodeReadResult.NotRead;
                }

                return XmlNodeReadResult.Success;
            });

            // Also true when IsUsed was never found, because skip starts false.
            return !skip;
        }

        /// <summary>
        /// The element order matters: IsUsed comes first for the OnlyUsed skip in Load, and
        /// Assembly and Type come before Properties and Events to satisfy the checks in Load.
        /// </summary>
        public void Save(IXmlWriter x)
        {
            x.WriteElementString(s_KeyIsUsed, XmlConvert.ToString(this.IsUsed));
            x.WriteElementString(s_KeyIsInternal, XmlConvert.ToString(this.IsInternal));
            x.WriteElementString(s_KeyName, this.Name);
            x.WriteElementString(s_KeyAssembly, _assemblyFullName);

            // MinVersion and HelpKeyword are omitted when blank; Load then keeps whatever value it
            // already has.
            if (!string.IsNullOrWhiteSpace(_minVersion))
            {
                x.WriteElementString(s_KeyMinVersion, _minVersion);
            }

            if (!string.IsNullOrWhiteSpace(_helpKeyword))
            {
                x.WriteElementString(s_HelpKeyword, _helpKeyword);
            }

            x.WriteElementString(s_KeyType, _typeName);

            x.WriteStartElement(s_KeyProperties);
            foreach (Property prop in this.Properties)
            {
                x.WriteStartElement(s_KeyProperty);
                prop.Save(x);
                x.WriteEndElement();
            }
            x.WriteEndElement();

            x.WriteStartElement(s_KeyEvents);
            foreach (Event evt in this.Events)
            {
                x.WriteStartElement(s_KeyEvent);
                evt.Save(x);
                x.WriteEndElement();
            }
            x.WriteEndElement();
        }

        /// <summary>
        /// Writes a reduced form with only the type name and the properties that have a non-null
        /// DefaultValue. The properties element is written even when none qualify.
        /// </summary>
        public void SaveInTGM(IXmlWriter x)
        {
            x.WriteElementString(s_KeyType, _typeName);

            x.WriteStartElement(s_KeyProperties);
            foreach (Property prop in this.Properties)
            {
                if (prop.DefaultValue != null)
                {
                    x.WriteStartElement(s_KeyProperty);
                    prop.SaveInTGM(x);
                    x.WriteEndElement();
                }
            }
            x.WriteEndElement();
        }

        /// <summary>
        /// Links each property that has no enum descriptor yet to the first owner enum whose
        /// EnumTypeName exactly equals the property's TypeName. Properties already linked are left
        /// as they are. Properties with no matching enum stay unlinked.
        /// </summary>
        public void UpdatePropertyTypes()
        {
            foreach (Property p in this.Properties)
            {
                if (p.EnumDescriptor == null)
                {
                    foreach (EnumTypeDescriptor enumDescriptor in _owner.Enums)
                    {
                        if (string.Compare(enumDescriptor.EnumTypeName, p.TypeName) == 0)
                        {
                            p.EnumDescriptor = enumDescriptor;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Derives Description and IsBrowsable of a property or event from its attributes.
        /// CustomAttributeData reads attribute metadata without constructing the attributes.
        /// Attribute types are matched by their full-name strings rather than by Type identity.
        /// </summary>
        private void UpdateAttributesOf(Member p, MemberInfo pi, ResourceManager rm)
        {
            bool isBrowsable = true;
            bool isVisible = true;

            var attribs = CustomAttributeData.GetCustomAttributes(pi);
            if (attribs.Count > 0)
            {
                string typeBrowsableAttribute = typeof(BrowsableAttribute).ToString();
                string typeEditorBrowsableAttribute = typeof(EditorBrowsableAttribute).ToString();
                string typeDescriptionAttribute = typeof(DescriptionAttribute).ToString();
                string typeEditorBrowsableState = typeof(EditorBrowsableState).ToString();
                string typeString = typeof(string).ToString();

                foreach (CustomAttributeData data in attribs)
                {
                    // Browsable(bool) sets isBrowsable; other constructor forms leave the default
                    // true.
                    if (string.Compare(data.Constructor.DeclaringType.ToString(), typeBrowsableAttribute) == 0)
                    {
                        if (data.ConstructorArguments.Count > 0)
                        {
                            if (data.ConstructorArguments[0].ArgumentType.Equals(typeof(bool)))
                            {
                                isBrowsable = (bool)data.ConstructorArguments[0].Value;
                            }
                        }
                    }

                    // EditorBrowsable hides the member from this check only with state Never;
                    // Always and Advanced keep isVisible true.
                    if (string.Compare(data.Constructor.DeclaringType.ToString(), typeEditorBrowsableAttribute) == 0)
                    {
                        if (data.ConstructorArguments.Count > 0)
                        {
                            if (string.Compare(data.ConstructorArguments[0].ArgumentType.ToString(), typeEditorBrowsableState) == 0)
                            {
                                isVisible = (((EditorBrowsableState)data.ConstructorArguments[0].Value) != EditorBrowsableState.Never);
                            }
                        }
                    }

                    // Walks the attribute's base types, so attributes derived from
                    // DescriptionAttribute also supply a description when their first constructor
                    // argument is a string.
                    for (Type t = data.Constructor.DeclaringType; t != null; t = (t != null) ? t.BaseType : null)
                    {
                        if (string.Compare(t.ToString(), typeDescriptionAttribute) == 0)
                        {
                            if (data.ConstructorArguments.Count > 0)
                            {
                                if (string.Compare(data.ConstructorArguments[0].ArgumentType.ToString(), typeString) == 0)
                                {
                                    string text = (string)data.ConstructorArguments[0].Value;
                                    // The description text is treated as a resource key. A
                                    // non-empty lookup result replaces it, while a failed lookup
                                    // or an exception keeps the raw text.
                                    if (rm != null)
                                    {
                                        try
                                        {
                                            string locText = rm.GetString(text);
                                            if (!string.IsNullOrEmpty(locText))
                                            {
                                                text = locText;
                                            }
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }

                                    p.Description = text;

                                    // Leaves only the base-type walk; a later Description-like
                                    // attribute in the list still overwrites p.Description.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                isBrowsable = true;
            }

            // The member is marked non-browsable only when both checks say no. For example,
            // Browsable(false) with EditorBrowsable(Always) still gives true.
            p.IsBrowsable = isBrowsable|isVisible;
        }

        /// <summary>
        /// For each own property or event with a same-named counterpart in comp, queues under
        /// iaParent a change that copies comp's usage settings onto this component's member.
        /// Members without a counterpart are left untouched. With a null iaParent the copies happen
        /// immediately.
        /// </summary>
        public void MergePropertiesFromType(Component comp, ResourceManager rm, ImportAction iaParent)
        {
            ImportAction ia1 = ImportAction.Add(iaParent, ImportActionFlags.None, "Merge property info", null);

            foreach (Property prop in this.Properties)
            {
                Property prop2 = comp.Properties.FirstOrDefault(p => (p.Name == prop.Name));
                if (prop2 != null)
                {
                    ImportAction.Add(ia1, ImportActionFlags.Change, prop.Name, (p, o) =>
                    {
                        p.IsUsed = o.IsUsed;
                        p.IsStylable = o.IsStylable;
                        p.IsHidden = o.IsHidden;
                        p.IsBindable = o.IsBindable;
                        p.BindingMode = o.BindingMode;
                        p.DefaultValue = o.DefaultValue;
                        p.DefaultWriteEvent = o.DefaultWriteEvent;
                        p.ScalingMode = o.ScalingMode;
                    }, prop, prop2);
                }
            }

            ImportAction ia2 = ImportAction.Add(iaParent, ImportActionFlags.None, "Merge event info", null);

            foreach (Event ev in this.Events)
            {
                Event ev2 = comp.Events.FirstOrDefault(e => (e.Name == ev.Name));
                if (ev2 != null)
                {
                    ImportAction.Add(ia2, ImportActionFlags.Change, ev.Name, (e, o) =>
                    {
                        e.IsUsed = o.IsUsed;
                        e.IsStylable = o.IsStylable;
                        e.IsHidden = o.IsHidden;
                    }, ev, ev2);
                }
            }
        }

        /// <summary>
        /// Syncs the member lists with the public instance properties and events of type. Each step
        /// is queued under iaParent so the tree can be shown and selectively executed: remove
        /// members the type no longer has, replace members whose type name changed, add new ones as
        /// unused, then refresh enum descriptors and attributes. With a null iaParent everything is
        /// applied immediately.
        /// </summary>
        public void LoadPropertiesFromType(Type type, ResourceManager rm, bool updateAssemblyFromType, ImportAction iaParent)
        {
            bool shouldUpdateMinVersion = false;

            ImportAction iaRoot = ImportAction.Add(iaParent, ImportActionFlags.None, type.Name, null);

            if (type != null)
            {
                if (updateAssemblyFromType)
                {
                    // This node is added before any MinVersion update, so when the tree runs the
                    // new assembly string is already in place before the version is derived from
                    // it.
                    ImportAction.Add(iaRoot, ImportActionFlags.Change, null, () => Assembly = type.Assembly.FullName);
                }

                ImportAction iaPropertiesToRemove = ImportAction.Add(iaRoot, ImportActionFlags.None, "Properties to be removed", null);
                ImportAction iaPropertiesToAdd = ImportAction.Add(iaRoot, ImportActionFlags.None, "Properties to be added", null);
                ImportAction iaPropertiesToUpdate = ImportAction.Add(iaRoot, ImportActionFlags.None, "Properties to be updated", null);

                ImportAction iaEventsToRemove = ImportAction.Add(iaRoot, ImportActionFlags.None, "Events to be removed", null);
                ImportAction iaEventsToAdd = ImportAction.Add(iaRoot, ImportActionFlags.None, "Events to be added", null);
                ImportAction iaEventsToUpdate = ImportAction.Add(iaRoot, ImportActionFlags.None, "Events to be updated", null);

                // Reflection returns inherited public properties as well, so members declared on
                // base classes are included.
                var props = type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy);
                List<Property> proplist = new List<Property>();
                foreach (Property prop in this.Properties)
                {
                    // Own properties whose name no longer exists on the type are queued for
                    // removal with a warning.
                    if (!props.Any(pi => pi.Name == prop.Name)) { proplist.Add(prop); }
                }

                if (proplist.Count > 0)
                {
                    foreach (Property prop in proplist)
                    {
                        ImportAction.Add(iaPropertiesToRemove, ImportActionFlags.WarningChange, prop.Name, p => this.Properties.Remove(p), prop);
                    }
                    proplist.Clear();
                }

                foreach (PropertyInfo pi in props)
                {
                    bool nameFound = false;
                    Property prop2 = null;

                    // Only the first own property with the same name is considered. If its
                    // TypeName differs from the reflected type, it is queued for removal and
                    // replaced by a fresh entry. For example, Width stored as System.Int32 but now
                    // System.Double is replaced.
                    foreach (Property p in this.Properties)
                    {
                        if (string.Compare(p.Name, pi.Name) == 0)
                        {
                            nameFound = true;

                            if (string.Compare(p.TypeName, pi.PropertyType.FullName) == 0)
                            {
                                prop2 = p;
                                break;
                            }

                            proplist.Add(p);

                            break;
                        }
                    }

                    // Node placement only: a name that already exists goes under "updated" even
                    // when its data is replaced.
                    ImportAction iaProperty = ImportAction.Add(nameFound ? iaPropertiesToUpdate : iaPropertiesToAdd, ImportActionFlags.None, pi.Name, null);

                    // Removal is queued before the add below, so the old and new entries are never
                    // both in the list after execution.
                    if (proplist.Count > 0)
                    {
                        foreach (Property prop in proplist)
                        {
                            ImportAction.Add(iaProperty, ImportActionFlags.WarningChange, "Remove old property data", p => this.Properties.Remove(p), prop);
                        }
                        proplist.Clear();
                    }

                    {
                        Property prop = null;

                        if (prop2 == null)
                        {
                            prop = new Property();
                            prop.Name = pi.Name;
                            prop.TypeName = pi.PropertyType.FullName;
                            // New members start unused until a merge or the user enables them.
                            prop.IsUsed = false;

                            ImportAction.Add(iaProperty, ImportActionFlags.Change, null, p => this.Properties.Add(p), prop);

                            if (!shouldUpdateMinVersion)
                            {
                                // Queued at most once per import, shared with the event loop
                                // below, and only when something new is added. It forces a version
                                // refresh that the Assembly setter would skip once MinVersion is
                                // set.
                                ImportAction.Add(iaRoot, ImportActionFlags.Change, null, UpdateMinVersionFromAssembly);

                                shouldUpdateMinVersion = true;
                            }
                        }
                        else
                        {
                            prop = prop2;
                        }

                        // For enum-typed properties, the owner provides (or creates) the shared
                        // descriptor, which is then filled from the enum type when the action
                        // runs.
                        if (pi.PropertyType.IsEnum)
                        {
                            ImportAction.Add(iaProperty, ImportActionFlags.Change, "Update enum type", (_1, _2) =>
                              {
                                  _1.EnumDescriptor = _owner.RequestEnumTypeDescriptor(_2.PropertyType.FullName);
                                  _1.EnumDescriptor.Load(_2.PropertyType);
                              }, prop, pi);
                        }

                        // Attributes are refreshed for new and kept properties alike, so
                        // descriptions follow the current type.
                        ImportAction.Add(iaProperty, ImportActionFlags.Change, "Update attribs", (_1, _2) =>
                            this.UpdateAttributesOf(_1, _2, rm), prop, pi);
                    }
                }

                // Events follow the same remove, replace and add steps as properties, keyed by
                // name and EventHandlerType.FullName.
                var evs = type.GetEvents(BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy);
                List<Event> evlist = new List<Event>();
                foreach (Event ev in this.Events)
                {
                    if (!evs.Any(ei => ei.Name == ev.Name)) { evlist.Add(ev); }
                }

                if (evlist.Count > 0)
                {
                    foreach (Event ev in evlist)
                    {
                        ImportAction.Add(iaEventsToRemove, ImportActionFlags.WarningChange, ev.Name, e => this.Events.Remove(e), ev);
                    }
                    evlist.Clear();
                }

                foreach (EventInfo ei in evs)
                {
                    bool nameFound = false;
                    Event ev2 = null;

                    foreach (Event ev in this.Events)
                    {
                        if (string.Compare(ev.Name, ei.Name) == 0)
                        {
                            nameFound = true;

                            // An event whose handler type changed is queued for removal and
                            // replaced, like a property whose type changed.
                            if (string.Compare(ev.TypeName, ei.EventHandlerType.FullName) == 0)
                            {
                                ev2 = ev;
                                break;
                            }

                            evlist.Add(ev);

                            break;
                        }
                    }

                    ImportAction iaEvent = ImportAction.Add(nameFound ? iaEventsToUpdate : iaEventsToAdd, ImportActionFlags.None, ei.Name, null);
                    if (evlist.Count > 0)
                    {
                        foreach (Event ev in evlist)
                        {
                            ImportAction.Add(iaEvent, ImportActionFlags.WarningChange, "Remove old event data", e => this.Events.Remove(e), ev);
                        }
                        evlist.Clear();
                    }

                    {
                        Event ev = null;

                        if (ev2 == null)
                        {
                            ev = new Event();
                            ev.Name = ei.Name;
                            ev.TypeName = ei.EventHandlerType.FullName;
                            ev.IsUsed = false;

                            ImportAction.Add(iaEvent, ImportActionFlags.Change, null, e => this.Events.Add(e), ev);

                            if (!shouldUpdateMinVersion)
                            {
                                ImportAction.Add(iaRoot, ImportActionFlags.Change, null, UpdateMinVersionFromAssembly);

                                shouldUpdateMinVersion = true;
                            }
                        }
                        else
                        {
                            ev = ev2;
                        }

                        ImportAction.Add(iaEvent, ImportActionFlags.Change, "Update attribs", (_1, _2) =>
                            this.UpdateAttributesOf(_1, _2, rm), ev, ei);
                    }
                }
            }
        }

        /// <summary>
        /// Deep copy bound to a new owner; the clone's member objects are independent of this
        /// instance.
        /// </summary>
        public Component Clone(TGT owner)
        {
            return new Component(owner, this);
        }
    }
}
