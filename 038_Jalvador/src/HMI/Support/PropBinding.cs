using System;
using Jalvador.HMI.Controls;
using Jalvador.HMIClient.Inspector;

namespace Jalvador.HMI.Support
{
    /// <summary>
    /// Links one target data point to one source expression; the strings are parsed only in
    /// Resolve, so Source and Target stay null until then.
    /// </summary>
    internal class PropBinding : ITGDResolvable, IDisposable
    {
        readonly string m_SourceStr;
        IDataPoint m_Source;
        int m_MCSourceSessionID;
        readonly string m_TargetStr;
        IDataPoint m_Target;
        string m_WriteEventName;
        EventHandler m_ControlToSourceEventHandler;
        BindingMode m_Mode;
        ComponentMetadata m_Owner;
        bool _disabled;
        /// <summary>
        /// Set while a source value is written into the target, so the target's own change event
        /// does not echo that value back to the source.
        /// </summary>
        volatile bool m_InSourceToControl;

        #region public properties
        public string SourceStr
        {
            get { return m_SourceStr; }
        }

        public IDataPoint Source
        {
            get { return m_Source; }
        }

        public string TargetStr
        {
            get { return m_TargetStr; }
        }

        /// <summary>
        /// Reads the target's current value and discards the session id; yields null before Resolve
        /// or after Dispose.
        /// </summary>
        public object TargetValue
        {
            get { if (m_Target != null) { int dummy; return m_Target.GetValue(out dummy); } else return null; }
        }

        public string WriteEventName
        {
            get { return m_WriteEventName; }
        }
        public BindingMode Mode { get { return m_Mode; } }
        public ComponentMetadata Owner { get { return m_Owner; } }

        public enum BindingMode
        {
            ReadOnly,
            ReadWrite,
            ReadOnce,
        }
        #endregion public properties

        delegate object SourceToControlUpdater(object value);

        /// <summary>
        /// Initialize a Binding between property and dynamic value source.
        /// Value semantics:
        /// Read - Source --> Property
        /// Write_When_TextChanges - Source --> Property, and when property Text is Changed, Property->Source
        /// Write_When_Confirmed - Source --> Property, and when Disposing Property, Source = Property
        /// ReadOnce - Source --> Property. Binding is discarded after it is evaluated.
        /// 
        /// 'Page open' semantics is implemented by having a 'PageShow' Event that triggers assignment to bound property value:
        /// MCVAR1: "initial", READ. Page1.MCVAR --> DP.Text
        /// MCCMD1: "<PageShow>S(DP.Text,MCVAR1)">. DP.Text value is sent to MC upon Page Open.
        /// </summary>
        public PropBinding(ComponentMetadata owner, string targetStr, string sourceStr, BindingMode mode, string writeEventName)
        {
            m_Owner = owner;
            m_SourceStr = sourceStr;
            m_TargetStr = targetStr;
            m_WriteEventName = writeEventName;
            m_Mode = mode;
            m_MCSourceSessionID = 0;
        }

        public bool SuppressSourceToTarget
        {
            get;
            set;
        }

        public bool SuppressTargetToSource
        {
            get;
            set;
        }


        /// <summary>
        /// Reads as true whenever either end is null, so an unresolved or disposed binding never
        /// moves data, whatever the setter was given.
        /// </summary>
        public bool Disabled
        {
            get
            {
                return _disabled || m_Source == null || m_Target == null;
            }

            set
            {
                _disabled = value;
            }
        }

        //MCVAR1: "initial", READ. Page1.MCVAR --> DP.Text
        //MCCMD1: "<PageShow>S(DP.Text,MCVAR1)">. DP.Text value is sent to MC upon Page Open.
        public void SourceToControl()
        {
            if (Disabled == true || SuppressSourceToTarget == true)
                return;
            // A zero session id forces a read; otherwise the source is read only when its session
            // id moved away from the one last taken, so unchanged values are not pushed again.
            if (m_MCSourceSessionID != m_Source.SessionID || m_MCSourceSessionID == 0)
            {
                // Skips nested calls made while the target is being set from this same binding.
                if (!m_InSourceToControl)
                {
                    try
                    {
                        m_InSourceToControl = true;
                        // The session id is stored before SetValue, so a failing SetValue still
                        // marks this source version as taken and it is not retried until the id
                        // changes or InvalidateValue runs.
                        object sourceValue = m_Source.GetValue(out m_MCSourceSessionID);
                        m_Target.SetValue(sourceValue);
                    }
                    catch (Exception e)
                    {
                        // Failures are reported against the target and swallowed, so one bad
                        // binding does not stop refreshing the others.
                        ProblemReport.AddMsgAndLog(m_Target, e.Message);
                    }
                    finally
                    {
                        m_InSourceToControl = false;
                    }
                }
            }
        }

        //When text of the property changes, we need to send it back to MC.
        //This function in run when the control raises 'TextChange' event, see IDataProperty.ResolveBindings
        //The app message sent to MC will be like this,
        //MCCMD2: "<TextChanged>S(Page1.MCVAR,DP.Text)". But on MC side, the event name may not be used. Only the value of DP.TExt is what matters.
        public void ControlToSource()
        {
            // Runs when the write event fires or the target changes value; only ReadWrite bindings
            // write back.
            if (Disabled == true || SuppressTargetToSource == true)
                return;
            if (m_Mode == BindingMode.ReadWrite)
            {
                try
                {
                    int dummy;
                    object tgtValue = m_Target.GetValue(out dummy);
                    // Keeps the session id the source returns for this write, so the next
                    // SourceToControl does not read the value just written and push it into the
                    // control again.
                    m_MCSourceSessionID = m_Source.SetValue(tgtValue);
                }
                catch (Exception e)
                {
                    ProblemReport.AddMsgAndLog(m_Target, e.Message);
                }
            }
            else
            {
                // For non-ReadWrite bindings a target change only clears the session id, so the
                // next SourceToControl overwrites the target with the source value.
                m_MCSourceSessionID = 0;
            }
        }

        // Weirdly, this mechanism is suitable for ReadWrite bindings only.
        // it's probably a convenient shortcut to append "onchange<S(dest,src)".
        void ControlToSource_EventHandler(object sender, EventArgs e)
        {
            TelteRix.WriteLine("Binding target->source on '{0}'", m_WriteEventName);
            ControlToSource();
        }

        void OnTargetValueChanged(object sender, EventArgs e)
        {
            // Ignores change notifications raised by SourceToControl's own SetValue, which would
            // otherwise write the value straight back to the source.
            if (!m_InSourceToControl)
            {
                TelteRix.WriteLine("Binding on target changed source->target");
                ControlToSource();
            }
        }
        #region ITGDResolvable
        /// <summary>
        /// Does nothing once IsResolved holds, so repeated calls do not attach the same event
        /// handlers twice.
        /// </summary>
        public void Resolve(ITGDResolveContext context, ComponentMetadata owner)
        {
            if (!IsResolved)
            {
                m_Source = Operation.ParseExpression(m_SourceStr, 0, -1, owner, true, 0);
                m_Target = owner.GetPropDataPointByName(m_TargetStr, 0, m_TargetStr.Length);
                // The target must name a property of the owner; an unknown name fails while
                // parsing rather than at run time.
                if (m_Target == null)
                    throw new TGDParseException(owner, "Binding target '{0}' not recognized", m_TargetStr);
                TGD.Resolve(m_Source, context, owner);
                TGD.Resolve(m_Target, context, owner);

                DataProperty dp = m_Target as DataProperty;
                if (dp != null)
                {
                    var targetObject = dp.m_TargetObject as System.Windows.Forms.Control;
                    if (targetObject != null)
                    {
                        // Outside legacy text box mode, a text box whose Text has no way back to
                        // the source is disabled so the user cannot type into it.
                        if ((!SharedEnvironment.Instance.Dynamic.LegacyTextBoxMode) && (targetObject.GetType().IsSubclassOf(typeof(System.Windows.Forms.TextBoxBase))))
                        {
                            if ((m_Mode != PropBinding.BindingMode.ReadWrite) || (string.IsNullOrEmpty(m_WriteEventName)))
                            {
                                // There is nothing event bound to this control to update back the datasource
                                // This control is (probably) not the primary control to edit the value of this binding, throught its "Text" property
                                // Example: Text of PBTextBox 
                                // So Enabled is set to false to avoid edition
                                if (string.CompareOrdinal(dp.PropertyName, "Text") == 0)
                                {
                                    targetObject.Enabled = false;
                                }
                            }
                        }
                    }

                    if (m_Mode == BindingMode.ReadWrite)
                    {
                        // if SourceBinding is:  MyVar.Text:MyControl.MyControlProp?MyControl.MyEvent
                        // there is a ReadWrite-binding between the Property 'MyVar.Text' and MyControl.MyEvent
                        //            ^^^^^^^                                      ^^^^^^^^^^^^^^^^^^^^^^
                        //              DP                                         m_WriteEventName
                        if (!string.IsNullOrEmpty(m_WriteEventName))
                        {
                            // The delegate is kept in a field so Dispose can detach the same
                            // instance, and IsResolved uses it to tell that the write event is
                            // hooked up.
                            m_ControlToSourceEventHandler = ControlToSource_EventHandler;
                            ComponentMetadata.AttachEventHandler(dp.m_TargetObject, m_WriteEventName, m_ControlToSourceEventHandler);
                        }
                        // ReadWrite data properties also write back on every value change, not
                        // only on the named event.
                        dp.ValueChanged += OnTargetValueChanged;
                    }
                }
                LocalVariable lv = m_Target as LocalVariable;
                if (lv != null)
                {
                    if (m_Mode == BindingMode.ReadWrite)
                        lv.ValueChanged += OnTargetValueChanged;
                }
            }
        }
        public bool IsResolved
        {
            get
            {
                ITGDResolvable iSource = m_Source as ITGDResolvable;
                // When a write event is named, the binding is only resolved once its handler was
                // attached; a source that is not resolvable leaves this false.
                return iSource != null && iSource.IsResolved && m_Target != null
                    && (string.IsNullOrEmpty(m_WriteEventName) || m_ControlToSourceEventHandler != null);
            }
        }
        #endregion ITGDResolvable
        #region ITGDExecutable

        public string Description
        {
            get { return string.Format("PropBinding '{0}' <-> '{1}', event:{2}",
                m_Target != null ? m_Target.Description : "<null>",
                m_Source != null ? m_Source.Description : "<null>",
                m_WriteEventName);
            }
        }
        #endregion ITGDExecutable

        #region IDisposable
        /// <summary>
        /// First we need to find out whether the target is a propped control.
        /// For a non-ReadWrite binding, we just remove it from its Component's list of bindings, so this binding wont be used any more. 
        /// </summary>
        public void Dispose()
        {
            // Disabling first stops any SourceToControl or ControlToSource that runs during
            // teardown.
            Disabled = true;
            DataProperty dp = m_Target as DataProperty;
            if (dp != null)
            {
                dp.ValueChanged -= OnTargetValueChanged;
                if (m_ControlToSourceEventHandler != null)
                {
                    // The handler is detached from the object GetTarget returns now; it is cleared
                    // even if that object is null.
                    object targetComponent = dp.GetTarget<object>();
                    if (targetComponent != null)
                        ComponentMetadata.DetachEventHandler(targetComponent, m_WriteEventName, m_ControlToSourceEventHandler);
                    m_ControlToSourceEventHandler = null;
                }
            }
            LocalVariable lv = m_Target as LocalVariable;
            if (lv != null)
            {
                lv.ValueChanged -= OnTargetValueChanged;
            }
            if (m_Target != null)
            {
                m_Target = null;
            }
            m_Source = null;
            if (m_Owner != null)
            {
                // Removes this binding from the owner's list and drops the reference, so a second
                // Dispose does not remove it again.
                m_Owner.RemoveBinding(this);
                m_Owner = null;
            }
        }
        #endregion IDisposable

        /// <summary>
        /// Cause the property get refreshed with Source data
        /// </summary>
        internal void InvalidateValue()
        {
            // A zero session id makes the next SourceToControl read the source whatever its
            // current session id.
            m_MCSourceSessionID = 0;
        }

        /// <summary>
        /// Gives the poll objects behind the source expression; this depends on m_Source, which is
        /// null before Resolve and after Dispose.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Pollable> EnumPollObjects()
        {
            return Pollable.EnumPollObjects(m_Source);
        }
    }
}
