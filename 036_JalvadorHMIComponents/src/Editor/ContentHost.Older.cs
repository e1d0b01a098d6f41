/*
 * Wraps a live content object in an editor Control and exposes its properties, events, user
 * variables and styles as member host objects that the editor edits, validates and walks by path.
 * After construction, InitMemberHosts or CopyMemberHosts fills the property and event host lists.
 * ApplyPropertyValue, ApplyEventValue and CreateVariable then load saved descriptor data into
 * them, and names with no matching host are kept in _originalType. CreateDescriptor reverses the
 * trip: it turns hosts, variables, styles, kept unknown members and child hosts into a
 * ComponentDescriptor. Setters for variables, styles, action lists and bindings share the owning
 * HMIEditorControl, recording undo actions while it collects undo and marking the page modified.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
using Jalvador.BaseLib;
using Jalvador.HMIComponents.Editor.Undo;
using Jalvador.HMIComponents.Properties;
using Jalvador.TGDLib;
using static Jalvador.TGDLib.TGDData;


namespace Jalvador.HMIComponents.Editor
	{
	[DebuggerDisplay("{ContentName}")]
	public abstract partial class ContentHost : Control, IStyleSupport, IContentHost, IValidatable, IValid, IPathNode, IControlComponent, INotifyPropertyChanged, INamed
		{
		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// The CallerMemberName attribute fills in the calling member's name, so a property setter
		/// can call this without an argument.
		/// </summary>
		protected virtual void NotifyPropertyChanged ([CallerMemberName] string propertyName = null)
			{
			if (PropertyChanged != null)
				PropertyChanged (this, new PropertyChangedEventArgs (propertyName));
			}

		#endregion
		#region Properties

		public string ComponentName
			{
			get { return ContentName; }
			}

		string INamed.Name
			{
			get { return ContentName; }
			}

		/// <summary>
		/// Gets an enumerable list of the property hosts in this host.
		/// </summary>
		public IEnumerable<PropertyHost> PropertyHosts
			{
			get { return _propertyHosts; }
			}

		/// <summary>
		/// Fired when the list of property hosts changes
		/// </summary>
		public event EventHandler PropertyHostsChanged;

		/// <summary>
		/// Fires the PropertyHostsChanged event.
		/// </summary>
		private void FirePropertyHostsChanged ()
			{
			if (PropertyHostsChanged != null)
				PropertyHostsChanged (this, EventArgs.Empty);
			}

		/// <summary>
		/// Gets an enumerable list of the event hosts in this host.
		/// </summary>
		public IEnumerable<EventHost> EventHosts
			{
			get { return _eventHosts; }
			}

		/// <summary>
		/// Fired when the list of event hosts changes
		/// </summary>
		public event EventHandler EventHostsChanged;

		/// <summary>
		/// Fires the EventHostsChanged event.
		/// </summary>
		private void FireEventHostsChanged ()
			{
			if (EventHostsChanged != null)
				EventHostsChanged (this, EventArgs.Empty);
			}

		/// <summary>
		/// Gets the list of user-defined variables associate with this content host.
		/// </summary>
		public IEnumerable<UserVariable> Variables
			{
			// The getter hands out the live list that the setter, CopyMemberHosts and
			// CreateVariable change in place.
			get { return _userVariables; }
			// The list object is kept and only its contents are replaced. Undo recording, the
			// page-modified flag and PropertyChanged run only when the reference differs, but
			// VariablesChanged is raised on every assignment.
			set
				{
				if (this._userVariables != value)
					{
                    HMIEditorControl editor = _editor;
                    if (editor.IsCollectingUndo)
						{
						editor.AddUndoAction (new UndoVariablesChanged (editor, this.Name, this._userVariables, value));
						}
					// A null value leaves the list empty rather than null, so VariableCount and
					// the lookups keep working.
					this._userVariables.Clear ();
					if (value != null)
						this._userVariables.AddRange (value);
                    editor.IsPageModified = true;
					NotifyPropertyChanged ("Variables");
					}

				FireVariablesChanged ();
				}
			}

		public int VariableCount
			{
			get { return _userVariables.Count; }
			}

		/// <summary>
		/// Fired when the list of user variables changes.
		/// </summary>
		public event EventHandler VariablesChanged;

		/// <summary>
		/// Fires the VariablesChanged event.
		/// </summary>
		private void FireVariablesChanged ()
			{
			if (VariablesChanged != null)
				VariablesChanged (this, EventArgs.Empty);
			}

		/// <summary>
		/// Gets an enumerable of the content hosts contained in this instance.
		/// </summary>
		public virtual IEnumerable<ContentHost> Children
			{
			// Only direct child controls that are ContentHost instances count, so other controls
			// inside this one are skipped.
			get { return this.Controls.OfType<ContentHost>(); }
			}

		public new HMIEditorControl Editor
			{
			get { return _editor; }
			}

		public object Content
			{
			get { return _content; }
			}

		public bool IsPopup
			{
			get { return _isPopup; }
			set { _isPopup = value; }
			}

		#endregion

		#region Public Methods

		/// <summary>
		/// Lists are created before the argument checks. The editor must be non-null and is used
		/// without further checks by the Variables, Styles and style-editing members.
		/// </summary>
		public ContentHost (HMIEditorControl editor, object content, string hostName, string originalAssemblyName, string originalTypeName)
			{
			_propertyHosts = new List<PropertyHost> ();
			_eventHosts = new List<EventHost> ();
			_userVariables = new List<UserVariable> ();
			_propertyBinders = new List<PropertyBinder> ();
			// Every visual effect is allowed until AllowedVisualEffects is narrowed.
			_allowedVisualEffects = VisualEffect.All;
			_styles = new List<Style> ();
			_originalType = new ComponentDescriptor ();

			if (editor == null)
				throw new ArgumentNullException ("editor");

			this._editor = editor;

			if (content == null)
				throw new ArgumentNullException ("content");

			if (string.IsNullOrEmpty (originalTypeName))
				throw new ArgumentException ("originalTypeName");

			this._content = content;
			_propertyValueService = editor.PropertyValueService;

			// An empty host name takes the next number from the shared static counter, which
			// starts at 1, giving "host_1", "host_2" and so on across all hosts.
			this.Name = string.IsNullOrEmpty (hostName)
							? string.Format ("host_{0}", _hostID++)
							: hostName;


			// The dummy check uses the runtime type of the content, while the type names passed in
			// are stored separately and later written back by CreateDescriptor.
			this._isDummy = IsDummyType (content.GetType ().FullName);
			this._originalType.AssemblyName = originalAssemblyName;
			this._originalType.ControlType = originalTypeName;

			// special code to notify the dummy control of unknown nature
			if (this._isDummy)
				{
				// The Message property is set through reflection and only when the dummy content
				// has one.
				var propInfo = content.GetType ().GetProperty ("Message");
				if (propInfo != null)
					propInfo.SetValue (content, Property.ShortTypeName (originalTypeName), null);
				}
			}

		/// <summary>
		/// The content, original type and value service are dropped, and every property binder is
		/// disposed.
		/// </summary>
		protected override void Dispose (bool disposing)
			{
			_content = null;
			_originalType = null;
			_propertyValueService = null;

			if (_propertyBinders?.Any () == true)
				{
				// The binders are copied and the list is cleared before disposing them, so the
				// loop never runs over the list it empties.
				var array = _propertyBinders.ToList ();
				_propertyBinders.Clear ();
				foreach (PropertyBinder binder in array)
				    binder.Dispose ();
				}

			base.Dispose (disposing);
			}

		/// <summary>
		/// Rebuilds both host lists from the TGT enumeration of the content, creating one
		/// PropertyHost or EventHost for each member it reports.
		/// </summary>
		public void InitMemberHosts (TGT tgt)
			{
			if (tgt == null)
				throw new ArgumentNullException ("tgt");

			// Clearing first means a second call replaces the hosts instead of adding duplicates.
			_propertyHosts.Clear ();
			tgt.EnumeratePropertiesOf (this._content,
									  (Jalvador.TGDLib.Component component, Property property, PropertyDescriptor pd) =>
										  {
										  _propertyHosts.Add (new PropertyHost (this, pd, property));
										  return true;
										  });
			_eventHosts.Clear ();
			tgt.EnumerateEventsOf (this._content,
								  (Jalvador.TGDLib.Component component, Event ev, EventDescriptor ed) =>
									  {
									  _eventHosts.Add (new EventHost (this, ed, ev));
									  return true;
									  });

			// The change events are raised only after both lists are rebuilt, so handlers see a
			// consistent host.
			FirePropertyHostsChanged ();
			FireEventHostsChanged ();
			}

		/// <summary>
		/// Copies the member hosts from another content host.
		/// </summary>
		public void CopyMemberHosts (ContentHost host)
			{
			if (host == null)
				throw new ArgumentNullException ("host");

			// The exact runtime types must match; content of a subclass is rejected too.
			if (host.Content.GetType () != this.Content.GetType ())
				throw new ArgumentException (
					Localizable.StrCopyingHostedContentOfDifferentType, "host");

			_propertyHosts.Clear ();
			foreach (PropertyHost ph in host.PropertyHosts)
				_propertyHosts.Add (ph.CloneFor (this));

			_eventHosts.Clear ();
			foreach (EventHost eh in host.EventHosts)
				_eventHosts.Add (eh.CloneFor (this));

			// Variables are cloned as well, but only the two host-list events are raised below,
			// and no undo is recorded.
			_userVariables.Clear ();
			foreach (UserVariable uv in host._userVariables)
				_userVariables.Add (uv.CloneFor (this));

			_isPopup = host.IsPopup;

			FirePropertyHostsChanged ();
			FireEventHostsChanged ();
			}

		/// <summary>
		/// SingleOrDefault returns null when nothing matches and throws InvalidOperationException
		/// if two hosts share the name; the same holds for the event and variable lookups below.
		/// </summary>
		public PropertyHost GetPropertyHost (string propName)
			{
			return PropertyHosts.SingleOrDefault (ph => ph.Descriptor.Name == propName);
			}

		public EventHost GetEventHost (string eventName)
			{
			return EventHosts.SingleOrDefault (ph => ph.Descriptor.Name == eventName);
			}

		public UserVariable GetVariable (string variableName)
			{
			return Variables.SingleOrDefault (uv => uv.Name == variableName);
			}

		internal PropertyBinder GetPropertyBinder (string propName)
			{
			if (this._propertyBinders != null)
				return this._propertyBinders.SingleOrDefault (pb => pb.Descriptor.Name == propName);
			return null;
			}

		/// <summary>
		/// Applies a property value to the content.
		/// </summary>
		public void ApplyPropertyValue (PropertyHost ph, ITGDValueHolder valueHolder, IControlContext context)
			{
			// Read-only properties and hosts whose content was released by Dispose are left
			// untouched.
			if (ph.Descriptor.IsReadOnly)
				return;

			if (_content == null)
				return;

			ph.SetFromValueHolder (valueHolder, context);
			}

		/// <summary>
		/// Applies a property value to the content.
		/// </summary>
		public virtual void ApplyPropertyValue (ComponentDescriptor.Property prop, IControlContext context)
			{
			// Looks up the host by the saved property name, writes the value, then replaces the
			// binding from the saved data.
			string propName = prop.Name;
			var ph = this.PropertyHosts.FirstOrDefault (ph_ => ph_.Descriptor.Name == propName);
			if (ph != null)
				{
				this.ApplyPropertyValue (ph, prop.Value, context);

				// The binding goes through the PropertyHost.Binding setter, so a saved property
				// without a binding clears any existing binding, and undo is recorded while the
				// editor collects undo.
				ph.Binding = CreatePropertyBindingFromTGD (ph.TGTInfo.BindingMode, prop.Binding, this.Editor);
				}
			else
				this._originalType.Properties.Add (prop.Clone ());
			}

		/// <summary>
		/// Returns null when the saved binding has no value; otherwise it builds the source from
		/// the saved MC source string and carries mode, write event and refresh time over.
		/// </summary>
		public static PropertyDataBinding CreatePropertyBindingFromTGD (HMIBindingMode allowedBindingMode, Jalvador.TGDLib.TGDData.Binding binding, HMIEditorControl editorControl)
			{
			if (binding.HasValue)
				return new PropertyDataBinding (MCSourceBase.FromTGDBinding (binding._mcSource, true),
											   binding._mode, allowedBindingMode, binding._writeEvent, binding._refreshTime);
			return null;
			}

		/// <summary>
		/// Setting this disposes all current binders. A non-null handler gets one new binder for
		/// each writable property the TypeDescriptor reports for the content, and null leaves none.
		/// </summary>
		public virtual PropertyChangedHandler ContentPropertyChanged
			{
			set
				{
				foreach (var binder in _propertyBinders)
					binder.Dispose ();
				_propertyBinders.Clear ();

				if (value != null)
					{
					foreach (var property in TypeDescriptor.GetProperties (_content).OfType<PropertyDescriptor> ())
						{
						if (!property.IsReadOnly)
							_propertyBinders.Add (new PropertyBinder (_content, property, PropertyChangedDispatcher, _propertyValueService));
						}
					}

				// Binders call PropertyChangedDispatcher, which reads this field at call time, so
				// the stored handler is what receives their notifications.
				this._propertyChangedDispatcher = value;
				}
			}

		protected virtual void PropertyChangedDispatcher (object sender, PropertyDescriptor propertyInfo, object oldValue, object newValue)
			{
			if (this._propertyChangedDispatcher != null)
				this._propertyChangedDispatcher (sender, propertyInfo, oldValue, newValue);
			}

		/// <summary>
		/// Creates a variable in the user variable list.
		/// </summary>
		public void CreateVariable (ComponentDescriptor.Variable varData, IControlContext context)
			{
			// A variable whose name already exists is ignored, so loading the same data twice adds
			// nothing.
			if (GetVariable (varData.Name) == null)
				{
				var uv = new UserVariable (
					this, varData.Name, varData.Type, varData.Value != null ? varData.Value.ConstructValue (context) : null);

				uv.Binding = CreatePropertyBindingFromTGD (HMIBindingMode.Simple, varData.Binding, this.Editor);

				// An action list is attached only when the saved ValueChanged event has actions;
				// otherwise ActionList stays unset.
				if (varData.ValueChanged.Actions.Count > 0)
					{
					var eventActionList = new EventActionList ();
					foreach (ComponentDescriptor.EventAction evAction in varData.ValueChanged.Actions)
						{
						var action = EventActionBase.FromTGDAction (evAction.Action);
						eventActionList.Actions.Add (action);
						}
					uv.ActionList = eventActionList;
					}

				// Adding straight to the list skips the Variables setter, so no undo entry,
				// page-modified flag or VariablesChanged event results.
				this._userVariables.Add (uv);
				}
			}

		/// <summary>
		/// Applies a event to the content.
		/// </summary>
		public void ApplyEventValue (ComponentDescriptor.Event ev, IControlContext context)
			{
			var evName = ev.Name;
			var eh = this.EventHosts.FirstOrDefault (e_ => e_.Descriptor.Name == evName);
			if (eh != null)
				{
				// With no saved actions the host's existing action list is left as it is.
				// Otherwise the new list goes through the ActionList setter, which may record
				// undo.
				if (ev.Actions.Count > 0)
					{
					var eventActionList = new EventActionList ();
					foreach (ComponentDescriptor.EventAction evAction in ev.Actions)
						{
						var action = EventActionBase.FromTGDAction (evAction.Action);
						eventActionList.Actions.Add (action);
						}
					eventActionList.ExtraExecTimeout = ev.ExtraExecTimeout;
					eventActionList.ContinueOnExecuteError = ev.ContinueOnExecuteError;
					eh.ActionList = eventActionList;
					}
				}
			else
				this._originalType.Events.Add (ev.Clone ());
			}

		/// <summary>
		/// Gets the value held in a property host.
		/// </summary>
		private object ValueFromControl (PropertyHost ph, object obj)
			{
			var pd = ph.Descriptor;
			// Without a value service, for example after Dispose, the value is null.
			var value = _propertyValueService?.GetValue (obj, pd);

			// hack to mask the actual password with *
			if (value != null && pd.Name.Equals ("PasswordChar"))
				return "*";
			return (object)value;
			}

		public object GetValueThroughDescriptor (PropertyDescriptor descriptor)
			{
			return _propertyValueService?.GetValue (this.Content, descriptor);
			}

		public void SetValueThroughDescriptor (object value, PropertyDescriptor descriptor)
			{
			_propertyValueService?.SetValue (this.Content, value, descriptor);
			}

		private object GetDefaultDesignValue (PropertyDescriptor pd)
			{
			// Returns the DefaultValueAttribute value of the property, or null when it has none,
			// so properties without the attribute compare against null.
			var defattrib = (DefaultValueAttribute)pd.Attributes [typeof (DefaultValueAttribute)];
			if (defattrib != null)
				return defattrib.Value;

			return null;
			}

		/// <summary>
		/// Builds a descriptor of type T from the current state, recursing into child hosts through
		/// the virtual CreateDescriptor.
		/// </summary>
		protected T CreateDescriptor<T> () where T : ComponentDescriptor, new()
			{
			T desc = new T ();
			var run = this.Content;
			var type = run.GetType ();

			// build a temporary map of descriptor in bootstrap
			Dictionary<string, ComponentDescriptor.Property>
				tofind = null;
			// If T's constructor already fills in properties, they are indexed by name so matching
			// hosts update those entries instead of adding second ones.
			if (desc.Properties.Count > 0)
				{
				tofind = new Dictionary<string, ComponentDescriptor.Property> (desc.Properties.Count);
				foreach (var property in desc.Properties)
					tofind [property.Name] = property;
				}
			foreach (var ph in this.PropertyHosts)
				{
				var propDesc = ph.Descriptor;
				ComponentDescriptor.Property propTarget = null;
				tofind?.TryGetValue (propDesc.Name, out propTarget);

				object vDefault = this.GetDefaultDesignValue (propDesc);
				object vTarget = this.ValueFromControl (ph, run);

				// Read-only properties get only their binding written, never a value.
				bool isBinded = ph.Descriptor.IsReadOnly;

				// A property is written when it is bound, or when it is writable and its current
				// value differs from the design default. For example, a writable property with
				// DefaultValue(0) and a current value of 0 is skipped unless bound, while a
				// current value of 5 is written.
				if
					(
					ph.Binding != null ||
					(
					!isBinded &&
					(
					((vTarget != null) && (vDefault == null) || (vTarget == null) && (vDefault != null)) ||
					!object.Equals (vTarget, vDefault)
					)
					)
					)
					{
					bool exists = propTarget != null;
					if (!exists)
						propTarget = new ComponentDescriptor.Property ()
									  {
									  PropertyType = propDesc.PropertyType.ToString (),
									  Name = propDesc.Name
									  };

					if (!isBinded)
						{
						// A value host, when present, supplies the saved form in place of the raw
						// value read from the control.
						if (ph.ValueHost != null)
							propTarget.Value = ph.ValueHost.ToTGDValue ();
						else
							propTarget.Value = TGDValueHolderFactory.Create (vTarget, propTarget.PropertyType);
						}

					PropertyDataBinding b = ph.Binding;
					// Binding fields are copied only when the binding has an MC source, so a
					// binding without a source saves no binding data.
					if (b != null && b.MCSource != null)
						{
						propTarget.Binding._mcSource = b.MCSource.TGDString;
						propTarget.Binding._mode = b.Mode;
						propTarget.Binding._writeEvent = b.WriteEvent;
						propTarget.Binding._refreshTime = b.RefreshTime;
						}

					if (!exists)
						desc.Properties.Add (propTarget);
					}
				}

			// Events are written only when they have an action list.
			foreach (var eh in this.EventHosts)
				{
				if (eh.ActionList != null)
					{
					var ev = new ComponentDescriptor.Event ();
					ev.Name = eh.Descriptor.Name;
					ev.ExtraExecTimeout = (uint)(eh.HasActionList ? eh.ActionList.ExtraExecTimeout : 0);
					ev.ContinueOnExecuteError = (eh.HasActionList ? eh.ActionList.ContinueOnExecuteError : false);
					foreach (EventActionBase ea in eh.ActionList.Actions)
						{
						// Each action passes through EventActionOpenKeyPad.PatchAction with the
						// content before its TGD string is taken.
						EventActionOpenKeyPad.PatchAction (Content, ea);
						ev.Actions.Add (new ComponentDescriptor.EventAction () { Action = ea.TGDString });
						}
					desc.Events.Add (ev);
					}
				}

			// Every user variable is written, whatever its value or binding.
			foreach (var uv in this._userVariables)
				{
				var varTarget = new ComponentDescriptor.Variable ();
				varTarget.Type = uv.Type.ToString ();
				varTarget.Name = uv.Name;
				varTarget.Value = TGDValueHolderFactory.Create (uv.Value, varTarget.Type);
				PropertyDataBinding b = uv.Binding;
				if (b != null && b.MCSource != null)
					{
					varTarget.Binding._mcSource = b.MCSource.TGDString;
					varTarget.Binding._mode = b.Mode;
					varTarget.Binding._writeEvent = b.WriteEvent;
					varTarget.Binding._refreshTime = b.RefreshTime;
					}
				EventActionList actionList = uv.ActionList;
				if (actionList != null && actionList.Actions.Count > 0)
					{
					foreach (EventActionBase ea in actionList.Actions)
						{
						EventActionOpenKeyPad.PatchAction (Content, ea);
						varTarget.ValueChanged.Actions.Add (new ComponentDescriptor.EventAction () { Action = ea.TGDString });
						}
					}
				desc.Variables.Add (varTarget);
				}

			desc.Name = this.ContentName;
			desc.HostName = this.Name;
			desc.ControlType = type.ToString ();
			desc.AssemblyName = LoadedAssembly.GetAssemblyName (type);
			desc.IsPopup = IsPopup;

			// The parent name is recorded only when the parent control is itself a content host.
			if (Parent is ContentHost)
				desc.Parent = ((ContentHost)Parent).ContentName;

			foreach (ContentHost ch in this.Controls.OfType<ContentHost> ())
				desc.Children.Add (ch.CreateDescriptor ());

			// Kept unknown properties and events are appended. While the host is not disposed,
			// _originalType is non-null, so the stored type and assembly names replace those taken
			// from the runtime type above.
			if (_originalType != null)
				{
				foreach (var prop in _originalType.Properties)
					desc.Properties.Add (prop.Clone ());
				foreach (var evtr in _originalType.Events)
					desc.Events.Add (evtr.Clone ());
				desc.ControlType = _originalType.ControlType;
				desc.AssemblyName = _originalType.AssemblyName;
				}

			// Styles are cloned, so later edits to the host do not change the descriptor.
			desc.Styles.AddRange (Styles.Select (s => s.Clone ()));

			return desc;
			}

		public virtual ComponentDescriptor CreateDescriptor ()
			{
			return this.CreateDescriptor<ComponentDescriptor> ();
			}

		#endregion

		#region Visual Effects handling

		/// <summary>
		/// Flags determining the allowed visual effects
		/// </summary>
		public VisualEffect AllowedVisualEffects
			{
			// Invalidate runs only on a real change, so repeated equal assignments cause no
			// repaint; the same holds for VisualEffects.
			get { return _allowedVisualEffects; }
			set
				{
				if (value != _allowedVisualEffects)
					{
					_allowedVisualEffects = value;
					Invalidate ();
					}
				}
			}

		/// <summary>
		/// Flags determining the actually applied visual effects
		/// </summary>
		public VisualEffect VisualEffects
			{
			get { return _visualEffects; }
			set
				{
				if (value != _visualEffects)
					{
					_visualEffects = value;
					Invalidate ();
					}
				}
			}

		/// <summary>
		/// An effect counts as on only when it is both applied and allowed. For example, applied
		/// 0b011 and allowed 0b010 give false for effect 0b001, because 0b011 &amp; 0b010 &amp;
		/// 0b001 is 0.
		/// </summary>
		protected bool IsVisualEffectOn (VisualEffect effect)
			{
			return (_visualEffects & _allowedVisualEffects & effect) == effect;
			}

		protected bool IsVisualEffectAllowed (VisualEffect effect)
			{
			return (_allowedVisualEffects & effect) == effect;
			}

		/// <summary>
		/// Sets or clears a visual effect.
		/// </summary>
		public void SetVisualEffect (VisualEffect effect, bool on)
			{
			// Both branches go through the VisualEffects setter, so the control repaints only when
			// the flags actually change.
			if (on)
				VisualEffects |= effect;
			else
				VisualEffects = (VisualEffect)((byte)VisualEffects & ~(byte)effect);
			}

		/// <summary>
		/// Determines if a visual effect has been applied.
		/// </summary>
		public bool HasVisualEffect (VisualEffect effect)
			{
			// Unlike IsVisualEffectOn, this ignores the allowed mask and tests only the applied
			// flags.
			return ((_visualEffects & effect) == effect);
			}

		#endregion

		#region IValidatable Members

		public virtual IEnumerable<string> PrivateValidationErrors
			{
			get { return null; }
			}

		/// <summary>
		/// DmpValidation is called with the content name, and the node always reports valid.
		/// </summary>
		public virtual bool ValidateNodeData (IValidatorContext validator, string contextControlName, SearchPath location)
			{
			this.DmpValidation (this.ContentName);
			return true;
			}

		public virtual bool ValidateAgainst (IValidatorContext validator, string contextControlName, SearchPath location = null, NodeValidationDelegate nvd = null)
			{
			return ValidatableBase.ValidateAgainst ((IValidatable)this, validator, contextControlName, location, null);
			}

		/// <summary>
		/// PropertyChanged is raised only when the value really changes.
		/// </summary>
		public virtual bool IsValid
			{
			get { return _isValid; }
			set
				{
				if (_isValid != value)
					{
					_isValid = value;
					NotifyPropertyChanged ("IsValid");
					}
				}
			}

		/// <summary>
		/// Maps a path node name to the matching child, property, event, variable or style by name.
		/// An unknown node name or no match returns null.
		/// </summary>
		public IPathNode NextPathNode (SearchPath.Node node)
			{
			var selected = node.Selected as string;
			switch (node.NodeName)
				{
				case "component":
					return Children.FirstOrDefault (ch => ch.ContentName == selected);
				case "property":
					return PropertyHosts.FirstOrDefault (ph => ph.Descriptor.Name == selected);
				case "event":
					return EventHosts.FirstOrDefault (eh => eh.Descriptor.Name == selected);
				case "variable":
					return Variables.FirstOrDefault (var => var.Name == selected);
				case "style":
					return Styles.FirstOrDefault (style => style.Name == selected);
				}
			return null;
			}
		/// <summary>
		/// Visits properties, events, variables, styles and child hosts in that order, stopping
		/// everything as soon as the handler returns Stop.
		/// </summary>
		public TraverseResult WalkChildren (NodeWalkerDelegate handler, SearchPath location)
			{
			var result = TraverseResult.Continue;
			// One path node is pushed and overwritten for each visited member, so the handler sees
			// the full path of the current member in location.
			SearchPath.Node loc = location.SafeAdd (null, null, null);

			foreach (var ph in PropertyHosts)
				{
				loc.SafeSet("property", null, ph.Descriptor.Name);
				result = handler (ph, location);
				if (result == TraverseResult.Stop)
					break;
				}

			if (result != TraverseResult.Stop)
				foreach (var eh in this.EventHosts)
					{
					loc.SafeSet ("event", null, eh.Descriptor.Name);
					result = handler (eh, location);
					if (result == TraverseResult.Stop)
						break;
					}

			if (result != TraverseResult.Stop)
				foreach (var uv in Variables)
					{
					loc.SafeSet ("variable", null, uv.Name);
					result = handler (uv, location);
					if (result == TraverseResult.Stop)
						break;
					}

			if (result != TraverseResult.Stop)
				foreach (var style in this.Styles)
					{
					loc.SafeSet ("style", null, style.Name);
					result = handler (style, location);
					if (result == TraverseResult.Stop)
						break;
					}

			if (result != TraverseResult.Stop)
				foreach (var ch in this.Children)
					{
					loc.SafeSet ("component", null, ch.ContentName);
					result = handler (ch, location);
					if (result == TraverseResult.Stop)
						break;
					}

			// The pushed node is removed again, leaving location as the caller passed it.
			if (loc != null)
				location.SafeRemoveLast ();

			return result;
			}
		#endregion

		#region IStyleSupport Members

		public IEnumerable<Style> Styles
			{
			get { return _styles; }
			set
				{
				// Assigning the same list object does nothing at all, not even raising
				// StylesChanged.
				if (_styles == value)
					return;

				// Undo is recorded and the page marked modified only when Style.MatchStyles
				// reports the new styles differ from the current ones.
				var stylesChanging = !Style.MatchStyles (_styles, value);
                HMIEditorControl editor = _editor;

				if (stylesChanging && editor.IsCollectingUndo)
					{
					editor.AddUndoAction (new UndoStylesChanged (editor, this.Name, _styles, value));
					}
				_styles.Clear ();
				if (value != null)
					_styles.AddRange (value);
                // The OR keeps an earlier modified flag set; an unchanged style set never clears
                // it.
                editor.IsPageModified |= stylesChanging;

				// StylesChanged is raised for any new list reference, even when the styles
				// matched.
				if (StylesChanged != null)
					StylesChanged (this, EventArgs.Empty);
				}
			}

		public event EventHandler StylesChanged;

		public int StyleCount
			{
			get { return _styles.Count; }
			}

		/// <summary>
		/// Linear search by Style.MatchName that also returns the position, or -1 with a null
		/// result when nothing matches.
		/// </summary>
		Style GetStyleInternal (string styleID, out int index)
			{
			int idx = 0;
			foreach (Style style in _styles)
				if (style.MatchName (styleID))
					{
					index = idx;
					return style;
					}
				else
					idx++;
			index = -1;
			return null;
			}

		/// <summary>
		/// A style whose name matches an existing one replaces it; otherwise it is appended and the
		/// page marked modified.
		/// </summary>
		public void AddStyle (Style style)
			{
			if (style == null)
				throw new ArgumentNullException (null, Localizable.StrStyleCannotBeNull);

			int index;
			var oldStyle = this.GetStyleInternal (style.Name, out index);

			if (oldStyle == null)
				{
				this._styles.Add (style);
                this._editor.IsPageModified = true;
				return;
				}

			// Replacing at the same index keeps the style order, and the page counts as modified
			// only if the two styles are not Equals.
			this._styles.RemoveAt (index);  // remove the old one
			this._styles.Insert (index, style);
            this._editor.IsPageModified |= !oldStyle.Equals (style);
			}

		/// <summary>
		/// Removal matches by name, not by reference, so any style with the same name is removed.
		/// </summary>
		public void RemoveStyle (Style style)
			{
			int index;
			GetStyleInternal (style.Name, out index);
			if (index < 0)
				return;

			_styles.RemoveAt (index);
            this._editor.IsPageModified = true;
			}

		public Style GetStyle (string styleID)
			{
			int index;
			return GetStyleInternal (styleID, out index);
			}

		/// <summary>
		/// Re-applies the styles
		/// </summary>
		internal void ReApplyStyles ()
			{
			// For each property that Property.IsCustomStyle accepts, the current value is written
			// back to the content.
			foreach (var ph in this.PropertyHosts)
			    {
				if (Property.IsCustomStyle (ph.Descriptor.Name, ph.Descriptor.PropertyType.FullName, false))
					{
					object val = this.GetValueThroughDescriptor (ph.Descriptor);
					if (val != null)
						{
                        ContentHost host = this;
						// Writing null first and then the saved value makes the second write a
						// real change, even where the content ignores assigning an equal value.
						host.SetValueThroughDescriptor (null, ph.Descriptor);
						host.SetValueThroughDescriptor (val, ph.Descriptor);
						}
					}
			    }
			}

		/// <summary>
		/// Builds a dotted path from the outermost ancestor down to this host, and depth receives
		/// the number of names.
		/// </summary>
		public string GetPath (out int depth)
			{
			int strcapacity = 0;
			List<string> names = new List<string> (8);
			Control parent = this.Parent;
			names.Add (this.ContentName);
			strcapacity = this.ContentName.Length;
			// The walk stops at the editor control or at the top of the control tree.
			while (parent != null && !(parent is HMIEditorControl))
				{
				// Ancestors that are not content hosts contribute their Text instead of a content
				// name.
				names.Add (parent is ContentHost ? ((ContentHost)parent).ContentName : parent.Text);
				strcapacity += names [names.Count - 1].Length;
				parent = parent.Parent;
				}
			depth = names.Count;
			if (names.Count == 0)
				return names [0];

			// Names are appended outermost first, each followed by a dot. For example, "Btn"
			// inside "Panel1" inside "Main" gives "Main.Panel1.Btn." with depth 3.
			var sb = new StringBuilder (strcapacity);
			for (int i = names.Count - 1; i >= 0; --i)
				{
				sb.Append (names [i]);
				sb.Append ('.');
				}
			return sb.ToString ();
			}

		#endregion

		#region  Unrecognized data handling

		/// <summary>
		/// Determines if this content host is a dummy.
		/// </summary>
		public bool IsDummy
			{
			get { return this._isDummy; }
			}

		/// <summary>
		/// Gets the list of unrecognized properties in this host.
		/// </summary>
		public List<ComponentDescriptor.Property> UnrecognizedProperties
			{
			// These return the live lists in _originalType, so callers' changes affect what
			// CreateDescriptor writes back.
			get { return this._originalType.Properties; }
			}

		/// <summary>
		/// Gets the list of unrecognized events in this host.
		/// </summary>
		public List<ComponentDescriptor.Event> UnrecognizedEvents
			{
			get { return this._originalType.Events; }
			}

		/// <summary>
		/// Gets the full type of the unrecognized component.
		/// </summary>
		public string UnrecognizedType
			{
			get
				{
				// Recognized content reports null, even though an original type name is always
				// stored.
				return this.IsDummy ? this._originalType.ControlType : null;
				}
			}

		/// <summary>
		/// Determines if a component host contains any unrecognized content, such as
		/// unknown component, properties or events.
		/// </summary>
		public bool HasUnrecognizedContent
			{
			get
				{
				// True for a dummy host or when any unknown property or event was kept during
				// loading.
				return this.IsDummy || this._originalType.Properties.Count > 0 || this._originalType.Events.Count > 0;
				}
			}

		/// <summary>
		/// Determines if a given type name is the JalvadorVisBasic type, a special type that is used to
		/// tag unknown component types.
		/// </summary>
		public static bool IsDummyType (string typeName)
			{
			// The comparison is ordinal and exact, so case or namespace differences do not match.
			return string.CompareOrdinal ("Jalvador.HMI.Controls.TVBUnknown", typeName) == 0;
			}

		#endregion

		/// <summary>
		/// Host numbering for unnamed hosts starts at 1.
		/// </summary>
		static ContentHost ()
			{
			_hostID = 1;
			}


		/// <summary>
		/// Base class of hosted content members (properties, events, etc)
		/// </summary>
		public abstract partial class MemberHost : ValidatableBase, IPathNode
			{
			/// <summary>
			/// Stores the owning host, the member descriptor and its TGT metadata, which derived
			/// hosts read back through narrower-typed properties.
			/// </summary>
			protected MemberHost (ContentHost host, MemberDescriptor descriptor, Member tgtInfo)
				{
				this.Host = host;
				this.Descriptor = descriptor;
				this.TGTInfo = tgtInfo;
				}

			public bool IsStyled
				{
				get { return _isStyled; }
				// PropertyChanged is raised only when the flag actually changes.
				set
					{
					if (_isStyled != value)
						{
						_isStyled = value;
						NotifyPropertyChanged ("IsStyled");
						}
					}
				}

			public override IEnumerable<string> PrivateValidationErrors
				{
				get { return null; }
				}
			}

		/// <summary>
		/// Encapsulates an event of the hosted content
		/// </summary>
		[DebuggerDisplay("{Descriptor.Name}")]
		public partial class EventHost : MemberHost, ITGDReferenceReporter
			{

			#region Properties
			/// <summary>
			/// The as-cast yields null if the stored descriptor is not an EventDescriptor; TGTInfo
			/// below behaves the same way.
			/// </summary>
			public new EventDescriptor Descriptor
				{
				get { return base.Descriptor as EventDescriptor; }
				}

			public new Event TGTInfo
				{
				get { return base.TGTInfo as Event; }
				}

			public EventActionList ActionList
				{
				get { return _actionList; }
				// On a reference change this records an undo action holding the old and new lists
				// while the editor collects undo, then stores the new list.
				set
					{
					if (this._actionList != value)
						{
						// A host-less member, or a host without an editor, is changed without
						// recording undo.
						HMIEditorControl editor = (Host == null) ? null : Host.Editor;
						if (editor != null && editor.IsCollectingUndo)
							{
							editor.AddUndoAction (new UndoEventActionsChanged (editor, Host.Name, Descriptor.Name, this._actionList, value));
							}
						this._actionList = value;
						NotifyPropertyChanged ("ActionList");
						// HasActionList depends on the list, so both notifications are raised
						// together.
						NotifyPropertyChanged ("HasActionList");
						}
					}
				}

			public bool HasActionList
				{
				get { return _actionList != null; }
				}

			#endregion


			/// <summary>
			/// Always returns a list: a clone of the current one, or a new empty list when none is
			/// set.
			/// </summary>
			public EventActionList GetActionListCopy ()
				{
				EventActionList copy;
				if (_actionList != null)
					copy = _actionList.Clone ();
				else
					copy = new EventActionList ();
				return copy;
				}

			public EventHost (ContentHost host, EventDescriptor descriptor, Event tgtInfo)
                : base (host, descriptor, tgtInfo)
				{
				}

			#region Public Methods

			/// <summary>
			/// The copy gets the same descriptor and metadata with the new host, and its action
			/// list is assigned to the field directly, so no undo is recorded for the clone.
			/// </summary>
			public EventHost CloneFor (ContentHost host)
				{
				var copy = new EventHost (host, this.Descriptor, this.TGTInfo);
				if (this._actionList != null)
					copy._actionList = this.GetActionListCopy ();
				return copy;
				}

			public override bool ValidateNodeData (IValidatorContext validator, string contextControlName, SearchPath location)
				{
				this.DmpValidation (Descriptor.Name);
				return true;
				}

			public override bool ValidateAgainst (IValidatorContext validator, string contextControlName, SearchPath location = null, NodeValidationDelegate nvd = null)
				{
				// An event with no actions passes validation.
				if (this.ActionList == null)
					return true;

				return this.ActionList.ValidateAgainst (validator, contextControlName, location, nvd);
				}

			/// <summary>
			/// Registers every axis system variable named by the actions' MC sources, passing
			/// whether that source is read-only.
			/// </summary>
			public virtual void ReportReferences (ITGDReferenceRegistry registry)
				{
				if (this.ActionList != null)
					{
					foreach (var action in this.ActionList.Actions)
						{
						foreach (var mcr in action.MCSourceRefs)
							{
							var mcax = mcr as MCSourceToAxis;
							if (mcax != null && mcax.HasValidSysVariableName)
								registry.RegisterAxisParam (mcax.SysVariableName, !mcax.IsEditable);
							}
						}
					}
				}

			public override IPathNode NextPathNode (SearchPath.Node node)
				{
				switch (node.NodeName)
					{
					case "@Actions":
						return this.ActionList;
					}

				return null;
				}

			/// <summary>
			/// Without an action list nothing is visited and walking continues.
			/// </summary>
			public override TraverseResult WalkChildren (NodeWalkerDelegate handler, SearchPath location)
				{
				if (this.ActionList == null)
					return TraverseResult.Continue;
				return this.ActionList.WalkChildren (handler, location);
				}
			#endregion

			}
		}
	}
