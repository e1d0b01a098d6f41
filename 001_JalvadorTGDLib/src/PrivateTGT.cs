using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Jalvador.TGDLib.Properties;

namespace Jalvador.TGDLib
{
    /// <summary>
    /// A definition of the types and their properties and events
    /// that are supported by a particular panel configurations.
    /// </summary>
    public class PrivateTGT : TGT, ICloneable, IFindReplace, INameChangeDependant
    {
        /// <summary>
        /// The unique type name for a 'Unknown' control which represents
        /// a control type that is unknown to the visual editor, but which
        /// can be used to represent a control that has been added from a
        /// newer device.
        /// </summary>
        public const string ControlDummyClassName = "Jalvador.HMI.Controls.TVBUnknown";

        /// <summary>
        /// The unique type name for a page component.
        /// </summary>
        public const string PageClassName = "Jalvador.HMIComponents.Editor.HMIEditorControl";

        /// <summary>
        /// The unique type name for a panel.
        /// </summary>
        public const string PanelClassName = "Jalvador.HMI.Controls.TVBPanel";
        /// <summary>
        /// Source of every component this copy is built from; set once in the constructor and never
        /// null afterwards, because the constructor throws instead.
        /// </summary>
        private TGT _parentTGT;

        /// <summary>
        /// The version actually matched in the repository, which may differ from the one requested;
        /// copies are built against this value so they resolve to the same parent.
        /// </summary>
        public readonly Version Compatibility;

        public TGT ParentTGT
        {
            get { return _parentTGT; }
        }

        /// <summary>
        /// The parent lookup must succeed before anything else, since the default components are
        /// taken from it.
        /// </summary>
        private PrivateTGT(Version compatibility, bool addDefaultComponents): base()
        {
            _parentTGT = TGTRepository.GetItem(compatibility, out Version matched);
            if (_parentTGT == null) { throw new ApplicationException(string.Format(Localizable.StrNoTGTCompatibleTo_0, compatibility)); }
            Compatibility = matched;
            if (addDefaultComponents)
            {
                // The page and unknown-control components are seeded so every new project has them
                // even if no control of those kinds is ever added.
                AddComponentDirectly(_parentTGT.FindComponent(PrivateTGT.PageClassName));
                AddComponentDirectly(_parentTGT.FindComponent(PrivateTGT.ControlDummyClassName));
            }
        }

        /// <summary>
        /// Creates a new empty target.
        /// </summary>
        /// <exception cref="ApplicationException">if there is no target that is compatible with compatibility</exception>
        public PrivateTGT(Version compatibility): this(compatibility, true) { }
        /// <summary>
        /// Passes false so the default components are not seeded; all components, including page
        /// and unknown, come from the source as clones owned by this instance.
        /// </summary>
        public PrivateTGT(PrivateTGT src) : this(src.Compatibility, false)
        {
            // Each clone is given this instance as owner, so edits to the copy never reach the
            // source's components.
            foreach (PrivateComponent comp in src.Components) { Components.Add((Component)comp.Clone(this)); }
        }

        #region Visible Control Name Change Tracking
        /// <summary>
        /// Changes all visible control names in every variable property from oldName to newName.
        /// </summary>
        /// <param name="oldName">the old control name</param>
        /// <param name="newName">the new control name</param>
        /// <returns>true if anything was changed</returns>
        public virtual bool ApplyControlNameChange(string oldName, string newName)
        {
            bool result = false;
            // Every property of every component is walked, even after a change is found, so all
            // occurrences are renamed in one pass.
            foreach(Component comp in Components)
            {
                foreach(Property prop in comp.Properties)
                {
                    // Accumulated with |= so one true result keeps the overall result true.
                    result |= Utilities.ApplyNameChangeWalker(prop, oldName, newName);
                }
            }
            return result;
        }
        #endregion

        /// <summary>
        /// Makes a deep copy of all component information. The PrivateTarget is different
        /// from TGT only in that it contains copies of component information already in
        /// another TGT (PrivateTGT is intended to represent a client project). That source
        /// TGT can be found in the ParentTGT property.
        /// </summary>
        /// <returns>a copy of this</returns>
        public object Clone()
        {
            return new PrivateTGT(this);
        }

        /// <summary>
        /// Adds the component information for the specified control. The
        /// control can be a type or an instance:
        /// <example>
        /// 
        /// HMIEditControlClass newEdit = PrivateTGT.AddComponent(typeof(HMIEditControlClass));
        /// //or
        /// HMIEditControlClass newEdit=new HMIEditControlClass();
        /// PrivateComponent newComp=PrivateTGT.AddComponent(newEdit);
        /// 
        /// </example>
        /// </summary>
        /// <param name="control">the component to add to the target</param>
        /// <returns>The actual component added to the target. If the component already
        /// exists, it is returned instead</returns>
        public PrivateComponent AddComponent(object control)
        {
            // Only the runtime type name is used; the instance's own property values are not
            // copied.
            return AddComponent(control.GetType().FullName);
        }

        /// <summary>
        /// Adds the component information for the component with the given full type
        /// name. All the properties and events are created using the corresponding
        /// components of the parent TGT assigned to this component.
        /// <example>
        /// Examples supported would be
        /// <code>PrivateTGT.AddComponent("Jalvador.HMIComponents.Editor.HMIEditorControlClass")</code>
        /// </example>
        /// 
        /// </summary>
        /// <param name="typeName">The type name of the component to add.</param>
        /// <returns>The actual component added to the target. If the component already
        /// exists, it is returned instead</returns>
        public PrivateComponent AddComponent(string typeName)
        {
            // Adding an existing type returns the existing entry, so a type is never listed twice.
            PrivateComponent newComp = FindComponent(typeName) as PrivateComponent;
            if (newComp == null)
            {
                Component targetComp = _parentTGT.FindComponent(typeName);
                // A type unknown to the parent gives null and nothing is added.
                if (targetComp != null)
                {
                    // Passes true, so only properties and events the parent marks as used are
                    // copied.
                    newComp = new PrivateComponent(this, targetComp, true);
                    Components.Add(newComp);
                }
            }
            return newComp;
        }

        /// <summary>
        /// Adds the component information for the specified component type. All
        /// the properties and events are created using the corresponding
        /// components of the parent TGT assigned to this component.
        /// </summary>
        /// <param name="type">The type of component to add.</param>
        /// <returns>The actual component added to the target. If the component already
        /// exists, it is returned instead</returns>
        public PrivateComponent AddComponent(Type type)
        {
            return AddComponent(type.FullName);
        }

        /// <summary>
        /// Takes the component itself rather than looking it up in the parent; like the name
        /// overload it returns the existing entry when the type is already present.
        /// </summary>
        public PrivateComponent AddComponentDirectly(Component src)
        {
            PrivateComponent newComp = FindComponent(src.TypeName) as PrivateComponent;
            if (newComp == null)
            {
                newComp = new PrivateComponent(this, src, true);
                Components.Add(newComp);
            }
            return newComp;
        }

        /// <summary>
        /// Merges another project's copy into this one. Types missing here are cloned in whole,
        /// with their assembly registered once. For types already present, only used, non-null
        /// defaults are copied, and only onto properties this component has.
        /// </summary>
        public void CopyDefaultsFrom(PrivateTGT oldTGT)
        {
            foreach (Component oldComp in oldTGT.Components)
            {
                // Ordinal comparison: type names differing only by case count as different types.
                Component ourComp = Components.FirstOrDefault(x => string.CompareOrdinal(x.TypeName, oldComp.TypeName) == 0);
                if (ourComp == null)
                {
                    Components.Add(oldComp.Clone(this));
                    if (!Assemblies.Contains(oldComp.Assembly)) { Assemblies.Add(oldComp.Assembly); }
                }
                else
                {
                    foreach (Property oldProp in oldComp.Properties)
                    {
                        // Unused properties and null defaults are skipped so they never overwrite
                        // a default already held here.
                        if (oldProp.IsUsed && oldProp.DefaultValue != null)
                        {
                            Property ourProp = ourComp.GetProperty(oldProp.Name, true, false);
                            if (ourProp != null)
                            {
                                ourProp.DefaultValue = oldProp.DefaultValue;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true if the specified control type name is the magic name
        /// used by a page.
        /// </summary>
        /// <param name="controlType">the full type name for a control</param>
        /// <returns>true if controlType is the page identifier</returns>
        public static bool IsPage(string controlType)
        {
            return string.Equals(controlType, PageClassName, StringComparison.Ordinal);
        }
        /// <summary>
        /// Returns true if the specified control type name is the magic name
        /// used by a panel.
        /// </summary>
        /// <param name="controlType">the full type name for a control</param>
        /// <returns>true if controlType is the panel identifier</returns>
        public static bool IsPanel(string controlType)
        {
            return string.Equals(controlType, PanelClassName, StringComparison.Ordinal);
        }

        #region IFindReplace Members

        /// <summary>
        /// Dispatches a replace one level down. The node at pathNode must be a component node whose
        /// Selected holds the component name; any other node kind, or an unknown name, gives false
        /// with no change.
        /// </summary>
        public bool Replace(SearchPath path, int pathNode, Regex search, string replacement, IValidatorContext validator, string originalText, ReplaceHandler handler)
        {
            var node = path.ValuePath[pathNode];
            // Selected must be non-null here, because ToString is called on it before the node
            // kind is checked.
            string name = node.Selected.ToString();
            if (node.NodeName == SearchPath.nComponent)
            {
                var comp = Components.OfType<PrivateComponent>().FirstOrDefault(x => x.Name == name);
                if (comp == null) { return false; }
                return comp.Replace(path, pathNode + 1, search, replacement, validator, originalText, handler);
            }
            return false;
        }

        public int Find(Regex search, SearchPath path, IValidatorContext validator, List<FindReplaceResult> results, MatchHandler handler, bool deep)
        {
            int matches = 0;
            if (deep)
            {
                // The component node is added once and its Selected is reused for each component,
                // then removed, so the caller's path is left as it was.
                var node = path.Add(SearchPath.nComponent);
                foreach (PrivateComponent comp in Components.OfType<PrivateComponent>())
                {
                    node.Selected = comp.Name;
                    matches += comp.Find(search, path, validator, results, handler, true);
                }
                path.RemoveLast();
            }

            return matches;
        }

        /// <summary>
        /// Each target gets its own cloned path, so targets stay valid after the caller's path
        /// changes.
        /// </summary>
        public IEnumerable<FindReplaceTarget> EnumFindReplaceTargets(SearchPath path)
        {
            List<FindReplaceTarget> targets = new List<FindReplaceTarget>();
            foreach (PrivateComponent comp in Components.OfType<PrivateComponent>())
            {
                SearchPath src = path.Clone();
                src.Add(SearchPath.nComponent, null, comp.Name);
                FindReplaceTarget tgt = new FindReplaceTarget(comp, src);
                targets.Add(tgt);
            }
            return targets;
        }

        #endregion IFindReplace Members

        #region Validatable node Implementation
        /// <summary>
        /// Walks the default values of all components for validation; its own node holds no data,
        /// so it reports no errors and always validates.
        /// </summary>
        private class Validatatble : ValidatableBase, IPathNode
        {
            private PrivateTGT _target;
            public override IEnumerable<string> PrivateValidationErrors => null;
            public Validatatble(PrivateTGT target)
            {
                if (target == null) { throw new ArgumentNullException(nameof(target)); }
                _target = target;
            }
            public override bool ValidateNodeData(IValidatorContext validator, string contextControlName, SearchPath location)
            {
                return true;
            }
            public IPathNode NextPathNode(SearchPath.Node node) => null;

            public TraverseResult WalkChildren(NodeWalkerDelegate handler, SearchPath location)
            {
                // SafeAdd returns null for a null location, which makes the path updates below
                // no-ops.
                var cNode = location.SafeAdd(SearchPath.nComponent);
                SearchPath.Node pNode = null;
                foreach (var comp in _target.Components)
                {
                    cNode.SafeSetSelected(comp.Name);
                    foreach (var prop in comp.Properties)
                    {
                        if (prop.DefaultValue != null)
                        {
                            // The property node is added lazily once and reused, so it appears
                            // only if some component has a non-null default.
                            if (pNode == null) { pNode = location.SafeAdd(SearchPath.nProperty); }
                            pNode.SafeSetSelected(prop.Name);
                            if (handler.Invoke(prop.DefaultValue, location) == TraverseResult.Stop)
                            {
                                // On Stop the added nodes are not removed, so the location keeps
                                // pointing at the value that stopped the walk.
                                return TraverseResult.Stop;
                            }
                        }
                    }
                }
                // Nodes are removed in reverse order: property first, then component.
                if (pNode != null) { location.SafeRemoveLast(); }
                if (cNode != null) { location.SafeRemoveLast(); }
                return TraverseResult.Continue;
            }
        }

        #endregion Validatable node Implementation
        public ValidatableBase GetValidatatbleProxy() => new Validatatble(this);

        public class PrivateComponent : Component, IFindReplace
        {
            /// <summary>
            /// Copy constructor: keeps every property and event, including unused ones, and clones
            /// each, so PrivateProperty keeps its master default.
            /// </summary>
            public PrivateComponent(PrivateComponent src, TGT owner) : this(owner, src, false, (prop) => { return (Property)prop.Clone(); }, (evt) => { return (Event)evt.Clone(); }) { }

            /// <summary>
            /// constructs a new component whose properties are derived from
            /// another component but filtered so only real properties and
            /// events are used.
            /// </summary>
            /// <param name="owner">the TGT that owns this component</param>
            /// <param name="master">the master component that this component
            /// may be derived from</param>
            /// <param name="filterUnused">true if we only add actual properties, or false
            /// to include those which the source deemed not useful.</param>
            public PrivateComponent(TGT owner, Component master, bool filterUnused) : this(owner, master, filterUnused, (prop) => { return new PrivateProperty(prop); }, (evt) => { return new Event(evt); }) { }

            /// <summary>
            /// master.Assembly is read in the base call before the null check below, so a null
            /// master fails there first.
            /// </summary>
            private PrivateComponent(TGT owner, Component master, bool filterUnused, Func<Property, Property> propCreator, Func<Event, Event> eventCreator)
              : base(owner, master.Assembly)
            {
                if (master == null) { throw new ArgumentNullException(null, Localizable.StrMasterCannotBeNull); }

                _isVisible = master.IsVisible;
                _isUsed = master.IsUsed;
                _name = master.Name;
                _typeName = master.TypeName;

                foreach (Property prop in master.Properties)
                {
                    if (!filterUnused || prop.IsUsed)
                    {
                        // The creator decides whether properties are wrapped as new private
                        // properties or cloned.
                        _properties.Add(propCreator(prop));
                    }
                }
                foreach (Event evt in master.Events)
                {
                    if (!filterUnused || evt.IsUsed)
                    {
                        _events.Add(eventCreator(evt));
                    }
                }
            }

            /// <summary>
            /// Copies the default values of the given properties to the properties
            /// of this component that have the same name.
            /// </summary>
            /// <param name="defaultPropertyValues">the properties whose default values are taken.</param>
            public void SetDefaults(IEnumerable<Property> defaultPropertyValues)
            {
                if (defaultPropertyValues != null)
                {
                    foreach (var defValue in defaultPropertyValues)
                    {
                        var prop = Properties.FirstOrDefault(prp => prp.Name == defValue.Name);
                        if (prop != null)
                        {
                            prop.DefaultValue = defValue.DefaultValue;
                        }
                    }
                }
            }
            public PrivateComponent Clone(TGT owner)
            {
                return new PrivateComponent(this, owner);
            }

            #region IFindReplace Members

            public bool Replace(SearchPath path, int pathNode, Regex search, string replacement, IValidatorContext validator, string originalText, ReplaceHandler handler)
            {
                var node = path.ValuePath[pathNode];
                string name = node.Selected.ToString();
                if (node.NodeName == SearchPath.nProperty)
                {
                    var prop = Properties.OfType<PrivateProperty>().FirstOrDefault(x => x.Name == name);
                    if (prop == null) { return false; }
                    // The property named by s_KeyName is never changed by replace.
                    if (prop.Name == s_KeyName) { return false; }
                    return prop.Replace(path, pathNode + 1, search, replacement, validator, originalText, handler);
                }
                return false;
            }

            public int Find(Regex search, SearchPath path, IValidatorContext validator, List<FindReplaceResult> results, MatchHandler handler, bool deep)
            {
                int matches = 0;
                if (deep)
                {
                    // Same node reuse as the target-level Find: one property node is retagged for
                    // each property and removed at the end.
                    var node = path.Add(SearchPath.nProperty);
                    foreach (PrivateProperty prop in Properties.OfType<PrivateProperty>())
                    {
                        node.Selected = prop.Name;
                        matches += prop.Find(search, path, validator, results, handler, true);
                    }
                    path.RemoveLast();
                }

                return matches;
            }

            public IEnumerable<FindReplaceTarget> EnumFindReplaceTargets(SearchPath path)
            {
                List<FindReplaceTarget> targets = new List<FindReplaceTarget>();
                foreach (PrivateProperty prop in Properties.OfType<PrivateProperty>())
                {
                    SearchPath src = path.Clone();
                    src.Add(SearchPath.nProperty, null, prop.Name);
                    FindReplaceTarget tgt = new FindReplaceTarget(prop, src);
                    targets.Add(tgt);
                }
                return targets;
            }
            #endregion IFindReplace Members

            /// <summary>
            /// A property that remembers the default it had in the parent, so a project-specific
            /// default can be detected and reset.
            /// </summary>
            public class PrivateProperty : Property, IFindReplace, IPathNode
            {
                private ITGDValueHolder _masterDefaultValue;
                private PrivateProperty(Property src, ITGDValueHolder masterDefaultValue) : base(src)
                {
                    _masterDefaultValue = masterDefaultValue;
                }

                /// <summary>
                /// The current default of the source becomes the master default.
                /// </summary>
                public PrivateProperty(Property src) : this(src, src.DefaultValue) { }

                public bool HasPrivateDefault
                {
                    get
                    {
                        // The same reference means no private default. For two simple values, only
                        // a difference ignoring case counts, so "On" and "on" are treated as
                        // equal.
                        if (!ReferenceEquals(_masterDefaultValue, DefaultValue))
                        {
                            if (_masterDefaultValue is SimpleValueHolder svh1 && DefaultValue is SimpleValueHolder svh2)
                            {
                                return !string.Equals(svh1.Value, svh2.Value, StringComparison.OrdinalIgnoreCase);
                            }
                            // Any other differing reference counts as private, even if the content
                            // is equivalent.
                            return true;
                        }
                        return false;
                    }
                }

                public bool ResetPrivateDefault()
                {
                    if (HasPrivateDefault)
                    {
                        DefaultValue = _masterDefaultValue;
                        NotifyPropertyChanged("HasPrivateDefault");
                        return true;
                    }
                    return false;
                }

                public override object Clone()
                {
                    // Keeps the original master default rather than the current value, so a cloned
                    // property still knows what to reset to.
                    return new PrivateProperty(this, _masterDefaultValue);
                }
                #region IFindReplace Members

                public bool Replace(SearchPath path, int pathNode, Regex search, string replacement, IValidatorContext validator, string originalText, ReplaceHandler handler)
                {
                    if (path.ValuePath[pathNode].NodeName == SearchPath.nValue)
                    {
                        // Only private defaults take part in find and replace; values still
                        // inherited from the parent are left alone.
                        if (DefaultValue == null || !HasPrivateDefault) { return false; }
                        return DefaultValue.Replace(path, pathNode + 1, search, replacement, validator, originalText, handler);
                    }
                    return false;
                }

                public int Find(Regex search, SearchPath path, IValidatorContext validator, List<FindReplaceResult> results, MatchHandler handler, bool deep)
                {
                    int matches = 0;
                    if (deep && DefaultValue != null && HasPrivateDefault)
                    {
                        path.Add(SearchPath.nValue);
                        matches += DefaultValue.Find(search, path, validator, results, handler, true);
                        path.RemoveLast();
                    }

                    return matches;
                }

                public IEnumerable<FindReplaceTarget> EnumFindReplaceTargets(SearchPath path)
                {
                    List<FindReplaceTarget> targets = new List<FindReplaceTarget>();
                    // Unlike Find and Replace, this lists the value even when it is not a private
                    // default.
                    if (DefaultValue != null)
                    {
                        SearchPath src = path.Clone();
                        src.Add(SearchPath.nValue);
                        FindReplaceTarget tgt = new FindReplaceTarget(DefaultValue, src);
                        targets.Add(tgt);
                    }
                    return targets;
                }

                #endregion IFindReplace Members

                #region IPathNode Members

                public virtual IPathNode NextPathNode(SearchPath.Node node)
                {
                    if (node.NodeName == SearchPath.nValue && DefaultValue != null && HasPrivateDefault)
                    {
                        return DefaultValue;
                    }

                    return null;
                }

                public virtual TraverseResult WalkChildren(NodeWalkerDelegate handler, SearchPath location)
                {
                    TraverseResult res = TraverseResult.Continue;
                    SearchPath.Node valNode = null;
                    if (DefaultValue != null && HasPrivateDefault)
                    {
                        valNode = location.SafeAdd(SearchPath.nValue);
                        res = handler(DefaultValue, location);
                    }
                    if (valNode != null) { location.SafeRemoveLast(); }
                    return res;
                }

                #endregion IPathNode Members
            }
        }
    }
}
