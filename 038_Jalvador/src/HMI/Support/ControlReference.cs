/*
 * Resolves a textual reference to a UI control and exposes it as a data point whose value is the
 * control object. FromString builds one of three forms: a path resolved at once to a fixed
 * control, a constant expression whose text is resolved once to a fixed control, or any other
 * expression kept as a live source. For the live form, GetValue re-reads the source only when its
 * SessionID differs from the cached one. It then resolves the result, either a Control directly or
 * a path string, through the owner's GetControlByPath. Writes are not supported.
 */
using System;

using System.Windows.Forms;

namespace Jalvador.HMI.Support
{
    internal class ControlReference : IDataPoint, IDisposable
    {
        private string m_refName;
        private ComponentMetadata m_Owner;
        protected int m_DataSessionID;
        /// <summary>
        /// Live source for the reference; null when the target was fixed at construction, in which
        /// case GetValue returns m_Value as is.
        /// </summary>
        protected IDataPoint m_DynamicValue;
        private DataPointCode m_ContentCode;

        /// <summary>
        /// A negative len means the reference runs to the end of expr; a zero len or a negative
        /// start returns null.
        /// </summary>
        public static ControlReference FromString(string expr, int start, int len, ComponentMetadata owner, uint extraTimeout)
        {
            if (start < 0 || (start > expr.Length) || (len == 0))
                return null;

            // Unquoted text that GetUIRefStart does not report as a reference start at this
            // position is first tried as a literal control path; if that lookup fails it falls
            // through to expression parsing.
            if ((expr[start] != '"') && (ExprParser.GetUIRefStart(expr, start, 1) != start))
            {
                ComponentMetadata cUI = owner.GetControlByPath(expr, start, len);
                if (cUI != null)
                {
                    return new ControlReference(
                        (len < 0) ? expr.Substring(start) : expr.Substring(start, len), 
                        cUI.Component, owner);
                }
            }

            IDataPoint dp = Operation.ParseExpression(expr, start, len, owner, false, extraTimeout);

            if (dp == null)
                TGDParseException.ThrowBadArgumentList(expr, owner);

            // A constant is evaluated once here and its text used as a path, giving a fixed
            // reference; an undefined, null or empty value, or a path that finds no control,
            // raises a parse error.
            if (dp.ContentCode == DataPointCode.Const)
            {
                int nSessionID;
                object val = dp.GetValue(out nSessionID);
                if ((val == null) || (val == TGD.UndefinedValue))
                    TGDParseException.ThrowBadArgumentList(expr, owner);

                string strVal = val.ToString();

                if (string.IsNullOrEmpty(strVal))
                    TGDParseException.ThrowBadArgumentList(expr, owner);

                ComponentMetadata cConst = owner.GetControlByPath(strVal, 0, strVal.Length);
                if (cConst == null)
                    TGDParseException.ThrowBadArgumentList(expr, owner);

                return new ControlReference(strVal, cConst.Component, owner);
            }
            
            return new ControlReference(
                (len < 0) ? expr.Substring(start) : expr.Substring(start, len),
                dp, owner);
        }

        /// <summary>
        /// Cached target: the resolved component, or TGD.UndefinedValue while none has been found.
        /// </summary>
        public object m_Value = TGD.UndefinedValue;

        private ControlReference(string refName, ComponentMetadata owner)
        {
            m_refName = refName;
            m_Owner = owner;
            m_DataSessionID = 0;
            m_ContentCode =  DataPointCode.UIProperty;
        }

        public ControlReference(string refName, IDataPoint dynamicSource, ComponentMetadata owner) 
            : this(refName, owner)
        {
            m_DynamicValue = dynamicSource;
        }
        public ControlReference(string refName, object control, ComponentMetadata owner)
            : this(refName, owner)
        {
            m_Value = control;
        }

        public IDataPoint DynamicValue
        {
            get { return m_DynamicValue; }
        }

        public int SetValue(object val)
        {
            // we are unable to set values with live references
            return m_DataSessionID;
        }

        public virtual object GetValue(out int sessionID)
        {
            // With no live source, or when the source's session matches the one recorded at the
            // last resolve, the cached value is returned without re-reading.
            if ((m_DynamicValue == null) || (m_DynamicValue.SessionID == m_DataSessionID))
            {
                sessionID = m_DataSessionID;
                return m_Value;
            }

            int subSessionID;
            object val = m_DynamicValue.GetValue(out subSessionID);

            // An undefined source value leaves m_DataSessionID unchanged, so the next call reads
            // the source again.
            if(val == TGD.UndefinedValue)
            {
                sessionID = 0;
                return val;
            }

            m_Value = val as Control;

            if (m_Value != null)
            {
                m_DataSessionID = sessionID = subSessionID;
                return m_Value;
            }

            // Any other value is treated as path text with surrounding double quotes stripped, so
            // "Form.Button" and Form.Button resolve the same.
            string strVal = val.ToString().Trim(new char[] { '"' });

            if (string.IsNullOrEmpty(strVal))
            {
                sessionID = 0;
                return TGD.UndefinedValue;
            }

            ComponentMetadata cUI = m_Owner.GetControlByPath(strVal, 0, strVal.Length);

            // A path that names no component is a runtime error, not an undefined result.
            if (cUI == null)
                throw new TGDRuntimeException(m_Owner, "Reference name '{0}' not found", strVal);
            
            m_Value =  cUI.Component as Control;
            // A component that is not a Control is cached as undefined with session 0, so a later
            // call re-reads the source whenever its session is nonzero.
            m_DataSessionID = sessionID = (m_Value != null) ? subSessionID : 0;
            m_Value = m_Value ?? TGD.UndefinedValue;

            return m_Value;

        }

        public Type ValueType
        {
            get { return typeof(Control); }
        }

        public int SessionID
        {
            // Reports the source's session when live, so callers comparing session IDs see source
            // changes before GetValue runs.
            get { return (m_DynamicValue == null) ? m_DataSessionID : m_DynamicValue.SessionID; }
        }

        public virtual DataPointCode ContentCode
        {
            get { return m_ContentCode; }
        }

        /// <summary>
        /// Only drops references; the live source itself is not disposed here.
        /// </summary>
        public void Dispose()
        {
            m_Value = null;
            m_DynamicValue = null;
        }

        public string Description
        {
            get 
            { 
                return string.Format("ControlReference, ref={0}", m_refName); 
            }
        }

        EventHandler li;
        public event EventHandler ValueChanged
        {
            // Synchronized accessors lock on the instance, so concurrent subscribe and unsubscribe
            // calls do not lose handlers.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                li += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                li -= value;
            }
        }

        volatile bool m_InValueChanged = false;
        /// <summary>
        /// The flag blocks re-entry from a handler that triggers another change; each outer call
        /// bumps m_DataSessionID once, then raises ValueChanged.
        /// </summary>
        private void OnValueChanged(object sender, EventArgs e)
        {
            if (!m_InValueChanged)
            {
                try
                {
                    m_InValueChanged = true;
                    ++m_DataSessionID;
                    if (li != null)
                        li(this, EventArgs.Empty);

                }
                finally
                {
                    m_InValueChanged = false;
                }
            }
        }
        # region IDataPointSpy Implementation

        public string SpyName
        {
            get 
            { 
                return m_refName; 
            }
        }
        public string SpyValueType
        {
            get 
            { 
                return this.ValueType.Name; 
            }
        }

        public string SpyValue
        {
            get 
            {
                // Shows the cached value, which may be the undefined marker, and is empty after
                // Dispose.
                return (m_Value == null) ? string.Empty : m_Value.ToString();
            }
        }

        #endregion
    }
}
