/*
 * Implements a Windows Forms page that a PageManager owns and that starts hidden: it fills itself
 * from files through a TGD loader, keeps a poll registry for data bindings, and can swap in a grid
 * layout engine. Styles resolve in three tiers: styles attached to the control or an ancestor
 * below the page, then page styles, then the manager's global styles, with base styles walked
 * recursively and the first setter found for an id winning. Property values recorded during
 * loading are held per component and applied later. They are applied once by
 * ProcessPostponedValues, or on each PreviewSelected while they stay stored. Values for the shared
 * popup keyboard are kept and reapplied on top of the manager's defaults. Selection calls refresh
 * bindings and raise Selected/Deselected, and a set of named events is raised through matching
 * Invoke_ methods.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.Layout;
using ICSharpCode.SharpZipLib.Zip;
using Jalvador.HMI.Controls;
using Jalvador.TECP;

namespace Jalvador.HMI.Support
{
    /// <summary>
    /// Serves as the control that TGD loading fills, as the style provider for its controls and as
    /// the host for an optional grid layout; the constructor requires a manager and a non-empty
    /// page ID.
    /// </summary>
    internal class Page : Control, ITGDResolveContext, IStylable, IAsyncEventsProvider, ILayoutSupport
    {
        private const string s_PageTypeID = "{5EFA9216-D3ED-4082-9A69-F7C0B7ABD394}";

        /// <summary>
        /// One brush is reused for the overlay text in OnPaintBackground; its color is reset on
        /// every paint and Dispose releases it.
        /// </summary>
        private SolidBrush _brush = new SolidBrush(SystemColors.ControlDark);

        public readonly string PageID;
        private PageManager _manager;
        /// <summary>
        /// Taken from the loaded form data in Load, which also copies it into the poll registry;
        /// setting BindingRefreshPeriod later changes only this field.
        /// </summary>
        private int m_BindingsRefreshPeriod;

        string _grid;
        /// <summary>
        /// Non-null only while GridLayout holds a non-empty string; LayoutEngine returns it in
        /// place of the default engine.
        /// </summary>
        GridLayout _gridLayout;

        public event EventHandler GridLayoutChanged;

        private bool m_ProtectedContent;
        /// <summary>
        /// The page's own node in the manager's metadata tree; binding refreshes in PreviewSelected
        /// and name lookups in GetChildControl go through it.
        /// </summary>
        public readonly ControlMetadata Metadata;
        public readonly Dictionary<Type, List<PropSetter>> Defaults;

        /// <summary>
        /// Per-page poll registry created with the manager's global registry; Dispose clears it and
        /// then sets it to null.
        /// </summary>
        public PollRegistry m_PollRegistry;
        /// <summary>
        /// Holds 'ControlName.StyleID' keys for styles that StyleProviderDelegate is applying; a
        /// re-entrant request for the same key returns 0 instead of recursing.
        /// </summary>
        private Stack<string> _styleApplyDeadlockProtector = new Stack<string>(3);
        /// <summary>
        /// Holds upper-cased 'ControlName.StyleID' keys while WalkStyleInternal collects setters,
        /// so a base-style chain that loops back to itself stops instead of recursing forever.
        /// </summary>
        private Stack<string> _styleWalkDeadlockProtector = new Stack<string>(3);

        /// <summary>
        /// Page-level styles, searched after control-scoped styles and before the manager;
        /// insertion order is kept, so the first style with a matching name wins.
        /// </summary>
        private List<Style> _pageStyles;
        /// <summary>
        /// Styles keyed by the object that declared them; WalkStyleInternal checks the styled
        /// control and each ancestor below the page against this map.
        /// </summary>
        private Dictionary<object, List<Style>> _controlStyles;

        /// <summary>
        /// Both argument checks run before any state is set. The page then starts invisible, shares
        /// the manager's mouse-down handler, registers itself as a child in the manager's metadata
        /// tree and gets its own poll registry built from the global registry and pageIndex.
        /// </summary>
        public Page(string pageTitle, string pageID, ushort pageIndex, Dictionary<Type, List<PropSetter>> defaults, PageManager manager)
        {
            if (manager == null)
            {
                throw new ArgumentNullException("manager cannot be null");
            }
            if (string.IsNullOrEmpty(pageID))
            {
                throw new ArgumentNullException("pageID cannot be null or empty");
            }
            _manager = manager;
            this.MouseDown += _manager.OnControl_MouseDown;
            Visible = false;
            Name = Text = pageTitle;
            PageID = pageID;
            Metadata = _manager.Metadata.GetOrCreateChild(this);
            Metadata.Page = this; // this page was not assigned to metadata..this seems to work.
            m_PollRegistry = new PollRegistry(manager.GlobalPollRegistry, pageIndex);
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            m_PollRegistry.SpyName = pageID;
            Defaults = defaults;
        }

        public PageManager Manager
        {
            get
            {
                return _manager;
            }
        }

        public int BindingRefreshPeriod
        {
            get
            {
                return m_BindingsRefreshPeriod;
            }
            set
            {
                m_BindingsRefreshPeriod = value;
            }
        }

        /// <summary>
        /// Setting a different string reparses it. A non-empty value creates the grid engine on
        /// first use and updates its parameters. Null or empty disposes the engine, so the default
        /// engine is used again. GridLayoutChanged fires only when the value really changes,
        /// including when it is cleared.
        /// </summary>
        [Category("Layout"), DefaultValue((string)null)]
        public string GridLayout
        {
            get { return _grid; }
            set
            {
                if (_grid != value)
                {
                    _grid = value;
                    // Parsing runs before the emptiness check, so fromString also receives null
                    // and empty strings; its result is used only in the non-empty branch.
                    GridParams g = GridParams.fromString(_grid);
                    if (!string.IsNullOrEmpty(_grid))
                    {
                        if (_gridLayout == null)
                            _gridLayout = new GridLayout(this);
                        _gridLayout.SetParams(g);
                    }
                    else if (_gridLayout != null)
                    {
                        _gridLayout.Dispose();
                        _gridLayout = null;
                    }
                    if (GridLayoutChanged != null)
                        GridLayoutChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Only the grid engine is invalidated; with the default engine this call does nothing.
        /// </summary>
        public void InvalidateLayout()
        {
            if (_gridLayout != null)
                _gridLayout.Invalidate();
        }

        public bool IsPerformingLayout
        {
            get { return _gridLayout != null && _gridLayout.IsPerformingLayout; }
        }

        /// <summary>
        /// Windows Forms reads this property for layout, so creating or clearing _gridLayout
        /// changes how children are arranged on the next layout pass.
        /// </summary>
        public override LayoutEngine LayoutEngine
        {
            get
            {
                if (_gridLayout != null)
                    return _gridLayout;
                return base.LayoutEngine;
            }
        }

        public bool ProtectedContent
        {
            get { return m_ProtectedContent; }
        }

        /// <summary>
        /// A TGD loader bound to the manager and write channel fills the page from the given files.
        /// The form's binding refresh period is then copied into both the field and the poll
        /// registry, and the protected-content flag is recorded. Both values exist only after the
        /// loader's Load returns, which is why they are read afterwards.
        /// </summary>
        public void Load(List<string> fileNames, CommandStreamHandler writeChannel, int licenceHandle)
        {
            TGD loader = new TGD(_manager, writeChannel);
            loader.Load(this, fileNames, licenceHandle);

            m_PollRegistry.m_PollPeriod = m_BindingsRefreshPeriod = loader.m_FormData.m_BindingsRefreshPeriod;
            m_ProtectedContent = loader.m_ProtectedContent;
        }

        /// <summary>
        /// Merges the two sequences by PropertyInfo in a ListDictionary, so an overwrite replaces a
        /// default for the same property. Only properties whose current value differs are applied,
        /// and for each one the old value goes into changed when it is given. Example: defaults
        /// BackColor=White and Width=100, overwrite BackColor=Black, target currently Black and 80
        /// wide: only Width is set, and changed gains Width=80.
        /// </summary>
        internal void ApplyDefaults(IEnumerable<PropSetter> defaults, IEnumerable<PropSetter> overwrites, List<PropSetter> changed, object target)
        {
            var propDict = new ListDictionary();

            if (defaults != null)
            {
                foreach (PropSetter propSetter in defaults)
                {
                    propDict[propSetter.PropInfo] = propSetter;
                }
            }
            if (overwrites != null)
            {
                foreach (PropSetter propSetter in overwrites)
                {
                    propDict[propSetter.PropInfo] = propSetter;
                }
            }
            foreach (PropSetter propSetter in propDict.Values)
            {
                object val = propSetter.PropInfo.GetValue(target, null);
                // Object.Equals handles null on either side and compares boxed values, so an equal
                // color or number skips the write and records nothing.
                if (!Object.Equals(val, propSetter.Value))
                {
                    if (changed != null)
                    {
                        // The recorded setter carries the value from before the change, so the
                        // caller can restore it.
                        changed.Add(new PropSetter(propSetter.PropInfo, val));
                    }
                    propSetter.ApplyTo(target, Metadata);
                }
            }
        }

        /// <summary>
        /// The popup keyboard is shared by all pages, so it is reset to the manager's default
        /// setters, with any values this page stored for the keyboard laid on top as overwrites.
        /// When this page stored nothing for it, the defaults alone are applied, which replaces
        /// keyboard values another page set. Old values are collected in changed.
        /// </summary>
        public void ApplyDefaultsForPopupKeyboard(List<PropSetter> changed)
        {
            TVBVirtKeyBoard keyboard = _manager.PopupKeyboard;
            bool wasApplied = false;
            if (_storedPropertyValues != null)
            {
                foreach (PropStorage ps in _storedPropertyValues)
                {
                    // Matching is by reference to the manager's keyboard instance; if several
                    // storages target it, ApplyDefaults runs once for each, each time starting
                    // from the defaults.
                    if (ps.Target.Component == keyboard)
                    {
                        ApplyDefaults(Manager.PopupKeyboardDefaultPropertySetters, ps.Setters, changed, keyboard);
                        wasApplied = true;
                    }
                }
            }
            if (!wasApplied)
            {
                ApplyDefaults(Manager.PopupKeyboardDefaultPropertySetters, null, changed, keyboard);
            }
        }

        /// <summary>
        /// Prepares the page before it is shown. Stored values for every component except the
        /// shared keyboard are applied again. Then bindings are invalidated and pushed from source
        /// to controls across the metadata tree. Each pass takes a freshly incremented session id
        /// from the manager, so the two passes never share an id.
        /// </summary>
        public virtual void PreviewSelected()
        {
            TVBVirtKeyBoard keyboard = _manager.PopupKeyboard;
            if (_storedPropertyValues != null)
            {
                foreach (PropStorage ps in _storedPropertyValues)
                {
                    if (ps.Target.Component != keyboard)
                    {
                        // Entries are not removed here, so the same values are reapplied on each
                        // selection until ProcessPostponedValues removes them.
                        ps.ApplyValues();
                    }
                }
            }
            bool changed = false;
            // Invalidation runs before the source-to-control pass; swapping the two would push
            // values before they are invalidated.
            Metadata.InvalidateBindingValuesRecursive(++Manager.m_UpdateSessionId, ref changed);
            Metadata.BindingsSourceToControlRecursive(++Manager.m_UpdateSessionId, ref changed);
        }

        public virtual void PreviewDeSelected()
        {
            // do nothing for now.
        }

        /// <summary>
        /// An exception from a Deselected handler is caught and dropped so page switching goes on;
        /// multicast invocation stops at the throwing handler, so later subscribers are not called.
        /// </summary>
        public virtual void OnDeSelected()
        {
            if (Deselected != null)
            {
                try
                {
                    Deselected(this, EventArgs.Empty);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Same pattern as OnDeSelected: exceptions from Selected handlers are caught and dropped.
        /// </summary>
        public virtual void OnSelected()
        {
            if (Selected != null)
            {
                try
                {
                    Selected(this, EventArgs.Empty);
                }
                catch (Exception)
                {
                }
            }
        }

        public event EventHandler Selected;
        public event EventHandler Deselected;

        /// <summary>
        /// Holds the values recorded for one component's metadata, with at most one setter per
        /// PropertyInfo; ApplyValues writes them in the order the properties were first recorded.
        /// </summary>
        private class PropStorage
        {
            public ComponentMetadata Target;
            List<PropSetter> _props = new List<PropSetter>();
            public PropStorage(ComponentMetadata target)
            {
                this.Target = target;
            }

            public void Add(PropertyInfo pi, object value)
            {
                PropSetter propSetter = _props.Find(p => p.PropInfo == pi);
                if (propSetter == null)
                {
                    _props.Add(new PropSetter(pi, value));
                }
                else
                {
                    // Updating in place keeps the property's first position in the apply order
                    // while the last recorded value wins.
                    propSetter.Value = value;
                }
            }

            public void ApplyValues()
            {
                foreach (var ps in _props)
                {
                    ps.ApplyTo(Target.Component, Target);
                }
            }

            public IEnumerable<PropSetter> Setters
            {
                get { return _props; }
            }
        }

        /// <summary>
        /// One PropStorage per ComponentMetadata, created lazily by AddStoredPropValue;
        /// ProcessPostponedValues removes every entry except keyboard ones.
        /// </summary>
        List<PropStorage> _storedPropertyValues;
        /// <summary>
        /// Caches the storage used by the previous AddStoredPropValue call, so consecutive values
        /// for the same component skip the list search.
        /// </summary>
        private PropStorage _lastPropValueCall;

        /// <summary>
        /// Records a value to apply later instead of setting it now. A target matching the cached
        /// storage is added to directly; otherwise the list is searched, and a new storage is
        /// appended when none exists. Example: three calls for target A and then one for B search
        /// the list only on the first A call and on the B call.
        /// </summary>
        public void AddStoredPropValue(ComponentMetadata target, PropertyInfo pi, object value)
        {
            if (_lastPropValueCall == null || _lastPropValueCall.Target != target)
            {
                _lastPropValueCall = null;
                if (_storedPropertyValues == null)
                    _storedPropertyValues = new List<PropStorage>();
                foreach (PropStorage ps in _storedPropertyValues)
                {
                    if (ps.Target == target)
                    {
                        _lastPropValueCall = ps;
                        break;
                    }
                }
                if (_lastPropValueCall == null)
                {
                    _lastPropValueCall = new PropStorage(target);
                    _storedPropertyValues.Add(_lastPropValueCall);
                }
            }
            _lastPropValueCall.Add(pi, value);
        }

        /// <summary>
        /// After the normal background, widget-names mode draws the page name at the top-left and
        /// the executable version 76 pixels left of the right edge, in a color picked against
        /// BackColor; beta mode adds a 4-pixel red frame around the client area.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);
            if (_manager.DisplayInfoMode == DisplayInfoModes.WithWidgetNames)
            {
                Rectangle clientRectangle = ClientRectangle;
                _brush.Color = Utilities.GetDestinguishableColor(0.5F, 0.4F, BackColor);

                e.Graphics.DrawString(Name, Font, _brush, clientRectangle.Left, clientRectangle.Top);
                e.Graphics.DrawString(Constants.ExeVersion, Font, _brush, clientRectangle.Right - 76, clientRectangle.Top);
            }
            if (_manager.BetaMode)
            {
                using (Pen p = new Pen(Color.Red, 4))
                {
                    e.Graphics.DrawRectangle(p, ClientRectangle);
                }
            }
        }

        /// <summary>
        /// Reads the native window value at index -20, ORs in 0x02000000 and writes it back. This
        /// runs before base.OnHandleCreated raises HandleCreated, so subscribers already see the
        /// changed window.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            IntPtr currentStyle = new IntPtr(Win32.GetWindowLong(this.Handle, -20) | 0x02000000 | 0x02000000);
            Win32.SetWindowLong(this.Handle, -20, currentStyle);
            base.OnHandleCreated(e);
        }

        /// <summary>
        /// Applies styleID to c for targetState and returns a bit mask: 0x1 if a BackColor setter
        /// applied, 0x2 for ForeColor. It returns 0 for an empty id, a missing style, or a control
        /// and style already being applied further up the stack. Example: a style setting
        /// BackColor, whose base sets ForeColor and Font, returns 0x3.
        /// </summary>
        public ulong StyleProviderDelegate(Control c, string styleID, byte targetState)
        {
            // This key is case-sensitive, unlike the upper-cased key of the walk protector.
            string styleApplicationID = c.Name + "." + styleID;
            if (_styleApplyDeadlockProtector.Contains(styleApplicationID))
            {
                return 0;
            }
            try
            {
                _styleApplyDeadlockProtector.Push(styleApplicationID);

                ControlMetadata cmdt = ControlMetadata.GetMetadata(c);
                // Reverting comes before the empty-id check, so the previous style's values are
                // undone even when no new style is given.
                cmdt.revertStyleMemo(targetState);

                if (string.IsNullOrEmpty(styleID))
                {
                    return 0;
                }

                // we may have not previously applied styles, so ensure memo now so that they will be applied
                Style.Memo memo = cmdt.ensureStyleMemo(targetState);

                ulong bits = 0;

                List<Style.SetterBase> setters = null;
                Dictionary<string, Style.PropertySetter> propertySettersRegister = null;
                Dictionary<string, Style.EventSetter> eventSettersRegister = null;
                Dictionary<string, Style.VariableSetter> variableSettersRegister = null;
                // The registers start null and the walk fills them; they dedupe by id across the
                // style and all its bases, so the first setter found for an id wins and derived
                // styles override their bases.
                var foundStyle = WalkStyleInternal(c, styleID, ref setters, ref propertySettersRegister, ref eventSettersRegister, ref variableSettersRegister, false);

                if (setters != null)
                {
                    foreach (Style.SetterBase setter in setters)
                    {
                        var propertySetter = setter as Style.PropertySetter;
                        if (propertySetter != null)
                        {
                            // Only the two color property names set bits; every other property
                            // setter is still applied and memoised but leaves the mask unchanged.
                            if (string.CompareOrdinal(propertySetter.PropertyName, "BackColor") == 0)
                            {
                                bits |= 0x1;
                            }
                            else if (string.CompareOrdinal(propertySetter.PropertyName, "ForeColor") == 0)
                            {
                                bits |= 0x2;
                            }
                            memo.AddValueMemo(propertySetter.ApplyTo(c, this));
                        }
                        else
                        {
                            var variableSetter = setter as Style.VariableSetter;
                            if (variableSetter != null)
                            {
                                memo.AddValueMemo(variableSetter.ApplyTo(c, this));
                            }
                            else
                            {
                                var eventSetter = setter as Style.EventSetter;
                                if (eventSetter != null)
                                {
                                    memo.AddEventData(eventSetter.ApplyTo(c, this));
                                }
                            }
                        }
                    }
                }

                // A style that is not found adds no setters, so only the revert has happened by
                // this point; the miss is logged against the control.
                if (!foundStyle)
                {
                    ProblemReport.AddMsgAndLog(c, "Style '{0}' not found", styleID);
                    return 0;
                }

                return bits;
            }
            finally
            {
                // The pop in finally keeps the stack balanced on every exit, including the early
                // returns and exceptions thrown by setters.
                _styleApplyDeadlockProtector.Pop();
            }
        }

        /// <summary>
        /// Collects setters for styleID as seen from c into the shared list and registers, then
        /// recurses into the base style. Lookup order is control-scoped styles from c upward, then
        /// page styles, then the manager. Returns true when a style was found or when this control
        /// and style are already being walked, false otherwise.
        /// </summary>
        private bool WalkStyleInternal(Control c, string styleID, ref List<Style.SetterBase> setters, ref Dictionary<string, Style.PropertySetter> propertySettersRegister, ref Dictionary<string, Style.EventSetter> eventSettersRegister, ref Dictionary<string, Style.VariableSetter> variableSettersRegister, bool privateSettersOnly)
        {
            string styleWalkingID = c.Name + "." + styleID;
            styleWalkingID = styleWalkingID.ToUpper();
            // Returning true on a repeat ends a base-style cycle without reporting the style as
            // missing.
            if (_styleWalkDeadlockProtector.Contains(styleWalkingID))
            {
                return true;
            }
            Control cParent = c;

            bool privateOnly = privateSettersOnly;
            Style usedStyle = null;
            // cascade to find styles in parents
            if (_controlStyles != null)
            {
                // cannot go all the way up to the Control.Parent as the outermost layer is page, User Controls may include container, however
                while (!(cParent is Jalvador.HMI.Support.Page) && !(cParent is Jalvador.HMI.Support.PageManager))
                {
                    // Only the first matching style in an owner's list is taken. privateOnly
                    // becomes true when the style was declared on c itself, which limits it to c's
                    // own setters; a style found on an ancestor may also set properties of other
                    // named controls.
                    if (_controlStyles.ContainsKey(cParent))
                    {
                        foreach (Style s in _controlStyles[cParent])
                        {
                            if (string.Compare(s.Name, styleID, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                usedStyle = s;
                                privateOnly = cParent == c;
                                break;
                            }
                        }
                    }
                    if (usedStyle != null)
                    {
                        break;
                    }

                    // If no match is found, the loop ends with cParent at the enclosing Page or
                    // PageManager; when _controlStyles is null cParent stays c.
                    cParent = cParent.Parent;
                }
            }
            // check if local page styles has the style
            if (usedStyle == null && _pageStyles != null)
            {
                // Page styles are searched only when no control-scoped style matched; names are
                // compared ignoring case.
                foreach (Style s in _pageStyles)
                {
                    if (string.Compare(s.Name, styleID, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        usedStyle = s;
                        break;
                    }
                }
            }
            // finally, pull from the PageManager
            if (usedStyle == null)
            {
                // The manager is the last tier; a null result makes the method return false.
                usedStyle = _manager.GetStyle(styleID);
            }

            if (usedStyle != null)
            {
                // Setter target names are compared with this control's name to decide which
                // setters are private.
                string styleTargetName = c.Name;

                try
                {
                    _styleWalkDeadlockProtector.Push(styleWalkingID);
                    if (usedStyle.Setters != null)
                    {
                        foreach (var setter in usedStyle.Setters)
                        {
                            var propertySetter = setter as Style.PropertySetter;
                            if (propertySetter != null)
                            {
                                string explicitTargetName = setter.ExplicitTargetName;
                                string propertyName = propertySetter.PropertyName;
                                // A CustomStyle setter with an explicit target name is not skipped
                                // here.
                                if (string.IsNullOrEmpty(explicitTargetName) && propertyName == "CustomStyle")
                                {
                                    // do not allow styles to set the styles of the children
                                    continue;
                                }
                                // A setter is private when it has no explicit target or names this
                                // control, ignoring case. Private ids are the bare name and others
                                // use 'Target.Name', so 'BackColor' and 'Button1.BackColor' never
                                // collide. Example: on 'Panel1', a setter targeting 'PANEL1' is
                                // private and registers as 'BackColor'.
                                bool isPrivate = explicitTargetName == null || string.Compare(explicitTargetName, styleTargetName, StringComparison.OrdinalIgnoreCase) == 0;
                                if (!privateOnly || isPrivate)
                                {
                                    if (propertySettersRegister == null)
                                    {
                                        // Capacity is sized from the property-setter count of this
                                        // style only; base styles walked later can grow it.
                                        propertySettersRegister = new Dictionary<string, Style.PropertySetter>(Utilities.CountOfType<Style.PropertySetter>(usedStyle.Setters));
                                    }
                                    string id = isPrivate ? propertyName : explicitTargetName + "." + propertyName;
                                    // Derived styles are walked before their bases, so an id
                                    // already registered keeps the derived setter and the base one
                                    // is dropped.
                                    if (!propertySettersRegister.ContainsKey(id))
                                    {
                                        propertySettersRegister[id] = propertySetter;
                                        if (setters == null)
                                        {
                                            setters = new List<Style.SetterBase>(usedStyle.Setters.Count);
                                        }
                                        setters.Add(propertySetter);
                                    }
                                }
                            }
                            // Event setters follow the same private and id rules, keyed by event
                            // name.
                            var eventSetter = setter as Style.EventSetter;
                            if (eventSetter != null)
                            {
                                string explicitTargetName = setter.ExplicitTargetName;
                                string eventName = eventSetter.EventData.EventName;
                                bool isPrivate = explicitTargetName == null || string.Compare(explicitTargetName, styleTargetName, StringComparison.OrdinalIgnoreCase) == 0;
                                if (!privateOnly || isPrivate)
                                {
                                    if (setters == null)
                                    {
                                        setters = new List<Style.SetterBase>(usedStyle.Setters.Count);
                                    }
                                    if (eventSettersRegister == null)
                                    {
                                        eventSettersRegister = new Dictionary<string, Style.EventSetter>(Utilities.CountOfType<Style.EventSetter>(usedStyle.Setters));
                                    }
                                    string id = isPrivate ? eventName : explicitTargetName + "." + eventName;
                                    if (!eventSettersRegister.ContainsKey(id))
                                    {
                                        eventSettersRegister[id] = eventSetter;
                                        if (setters == null)
                                        {
                                            setters = new List<Style.SetterBase>(usedStyle.Setters.Count);
                                        }
                                        setters.Add(eventSetter);
                                    }
                                }
                            }
                            // Variable setters follow the same rules again, keyed by variable
                            // name.
                            var variableSetter = setter as Style.VariableSetter;
                            if (variableSetter != null)
                            {
                                string explicitTargetName = setter.ExplicitTargetName;
                                string variableName = variableSetter.VariableName;
                                bool isPrivate = explicitTargetName == null || string.Compare(explicitTargetName, styleTargetName, StringComparison.OrdinalIgnoreCase) == 0;
                                if (!privateOnly || isPrivate)
                                {
                                    if (setters == null)
                                    {
                                        setters = new List<Style.SetterBase>(usedStyle.Setters.Count);
                                    }
                                    if (variableSettersRegister == null)
                                    {
                                        variableSettersRegister = new Dictionary<string, Style.VariableSetter>(Utilities.CountOfType<Style.VariableSetter>(usedStyle.Setters));
                                    }
                                    string id = isPrivate ? variableName : explicitTargetName + "." + variableName;
                                    if (!variableSettersRegister.ContainsKey(id))
                                    {
                                        variableSettersRegister[id] = variableSetter;
                                        if (setters == null)
                                        {
                                            setters = new List<Style.SetterBase>(usedStyle.Setters.Count);
                                        }
                                        setters.Add(variableSetter);
                                    }
                                }
                            }
                        }
                    }
                    // The base walk starts from cParent, where this style was found, with the
                    // current privateOnly as its starting value; a base found in control styles
                    // recomputes it from where that base is declared.
                    if (usedStyle.BaseStyle != null)
                    {
                        WalkStyleInternal(cParent, usedStyle.BaseStyle, ref setters, ref propertySettersRegister, ref eventSettersRegister, ref variableSettersRegister, privateOnly);
                    }
                }
                finally
                {
                    _styleWalkDeadlockProtector.Pop();
                }
                // The walk protector is pushed only after a style is found, so this branch is the
                // only one that pops it.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Routes a style by its owner: the manager's styles go to its global list, the page's to
        /// _pageStyles, and each other owner gets its own list in _controlStyles. Lists keep
        /// insertion order and allow duplicate names, and lookups take the first one added.
        /// </summary>
        public void AddStyle(Style style, object owner)
        {
            if (owner == Manager)
            {
                _manager.AddStyles(style);
                return;
            }
            if (owner == this)
            {
                if (_pageStyles == null)
                {
                    _pageStyles = new List<Style>();
                }
                _pageStyles.Add(style);
            }
            else
            {
                if (_controlStyles == null)
                {
                    _controlStyles = new Dictionary<object, List<Style>>();
                }
                List<Style> list;
                if (!_controlStyles.ContainsKey(owner))
                {
                    _controlStyles[owner] = list = new List<Style>();
                }
                else
                {
                    list = _controlStyles[owner];
                }
                list.Add(style);
            }
        }

        Control _lastResolvedControl;
        /// <summary>
        /// Resolves a name to a control on this page. The last resolved control is returned again
        /// without a search when the name matches ignoring case. 'Page' in any case maps to the
        /// page itself. Otherwise the metadata tree is searched. Only metadata hits are cached, and
        /// null is returned when nothing matches.
        /// </summary>
        public Control GetChildControl(string name)
        {
            if (_lastResolvedControl != null && string.Compare(_lastResolvedControl.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
            {
                return _lastResolvedControl;
            }
            if (string.Equals("Page", name, StringComparison.OrdinalIgnoreCase))
            {
                return this;
            }
            if (this.Metadata.m_Children != null)
            {
                ControlMetadata controlMetadata = this.Metadata.GetChildByName(name, true);
                if (controlMetadata != null)
                {
                    return _lastResolvedControl = controlMetadata.Control;
                }
            }
            return null;
        }

        public bool HasPage(string name)
        {
            return _manager.HasPage(name);
        }

        /// <summary>
        /// Holds the last color bit mask the style provider returned for the page's own
        /// CustomStyle.
        /// </summary>
        private ulong _styledProperties = 0;

        public PollRegistry PollRegistry
        {
            get { return m_PollRegistry; }
        }

        public TVBVirtKeyBoard PopupKeyboard
        {
            get { return _manager.PopupKeyboard; }
        }

        public void ClearParamBlocks()
        {
            if (PollRegistry != null)
            {
                PollRegistry.Clear();
            }
        }

        /// <summary>
        /// Clears the poll registry, releases the brush and grid engine, and drops the manager and
        /// stored-value cache references before the base dispose. This cleanup runs whether or not
        /// disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            ClearParamBlocks();
            m_PollRegistry = null;
            if (_brush != null)
            {
                _brush.Dispose();
                _brush = null;
            }
            _lastPropValueCall = null;
            _manager = null;
            if (_gridLayout != null)
            {
                _gridLayout.Dispose();
                _gridLayout = null;
            }
            base.Dispose(disposing);
        }

        private string _customStyleID;
        /// <summary>
        /// Setting a different id reapplies the style through ApplyStyle; assigning the same id
        /// again does nothing.
        /// </summary>
        public string CustomStyle
        {
            get { return _customStyleID; }
            set
            {
                if (_customStyleID != value)
                {
                    _customStyleID = value;
                    ApplyStyle();
                }
            }
        }

        private StyleProviderDelegate2 _styleProvider;
        /// <summary>
        /// Installing a provider applies the current CustomStyle at once when one is set, so
        /// CustomStyle and the provider can be set in either order.
        /// </summary>
        public void SetStyleProvider2(StyleProviderDelegate2 styleProvider)
        {
            _styleProvider = styleProvider;
            if (_customStyleID != null)
            {
                ApplyStyle();
            }
        }

        public StyleProviderDelegate2 StyleProvider
        {
            get { return _styleProvider; }
        }

        /// <summary>
        /// Calls the provider with this page and state 0 and keeps the returned bits; with no
        /// provider the id is only stored.
        /// </summary>
        private void ApplyStyle()
        {
            if (_styleProvider != null)
            {
                _styledProperties = _styleProvider(this, _customStyleID, 0);
            }
        }

        /// <summary>
        /// Walks up Parent links, starting with control itself, and returns the first Page found;
        /// it returns null when control is null or the chain ends without a page.
        /// </summary>
        public static Page GetPage(Control control)
        {
            Control parent = control;
            while (parent != null)
            {
                if (parent is Page)
                {
                    break;
                }
                parent = parent.Parent;
            }
            return parent as Page;
        }

        /// <summary>
        /// Appends to this page's registry, not to the manager's global one.
        /// </summary>
        internal void AddDataPolling(IEnumerable<Pollable> objects)
        {
            m_PollRegistry.Append(objects);
        }

        /// <summary>
        /// Setting the list also passes it to the helper that HandleKeyHook forwards to.
        /// </summary>
        public KeyHookList KeyHooks
        {
            get
            {
                return _keyHooks;
            }
            set
            {
                _keyHooks = value;
                _keyHooksHelper.SetKeyHooks(value);
            }
        }
        private KeyHooksHelper _keyHooksHelper;
        private KeyHookList _keyHooks;

        public void HandleKeyHook(uint keyCode, bool keyUp)
        {
            _keyHooksHelper.HandleKeyHook(keyCode, keyUp);
        }

        /// <summary>
        /// Shared by the Invoke_ methods below: raises the event with this page as sender when it
        /// has subscribers. Unlike OnSelected, exceptions from handlers propagate to the caller.
        /// </summary>
        private void InvokeHandler(EventHandler handler)
        {
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// The mcCmdError event.
        public event EventHandler mcCmdError;

        /// Returns true if there are any listeners for the mcCmdError event.
        public bool Has_mcCmdError_Listener { get { return mcCmdError != null; } }

        /// Calls the mcCmdError event.
        public void Invoke_mcCmdError() { InvokeHandler(mcCmdError); }

        /// The mcChannel9Message event.
        public event EventHandler mcChannel9Message;

        /// Returns true if there are any listeners for the mcChannel9Message event.
        public bool Has_mcChannel9Message_Listener { get { return mcChannel9Message != null; } }

        /// Calls the mcChannel9Message event.
        public void Invoke_mcChannel9Message() { InvokeHandler(mcChannel9Message); }

        /// The mcProgramStateChanged event.
        public event EventHandler mcProgramStateChanged;

        /// Returns true if there are any listeners for the mcProgramStateChanged event.
        public bool Has_mcProgramStateChanged_Listener { get { return mcProgramStateChanged != null; } }

        /// Calls the mcProgramStateChanged event.
        public void Invoke_mcProgramStateChanged() { InvokeHandler(mcProgramStateChanged); }

        /// The mcRobotModified event.
        public event EventHandler mcRobotModified;

        /// Returns true if there are any listeners for the mcRobotModified event.
        public bool Has_mcRobotModified_Listener { get { return mcRobotModified != null; } }

        /// Calls the mcRobotModified event.
        public void Invoke_mcRobotModified() { InvokeHandler(mcRobotModified); }

        /// The mcRobotMoved event.
        public event EventHandler mcRobotMoved;

        /// Returns true if there are any listeners for the mcRobotMoved event.
        public bool Has_mcRobotMoved_Listener { get { return mcRobotMoved != null; } }

        /// Calls the mcRobotMoved event.
        public void Invoke_mcRobotMoved() { InvokeHandler(mcRobotMoved); }

        /// The mcRobotItemActivated event.
        public event EventHandler mcRobotItemActivated;

        /// Returns true if there are any listeners for the mcRobotItemActivated event.
        public bool Has_mcRobotItemActivated_Listener { get { return mcRobotItemActivated != null; } }

        /// Calls the mcRobotItemActivated event.
        public void Invoke_mcRobotItemActivated() { InvokeHandler(mcRobotItemActivated); }

        /// The mcRobotItemModified event.
        public event EventHandler mcRobotItemModified;

        /// Returns true if there are any listeners for the mcRobotItemModified event.
        public bool Has_mcRobotItemModified_Listener { get { return mcRobotItemModified != null; } }

        /// Calls the mcRobotItemModified event.
        public void Invoke_mcRobotItemModified() { InvokeHandler(mcRobotItemModified); }

        /// The mcRobotItemDeleted event.
        public event EventHandler mcRobotItemDeleted;

        /// Returns true if there are any listeners for the mcRobotItemDeleted event.
        public bool Has_mcRobotItemDeleted_Listener { get { return mcRobotItemDeleted != null; } }

        /// Calls the mcRobotItemDeleted event.
        public void Invoke_mcRobotItemDeleted() { InvokeHandler(mcRobotItemDeleted); }

        /// The mcUserMessage event.
        public event EventHandler mcUserMessage;

        /// Returns true if there are any listeners for the mcUserMessage event.
        public bool Has_mcUserMessage_Listener { get { return mcUserMessage != null; } }

        /// Calls the mcUserMessage event.
        public void Invoke_mcUserMessage() { InvokeHandler(mcUserMessage); }

        /// The mcProgramCompiled event.
        public event EventHandler mcProgramCompiled;

        /// Returns true if there are any listeners for the mcProgramCompiled event.
        public bool Has_mcProgramCompiled_Listener { get { return mcProgramCompiled != null; } }

        /// Calls the mcProgramCompiled event.
        public void Invoke_mcProgramCompiled() { InvokeHandler(mcProgramCompiled); }

        /// The mcGlobalAdded event.
        public event EventHandler mcGlobalAdded;

        /// Returns true if there are any listeners for the mcGlobalAdded event.
        public bool Has_mcGlobalAdded_Listener { get { return mcGlobalAdded != null; } }

        /// Calls the mcGlobalAdded event.
        public void Invoke_mcGlobalAdded() { InvokeHandler(mcGlobalAdded); }

        /// The mcGlobalDeleted event.
        public event EventHandler mcGlobalDeleted;

        /// Returns true if there are any listeners for the mcGlobalDeleted event.
        public bool Has_mcGlobalDeleted_Listener { get { return mcGlobalDeleted != null; } }

        /// Calls the mcGlobalDeleted event.
        public void Invoke_mcGlobalDeleted() { InvokeHandler(mcGlobalDeleted); }

        /// The MountedChanged event.
        public event EventHandler MountedChanged;

        /// Returns true if there are any listeners for the MountedChanged event.
        public bool Has_MountedChanged_Listener { get { return MountedChanged != null; } }

        /// Calls the MountedChanged event.
        public void Invoke_MountedChanged() { InvokeHandler(MountedChanged); }

        /// <summary>
        /// Applies and removes every stored entry except those whose component is a
        /// TVBVirtKeyBoard, which stay for later keyboard handling. The index advances only past
        /// kept entries, because RemoveAt shifts the next entry into position i. Example: [A,
        /// Keyboard, B] applies A and B and leaves [Keyboard].
        /// </summary>
        internal void ProcessPostponedValues()
        {
            if (_storedPropertyValues != null)
            {
                int i = 0;
                while (i < _storedPropertyValues.Count)
                {
                    PropStorage ps = _storedPropertyValues[i];
                    if (ps.Target.Component is TVBVirtKeyBoard)
                    {
                        // keyboard is shared between multiple pages
                        i++;
                    }
                    else
                    {
                        ps.ApplyValues();
                        _storedPropertyValues.RemoveAt(i);
                    }
                }
            }
        }
    }
}
