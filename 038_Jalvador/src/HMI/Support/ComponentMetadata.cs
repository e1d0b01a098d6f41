/*
 * Keeps the runtime metadata of one HMI component: the property data points it has looked up, its
 * property bindings, its event handlers and its local variables. Reference expressions are
 * resolved by splitting them into page, control and property parts, then walking from the page
 * manager to a page's metadata and to a named child. The result is a property, a local variable,
 * the component itself, or a global environment data point. Resolve wraps ResolveCore, which
 * resolves bindings, then events, then the value-changed actions of local variables. Binding lists
 * are guarded by locking the list itself, and passes over them copy the list into one static
 * pooled array.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;
using System.Reflection;
using System.ComponentModel;
using Jalvador.HMIClient;

namespace Jalvador.HMI.Support
{
    /// <summary>
    /// Subclasses supply the owning control and the problem sink. The base class holds the shared
    /// lookup, binding and resolve logic.
    /// </summary>
    abstract class ComponentMetadata : IDisposable
    {
        public abstract Control OwnerControl { get; }
        public abstract void AddProblem(string message);
        /// <summary>
        /// The constructor refuses null. The protected setter still lets subclasses change it,
        /// which is why ResolveCore checks it again.
        /// </summary>
        public object Component { get; protected set; }
        /// <summary>
        /// The four lists below are created on first use; null means the component has none of that
        /// kind.
        /// </summary>
        protected List<DataProperty> m_Properties;
        protected List<PropBinding> m_Bindings;
        protected List<EventData> m_EventHandlers;
        protected List<LocalVariable> m_Variables;

        Page m_Page;
        public Page Page
        {
            get { return m_Page; }
            set
            {
                m_Page = value;
            }
        }

        /// <summary>
        /// A single scratch array is shared by every instance. GetTmpBindingsArray takes it out
        /// (sets the field to null) under this lock, so at most one caller holds it at a time, and
        /// ReturnTmpBindingsArray puts it back.
        /// </summary>
        static object s_tmpPropBindingLock = new object();
        static PropBinding[] s_tmpPropBinding = null;

        /// <summary>
        /// Page is not checked here. Path lookups and AddResolvable dereference it later.
        /// </summary>
        public ComponentMetadata(object component, Page page)
        {
            if (component == null)
                throw new ArgumentNullException("'component' cannot be null");
            Component = component;
            Page = page;
        }

        /// <summary>
        /// Only IDataGridBoundColumn components get metadata from this factory. Every other object
        /// yields null, which callers must handle.
        /// </summary>
        public static ComponentMetadata CreateComponentMetadata(object component, ComponentMetadata ownerContext)
        {
            IDataGridBoundColumn dataColumn = component as IDataGridBoundColumn;
            if (dataColumn != null)
            {
                // must be the top found metadata
                ColumnMetadata metadata = new ColumnMetadata(dataColumn, ownerContext);
                return metadata;
            }
            return null;
        }

        //
        //  Binding context
        //

        public IDataPoint GetPropDataPointByName(string propName, int start, int length)
        {
            IDataPoint ret = null;

            if (m_Properties != null)
            {
                for (int i = 0; i < m_Properties.Count; i++)
                {
                    // CompareOrdinal with a length compares only that many characters, so the
                    // length test is needed first. For example, a cached "TextAlign" and the slice
                    // "Text" (length 4) compare equal over 4 characters but are rejected because 9
                    // != 4.
                    if (m_Properties[i].PropertyName.Length == length &&
                        string.CompareOrdinal(m_Properties[i].PropertyName, 0, propName, start, length) == 0)
                    {
                        ret = m_Properties[i];
                        break;
                    }
                }
            }

            if (ret == null)
            {
                DataUIProperty prop = null;
                string name = propName.Substring(start, length);

                // The descriptor search is case-sensitive (ignoreCase false). A component property
                // of the same name wins over a local variable.
                PropertyDescriptor pd = TypeDescriptor.GetProperties(Component).Find(name, false);
                if (pd != null)
                {
                    prop = new DataUIProperty(Component, pd);
                }

                if (prop != null)
                {
                    // The found property is cached in m_Properties, so the next lookup of the same
                    // name is served by the loop above.
                    if (m_Properties == null)
                        m_Properties = new List<DataProperty>(2);
                    m_Properties.Add(prop);
                    ret = prop;

                }
                else if (m_Variables != null)
                {
                    // must be last, it is expensive to check
                    ret = GetLocalVariable(name);
                }
                if (ret == null)
                {
                    // Reaching here means neither a cached property, a component property nor a
                    // local variable matched.
                    throw new TGDRuntimeException(this, "Property '{0}' not found", name);
                }
            }

            return ret;
        }

        public ComponentMetadata GetControlByPath(string expr, int start, int length)
        {
            ExprParser.PropPath path = default(ExprParser.PropPath);
            if (!ExprParser.SplitPropPath(expr, start, length, ref path))
            {
                // When the span cannot be split, the whole span is taken as a control name with no
                // page or property part.
                path.Reset();
                path.control.start = start;
                path.control.length = length;
            }
            return GetControlByPath(expr, ref path);
        }

        public ComponentMetadata GetControlByPath(string expr, ref ExprParser.PropPath path)
        {
            ComponentMetadata meta = this;
            Page page = this.Page;

            // A page part naming another page is fetched from the page manager. Otherwise the
            // current page is used.
            if (path.page.length > 0)
            {
                // if it isn't the current page
                if (path.page.length != page.PageID.Length ||
                    string.Compare(expr, path.page.start, page.Name, 0, path.page.length, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    page = page.Manager.GetPage(expr, path.page.start, path.page.length);
                    if (page == null)
                        throw new TGDRuntimeException(this, "Page not found: {0}", expr.Substring(path.page.start, path.page.length));
                }
            }

            if (path.control.length > 0 && path.control.start >= 0)
            {
                // A control part is looked up by name among the children of the chosen page's
                // metadata. A missing child is an error, not a null result.
                meta = page.Metadata.GetChildByName(expr, path.control.start, path.control.length, true);
                if (meta == null)
                    throw new TGDRuntimeException(this, "Component not found: {0}", expr.Substring(path.control.start, path.control.length));
            }
            else
            {
                // if page is not specified, the given component is the its own
                meta = page.Metadata;
            }
            return meta;
        }

        public IDataPoint GetFixedPathPropDataPoint(string expr, int start, int length)
        {
            int s = start;
            int l = length;
            // The span is narrowed to exclude the reference delimiters; only s and l are trimmed.
            Utilities.TrimRefBorders(expr, ref s, ref l);

            // An empty reference after trimming gives null rather than an error.
            if (l <= 0)
                return null;

            IDataPoint ret = null;
            {
                ExprParser.PropPath path = default(ExprParser.PropPath);
                if (ExprParser.SplitPropPath(expr, s, l, ref path))
                {
                    ComponentMetadata meta = this;
                    // Navigation happens only when a page or control part is present. A bare
                    // property name resolves against this component.
                    if (path.page.start >= 0 || path.control.length > 0)
                    {
                        meta = GetControlByPath(expr, ref path);
                    }

                    if (meta == null)
                        throw new TGDRuntimeException(this, "Component not found: {0}", expr.Substring(start, length));

                    if (path.property.length > 0)
                    {
                        return meta.GetPropDataPointByName(expr, path.property.start, path.property.length);
                    }
                    else
                    {
                        // A path naming only a control, with no property, yields the component
                        // object itself as a constant.
                        return new ConstData(meta.Component);
                    }
                }
                else
                {
                    // A span that does not split into a path is looked up as a global environment
                    // variable, using the original start and length.
                    ret = SharedEnvironment.Instance.Dynamic.GetEnvironmentDataPoint(expr, start, length);
                    if (ret == null)
                        throw new TGDRuntimeException(this, "Global variable not found: {0}", expr.Substring(start, length));
                    return ret;
                }
            }
        }

        public IDataPoint ParsePropDataPoint(string expr, int start, int length, out int nextPos)
        {
            ExprParser.ReferenceParsedData refs = ExprParser.DetectReferences(expr, start, length, 1, false);
            // Only a reference that begins exactly at start counts. Otherwise nextPos stays at
            // start and null tells the caller nothing was parsed here.
            if (refs == null || refs[0].Span.start != start)
            {
                nextPos = start;
                return null;
            }
            // nextPos lets the caller continue scanning after the consumed reference.
            nextPos = refs[0].Span.End;
            return GetPropDataPoint(expr, ref refs);
        }

        public IDataPoint GetPropDataPoint(string expr, ref ExprParser.ReferenceParsedData r)
        {
            IDataPoint data = null;
            // More than one reference means nested references inside the outer one. The whole
            // outer span then becomes a dynamic property re-evaluated from the parsed references.
            // A single reference is resolved once from its inner text.
            if (r.Count > 1)
            {
                data = DataUIDynamicProperty.FromString(expr, r[0].Span.start, r[0].Span.length, r, this);
            }
            else
            {
                data = GetFixedPathPropDataPoint(expr, r[0].InnerStart, r[0].InnerLength);
            }
            return data;
        }

        //
        //  Local variables
        //
        public LocalVariable GetLocalVariable(string name)
        {
            if (m_Variables != null)
            {
                foreach (LocalVariable v in m_Variables)
                {
                    // Linear, case-insensitive search; the first match is returned and null when
                    // none exists.
                    if (string.Compare(v.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
                        return v;
                }
            }
            return null;
        }

        public LocalVariable AddLocalVariable(string name, Type type, object value, EventData valueChanged = null)
        {
            if (m_Variables == null)
                m_Variables = new List<LocalVariable>(2);

            foreach (LocalVariable v in m_Variables)
            {
                // A redeclaration with the same name (case-insensitive) and same type only updates
                // the value. The valueChanged argument is then not applied to the existing
                // variable. A different type throws.
                if (string.Compare(name, v.Name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    if (v.ValueType != type)
                    {
                        throw new TGDRuntimeException(this, string.Format("Custom property '{0}' already defined with different type", name));
                    }
                    v.SetValue(value);
                    return v;
                }
            }

            // A new variable is owned by this metadata and gets its initial value before it is
            // added.
            LocalVariable ret = new LocalVariable(name, type, valueChanged, this);
            ret.SetValue(value);
            m_Variables.Add(ret);
            return ret;
        }

        //
        // Bindings configuration
        //

        public PropBinding AddBinding(string mcsource, string propertyName, PropBinding.BindingMode mode, string writeEvent)
        {
            // At most one binding per target property is intended. An existing one is reported and
            // disposed before the new binding replaces it.
            PropBinding binding = GetBinding(propertyName);
            if (binding != null)
            {
                ProblemReport.AddMsg(this, "Overwriting binding if property '{0}' of control '{1}'",
                    propertyName, Component == null ? "null" : (Component is Control ? ((Control)Component).Name : Component.GetType().Name));
                binding.Dispose();
            }
            
            binding = new PropBinding(this, propertyName, mcsource, mode, writeEvent);
            // The list must exist before AddBinding(b), because that method locks on the list
            // instance.
            if (m_Bindings == null)
                m_Bindings = new List<PropBinding>(2);
            AddBinding(binding);
            return binding;
        }

        public void AddBinding(PropBinding b)
        {
            // The same binding instance is never added twice.
            lock (m_Bindings)
            {
                if (m_Bindings.Contains(b))
                    return;
                m_Bindings.Add(b);
            }
        }

        public void RemoveBinding(PropBinding propBinding)
        {
            // When no binding was ever added there is nothing to remove.
            if (m_Bindings != null)
            {
                lock (m_Bindings)
                {
                    m_Bindings.Remove(propBinding);
                }
            }
        }

        //
        // Event - script support
        //
        EventData GetEvent(string eventName)
        {
            if (m_EventHandlers != null)
            {
                foreach (EventData ev in m_EventHandlers)
                {
                    // Ordinal, case-sensitive match on the event name; the first entry wins.
                    if (string.CompareOrdinal(ev.EventName, eventName) == 0)
                        return ev;
                }
            }
            return null;
        }

        public void AddEvent(EventData evt)
        {
            if (m_EventHandlers == null)
                m_EventHandlers = new List<EventData>();
            // No duplicate check, so several handlers for one event name can coexist.
            m_EventHandlers.Add(evt);
        }

        public StyleEventData RemoveStyleEvent(string eventName)
        {
            EventData styleEvent = null;
            if (m_EventHandlers != null)
            {
                // Only StyleEventData entries with exactly this name are considered. At most the
                // first match is removed and returned, otherwise null.
                styleEvent = m_EventHandlers.Find(x => x is StyleEventData && x.EventName == eventName);
                if (styleEvent != null) m_EventHandlers.Remove(styleEvent);
            }
            return styleEvent as StyleEventData;
        }

        public void RemoveEvent(EventData evt)
        {
            if (m_EventHandlers != null)
            {
                m_EventHandlers.Remove(evt);
            }
        }

        //
        //  Resolve
        //

        /// <summary>
        /// Resolve componenet, recursively
        /// Call only top parent metada
        /// </summary>
        public void Resolve(ITGDResolveContext context)
        {
            try
            {
                ResolveCore(context);
            }
            catch (Exception ex)
            {
                // TGDNotSupportedException escapes unless developer mode is on. Every other
                // failure, and that one in developer mode, is logged against this component and
                // swallowed.
                if (ex is TGDNotSupportedException && !Program.config.DesignDeveloperMode)
                {
                    throw;
                }
                ProblemReport.AddMsgAndLog(this, ex.Message);
            }
        }

        public virtual void ResolveCore(ITGDResolveContext context)
        {
            // A component cleared by a subclass is reported as unresolved instead of failing
            // inside a binding.
            if (Component == null)
            {
                throw new TGDRuntimeException(null, "Unresolved component");
            }

            if (m_Bindings != null)
            {
                PropBinding[] bindingsA = null;
                try
                {
                    int n;
                    // The count and snapshot are taken together under the lock. Bindings are then
                    // resolved outside it, so a binding's Resolve may add or remove bindings
                    // without deadlock.
                    lock (m_Bindings)
                    {
                        bindingsA = GetTmpBindingsArray(m_Bindings);
                        n = m_Bindings.Count;
                    }

                    // The pooled array can be longer than the list and hold stale entries past n,
                    // so the loop is bounded by n, not by the array length.
                    for (int i = 0; i < n; i++)
                    {
                        // An HMIException from one binding is logged and the rest still resolve.
                        // Other exceptions propagate to Resolve.
                        try { bindingsA[i].Resolve(context, this); }
                        catch (HMIException exc) { ProblemReport.AddMsgAndLog(this, exc.Message); }
                    }
                }
                finally
                {
                    ReturnTmpBindingsArray(bindingsA);
                }
            }
            if (m_EventHandlers != null)
            {
                foreach (EventData ev in m_EventHandlers)
                {
                    try { ev.Resolve(context, this); }
                    catch (HMIException e) { ProblemReport.AddMsgAndLog(this, e.Message); }
                }
            }

            if (m_Variables != null)
            {
                // For local variables only the value-changed actions are resolved, with the final
                // argument false.
                foreach (LocalVariable lc in m_Variables)
                {
                    try 
                    { 
                        EventData evd = lc.m_ValueChangedActions;
                        if (evd != null)
                        {
                            evd.Resolve(context, this, false);
                        }
                    }
                    catch (HMIException e) { ProblemReport.AddMsgAndLog(this, e.Message); }
                }
            }
        }

        internal PropBinding GetBinding(string propertyName)
        {
            if (m_Bindings != null)
            {
                lock (m_Bindings)
                {
                    foreach (PropBinding bind in m_Bindings)
                    {
                        // Matching is ordinal and case-sensitive on the binding's target name.
                        if (string.CompareOrdinal(bind.TargetStr, propertyName) == 0)
                            return bind;
                    }
                }
            }
            return null;
        }


        public virtual void Dispose()
        {
            Clear();
        }

        /// <summary>
        /// A null list gives null. A pooled array that is too small, or a taken pool, falls back to
        /// a fresh ToArray. For example, with a pooled length of 8 and 3 bindings, slots 0..2 are
        /// overwritten and slots 3..7 keep older references.
        /// </summary>
        static PropBinding[] GetTmpBindingsArray(List<PropBinding> from)
        {
            if (from == null) return null;

            lock (s_tmpPropBindingLock)
            {
                if (s_tmpPropBinding == null)
                    return from.ToArray();

                else if (s_tmpPropBinding.Length < from.Count)
                    return from.ToArray();

                else
                {
                    PropBinding[] to = s_tmpPropBinding;
                    s_tmpPropBinding = null;
                    for (int i = 0; i < from.Count; i++)
                    {
                        to[i] = from[i];
                    }
                    return to;
                }
            }
        }
        static void ReturnTmpBindingsArray(PropBinding[] arr)
        {
            if (arr != null)
            {
                lock (s_tmpPropBindingLock)
                {
                    // The larger array is kept. With a pooled length of 8, returning an array of 4
                    // discards it. With the pool empty, any array, including a fresh ToArray
                    // result, is stored, so the pool grows to the largest list seen.
                    if (s_tmpPropBinding == null || s_tmpPropBinding.Length < arr.Length)
                        s_tmpPropBinding = arr;
                }
            }
        }

        public virtual void BindingsSourceToControl(ref bool cancelFlag)
        {
            if (m_Bindings != null)
            {
                PropBinding[] bindingsA = null;
                try
                {
                    int n;
                    lock (m_Bindings)
                    {
                        bindingsA = GetTmpBindingsArray(m_Bindings);
                        n = m_Bindings.Count;
                    }
                    for (int i = 0; i < n; i++)
                    {
                        // The flag is checked before each binding, so a caller-owned flag that
                        // becomes true stops the pass at the next binding.
                        if (cancelFlag)
                            break;
                        bindingsA[i].SourceToControl();
                    }
                }
                finally
                {
                    ReturnTmpBindingsArray(bindingsA);
                }
            }
        }

        /// <summary>
        /// As an iterator, the snapshot is taken at the first MoveNext, not at the call. The array
        /// returns to the pool only when enumeration finishes or the enumerator is disposed.
        /// </summary>
        public virtual IEnumerable<Pollable> EnumPollObjects(bool recursive)
        {
            if (m_Bindings != null)
            {
                PropBinding[] bindingsA = null;
                try
                {
                    int n;
                    lock (m_Bindings)
                    {
                        bindingsA = GetTmpBindingsArray(m_Bindings);
                        n = m_Bindings.Count;
                    }

                    for (int i = 0; i < n; i++)
                    {
                        foreach (Pollable p in bindingsA[i].EnumPollObjects())
                            yield return p;
                    }
                }
                finally
                {
                    ReturnTmpBindingsArray(bindingsA);
                }
            }
        }

        /// <summary>
        /// Force invalidation of bindings for this element, or parent elemen
        /// </summary>
        public virtual void InvalidateBindingValues(ref bool cancelFlag)
        {
            if (m_Bindings != null)
            {
                // The lock is held for the whole pass, so bindings cannot be added or removed
                // while values are invalidated.
                lock (m_Bindings)
                {
                    // do not call SourceToControl() here, but let the page manager do it
                    // this may enable more optimal way to trigger binding sources, not only the first level
                    foreach (PropBinding binding in m_Bindings)
                    {
                        if (cancelFlag)
                            break;
                        binding.InvalidateValue();
                    }
                }
            }
        }

        /// <summary>
        /// Raised at the start of Clear, before anything is disposed, so handlers still see the
        /// bindings and the page.
        /// </summary>
        public event EventHandler SpyPreviewClear;

        internal virtual void Clear()
        {
            EventHandler spy = SpyPreviewClear;
            if (spy != null) spy(this, EventArgs.Empty);

            if (m_Bindings != null)
            {
                lock (m_Bindings)
                {
                    // The loop ends only when each Dispose call takes its binding out of
                    // m_Bindings.
                    while (m_Bindings.Count > 0)
                    {
                        m_Bindings[0].Dispose();
                    }
                }
                m_Bindings = null;
            }

            if (m_Properties != null)
            {
                foreach (DataProperty prop in m_Properties)
                {
                    // Properties are released with this metadata as owner. The list is then
                    // dropped, so later lookups start a fresh cache.
                    prop.DisposeByOwner(this);
                }
                m_Properties = null;
            }

            if (m_EventHandlers != null)
            {
                // Event handlers are disposed, but the list itself is kept. Local variables are
                // not touched.
                foreach (EventData evData in m_EventHandlers)
                {
                    evData.Dispose();
                }
            }
            m_Page = null;
        }

        public static void AttachEventHandler(object target, string eventName, EventHandler handler)
        {
            // The event is found by name through the shared reflection cache, and its add accessor
            // is invoked by reflection. The event's delegate type must accept an EventHandler.
            EventInfo info = GetEvents(target.GetType()).Get(eventName);
            if (info == null)
                throw new TGDRuntimeException(target, "Missing event '{0}' in type '{1}'", eventName, target.GetType().Name);

            object[] parms = { handler };
            info.GetAddMethod().Invoke(target, parms);
        }

        public static void DetachEventHandler(object target, string eventName, EventHandler handler)
        {
            EventInfo info = GetEvents(target.GetType()).Get(eventName);
            if (info == null)
                throw new TGDRuntimeException(target, "Missing event '{0}' in type '{1}'", eventName, target.GetType().Name);

            object[] parms = { handler };
            info.GetRemoveMethod().Invoke(target, parms);
        }

        internal static EventData GetEvent(Control control, string eventName)
        {
            // Only controls whose Tag holds ControlMetadata can have events; any other control
            // yields null.
            ControlMetadata metadata = control.Tag as ControlMetadata;
            if (metadata != null && metadata.m_EventHandlers != null)
            {
                return metadata.GetEvent(eventName);
            }
            return null;
        }

        internal void AddResolvable(object resolvable)
        {
            // Registration goes to the page manager with this metadata as owner, so Page must
            // still be set (Clear sets it to null).
            Page.Manager.AddResolvable(resolvable, this);
        }

        public static PropertyCache.Dictionary<PropertyInfo> GetProperties(Type t)
        {
            // A single cache, created on first use, is shared by all metadata for property and
            // event lookups by type.
            if (s_PropertyCache == null)
                s_PropertyCache = new PropertyCache();
            return s_PropertyCache.GetProperties(t);
        }
        public static PropertyCache.Dictionary<EventInfo> GetEvents(Type t)
        {
            if (s_PropertyCache == null)
                s_PropertyCache = new PropertyCache();
            return s_PropertyCache.GetEvents(t);
        }

        private static PropertyCache s_PropertyCache = null;
        public static void ClearPropertyCache()
        {
            // Later GetProperties or GetEvents calls refill the cleared cache on demand.
            if (s_PropertyCache != null)
                s_PropertyCache.Clear();
        }

        /// <summary>
        /// Slots are indexed by a byte, so there are at most 256 memo slots. Empty slots stay null
        /// until ensureStyleMemo fills them.
        /// </summary>
        Style.Memo[] m_styleMemo;

        public Style.Memo ensureStyleMemo(byte index)
        {
            if (m_styleMemo == null)
            {
                // The array grows to index + 1 while keeping existing memos. For example, with
                // length 2 and index 4, a length-5 array is built with slots 0..1 copied and slot
                // 4 created.
                m_styleMemo = new Style.Memo[index + 1];
            }
            if (m_styleMemo.Length < index + 1)
            {
                Style.Memo[] m = new Style.Memo[index + 1];
                Array.Copy(m_styleMemo, m, m_styleMemo.Length);
                m_styleMemo = m;
            }
            if (m_styleMemo[index] == null)
            {
                m_styleMemo[index] = new Style.Memo();
            }
            return m_styleMemo[index];
        }

        public Style.Memo styleMemo(byte index)
        {
            // This read-only lookup never allocates. An out-of-range or unset slot gives null.
            if (m_styleMemo == null || m_styleMemo.Length <= index)
                return null;
            return m_styleMemo[index];
        }

        bool hasStyleMemoAfter(byte index)
        {
            if (m_styleMemo == null) return false;
            // True only when some later slot holds a non-empty memo. Null and empty memos are
            // ignored.
            for (int i = index + 1; i < m_styleMemo.Length; i++)
            {
                if (m_styleMemo[i] != null && !m_styleMemo[i].IsEmpty) return true;
            }
            return false;
        }

        /// <summary>
        /// Restores metdata property to original property value. 
        /// </summary>
        /// <returns></returns>
        public bool revertStyleMemo(byte index)
        {
            Style.Memo memo = styleMemo(index);
            // Only a non-empty memo is reverted. The result is false in every case, whether or not
            // a revert happened.
            if (memo != null && !memo.IsEmpty)
            {
                memo.Revert();
            }
            return false;
        }
    }
}
