/*
 * Exposes object properties as data points with session counters. DataProperty wraps one
 * PropertyDescriptor on one target. It bumps its session on each write and each ValueChanged
 * notification, and it moves reads and writes onto the UI thread when the target is a Control that
 * requires Invoke. DataUIProperty adds WinForms handling to the core read and write: an opaque
 * BackColor for controls that refuse transparency, caret and selection kept on a focused text box,
 * and an undefined value for a text box that fails validation. DataUIDynamicProperty evaluates a
 * FormatString to a property path, resolves it to a data point through its ComponentMetadata when
 * the path changes, and forwards reads and writes to it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Jalvador.HMI;
using Jalvador.HMI.Controls;
using Jalvador.HMI.Support;
using Jalvador.HMIClient;
using System.Security;

namespace Jalvador.HMI.Support
{
    /// <summary>
    /// Data point over a single property of a single target object.
    /// </summary>
    internal class DataProperty : IDataPoint
    {
        /// <summary>
        /// Hint bits stored in m_hint and tested with CheckHint, which requires every bit of its
        /// argument. V_STRING includes the V_OBJECT bit, so it matches only when the string case
        /// has added its extra bit. T_CONTROL | P_VISIBLE matches only a Control's Visible
        /// property.
        /// </summary>
        const byte V_OBJECT = 0x01;
        const byte V_STRING = 0x03;
        const byte T_CONTROL = 0x04;
        const byte P_VISIBLE = 0x08;
        public readonly string PropertyName;

        struct TypeAndPropName
        {
            public Type Type;
            public string PropName;
            public bool ExactTypeOnly;
            public TypeAndPropName(Type type, string propName, bool exactTypeOnly)
            {
                this.Type = type;
                this.PropName = propName;
                this.ExactTypeOnly = exactTypeOnly;
            }
        }

        /// <summary>
        /// Properties that are re-read on every access. For targets of these types, or of any
        /// subclass since ExactTypeOnly is false for both, SessionID reports 0.
        /// </summary>
        static TypeAndPropName[] s_AlwaysGetProperties = new TypeAndPropName[]
		{
			new TypeAndPropName(typeof(ListControl), "Text", false),
			new TypeAndPropName(typeof(JalvadorEngineForm), "TICKCOUNT", false)
		};

        /// <summary>
        /// Matches propName, then walks the base-type chain of type. Example: ComboBox derives from
        /// ListControl, so (ComboBox, "Text") climbs to ListControl and returns true. TextBox never
        /// reaches ListControl, so a Text lookup on it returns false.
        /// </summary>
        static bool AlwaysGet(Type type, string propName)
        {
            foreach (TypeAndPropName tAndP in s_AlwaysGetProperties)
            {
                if (propName == tAndP.PropName)
                {
                    if (type == tAndP.Type)
                    {
                        return true;
                    }
                    else if (!tAndP.ExactTypeOnly)
                    {
                        Type baseType = type.BaseType;
                        Type zType = tAndP.Type;
                        while (baseType != null)
                        {
                            if (baseType == zType)
                            {
                                return true;
                            }
                            baseType = baseType.BaseType;
                        }
                    }
                }
            }
            return false;
        }


        protected PropertyDescriptor m_PropDescriptor;
        public object m_TargetObject;
        protected bool m_AlwaysGet;
        private byte m_hint;

        private bool CheckHint(byte h)
        {
            return (m_hint & h) == h;
        }

        public DataProperty(object target, PropertyDescriptor property)
        {
            this.PropertyName = property.Name;
            this.Initialize(target, property);
        }

        /// <summary>
        /// Caches hints derived from the types, then subscribes to the descriptor's change
        /// notification for this target. Only DisposeByOwner removes that subscription; the empty
        /// Dispose does not.
        /// </summary>
        private void Initialize(object target, PropertyDescriptor property)
        {
            m_PropDescriptor = property;
            if (m_PropDescriptor.PropertyType.IsClass)
            {
                m_hint |= V_OBJECT;
            }
            if (m_PropDescriptor.PropertyType == typeof(string))
            {
                m_hint |= V_STRING;
            }
            m_TargetObject = target;
            if (m_TargetObject is Control)
            {
                m_hint |= T_CONTROL;
            }
            if (m_PropDescriptor.Name == "Visible")
            {
                m_hint |= P_VISIBLE;
            }
            m_PropDescriptor.AddValueChanged(m_TargetObject, new EventHandler(this.OnValueChanged));
            // Counting starts at 1; SessionID reports 0 only for always-get properties, and
            // consumers such as FuncCall1 re-read whenever they see 0.
            m_DataSessionID = 1;
            m_AlwaysGet = AlwaysGet(target.GetType(), property.Name);
            m_ContentCode = DataPointCode.Environment;
        }

        public T GetTarget<T>() where T : class
        {
            return this.m_TargetObject as T;
        }

        /// <summary>
        /// Static delegates let Control.Invoke run the instance cores on the UI thread, with the
        /// instance passed as the first argument.
        /// </summary>
        private delegate void SetValueCoreDelegate(DataProperty me, object value);
        private delegate object GetValueCoreDelegate(DataProperty me);

        static SetValueCoreDelegate s_SetValueCoreDelegate =
            (DataProperty me, object val) => { me.SetValueCore(val); };
        static GetValueCoreDelegate s_GetValueCoreDelegate =
            (DataProperty me) => { return me.GetValueCore(); };

        protected virtual void SetValueCore(object val)
        {
            m_PropDescriptor.SetValue(m_TargetObject, val);
        }

        /// <summary>
        /// Returns the new session number, or the unchanged one when the property is read-only and
        /// nothing is written. Null and TGD.UndefinedValue become an empty string for string
        /// properties and null otherwise; other values are converted with ChangeType using the
        /// shared culture.
        /// </summary>
        public int SetValue(object val)
        {
            if (m_PropDescriptor.IsReadOnly)
            {
                return m_DataSessionID;
            }

            object oVal;

            if (val == null || val == TGD.UndefinedValue)
            {
                oVal = CheckHint(V_STRING)? string.Empty : null;
            }
            else
            {
                oVal = ObjectFactory.ChangeType(val, m_PropDescriptor.PropertyType, SharedEnvironment.Instance.Culture, false);
            }
            // A conversion that yields TGD.UndefinedValue is replaced by null for reference-typed
            // properties.
            if (oVal == TGD.UndefinedValue && CheckHint(V_OBJECT))
            {
                oVal = null;
            }

            // Writes through Invoke when called off the control's thread, because WinForms
            // controls must be accessed from the thread that created them.
            Control tC = m_TargetObject as Control;
            if (tC != null && tC.InvokeRequired)
            {
                tC.Invoke(s_SetValueCoreDelegate, new object[] { this, oVal });
            }
            else
            {
                SetValueCore(oVal);
            }
            // The increment follows the write, so the returned id is the one readers see
            // afterwards; OnValueChanged may bump the counter further.
            return ++m_DataSessionID;
        }

        /// <summary>
        /// The session is captured before the read, so a change during the read leaves an older id
        /// and is picked up at the next comparison.
        /// </summary>
        public object GetValue(out int sessionID)
        {
            sessionID = m_DataSessionID;
            Control tC = m_TargetObject as Control;
            if (tC != null && tC.InvokeRequired)
            {
                return tC.Invoke(s_GetValueCoreDelegate, new object[] { this });
            }
            else
            {
                return GetValueCore();
            }
        }

        /// <summary>
        /// For a Control's Visible property the value comes from Utilities.IsWindowVisible instead
        /// of the descriptor. Bool results are boxed through BoxedBool.BoxForBasic; other values
        /// are returned as read.
        /// </summary>
        public virtual object GetValueCore()
        {
            object val;
            if (CheckHint(T_CONTROL | P_VISIBLE))
            {
                val = BoxedBool.BoxForBasic(Utilities.IsWindowVisible((Control)m_TargetObject));
            }
            else
            {
                val = m_PropDescriptor.GetValue(m_TargetObject);
                if (m_PropDescriptor.PropertyType == typeof(bool))
                {
                    return BoxedBool.BoxForBasic((bool)val);
                }
            }
            return val;
        }

        public Type ValueType
        {
            get { return m_PropDescriptor.PropertyType; }
        }

        protected int m_DataSessionID = 1;
        /// <summary>
        /// Always-get properties report 0, so consumers re-read them instead of relying on the
        /// counter.
        /// </summary>
        public int SessionID
        {
            get
            {
                return m_AlwaysGet ? 0 : m_DataSessionID;
            }
        }

        private DataPointCode m_ContentCode;

        public virtual DataPointCode ContentCode
        {
            get { return m_ContentCode; }
        }

        public virtual void Dispose()
        {
        }

        /// <summary>
        /// Removes the handler added in Initialize; a new delegate over the same method and
        /// instance compares equal, so the removal matches. Afterwards the target and the
        /// descriptor are null.
        /// </summary>
        public virtual void DisposeByOwner(ComponentMetadata owner)
        {
            if (m_TargetObject != null && m_PropDescriptor != null)
            {
                this.m_PropDescriptor.RemoveValueChanged(this.m_TargetObject, new EventHandler(this.OnValueChanged));
            }
            this.m_TargetObject = null;
            m_PropDescriptor = null;
            this.Dispose();
        }

        public string Description
        {
            get
            {
                string tStr = string.Format("DataProperty, Target={0}, Property={1}",
                    m_TargetObject == null ? "<null>" : m_TargetObject,
                    PropertyName == null ? "<null>" : PropertyName);
                return tStr;
            }

        }

        /// <summary>
        /// Spy names have the form %ControlName.Property%, or %?.Property% when the target is not a
        /// Control.
        /// </summary>
        public string SpyName
        {
            get
            {
                Control tC = m_TargetObject as Control;
                if (tC != null)
                {
                    return "%" + tC.Name + "." + this.PropertyName + "%";
                }
                else
                {
                    return "%?." + this.PropertyName + "%";
                }
            }
        }

        /// <summary>
        /// Unlike FuncCall1.SpyValue, this reads the live value and marshals to the UI thread if
        /// needed.
        /// </summary>
        public string SpyValue
        {
            get
            {
                int sessionId;
                object val = GetValue(out sessionId);
                return val == null ? "<null>" : val.ToString();
            }
        }

        /// <summary>
        /// Guards OnValueChanged against re-entry. If a subscriber changes the property again while
        /// the event runs, the nested notification is ignored and the counter is bumped only once.
        /// </summary>
        private volatile bool m_InValueChanged;
        private EventHandler mEvent_ValueChanged;
        /// <summary>
        /// The accessors are synchronized on the instance, so concurrent subscribe and unsubscribe
        /// calls do not overwrite each other's handler list.
        /// </summary>
        public event EventHandler ValueChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.mEvent_ValueChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.mEvent_ValueChanged -= value;
            }
        }
        private void OnValueChanged(object sender, EventArgs e)
        {
            if (!this.m_InValueChanged)
            {
                try
                {
                    this.m_InValueChanged = true;
                    ++this.m_DataSessionID;
                    if (this.mEvent_ValueChanged != null)
                    {
                        this.mEvent_ValueChanged(this, EventArgs.Empty);
                    }
                }
                finally
                {
                    this.m_InValueChanged = false;
                }
            }
        }

        #region internal static GetTarget<T>(IDataPoint)
        /// <summary>
        /// Returns null when dataPoint is not a DataProperty or its target is not a T.
        /// </summary>
        internal static T GetTarget<T>(IDataPoint dataPoint) where T : class
        {
            DataProperty property = dataPoint as DataProperty;
            if (property == null)
            {
                return null;
            }
            return property.GetTarget<T>();
        }
        #endregion
    }

    /// <summary>
    /// Data point whose property path is itself an expression. The path is evaluated on each access
    /// and, when it changes, is resolved again to a fixed-path data point through the owning
    /// ComponentMetadata.
    /// </summary>
    internal class DataUIDynamicProperty : IDataPoint
    {
        /// <summary>
        /// m_sessionID counts changes of either the resolved path or the underlying value; the
        /// other fields hold what was last seen of the target's session, the path's session and the
        /// path's hash.
        /// </summary>
        private int m_sessionID;
        private IDataPoint m_property;
        private int m_propertySessionID;
        private FormatString m_path;
        private int m_pathSessionID = -1;
        private int m_pathHash = -1;
        private ComponentMetadata m_context;

        public static DataUIDynamicProperty FromString(string expr, int start, int length, ComponentMetadata context)
        {
            var refParsedData = ExprParser.DetectReferences(expr, start, length, 1, false);
            return FromString(expr, start, length, refParsedData, context);
        }

        /// <summary>
        /// Builds an instance only when the first detected reference spans exactly [start, start +
        /// length). The format string is then built from that reference's inner text, continuing
        /// from reference index 1. Otherwise the result is null.
        /// </summary>
        public static DataUIDynamicProperty FromString(string expr, int start, int length,
            ExprParser.ReferenceParsedData parsed, ComponentMetadata context)
        {
            if (parsed != null && parsed[0].Span.start == start && parsed[0].Span.length == length)
            {
                FormatString fmtStr = FormatString.FromString(expr,
                    parsed[0].InnerStart, parsed[0].InnerLength,
                    parsed, 1, context);
                return new DataUIDynamicProperty(fmtStr, context);
            }
            return null;
        }

        public DataUIDynamicProperty(FormatString fmtstr, ComponentMetadata context)
        {
            m_path = fmtstr;
            // Set one below the path's current session, so the first GetTarget sees a mismatch and
            // resolves the path.
            m_pathSessionID = fmtstr.SessionID - 1;
            m_context = context;
        }

        /// <summary>
        /// Bumps this object's own session when the target's session differs from the last one
        /// seen. With no target, the result is TGD.UndefinedValue with session -1.
        /// </summary>
        public object GetValue(out int sessionID)
        {
            IDataPoint property = GetTarget();
            if (property != null)
            {
                int propertySessionID;
                object val = property.GetValue(out propertySessionID);
                if (propertySessionID != m_propertySessionID)
                {
                    ++this.m_sessionID;
                    this.m_propertySessionID = propertySessionID;
                }
                sessionID = this.m_sessionID;
                return val;
            }
            sessionID = -1;
            return TGD.UndefinedValue;
        }

        public int SetValue(object value)
        {
            IDataPoint dataPoint = GetTarget();
            if (dataPoint != null)
            {
                return dataPoint.SetValue(value);
            }
            // -1 signals that no target could be resolved and nothing was written.
            return -1;
        }

        /// <summary>
        /// Predicts a change (+1) when the path or the current target has moved on, without
        /// evaluating or resolving anything.
        /// </summary>
        public int SessionID
        {
            get
            {
                if (m_path != null && m_path.SessionID != m_pathSessionID)
                {
                    return this.m_sessionID + 1;
                }
                else if (m_property != null && m_property.SessionID != m_propertySessionID)
                {
                    return this.m_sessionID + 1;
                }
                return this.m_sessionID;
            }
        }

        public Type ValueType
        {
            get { return typeof(object); }
        }

        public string Description
        {
            get { return this.m_path.Description; }
        }

        public DataPointCode ContentCode
        {
            get { return DataPointCode.UIProperty; }
        }

        public string SpyName
        {
            get { return m_path.SpyName; }
        }

        public string SpyValue
        {
            get
            {
                int sessionID;
                object val = this.GetValue(out sessionID);
                if (val == null)
                {
                    return string.Empty;
                }
                return val.ToString();
            }
        }

        public void Dispose()
        {
            if (m_property != null)
            {
                m_property.Dispose();
                m_property = null;
            }
            if (m_path != null)
            {
                m_path.Dispose();
                m_path = null;
            }
        }

        /// <summary>
        /// Re-resolves only when the path session changed or the text hashes differently. The hash
        /// is computed inside the condition only if the sessions match, because || short-circuits;
        /// otherwise pathHash is still -1 and the next lines compute it. Example: same session and
        /// same hash returns the cached m_property; a new session bumps the counter and looks the
        /// path up again even if the text is unchanged.
        /// </summary>
        protected IDataPoint GetTarget()
        {
            int pathSessionID;
            string path = m_path.GetValue(out pathSessionID) as string;
            if (path == null)
            {
                return null;
            }
            int pathHash = -1;
            if (pathSessionID != m_pathSessionID
                || m_pathHash != (pathHash = path.GetHashCode()))
            {
                ++m_sessionID;
                m_pathSessionID = pathSessionID;
                m_pathHash = pathHash == -1 ? path.GetHashCode() : pathHash;
                m_property = m_context.GetFixedPathPropDataPoint(path, 0, path.Length);
            }
            m_pathSessionID = pathSessionID;
            return m_property;
        }
    }

    /// <summary>
    /// Property data point with WinForms-specific handling of BackColor, text boxes and validation.
    /// </summary>
    internal class DataUIProperty : DataProperty
    {
        private bool m_SupportsBkgTrnsparency = true;

        /// <summary>
        /// Control.GetStyle is non-public, so it is reached through reflection; the argument array
        /// is built once and reused for each call.
        /// </summary>
        static MethodInfo GetControlStyleMethod;
        static object[] transparencyStyle;
        static DataUIProperty()
        {

            transparencyStyle =
                new object[] { ControlStyles.SupportsTransparentBackColor };
            GetControlStyleMethod = typeof(Control)
                .GetMethod("GetStyle",
                        BindingFlags.Instance | BindingFlags.NonPublic);
        }

        static bool IsBkgTransparencyEnabledFor(Control c)
        {
            return (bool)GetControlStyleMethod.Invoke(c, transparencyStyle);
        }

        public DataUIProperty(object target, PropertyDescriptor propDescriptor)
            : base(target, propDescriptor)
        {
            Control c = target as Control;
            // Only BackColor on a Control checks the SupportsTransparentBackColor style; every
            // other property keeps the default true.
            if (c != null && propDescriptor.Name == "BackColor")
            {
                m_SupportsBkgTrnsparency = IsBkgTransparencyEnabledFor(c);
            }
        }

        protected override void SetValueCore(object val)
        {
            if (m_PropDescriptor.PropertyType == typeof(Color))
            {
                if (m_PropDescriptor.Name == "BackColor")
                {
                    // Controls without SupportsTransparentBackColor reject colors whose alpha is
                    // below 255, so the alpha is forced to opaque. Example: ARGB (128, 255, 0, 0)
                    // is written as (255, 255, 0, 0).
                    if (!m_SupportsBkgTrnsparency && val is Color)
                    {
                        val = Color.FromArgb(0xFF, (Color)val);
                    }
                }
            }
            else
            {
                // Writing Text into a focused text box can reset the caret and selection. Both are
                // saved, the text is written, then the selection and caret are restored. Unfocused
                // boxes and other controls take the plain path.
                if (string.CompareOrdinal(this.PropertyName, "Text") == 0)
                {
                    TextBoxBase txtBox = m_TargetObject as TextBoxBase; ;
                    if ((txtBox != null) && (Win32.GetFocus() == txtBox.Handle))
                    {
                        Point pt;
                        Win32.GetCaretPos(out pt);
                        int start = txtBox.SelectionStart;
                        int length = txtBox.SelectionLength;
                        base.SetValueCore(val);
                        txtBox.Select(start, length);
                        Win32.SetCaretPos(pt.X, pt.Y);
                        return;
                    }
                }
            }
            base.SetValueCore(val);
        }

        /// <summary>
        /// A TVBTextBox whose Text fails validation while it still needs validation reads as
        /// TGD.UndefinedValue, so dependants do not see the invalid text.
        /// </summary>
        public override object GetValueCore()
        {
            TVBTextBox tbox = m_TargetObject as TVBTextBox;
            if (tbox != null && string.CompareOrdinal(this.PropertyName, "Text") == 0)
            {
                if (tbox.ValidationError != TVBTextBox.ValidateErrorCode.NoError &&
                    tbox.NeedsValidation)
                {
                    return TGD.UndefinedValue;
                }
            }
            return base.GetValueCore();
        }

        /// <summary>
        /// True only for a DataUIProperty that still holds its descriptor, so one not yet disposed
        /// by its owner, and whose property is named Visible.
        /// </summary>
        public static bool IsSetVisible(IDataPoint dataPoint)
        {
            DataUIProperty dataProperty = dataPoint as DataUIProperty;
            if (dataProperty == null)
            {
                return false;
            }
            return dataProperty.m_PropDescriptor != null &&
                dataProperty.m_PropDescriptor.Name == "Visible";
        }
    }
}
