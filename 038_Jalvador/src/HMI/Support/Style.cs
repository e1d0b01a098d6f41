/*
 * Holds named styles read from XML and applies their setters to Windows Forms controls in a way
 * that can be undone. Style.FromXml reads a style node and hands each propsetter, eventsetter and
 * varsetter child to that setter's FromXml, which checks the name and type and may attach a
 * SetterBindingInfo. At apply time each setter's ApplyTo finds its target: either the control it
 * was given or a named child from the resolve context. It then records the prior value, binding or
 * event in a Memo.ValueMemo or Memo.EventMemo and writes the new one. A Memo can collect those
 * records, and Memo.Revert puts the prior state back.
 */
using System.Windows.Forms;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Xml;
using Jalvador.HMI.Controls;
using XmlNodeReadResult = Jalvador.BaseLib.XmlNodeReadResult;

namespace Jalvador.HMI.Support
{
	/// <summary>
	/// A named list of setters; BaseStyle only stores the name given in the basestyle attribute.
	/// </summary>
	class Style 
	{
		public const String CustomStylePropName = "CustomStyle";
		public readonly String Name;
		/// <summary>
		/// Null, not empty, when the XML held no setter that parsed.
		/// </summary>
		public readonly List<SetterBase> Setters;
		public readonly String BaseStyle;

		public Style(String name, String baseStyle, List<SetterBase> setters)
		{
			Name = name;
			BaseStyle = baseStyle;
			Setters = setters;
		}

		#region Xml Import
		/// <summary>
		/// Returns null when the style has no non-empty name element; unknown attributes and
		/// elements are logged and reported as Unknown, and the rest of the node is still read.
		/// </summary>
		public static Style FromXml(IJalvadorXmlReader reader, ComponentMetadata ownerContext)
		{
			int lineNum = reader.GetLineNumber();
			String name = null;
			String baseStyle = null;
			List<SetterBase> setters = null;

            // Attribute callback: an empty basestyle value is ignored, leaving BaseStyle null.
            reader.ReadXmlNode((aName, v) => {
                switch (aName) {
                    case "basestyle":
                        if (!string.IsNullOrEmpty(v)) {
                            baseStyle = v;
                        } break;
                    default:
                        TelteRix.WriteLine("Style (1) <{0}> attribute is unknown", aName);
                        return XmlNodeReadResult.Unknown;
                }
                return XmlNodeReadResult.Parsed;
                }, r1 => {
                switch (r1.Name) {
                    case "name":
                        name = reader.ReadString();
                        if (TelteRix.IsLogging(TelteRix.LogSeverity.Debug))
                            TelteRix.WriteLine("Name = {0}", name);
                        break;
                    case "setters":
                        // Each setter kind is added only when its FromXml returns non-null, and
                        // the list is created on the first one, so a setters node holding only bad
                        // entries leaves it null.
                        Extensions.ReadChildNodeDelegate d = r2 => {
                            switch (r2.Name) {
                                case "propsetter":
                                    PropertySetter propsetter = PropertySetter.FromXml(reader, ownerContext);
                                    if (propsetter != null) {
                                        if (setters == null)
                                            setters = new List<SetterBase>();
                                        setters.Add(propsetter);
                                    }
                                    break;
                                case "eventsetter":
                                    EventSetter eventsetter = EventSetter.FromXml(reader);
                                    if (eventsetter != null) {
                                        if (setters == null)
                                            setters = new List<SetterBase>();
                                        setters.Add(eventsetter);
                                    }
                                    break;
                                case "varsetter":
                                    VariableSetter propVarSetter = VariableSetter.FromXml(reader, ownerContext);
                                    if (propVarSetter != null) {
                                        if (setters == null)
                                            setters = new List<SetterBase>();
                                        setters.Add(propVarSetter);
                                    }
                                    break;
                                default:
                                    TelteRix.WriteLine("Style (2) <{0}> is unknown at line {1}", r2.Name, r2.GetLineNumber());
                                    return XmlNodeReadResult.Unknown;
                            }
                            return XmlNodeReadResult.Parsed;
                        };
                        // Reads the children of the setters element with d; no attribute callback
                        // is passed.
                        reader.ReadXmlNode(null, d, null);
                        break;
                    default:
                        TelteRix.WriteLine("Style (3) <{0}> is unknown at line {1}", r1.Name, r1.GetLineNumber());
                        return XmlNodeReadResult.Unknown;
                    }
                return XmlNodeReadResult.Parsed;
                }, null);
			// The check runs after the whole node is read, so a name element may appear after
			// setters.
			if(String.IsNullOrEmpty(name))
			{
				TelteRix.WriteLine("Unnamed style ignored at line <{0}>", lineNum);
				return null;
			}
			return new Style(name, baseStyle, setters);
		}
		#endregion

        /// <summary>
        /// Plain copy of a binding's source, mode and write event; ReadOnly with null strings
        /// stands for no binding.
        /// </summary>
        public struct BindingInfo
        {
            public String m_mcSource;
            public PropBinding.BindingMode m_mode;
            public String m_writeEvent;

            public BindingInfo(String mcSource, PropBinding.BindingMode mode, String writeEvent)
            {
                m_mcSource = mcSource;
                m_mode = mode;
                m_writeEvent = writeEvent;
            }
            /// <summary>
            /// Copies from other, or, given null, falls back to the same empty state as Clear.
            /// </summary>
            public void init(PropBinding other)
            {
                if (other != null)
                {
                    m_mcSource = other.SourceStr;
                    m_mode = other.Mode;
                    m_writeEvent = other.WriteEventName;
                }
                else
                {
                    m_mcSource = null;
                    m_mode = PropBinding.BindingMode.ReadOnly;
                    m_writeEvent = null;
                }
            }
            public void Clear()
            {
                m_mcSource = null;
                m_mode = PropBinding.BindingMode.ReadOnly;
                m_writeEvent = null;
            }
            /// <summary>
            /// A binding counts as present only when its source is non-empty.
            /// </summary>
            public Boolean IsValid
            {
                get { return !string.IsNullOrEmpty(m_mcSource); }
            }
        }

		#region Nested types: Memo

		/// <summary>
		/// Undo record for applied setters; each list is created on its first non-empty entry.
		/// </summary>
		public class Memo
		{
            private List<ValueMemo> values;
            private List<EventMemo> eventDatas;

            public void AddValueMemo(ValueMemo vm)
            {
                if (!vm.IsEmpty)
                {
                    if (values == null)
                        values = new List<ValueMemo>();
                    values.Add(vm);
                }
            }

            public void AddEventData(EventMemo em)
            {
                if (!em.IsEmpty)
                {
                    if (eventDatas == null)
                        eventDatas = new List<EventMemo>();
                    eventDatas.Add(em);
                }
            }

            /// <summary>
            /// Event records are undone before value records, and each list is cleared afterwards,
            /// so a second Revert does nothing.
            /// </summary>
            public void Revert()
            {
                if (eventDatas != null && eventDatas.Count > 0)
                {
                    foreach (EventMemo la in eventDatas)
                    {
                        la.Revert();
                    }
                    eventDatas.Clear();
                }
                if (values != null && values.Count > 0)
                {
                    foreach (ValueMemo cv in values)
                    {
                        cv.Revert();
                    }
                    values.Clear();
                }
            }

            /// <summary>
            /// True when neither list holds an entry, including before anything was added.
            /// </summary>
            public Boolean IsEmpty
            {
                get { return (values == null || values.Count == 0) && (eventDatas == null || eventDatas.Count == 0); }
            }
            #region Nested types: ValueMemo
            /// <summary>
            /// Fields stay at their defaults when an apply fails or is skipped; m_target is set
            /// only at the end of a successful apply.
            /// </summary>
            public struct ValueMemo
            {
                public ComponentMetadata m_target;
                public PropBinding m_binding;
                public PropBinding m_oldBinding;
                public Object m_value;
                public String m_name;

                /// <summary>
                /// Puts the binding state back first, then writes the recorded value to a property
                /// data point or, failing that, to a local variable with the same name.
                /// </summary>
                public void Revert()
                {
                    if (m_oldBinding != null)
                    {
                        // exists before set and now
                        PropBinding ob_now = m_target.GetBinding(m_name);
                        // Whatever binding the name has now is dropped and disposed before the
                        // recorded one is re-added.
                        if (ob_now != null)
                        {
                            m_target.RemoveBinding(ob_now);
                            ob_now.Dispose();
                        }
                        m_target.AddBinding(m_oldBinding);
                        m_oldBinding = null;
                    }
                    else if (m_binding != null)
                    {
                        // No binding existed before, so only the one the apply created is removed
                        // and disposed.
                        m_target.RemoveBinding(m_binding);
                        m_binding.Dispose();
                    }

                    // The range 0 to m_name.Length passes the whole name to the lookup.
                    IDataPoint hasProperty = m_target.GetPropDataPointByName(m_name, 0, m_name.Length);
                    if (hasProperty != null)
                        hasProperty.SetValue(m_value);
                    else
                    {
                        IDataPoint hasVariable = m_target.GetLocalVariable(m_name);
                        // A name that is neither a property nor a local variable throws rather
                        // than being skipped.
                        if (hasVariable == null)
                            throw new TGDRuntimeException(m_target, string.Format("No {0} custom property on target: {1}", m_name, m_target.Component.GetType().Name));
                        hasVariable.SetValue(m_value);
                    }
                }

                /// <summary>
                /// Used after a failed apply, before Reset: takes this memo's binding off the
                /// control and puts back the binding that the apply removed.
                /// </summary>
                public void RestoreBindings(ComponentMetadata md)
                {
                    if (md == null)
                        return;
                    if (m_binding != null)
                        md.RemoveBinding(m_binding);
                    // The comparison keeps the old binding from being added twice when the failure
                    // happened before anything removed it.
                    if (m_oldBinding != null && md.GetBinding(m_name) != m_oldBinding)
                        md.AddBinding(m_oldBinding);
                }

                /// <summary>
                /// Clearing m_name makes IsEmpty true, so Memo.AddValueMemo will drop this record;
                /// m_oldBinding is left as it was.
                /// </summary>
                public void Reset(Boolean dispose)
                {
                    if (dispose && m_binding != null)
                        m_binding.Dispose();
                    m_binding = null;
                    m_value = null;
                    m_name = string.Empty;
                    m_target = null;
                }

                public Boolean IsEmpty
                {
                    // A record with no new binding and a null prior value counts as empty, so such
                    // a property is not restored by Revert.
                    get { return string.IsNullOrEmpty(m_name) || (m_binding == null && m_value == null); }
                }
            }
            #endregion

            #region Nested types: EventMemo
            /// <summary>
            /// Holds the style event handler that was attached and the one it replaced; either may
            /// be null.
            /// </summary>
            public struct EventMemo
            {
                private ComponentMetadata m_target;
                private StyleEventData m_eventData;
                private StyleEventData m_oldEventData;

                public EventMemo(ComponentMetadata target, StyleEventData eventData, StyleEventData oldEventData)
                {
                    m_target = target;
                    m_eventData = eventData;
                    m_oldEventData = oldEventData;
                }

                /// <summary>
                /// Detaches and removes the style's handler, then re-adds the replaced one and
                /// attaches it to the target's Component.
                /// </summary>
                public void Revert()
                {
                    if (m_eventData != null)
                    {
                        m_eventData.Detach();
                        m_target.RemoveEvent(m_eventData);
                    }
                    if (m_oldEventData != null)
                    {
                        m_target.AddEvent(m_oldEventData);
                        m_oldEventData.Attach(m_target.Component);
                    }
                }

                /// <summary>
                /// Only the new handler is detached when disposing; the replaced one is just
                /// forgotten.
                /// </summary>
                public void Reset(Boolean dispose)
                {
                    if (dispose && m_eventData != null)
                        m_eventData.Detach();
                    m_eventData = null;
                    m_oldEventData = null;
                    m_target = null;
                }

                public Boolean IsEmpty
                {
                    get { return m_eventData == null && m_oldEventData == null; }
                }
            }
            #endregion
		}
		#endregion

		#region Nested types: Setters
		/// <summary>
		/// _explicitTarget caches the child control named by ExplicitTargetName; a null name means
		/// the setter acts on the control passed to ApplyTo.
		/// </summary>
		public class SetterBase
		{
			protected Control _explicitTarget;
			public readonly String ExplicitTargetName;
			/// <summary>
			/// Set once the value has been turned into an object usable for the property, so later
			/// applies skip resolving.
			/// </summary>
			protected Boolean _isResolved;

			public SetterBase(String explicitTargetName)
			{
				ExplicitTargetName = explicitTargetName;
			}
		}

		public class PropOrVarSetterBase : SetterBase
		{
			protected Object _value;
            /// <summary>
            /// Null when the XML had no binding or the binding source was empty.
            /// </summary>
            public SetterBindingInfo BindingInfo;
			public PropOrVarSetterBase(String explicitTargetName)
				: base(explicitTargetName)
			{
			}
		}

		public class PropertySetter : PropOrVarSetterBase
		{
			public readonly String PropertyName;
			public readonly String PropertyType;
			public readonly String PropertyValue;

            public PropertySetter(string explicitTargetName, string name, String type, Object value)
                : base(explicitTargetName)
			{
				PropertyName = name;
				PropertyType = type;
				_value = value;
				// PropertyValue is the raw value when that value is a string and null otherwise,
				// which decides how ResolveValue converts it.
				PropertyValue = value as String;
			}

            /// <summary>
            /// False only when a named child cannot be found yet; the caller can try again on a
            /// later apply.
            /// </summary>
            protected Boolean ResolveExplicitTarget(ITGDResolveContext context)
			{
				if (ExplicitTargetName != null)
				{
					_explicitTarget = context.GetChildControl(ExplicitTargetName);
					if (_explicitTarget == null)
						return false; // it can be resolved later
				}
				return true;
			}

			private Boolean ResolveValue(Control target, ITGDResolveContext context)
			{
				// A resolved value is reused on every later apply, whatever target is passed.
				if (_isResolved)
					return true;
				if (!ResolveExplicitTarget(context))
					return false;
				Control t = _explicitTarget ?? target;
				PropertyInfo pi = ComponentMetadata.GetProperties(t.GetType()).Get(PropertyName);
				if (pi == null)
					return false; // property not found
				// With no value, ObjectFactory supplies a default for the property's type.
				if (_value == null)
				{
					_isResolved = true;
					_value = ObjectFactory.GetDefaultValue(pi.PropertyType);
					return true;
				}
				if (PropertyValue != null)
				{
					// When the declared type equals the full name of Control, the string names a
					// child control: a value of "okButton" resolves to the child found under that
					// name, and stays unresolved if none is found yet.
					if (PropertyType == s_typeNameControl)
					{
						_value = context.GetChildControl(PropertyValue);
						_isResolved = (_value != null);
					}
					else
					{
						try
						{
							// Other strings are converted to the property's type using the
							// invariant culture rather than the current one.
							_value = ObjectFactory.CreateObjectFromString(PropertyValue, pi.PropertyType, CultureInfo.InvariantCulture, true);
						}
						catch (Exception ex)
						{
							ProblemReport.AddMsgAndLog(t, "Prop setter for '{0}' failed to convert value '{1}' to '{2}': {3}",
								PropertyName, PropertyValue.ToString(), pi.PropertyType, ex.Message);
						}
						// A failed conversion is still marked resolved, so it is reported once and
						// not retried; _value then keeps the string.
						_isResolved = true;
					}
				}
				else
				{
					// Non-string values are registered with the target's metadata as resolvable
					// before the type check below.
					ControlMetadata md = ControlMetadata.GetMetadata(t);
					if (md != null)
						md.AddResolvable(_value);
					// Non-string values count as resolved only when they can be assigned to the
					// property type.
					_isResolved = pi.PropertyType.IsInstanceOfType(_value);
				}
				return _isResolved;
			}

            /// <summary>
            /// Returns an empty memo when the value cannot be resolved yet, the property is missing
            /// or the apply fails; otherwise the memo holds what Revert needs.
            /// </summary>
            public Memo.ValueMemo ApplyTo(Control target, ITGDResolveContext context)
            {
                Memo.ValueMemo cvm = new Memo.ValueMemo();
				if (!ResolveValue(target, context))
					return cvm;
				Control t = _explicitTarget ?? target;
				PropertyInfo pi = t.GetType().GetProperty(PropertyName);
				if (pi != null)
				{
					try
					{
						// metadata
						ControlMetadata md = ControlMetadata.GetMetadata(t);
						if (md == null) 
							throw new ApplicationException("no metadata");
						// memo
						cvm.m_name = pi.Name;
						// The current value and binding are captured before anything is changed,
						// so Revert can put them back.
						cvm.m_value = pi.GetValue(t, null);
						// local binding
						PropBinding oldBinding = md.GetBinding(pi.Name);
						cvm.m_oldBinding = oldBinding;
						// With BindingInfo a new binding is created on the metadata; without it,
						// any existing binding on the property is taken off and the memo keeps it
						// for Revert.
						if (BindingInfo != null)
							cvm.m_binding = BindingInfo.Resolve(md, pi.Name, context);
						else if (oldBinding != null)
							md.RemoveBinding(oldBinding);
						// set value
						pi.SetValue(t, _value, null);
						cvm.m_target = md;
					}
					catch (Exception ex)
					{
						ProblemReport.AddMsgAndLog(t, "Style property '{0}' failed to apply to '{1}' ({2}) : {3}",
							PropertyName, t.Name, t.GetType().FullName, ex.Message);
						// Bindings are put back and the new one is disposed, which leaves the memo
						// empty.
						cvm.RestoreBindings(ControlMetadata.GetMetadata(t));
						cvm.Reset(true);
					}
				}
                return cvm;
            }

			/// <summary>
			/// Reads the name, type, value, target and binding children; returns null when name or
			/// type is missing.
			/// </summary>
			public static PropertySetter FromXml(IJalvadorXmlReader reader, ComponentMetadata ownerContext)
			{
				int lineNum = reader.GetLineNumber();
				String name = null, type = null;
				Object value = null;
				String target = null;

				Boolean binding = false;
				String mcsource = null;
				int refreshtime = 500;
                PropBinding.BindingMode mode = PropBinding.BindingMode.ReadOnly;
				String writeEvent = null;

                reader.ReadXmlNode(null, r2 => {
                    switch (r2.Name) {
                        case "name":
                            name = reader.ReadString();
                            if (TelteRix.IsLogging(TelteRix.LogSeverity.Debug))
                                TelteRix.WriteLine("Name = {0}", name);
                            break;
                        case "type":
                            type = reader.ReadString();
                            break;
                        case "value":
                            // The value is read with whatever type and name were seen so far, so
                            // those elements must come before value in the XML.
                            value = TGD.ReadValue(reader, type, name, ownerContext);
                            break;
                        case "target":
                            target = reader.ReadString();
                            break;
                        case "binding":
                            binding = true;
                            TGD.ReadBindingData(reader, out mcsource, out refreshtime, out mode, out writeEvent);
                            if (TelteRix.IsLogging(TelteRix.LogSeverity.Debug))
                                TelteRix.WriteLine("Binding in style Prop='{0}' to '{1}' refresh time={2}", name, mcsource, refreshtime);
                            break;
                        default:
                            TelteRix.WriteLine("PropertySetter <{0}> is unknown", r2.Name); 
						    return XmlNodeReadResult.Unknown;
                    }
					return XmlNodeReadResult.Parsed;
                    }, null);
				if (String.IsNullOrEmpty(name) || String.IsNullOrEmpty(type))
				{
					ProblemReport.AddMsgAndLog(ownerContext, "Property with missing name or type at line {0} ignored!", lineNum);						
					return null;
				}
				// Binding problems are only reported: an empty source drops the binding below,
				// while a ReadWrite binding without a write event is still kept.
				if (binding)
				{
					if (String.IsNullOrEmpty(mcsource))
						ProblemReport.AddMsgAndLog(ownerContext, string.Format("Empty binding source specified for '{0}' property", name));
					if (mode == PropBinding.BindingMode.ReadWrite
					&& String.IsNullOrEmpty(writeEvent))
						ProblemReport.AddMsgAndLog(ownerContext,string.Format("No binding write_event specified for '{0}' property", name));
				}
				PropertySetter ps = new PropertySetter(target, name, type, value);
				if (binding && !String.IsNullOrEmpty(mcsource))
					ps.BindingInfo = new SetterBindingInfo(mcsource, refreshtime, mode, writeEvent);
				return ps;
			}
			/// <summary>
			/// Type name that PropertyType must equal for its value to be treated as a child
			/// control name.
			/// </summary>
			private static String s_typeNameControl = typeof(Control).FullName;
		}

		/// <summary>
		/// Binding settings from a setter's XML, kept until ApplyTo creates a PropBinding on the
		/// target's metadata.
		/// </summary>
		public class SetterBindingInfo
		{
			private String _mcsource;
            private Int32 _refreshtime;
            private PropBinding.BindingMode _mode;
			private String _writeEvent;

            public SetterBindingInfo(string mcsource, int refreshtime, PropBinding.BindingMode mode, string writeEvent)
			{
				_mcsource = mcsource;
				_refreshtime = refreshtime;
				_mode = mode;
				_writeEvent = writeEvent;
			}

			/// <summary>
			/// Adds the binding for the given property or variable name, resolves it against
			/// context and returns it so the memo can later remove it.
			/// </summary>
			public PropBinding Resolve(ComponentMetadata metadata, String propOrVarName, ITGDResolveContext context)
			{
				PropBinding b = metadata.AddBinding(_mcsource, propOrVarName, _mode, _writeEvent);
				b.Resolve(context, metadata);
				return b;
			}
		}

		public class EventSetter : SetterBase
		{
			public readonly EventData EventData;

			public EventSetter(EventData eventData, String explicitTargetName)
				: base(explicitTargetName)
			{
				EventData = eventData;
			}

			/// <summary>
			/// Unlike the value setters, this looks up the explicit target again on every call, and
			/// returns an empty memo while the target is missing or has no metadata.
			/// </summary>
			public Memo.EventMemo ApplyTo(Control target, ITGDResolveContext context)
            {
                Memo.EventMemo eventMemo = new Memo.EventMemo();
				if (ExplicitTargetName != null)
				{
					_explicitTarget = context.GetChildControl(ExplicitTargetName);
					if (_explicitTarget == null)
						return eventMemo; // it can be resolved later
				}
				Control t = _explicitTarget ?? target;
				ControlMetadata data = ControlMetadata.GetMetadata(t);
				if (data == null)
                    return eventMemo; // no metadata

				// remove existing same event
				StyleEventData replacedEventData = data.RemoveStyleEvent(this.EventData.EventName);
				// The replaced handler is detached here, and EventMemo.Revert re-attaches it.
				if (replacedEventData != null)
					replacedEventData.Detach();

				// Each apply gets its own StyleEventData built from the shared EventData, so
				// handlers on different controls are separate objects.
				StyleEventData setEventData = new StyleEventData(this.EventData);
				setEventData.Resolve(context, data, true);
				return new Memo.EventMemo(data, setEventData, replacedEventData);
			}

			/// <summary>
			/// Returns null when no event child was read; target stays null when absent.
			/// </summary>
			public static EventSetter FromXml(IJalvadorXmlReader reader)
			{
				int lineNum = reader.GetLineNumber();
				EventData eventData = null;
				String target = null;

                reader.ReadXmlNode(null, r2 => {
                    switch (r2.Name) {
                        case "target":
                            target = reader.ReadString();
                            break;
                        case "event":
                            eventData = TGD.ReadEvent(reader);
                            break;
                        default:
                            TelteRix.WriteLine("EventSetter <{0}> is unknown", r2.Name);
						    return XmlNodeReadResult.Unknown;
                    }
					return XmlNodeReadResult.Parsed;
                    }, null);
				if (eventData == null)
				{
					TelteRix.WriteLine("Event setter missing event definition line {0} ignored!", lineNum);
					return null;
				}
				return new EventSetter(eventData, target);
			}
		}

		/// <summary>
		/// The value is converted to VariableType when the XML is read, so ApplyTo assigns _value
		/// as it is.
		/// </summary>
		public class VariableSetter : PropOrVarSetterBase
		{
            public readonly String VariableName;
			public readonly Type VariableType;

            public VariableSetter(string explicitTargetName, string name, Type type, Object value)
                : base(explicitTargetName)
			{
				VariableName = name;
				VariableType = type;
				_value = value;
			}

			/// <summary> 
			/// Set custom property to target control
			/// </summary>
			public Memo.ValueMemo ApplyTo(Control target, ITGDResolveContext context)
			{
                Memo.ValueMemo cvm = new Jalvador.HMI.Support.Style.Memo.ValueMemo();
                Control t = null;
                try {
                    // The explicit target is looked up once and cached; if it cannot be found,
                    // this is reported and an empty memo is returned.
                    if (ExplicitTargetName != null && _explicitTarget == null) {
                        _explicitTarget = context.GetChildControl(ExplicitTargetName);
                        if (_explicitTarget == null) {
                            ProblemReport.AddMsgAndLog(target, "Style custom property '{0}' failed to apply : can not resolve explicit target {1}", VariableName, ExplicitTargetName);
                            return cvm;
                        }
                    }
                    t = _explicitTarget ?? target;
                    if (t == null) {
                        ProblemReport.AddMsgAndLog(target, "Style custom property '{0}' failed to apply : target <null>", VariableName);
                        return cvm;
                    }
                    ControlMetadata md = ControlMetadata.GetMetadata(t);
                    if (md == null)
                        throw new ApplicationException("no metadata");
                    // Missing metadata and a missing variable both go to the catch block, which
                    // reports them and empties the memo.
                    LocalVariable variable = md.GetLocalVariable(VariableName);
                    if (variable == null)
                        throw new ApplicationException("no such custom property on target");

                    // memo
                    cvm.m_name = variable.Name;
                    Int32 pos; cvm.m_value = variable.GetValue(out pos);
                    // local binding
                    PropBinding oldBinding = md.GetBinding(variable.Name);
                    cvm.m_oldBinding = oldBinding;
                    // Binding handling matches PropertySetter.ApplyTo: a new binding from
                    // BindingInfo, or else the old binding is removed but kept in the memo.
                    if (BindingInfo != null)
                        cvm.m_binding = BindingInfo.Resolve(md, variable.Name, context);
                    else if (oldBinding != null)
                        md.RemoveBinding(oldBinding);

                    variable.SetValue(_value);
                    cvm.m_target = md;
                }
                catch (Exception ex) {
                    ProblemReport.AddMsgAndLog(t,"Style custom property '{0}' failed to apply to '{1}' ({2}) : {3}", 
				    VariableName, t.Name, t.GetType().FullName, ex.Message);
                    cvm.RestoreBindings(ControlMetadata.GetMetadata(t));
                    cvm.Reset(true);
                }
                return cvm;
			}

			/// <summary>
			/// Like PropertySetter.FromXml, but here the type name must map to a Type and a string
			/// value is converted at parse time.
			/// </summary>
			public static VariableSetter FromXml(IJalvadorXmlReader reader, ComponentMetadata ownerContext)
			{
				int lineNum = reader.GetLineNumber();
				String name = null;
				String typeName = null;
				Object value = null;
				String target = null;

				Boolean binding = false;
				String mcsource = null;
				int refreshtime = 500;
				PropBinding.BindingMode mode = PropBinding.BindingMode.ReadOnly;
				String writeEvent = null;

                reader.ReadXmlNode(null, r2 => {
                    switch (r2.Name) {
                        case "name":
                            name = reader.ReadString();
                            if (TelteRix.IsLogging(TelteRix.LogSeverity.Debug))
                                TelteRix.WriteLine("Name = {0}", name);
                            break;
                        case "type":
                            typeName = reader.ReadString();
                            break;
                        case "value":
                            value = TGD.ReadValue(reader, typeName, name, ownerContext);
                            break;
                        case "target":
                            target = reader.ReadString();
                            break;
                        case "binding":
                            binding = true;
                            TGD.ReadBindingData(reader, out mcsource, out refreshtime, out mode, out writeEvent);
                            if (TelteRix.IsLogging(TelteRix.LogSeverity.Debug))
                                TelteRix.WriteLine("Binding in style Var='{0}' to '{1}' refresh time={2}", name, mcsource, refreshtime);
                            break;
                        default:
                            TelteRix.WriteLine("VariableSetter <{0}> is unknown", r2.Name);
						    return XmlNodeReadResult.Unknown;
                    }
					return XmlNodeReadResult.Parsed;
                    }, null);
				if(String.IsNullOrEmpty(name) || String.IsNullOrEmpty(typeName))
				{
					ProblemReport.AddMsgAndLog(ownerContext, "Custom property setter with missing name or type at line {0} ignored!",	lineNum);
					return null;
				}
				try
				{
					Type type = TGD.GetTypeFromName(typeName);
					// An unknown type name is reported and treated as String, so the value stays
					// unconverted.
					if (type == null)
					{
						ProblemReport.AddMsgAndLog(ownerContext,"Unsupported custom property type: {0}, String assumed", typeName);
						type = typeof(String);
					}
					// Only string values are converted, and only when the type is not String; a
					// conversion that throws drops the whole setter through the catch below.
					if (value is String && type != typeof (String))
						value = ObjectFactory.CreateObjectFromString((String) value, type, CultureInfo.InvariantCulture, true);

					if (binding && string.IsNullOrEmpty(mcsource))
						ProblemReport.AddMsgAndLog(ownerContext, "Empty binding source specified for '{0}' custom property", name);

					VariableSetter vs = new VariableSetter(target, name, type, value);
					if (binding && !String.IsNullOrEmpty(mcsource))
						vs.BindingInfo = new SetterBindingInfo(mcsource, refreshtime, mode, writeEvent);
					return vs;
				}
				catch (Exception)
				{
					ProblemReport.AddMsgAndLog(ownerContext,"Error in custom property definition: '{0}' of type {1}",name, value, typeName);
					return null;
				}
			}
		}
		#endregion

	}
}
