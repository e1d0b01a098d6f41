/*
 * Wraps one editor-hosted component object and exposes its properties and events as PropertyHost
 * and EventHost members, alongside user variables and styles. Data flows both ways: a host is
 * filled from a TGT via InitMemberHosts, or by cloning another host with CopyMemberHosts.
 * ApplyPropertyValue, ApplyEventValue and CreateVariable then load TGD descriptor data, and
 * CreateDescriptor writes everything back out. Descriptor entries with no matching host are parked
 * in _originalType so they survive that round trip. The shared HMIEditor records undo actions for
 * variable, style, binding, action-list and value-host edits while it is collecting them, and
 * variable and style edits also set its page-modified flag. The host and its member hosts act as
 * path nodes, so searches and validation can walk properties, events, variables and styles by
 * name.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Design;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Drawing;
using Jalvador.BaseLib;
using Jalvador.TGDLib;
using static Jalvador.TGDLib.TGDData;
using System.Reflection;
using Jalvador.HMIComponents.Editor.Undo;
using System.Linq;
using Jalvador.HMIComponents.Properties;

namespace Jalvador.HMIComponents.Editor
{
	/// <summary>
	/// Base for hosts of a single content object; subclasses supply ContentName and can extend
	/// Clear, Dispose, descriptor creation and validation.
	/// </summary>
	[DebuggerDisplay("{ContentName}")]
	public abstract class ContentHost : TGDLib.IStyleSupport, IContentHost, TGDLib.IPathNode, TGDLib.IControlComponent, TGDLib.IValidatable, Jalvador.BaseLib.INamed
	{
		#region Fields and Properties

		/// <summary>
		/// Required by the constructor; every undo record, page-modified flag and
		/// PropertyValueService read or write goes through this editor.
		/// </summary>
		protected readonly HMIEditor _editor;
		/// <summary>
		/// Handler stored by the ContentPropertyChanged setter; PropertyChangedDispatcher forwards
		/// binder notifications to it.
		/// </summary>
		protected PropertyChangedHandler _propertyChangedDispatcher;
		private object _content;
		private string _name;
		/// <summary>
		/// Rebuilt wholesale by InitMemberHosts or CopyMemberHosts, never edited one entry at a
		/// time.
		/// </summary>
		private List<PropertyHost> _propertyHosts = new List<PropertyHost>();
		protected readonly List<EventHost> _eventHosts = new List<EventHost>();
		private List<UserVariable> _userVariables = new List<UserVariable>();
		private List<PropertyBinder> _propertyBinders = new List<PropertyBinder>();
		private List<TGDLib.TGDData.Style> _styles = new List<TGDLib.TGDData.Style>();

		/// <summary>
		/// Shared by all hosts, so unnamed hosts get names numbered across the whole process, such
		/// as host_1 and then host_2.
		/// </summary>
		private static int _hostID = 1;
		/// <summary>
		/// Holds the type and assembly names passed to the constructor, plus loaded properties and
		/// events that had no matching member host; CreateDescriptor copies all of it back out and
		/// Dispose sets it to null.
		/// </summary>
		protected TGDLib.ComponentDescriptor _originalType = new TGDLib.ComponentDescriptor();
		protected bool _isPopup = false;
		private bool _isValid;
		/// <summary>
		/// True when the content is the placeholder type checked by IsDummyType.
		/// </summary>
		private bool _isDummy;

		#endregion

		#region Constructors

		/// <summary>
		/// Editor, content and a non-empty originalTypeName are required, while
		/// originalAssemblyName may be null. For example, a null hostName on the third unnamed host
		/// in the process yields the name "host_3".
		/// </summary>
		public ContentHost(HMIEditor editor, object content, string hostName, string originalAssemblyName, string originalTypeName)
		{
			if (editor == null)
				throw new ArgumentNullException("editor");
			_editor = editor;

			if (content == null)
				throw new ArgumentNullException("content");
			if (string.IsNullOrEmpty(originalTypeName))
				throw new ArgumentException("originalTypeName");

			_content = content;

			this.Name = string.IsNullOrEmpty(hostName) ? string.Format("host_{0}", _hostID++) : hostName;
			_isDummy = IsDummyType(content.GetType().FullName);

			_originalType.AssemblyName = originalAssemblyName;
			_originalType.ControlType = originalTypeName;

			// Placeholder content gets the short original type name in its Message property, if it
			// has one, so it shows what it stands in for.
			if (_isDummy) {
				PropertyInfo messageProp = content.GetType().GetProperty("Message");
				if (messageProp != null) {
					messageProp.SetValue(content, TGT.ShortTypeName(originalTypeName), null);
				}

			}
		}

		#endregion

		#region PropertyChanged Notifications

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// CallerMemberName fills in the calling property's name, so setters call this with no
		/// argument.
		/// </summary>
		protected virtual void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion

		#region Implementation of Named

		/// <summary>
		/// Both names report ContentName, not the host Name.
		/// </summary>
		public string ComponentName => this.ContentName;
		string Jalvador.BaseLib.INamed.Name => this.ContentName;

		#endregion

		#region PropertyHosts

		public IEnumerable<PropertyHost> PropertyHosts => this._propertyHosts;

		IEnumerable<IPropertyHost> IContentHost.PropertyHosts => this._propertyHosts;

		public event EventHandler PropertyHostsChanged;

		private void FirePropertyHostsChanged()
		{
			if (this.PropertyHostsChanged != null)
				this.PropertyHostsChanged(this, EventArgs.Empty);
		}

		#endregion

		#region EventHosts

		public IEnumerable<EventHost> EventHosts => this._eventHosts;

		IEnumerable<IEventHost> IContentHost.EventHosts => this._eventHosts;

		public event EventHandler EventHostsChanged;

		private void FireEventHostsChanged()
		{
			if (this.EventHostsChanged != null)
				this.EventHostsChanged(this, EventArgs.Empty);
		}

		#endregion

		#region Content, Name, IsPopup

		public HMIEditor Editor => _editor;

		public object Content => _content;

		/// <summary>
		/// Host name, used as the key in undo actions and as HostName in descriptors, and separate
		/// from ContentName.
		/// </summary>
		public string Name {
			get => _name;
			set {
				if (_name != value) {
					_name = value;
					NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Unlike Name, changing this raises no notification.
		/// </summary>
		public bool IsPopup {
			get => _isPopup;
			set { _isPopup = value; }
		}

		#endregion

		#region Declared Content Name

		/// <summary>
		/// Gets or sets the name of the content, as defined by other components.
		/// </summary>
		/// <remarks>The name returned here can be different from the one in
		/// <see cref="Name"/>, or it can be missing even if the other name
		/// is set.</remarks>
		public abstract string ContentName {
			get;
			set;
		}

		#endregion

		#region UserVariables

		/// <summary>
		/// The setter acts only when the new sequence differs. It records an undo action if
		/// collecting, replaces the list contents in place, marks the page modified and raises
		/// PropertyChanged. VariablesChanged is raised on every assignment, including unchanged
		/// ones.
		/// </summary>
		public IEnumerable<UserVariable> Variables {
			get {
				return _userVariables;
			}
			set {
				if (!VariablesEqualTo(value)) {
					var editor = _editor;
					if (editor.IsCollectingUndo) {
						editor.AddUndoAction(new UndoVariablesChanged(
							editor, this.Name, _userVariables, value));
					}
					_userVariables.Clear();
					if (value != null) {
						_userVariables.AddRange(value);
					}
					editor.IsPageModified = true;
					this.NotifyPropertyChanged();
				}
				this.FireVariablesChanged();
			}
		}

		/// <summary>
		/// Null and empty count as equal to an empty list; otherwise the comparison is
		/// order-sensitive, using UserVariable's default equality.
		/// </summary>
		private bool VariablesEqualTo(IEnumerable<UserVariable> other)
		{
			if ((other == null) || !other.Any()) {
				return _userVariables.Count == 0;
			}
			return _userVariables.SequenceEqual(other);
		}

		public int VariableCount => _userVariables.Count;

		public event EventHandler VariablesChanged;

		private void FireVariablesChanged()
		{
			if (this.VariablesChanged != null)
				this.VariablesChanged(this, EventArgs.Empty);
		}
		#endregion

		#region Disposable

		/// <summary>
		/// Dispose(false) returns at once, so finalization releases nothing.
		/// </summary>
		~ContentHost()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Only the explicit Dispose path does work. Clear runs first and goes through the
		/// Variables setter, so it can record undo. After this, Content and _originalType are null
		/// and IsDisposed is true.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposing)
				return;
			this.Clear();

			if (this._content is IDisposable) {
				(this._content as IDisposable).Dispose();
			}

			this._content = null;
			this._originalType = null;
			// Going through the setter disposes and drops every PropertyBinder.
			this.ContentPropertyChanged = null;

			IsDisposed = true;
			if (Disposed != null) {
				Disposed(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// The base version empties the variables through the Variables setter, so undo,
		/// page-modified and VariablesChanged follow that setter's rules.
		/// </summary>
		public virtual void Clear()
		{
			this.Variables = null;
		}

		public bool IsDisposed { get; private set; }

		public event EventHandler Disposed;
		#endregion

		#region Initializing

		/// <summary>
		/// Both lists are rebuilt from what the TGT reports for the content. Each new PropertyHost
		/// picks its value host from the registered creators as it is built. The change events fire
		/// only after both lists are complete.
		/// </summary>
		public void InitMemberHosts(TGT tgt)
		{
			if (tgt == null)
				throw new ArgumentNullException("tgt");

			this._propertyHosts.Clear();

			tgt.EnumeratePropertiesOf(this._content, (component, property, descriptor) => {
				this._propertyHosts.Add(new PropertyHost(this, descriptor, property));
				return true;
			});

			this._eventHosts.Clear();

			TGTExtensions.EnumerateEventsOf(tgt, this._content, (component, ev, descriptor) => {
				this._eventHosts.Add(new EventHost(this, descriptor, ev));
				return true;
			});

			this.FirePropertyHostsChanged();
			this.FireEventHostsChanged();
		}

		/// <summary>
		/// Requires content of exactly the same runtime type. The copy covers member hosts,
		/// variables, styles and IsPopup, but not Name or _originalType. Variables and styles are
		/// filled directly, so no undo is recorded, the page is not marked modified, and neither
		/// VariablesChanged nor StylesChanged fires.
		/// </summary>
		public void CopyMemberHosts(ContentHost host)
		{
			if (host == null)
				throw new ArgumentNullException("host");
			if (host.Content.GetType() != this.Content.GetType())
				throw new ArgumentException(Localizable.StrCopyingHostedContentOfDifferentType, "host");

			this._propertyHosts.Clear();
			foreach (PropertyHost h in host.PropertyHosts) {
				this._propertyHosts.Add(h.CloneFor(this));
			}

			this._eventHosts.Clear();
			foreach (EventHost h in host.EventHosts) {
				this._eventHosts.Add(h.CloneFor(this));
			}

			this._userVariables.Clear();
			foreach (UserVariable uv in host._userVariables) {
				this._userVariables.Add(uv.CloneFor(this));
			}

			this._styles.Clear();
			foreach (var style in host._styles) {
				this._styles.Add(style.Clone());
			}

			this._isPopup = host.IsPopup;

			this.FirePropertyHostsChanged();
			this.FireEventHostsChanged();
		}

		#endregion

		#region Accessing Properties

		/// <summary>
		/// Returns null when no host matches; SingleOrDefault throws if two hosts share the name.
		/// GetEventHost and GetVariable behave the same way.
		/// </summary>
		public PropertyHost GetPropertyHost(string propName)
		{
			return this.PropertyHosts.SingleOrDefault(ph => ph.Descriptor.Name == propName);
		}

		public EventHost GetEventHost(string eventName)
		{
			return this.EventHosts.SingleOrDefault(ph => ph.Descriptor.Name == eventName);
		}

		#endregion

		#region Accessing Variables

		public UserVariable GetVariable(string variableName)
		{
			return this.Variables.SingleOrDefault(uv => uv.Name == variableName);
		}

		/// <summary>
		/// Binders exist only while a ContentPropertyChanged handler is set, so this returns null
		/// otherwise.
		/// </summary>
		internal PropertyBinder GetPropertyBinder(string propName)
		{
			return _propertyBinders != null ? _propertyBinders.SingleOrDefault(pb => pb.Descriptor.Name == propName) : null;
		}

		#endregion

		#region Manipulating Values

		/// <summary>
		/// Does nothing for read-only descriptors or after disposal has nulled the content.
		/// </summary>
		public void ApplyPropertyValue(PropertyHost ph, ITGDValueHolder valueHolder, IControlContext context)
		{
			if (ph.Descriptor.IsReadOnly)
				return;
			if (this._content == null)
				return;

			ph.SetFromValueHolder(valueHolder, context);
		}

		/// <summary>
		/// Matches on the first property host with the same name, applies the value, then replaces
		/// the binding through the Binding setter, which can record undo. A property with no host
		/// is cloned into _originalType so CreateDescriptor writes it out again unchanged.
		/// </summary>
		public virtual void ApplyPropertyValue(TGDLib.ComponentDescriptor.Property prop, IControlContext context)
		{
			string propName = prop.Name;

			PropertyHost ph = PropertyHosts.FirstOrDefault(ph_ => ph_.Descriptor.Name == propName);
			
			if(ph != null)
			{
				this.ApplyPropertyValue(ph, prop.Value, context);
				ph.Binding = CreatePropertyBindingFromTGD(ph.TGTInfo.BindingMode, prop.Binding, this.Editor);
			}
			else this._originalType.Properties.Add(prop.Clone());				
		}

		/// <summary>
		/// Returns null when the TGD binding has no value, so assigning the result clears any
		/// existing binding. The allowed mode comes from the member's TGT info.
		/// </summary>
		public static PropertyDataBinding CreatePropertyBindingFromTGD(TGDLib.HMIBindingMode allowedBindingMode, Binding binding, HMIEditor editorControl)
		{
			PropertyDataBinding propBinding = null;
			if (binding.HasValue) {
				propBinding = new PropertyDataBinding(
					MCSourceBase.FromTGDBinding(binding._mcSource, true),
					binding._mode, allowedBindingMode, binding._writeEvent,
					binding._refreshTime, binding._comment);
			}
			return propBinding;
		}

		#endregion

		#region PropertyChangedHandler

		/// <summary>
		/// Every existing binder is disposed first. With a non-null handler, one PropertyBinder is
		/// built for each writable property that TypeDescriptor reports on the content, whether or
		/// not it has a PropertyHost. Each binder calls PropertyChangedDispatcher, which reads the
		/// handler stored at the end of this setter.
		/// </summary>
		public virtual PropertyChangedHandler ContentPropertyChanged {
			get {
				return _propertyChangedDispatcher;
			}
			set {
				foreach (var binder in _propertyBinders)
					binder.Dispose();
				_propertyBinders.Clear();

				if (value != null) {
					// create property binders for all properties of this object
					var properties = TypeDescriptor.GetProperties(_content);
					foreach (PropertyDescriptor propDescr in properties) {
						if (!propDescr.IsReadOnly) {
							var binder = new PropertyBinder(
								_content, propDescr,
								this.PropertyChangedDispatcher,	// call us
								_editor.PropertyValueService);
							_propertyBinders.Add(binder);
						}
					}
				}
				_propertyChangedDispatcher = value;
			}
		}

		/// <summary>
		/// Forwards to the handler current at call time, and does nothing when none is set.
		/// </summary>
		protected virtual void PropertyChangedDispatcher(object sender, PropertyDescriptor propertyInfo, object oldValue, object newValue)
		{
			if (_propertyChangedDispatcher != null)
				_propertyChangedDispatcher(sender, propertyInfo, oldValue, newValue);
		}

		#endregion

		#region Populating Descriptors

		/// <summary>
		/// A name that already exists is skipped, so the first definition wins. The value is null
		/// when the TGD variable carries none, and the binding is restricted to read-only mode. The
		/// variable is added straight to the list, so no undo, page-modified flag or
		/// VariablesChanged results.
		/// </summary>
		public void CreateVariable(TGDLib.ComponentDescriptor.Variable varData, IControlContext context)
		{
			if (this.GetVariable(varData.Name) == null) {
				var newUserVariable = new UserVariable(
					this, varData.Name, varData.Type, varData.Value?.ConstructValue(context));
				newUserVariable.Binding = CreatePropertyBindingFromTGD(
					HMIBindingMode.ReadOnly, varData.Binding, this.Editor);

				// An action list is attached only when the TGD data has actions; each action
				// string is converted through EventActionBase.FromTGDAction.
				if (varData.ValueChanged.Actions.Count > 0) {
					EventActionList actionList = new EventActionList();
					foreach (var action in varData.ValueChanged.Actions) {
						EventActionBase handler = EventActionBase.FromTGDAction(action.Action);
						actionList.Actions.Add(handler);
					}
					actionList.ExtraExecTimeout = varData.ValueChanged.ExtraExecTimeout;
					actionList.ContinueOnExecuteError = varData.ValueChanged.ContinueOnExecuteError;
					newUserVariable.ActionList = actionList;
				}

				_userVariables.Add(newUserVariable);
			}
		}

		/// <summary>
		/// An event with no actions leaves the host's existing action list untouched, and a
		/// non-empty one replaces it through the ActionList setter. Events with no matching host
		/// are cloned into _originalType.
		/// </summary>
		public void ApplyEventValue(TGDLib.ComponentDescriptor.Event ev, IControlContext context)
		{
			string evName = ev.Name;
			EventHost eh_ = EventHosts.FirstOrDefault(e_ => e_.Descriptor.Name == evName);

			if (eh_ != null) {
				string name = eh_.Descriptor.Name;
				if (ev.Actions.Count > 0) {
					var actionList = new EventActionList();
					foreach (var action in ev.Actions) {
						EventActionBase handler = EventActionBase.FromTGDAction(action.Action);
						actionList.Actions.Add(handler);
					}
					actionList.ExtraExecTimeout = ev.ExtraExecTimeout;
					actionList.ContinueOnExecuteError = ev.ContinueOnExecuteError;
					eh_.ActionList = actionList;
				}
			}

			else _originalType.Events.Add(ev.Clone());
		}

		/// <summary>
		/// Reads through the editor's PropertyValueService and yields null when there is no
		/// service.
		/// </summary>
		private object ValueFromControl(PropertyHost ph, object obj)
		{
			var pd = ph.Descriptor;
			var value = _editor.PropertyValueService?.GetValue(obj, pd);
			if (value != null && pd.Name.Equals("PasswordChar")) {
				return "*"; //Ensure original char is always saved, independently of dialog or edit box setting.
			}
			return (value);
		}
		
		/// <summary>
		/// Both accessors go through the editor's PropertyValueService and do nothing when it is
		/// null; no undo is recorded here.
		/// </summary>
		public object GetValueThroughDescriptor(PropertyDescriptor descriptor) => _editor.PropertyValueService?.GetValue(Content, descriptor);

		public void SetValueThroughDescriptor(object value, PropertyDescriptor descriptor) => _editor.PropertyValueService?.SetValue(Content, value, descriptor);

		/// <summary>
		/// Returns the DefaultValueAttribute's value, or null when the attribute is absent.
		/// </summary>
		private object GetDefaultDesignValue(PropertyDescriptor pd)
		{
			var attr = ( DefaultValueAttribute ) pd.Attributes[typeof(DefaultValueAttribute)];
			return ( attr == null ) ? null : attr.Value;
		}

		/// <summary>
		/// Writable Color properties are always written, whatever their default.
		/// </summary>
		private bool ForceValueSave(PropertyDescriptor pd)
		{
			if (pd.IsReadOnly) {
				return false;
			}
			if (pd.PropertyType == typeof(Color)) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Builds a descriptor in a fixed order: properties, events, variables, identity fields,
		/// ControlHost tree data, unrecognized entries, then styles. If T's constructor pre-fills
		/// properties, matching entries are updated in place instead of duplicated.
		/// </summary>
		protected T CreateDescriptor<T>() where T : TGDLib.ComponentDescriptor, new()
		{
			var descriptor = new T();

			var content = this.Content;
			var contentType = content.GetType();

			Dictionary<string, Jalvador.TGDLib.ComponentDescriptor.Property> tgdPropMap = null;
			if (descriptor.Properties.Count > 0) {
				tgdPropMap = new Dictionary<string, TGDLib.ComponentDescriptor.Property>(descriptor.Properties.Count);
				foreach(var prop in descriptor.Properties) {
					tgdPropMap[prop.Name] = prop;
				}
			}

			foreach (PropertyHost ph in this.PropertyHosts) {
				PropertyDescriptor pd = ph.Descriptor;
				TGDLib.ComponentDescriptor.Property tgdProp = null;
				if(tgdPropMap != null) {
					tgdPropMap.TryGetValue(pd.Name, out tgdProp);
				}

				// A property is written when it is bound, is a forced Color, or is writable with a
				// value different from its DefaultValue attribute. For example, an int with
				// DefaultValue(0) and value 0 is skipped, while 5 is written. A writable property
				// with no attribute is written whenever its value is non-null.
				bool save = (ph.Binding != null) || this.ForceValueSave(pd);
				object value = ValueFromControl(ph, content);
				bool isReadOnly = ph.Descriptor.IsReadOnly;

				if (!save && !isReadOnly) {
					object defaultValue = this.GetDefaultDesignValue(pd);
					save = ((value == null) && (defaultValue != null)) || // one ref is null
						((value != null) && (defaultValue == null)) ||
						(!object.Equals(value, defaultValue));
				}

				if (save) {
					bool isExistingTGDProp = true;
					if (tgdProp == null) {
						isExistingTGDProp = false;
						tgdProp = new TGDLib.ComponentDescriptor.Property();
						tgdProp.PropertyType = pd.PropertyType.ToString();
						tgdProp.Name = pd.Name;
					}
					// Read-only properties reach here only when bound, and then only their binding
					// is written.
					if (!isReadOnly) {
						if (ph.ValueHost != null) {
							tgdProp.Value = ph.ValueHost.ToTGDValue();
						}
						else {
							tgdProp.Value = TGDValueHolderFactory.Create(value, tgdProp.PropertyType);
						}
					}

					PropertyDataBinding binding = ph.Binding;
					if (binding?.MCSource != null) {
						tgdProp.Binding._mcSource = binding.MCSource.TGDString;
						tgdProp.Binding._mode = binding.Mode;
						tgdProp.Binding._writeEvent = binding.WriteEvent;
						tgdProp.Binding._refreshTime = binding.RefreshTime;
						tgdProp.Binding._comment = binding.Comment;
					}

					if(!isExistingTGDProp) {
						descriptor.Properties.Add(tgdProp);
					}
				}
			}

			// Only events with an action list are written. Each action passes through
			// EventActionOpenKeyPad.PatchAction with the content before its TGD string is taken.
			foreach (EventHost eh in this.EventHosts) {
				if (eh.ActionList != null) {
					var ev = new Jalvador.TGDLib.ComponentDescriptor.Event {
						Name = eh.Descriptor.Name,
						ExtraExecTimeout = eh.HasActionList ? eh.ActionList.ExtraExecTimeout : 0,
						ContinueOnExecuteError = eh.HasActionList ? eh.ActionList.ContinueOnExecuteError : false,
					};
					foreach (var actionBase in eh.ActionList.Actions) {
						EventActionOpenKeyPad.PatchAction(this.Content, actionBase);
						ev.Actions.Add(new TGDLib.ComponentDescriptor.EventAction { Action = actionBase.TGDString });
					}
					descriptor.Events.Add(ev);
				}
			}

			// Every variable is written, with its binding and value-changed actions patched the
			// same way as event actions.
			foreach (var userVariable in _userVariables) {
				var tgdVar = new TGDLib.ComponentDescriptor.Variable();
				tgdVar.Type = userVariable.Type.ToString();
				tgdVar.Name = userVariable.Name;
				tgdVar.Value = TGDValueHolderFactory.Create(userVariable.Value, tgdVar.Type);

				PropertyDataBinding binding = userVariable.Binding;
				if (binding?.MCSource != null) {
					tgdVar.Binding._mcSource = binding.MCSource.TGDString;
					tgdVar.Binding._mode = binding.Mode;
					tgdVar.Binding._writeEvent = binding.WriteEvent;
					tgdVar.Binding._refreshTime = binding.RefreshTime;
					tgdVar.Binding._comment = binding.Comment;
				}

				var actionList = userVariable.ActionList;
				if(actionList != null && actionList.Actions.Count > 0) {
					foreach (var actionBase in actionList.Actions) {
						EventActionOpenKeyPad.PatchAction(this.Content, actionBase);
						tgdVar.ValueChanged.Actions.Add(new TGDLib.ComponentDescriptor.EventAction { Action = actionBase.TGDString });
					}
					tgdVar.ValueChanged.ExtraExecTimeout = actionList.ExtraExecTimeout;
					tgdVar.ValueChanged.ContinueOnExecuteError = actionList.ContinueOnExecuteError;
				}

				descriptor.Variables.Add(tgdVar);
			}

			descriptor.Name = this.ContentName;
			descriptor.HostName = this.Name;
			// These runtime type names are overwritten just below by _originalType, which is
			// non-null until disposal. The saved type is therefore the one given to the
			// constructor, which lets a placeholder keep the type it stands in for.
			descriptor.ControlType = contentType.ToString();
			descriptor.AssemblyName = LoadedAssembly.GetAssemblyName(contentType);
			descriptor.IsPopup = this.IsPopup;

			// Control hosts add the hidden flag "H" when not visible in the editor, record the
			// parent's ContentName, and nest each child's descriptor recursively.
			var controlHost = this as ControlHost;
			if (controlHost != null) {
				if (!controlHost.VisibleInEditor) {
					descriptor.EditorFlags = EditorComponentFlags.AddFlag(descriptor.EditorFlags, "H");
				}
				if (controlHost.Parent != null) {
					descriptor.Parent = controlHost.Parent.ContentName;
				}
				foreach (var childHost in controlHost.Children) {
					descriptor.Children.Add(childHost.CreateDescriptor());
				}
			}

			// Unrecognized properties and events are appended after the recognized ones, without
			// checking for duplicate names.
			if(this._originalType != null) {
				foreach(var prop in this._originalType.Properties) {
					descriptor.Properties.Add(prop.Clone());
				}
				foreach (var ev in this._originalType.Events) {
					descriptor.Events.Add(ev.Clone());
				}
				descriptor.ControlType = this._originalType.ControlType;
				descriptor.AssemblyName = this._originalType.AssemblyName;
			}

			descriptor.Styles.AddRange(this.Styles.Select(s => s.Clone()));

			return descriptor;
		}

		public virtual TGDLib.ComponentDescriptor CreateDescriptor()
		{
			return this.CreateDescriptor<TGDLib.ComponentDescriptor>();
		}

		#endregion

		#region Validatable

		public virtual IEnumerable<string> PrivateValidationErrors {
			get { return null; }
		}

		/// <summary>
		/// Calls DmpValidation with ContentName and always reports valid.
		/// </summary>
		public virtual bool ValidateNodeData(IValidatorContext validator,
			string contextControlName,
			SearchPath location)
		{
			this.DmpValidation(this.ContentName);
			return true;
		}

		/// <summary>
		/// The node validation delegate is not passed on to ValidatableBase.
		/// </summary>
		public virtual bool ValidateAgainst(IValidatorContext validator,
			string contextControlName, SearchPath location = null, NodeValidationDelegate nvd = null)
		{
			return ValidatableBase.ValidateAgainst(
				this, validator, contextControlName, location);
		}

		public virtual bool IsValid {
			get => _isValid;
			set {
				if (_isValid != value) {
					_isValid = value;
					NotifyPropertyChanged();
				}
			}
		}

		#endregion

		#region IPathNode

		/// <summary>
		/// Resolves one path step: the node name picks the collection ("property", "event",
		/// "variable" or "style"), and the Selected string picks the first member with that name.
		/// Any other node name yields null.
		/// </summary>
		public virtual IPathNode NextPathNode(SearchPath.Node node)
		{
			string val = node.Selected as string;
			switch (node.NodeName) {
				case "property":
					return this.PropertyHosts.FirstOrDefault(ph => ph.Descriptor.Name == val);
				case "event":
					return this.EventHosts.FirstOrDefault(eh => eh.Descriptor.Name == val);
				case "variable":
					return this.Variables.FirstOrDefault(var => var.Name == val);
				case "style":
					return this.Styles.FirstOrDefault(
						style => style.Name == val);
			}
			return null;
		}

		/// <summary>
		/// Pushes one path node and reuses it for every child, setting the kind and name before
		/// each handler call. The order is properties, events, variables, then styles. A Stop from
		/// any handler ends the whole walk, and the node is popped before returning.
		/// </summary>
		public virtual TraverseResult WalkChildren(NodeWalkerDelegate handler, SearchPath location)
		{
			var tr = TraverseResult.Continue;
			SearchPath.Node node = location.SafeAdd();
			foreach (var ph in this.PropertyHosts) {
				node.SafeSet("property", null, ph.Descriptor.Name);
				tr = handler(ph, location);
				if (tr == TraverseResult.Stop) break;
			}
			if (tr != TraverseResult.Stop) {
				foreach (var eh in this.EventHosts) {
					node.SafeSet("event", null, eh.Descriptor.Name);
					tr = handler(eh, location);
					if (tr == TraverseResult.Stop) break;
				}
			}
			if (tr != TraverseResult.Stop) {
				foreach (var uv in this.Variables) {
					node.SafeSet("variable", null, uv.Name);
					tr = handler(uv, location);
					if (tr == TraverseResult.Stop) break;
				}
			}
			if (tr != TraverseResult.Stop) {
				foreach (var st in this.Styles) {
					node.SafeSet("style", null, st.Name);
					tr = handler(st, location);
					if (tr == TraverseResult.Stop) break;
				}
			}
			if (node != null)
				location.SafeRemoveLast();
			return tr;
		}

		#endregion

		#region Styles

		/// <summary>
		/// Assigning the same list instance does nothing. eqStyles is true when MatchStyles reports
		/// that the old and new lists differ, and only then is undo recorded and the page marked
		/// modified. StylesChanged fires on any other assignment.
		/// </summary>
		public IEnumerable<TGDLib.TGDData.Style> Styles {
			get { return _styles; }
			set {
				if (_styles != value) {
					bool eqStyles = !TGDLib.TGDData.Style.MatchStyles(_styles, value);
					var editor = this._editor;
					if (eqStyles && editor.IsCollectingUndo) {
						editor.AddUndoAction(new UndoStylesChanged(
							editor, this.Name, _styles, value));
					}
					_styles.Clear();
					if (value != null) {
						_styles.AddRange(value);
					}
					// The OR assignment can set the flag but never clears one that is already set.
					editor.IsPageModified |= eqStyles;
					if (this.StylesChanged != null)
						this.StylesChanged(this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler StylesChanged;

		public int StyleCount { get { return _styles.Count; } }

		/// <summary>
		/// Returns the first style whose MatchName accepts the ID, with its position, or null and
		/// -1.
		/// </summary>
		private TGDLib.TGDData.Style GetStyleInternal(string styleID, out int index)
		{
			int i = 0;
			foreach (var s in _styles) {
				if (s.MatchName(styleID)) {
					index = i;
					return s;
				}
				i += 1;
			}
			index = -1;
			return null;
		}

		/// <summary>
		/// A style with an existing name replaces the old one at the same position and marks the
		/// page only if they differ by Equals; a new name is appended. No undo is recorded and
		/// StylesChanged is not raised.
		/// </summary>
		public void AddStyle(TGDLib.TGDData.Style style)
		{
			if (style == null) {
				throw new ArgumentNullException(null, Localizable.StrStyleCannotBeNull);
			}
			int index;
			TGDLib.TGDData.Style old = this.GetStyleInternal(style.Name, out index);
			if (old == null) {
				this._styles.Add(style);
				this._editor.IsPageModified = true;
			}
			else {
				this._styles.RemoveAt(index);
				this._styles.Insert(index, style);
				this._editor.IsPageModified |= !old.Equals(style);
			}
		}

		/// <summary>
		/// Removes whichever stored style has the same name, even if it is a different object; an
		/// unknown name does nothing.
		/// </summary>
		public void RemoveStyle(TGDLib.TGDData.Style style)
		{
			int index;
			TGDLib.TGDData.Style old = this.GetStyleInternal(style.Name, out index);
			if (index < 0) return;
			this._styles.RemoveAt(index);
			this._editor.IsPageModified = true;
		}

		public TGDLib.TGDData.Style GetStyle(string styleID)
		{
			int index;
			return this.GetStyleInternal(styleID, out index);
		}

		/// <summary>
		/// Affects only properties that Property.IsCustomStyle recognises and that currently hold a
		/// non-null value.
		/// </summary>
		internal void ReApplyStyles()
		{
			foreach (var ph in this.PropertyHosts) {
				if (Property.IsCustomStyle(ph.Descriptor.Name, ph.Descriptor.PropertyType.FullName)) {
					object savedValue = this.GetValueThroughDescriptor(ph.Descriptor);
					if (savedValue != null) {
						// Unfortunately this is the only way to be sure that the
						// styled value is re-applied.  If we just apply the value
						// a second time, nothing will happen because the /current/
						// value is actually from the Style, so we won't override
						// it.
						this.SetValueThroughDescriptor(null, ph.Descriptor);
						this.SetValueThroughDescriptor(savedValue, ph.Descriptor);
					}
				}
			}
		}

		#endregion

		#region Unrecognized content

		public bool IsDummy {
			get { return this._isDummy; }
		}

		/// <summary>
		/// Both lists are the live ones from _originalType, so entries added here are written by
		/// CreateDescriptor.
		/// </summary>
		public List<TGDLib.ComponentDescriptor.Property> UnrecognizedProperties {
			get { return this._originalType.Properties; }
		}

		public List<TGDLib.ComponentDescriptor.Event> UnrecognizedEvents {
			get { return this._originalType.Events; }
		}

		/// <summary>
		/// Null unless the content is the placeholder type.
		/// </summary>
		public string UnrecognizedType {
			get { return !this.IsDummy ? null : this._originalType.ControlType; }
		}

		public bool HasUnrecognizedContent {
			get { return this._isDummy || this._originalType.Properties.Count > 0 || this._originalType.Events.Count > 0;	}
		}

		/// <summary>
		/// Exact, case-sensitive ordinal match on the full type name.
		/// </summary>
		public static bool IsDummyType(string typeName)
		{
			return string.CompareOrdinal(
				"Jalvador.HMI.Controls.TVBUnknown", typeName) == 0;
		}

		#endregion

		/// <summary>
		/// Visits each property host: single images are replaced directly, image arrays are patched
		/// element by element, and value-hosted properties delegate the swap to their value host.
		/// Returns true if anything was replaced. A null oldImage matches every image property that
		/// is currently null.
		/// </summary>
		public bool OnExternalImageUpdated(Image oldImage, Image newImage)
		{
			bool result = false;
			string oldTag = oldImage?.Tag as string;
			foreach (var ph in this.PropertyHosts) {
				string typeName = ph.TGTInfo.TypeName;
				if (typeName.IsImageType()) {
					var image = ph.Value as Image;
					// Matches by reference or by Tag string, ignoring case. The Tag is only compared
					// when the old image has a string Tag.
					if ((image == oldImage) ||
						(oldTag != null && string.Equals(image?.Tag as string, oldTag, StringComparison.OrdinalIgnoreCase))) {
						ph.Value = newImage;
						result = true;
					}
				}
				else if (typeName.IsImageArrayType()) {
					var imageArray = ph.Value as Image[];
					if (imageArray != null) {
						bool modified = false;
						for (int i = 0; i < imageArray.Length; i++) {
							if ((imageArray[i] == oldImage) ||
								(oldTag != null && string.Equals(imageArray[i]?.Tag as string, oldTag, StringComparison.OrdinalIgnoreCase))) {
								imageArray[i] = newImage;
								modified = result = true;
							}
						}
						if (modified) {
							// The same array is assigned back so the change passes through the
							// property setter and value service.
							ph.Value = imageArray;
						}
					}
				}
				else if (ph.IsValueHost) {
					result |= ph.ValueHost.OnExternalImageUpdated(oldImage, newImage);
				}
			}
			return result;
		}

		#region MemberHost

		/// <summary>
		/// Ties a component member's descriptor and TGT info to its owning ContentHost; all three
		/// are set once at construction.
		/// </summary>
		public abstract class MemberHost : TGDLib.ValidatableBase, IMemberHost
		{
			#region Initialization and State

			public ContentHost Host { get; private set; }
			IContentHost IMemberHost.Host { get { return this.Host; } }

			public MemberDescriptor Descriptor { get; private set; }
			public TGDLib.Member TGTInfo { get; private set; }

			protected MemberHost(ContentHost host, MemberDescriptor descriptor, TGDLib.Member tgtInfo)
			{
				Host = host;
				Descriptor = descriptor;
				TGTInfo = tgtInfo;
			}

			#endregion

			#region Use of styles and variables

			private bool _isStyled = false;

			public bool IsStyled {
				get => _isStyled;
				set {
					if (_isStyled != value) {
						_isStyled = value;
						NotifyPropertyChanged();
					}
				}
			}

			#endregion

			public override IEnumerable<string> PrivateValidationErrors => null;
			public abstract TraverseResult WalkChildren(NodeWalkerDelegate handler,
				SearchPath location);
			public abstract IPathNode NextPathNode(SearchPath.Node node);
		}

		#endregion

		#region PropertyHost

		/// <summary>
		/// Host for one property of the content, carrying its binding and an optional value host
		/// that stores and serializes the value in place of the raw property.
		/// </summary>
		[DebuggerDisplay("{Descriptor.Name}")]
		public class PropertyHost : MemberHost, IPropertyHost
		{
			#region Initialization and State

			public new PropertyDescriptor Descriptor {
				get {
					return base.Descriptor as PropertyDescriptor;
				}
			}

			public new Property TGTInfo {
				get {
					return base.TGTInfo as Property;
				}
			}

			string IPropertyHost.TypeName => TGTInfo.TypeName;

			#endregion

			#region Value
			/// <summary>
			/// Chosen once in the constructor from the registered creators; when present, values
			/// are loaded into it and saved from it.
			/// </summary>
			private IValueHost _valueHost;
			public IValueHost ValueHost => _valueHost;
			public bool IsValueHost => _valueHost != null;
			/// <summary>
			/// Prefers the value host's own TGD form; otherwise it wraps the current property value
			/// read through the service, keyed by the type's full name.
			/// </summary>
			public ITGDValueHolder CreateValueHolder()
			{
				if (_valueHost != null)
					return _valueHost.ToTGDValue();
				return TGDValueHolderFactory.Create(
					Host.GetValueThroughDescriptor(Descriptor),
					Descriptor.PropertyType.FullName);
			}

			/// <summary>
			/// With a value host, undo is recorded inside a group only when OpenUndoGroup succeeds,
			/// and that group is always closed in the finally block. The holder is loaded into the
			/// value host, which then builds the value. Without a value host, a null holder gives a
			/// null value.
			/// </summary>
			public void SetFromValueHolder(ITGDValueHolder valueHolder, IControlContext context)
			{
				bool isTransacted = false;
				var editor = this.Host.Editor;
				try {
					object value;
					if (_valueHost != null) {
						if(editor != null) {
							if (editor.IsCollectingUndo) {
								var action = new UndoPropertyValueHostChange(
									editor, Host.Name, Descriptor.Name,
									_valueHost.ToTGDValue(), valueHolder);
								isTransacted = editor.OpenUndoGroup(action.Name);
								editor.AddUndoAction(action);
							}
						}
						_valueHost.FromTGDValue(valueHolder, editor);
						value = _valueHost.ConstructValue(context);
					}
					else
					{
						value = valueHolder?.ConstructValue(context);
					}


					// Null is written only to non-value-type properties; Nullable types are value
					// types, so they are skipped too. For example, a null holder leaves an int
					// property unchanged but sets a string property to null.
					if (value != null || !Descriptor.PropertyType.IsValueType) {
						Host.SetValueThroughDescriptor(value, Descriptor);
					}
				}
				finally {
					if (isTransacted) {
						editor.CloseUndoGroup();
					}
				}
			}

			/// <summary>
			/// Static and shared by all property hosts, kept sorted by rank from highest to lowest.
			/// </summary>
			static List<Tuple<int, Func<IPropertyHost, IValueHost> >> _valueHostCreators = new List<Tuple<int, Func<IPropertyHost, IValueHost>>>();
			/// <summary>
			/// Null creators are ignored. Registering the same delegate again with the same rank
			/// does nothing, and with a different rank it moves it. The comparison puts higher
			/// ranks first: ranks 1, 10 and 5 sort as 10, 5, 1. List.Sort is not stable, so
			/// creators with equal ranks have no fixed order.
			/// </summary>
			public static void RegisterValueHostCreator(int rank, Func<IPropertyHost, IValueHost> valueHostCreator)
			{
				if(valueHostCreator != null) {
					var existing = _valueHostCreators.FirstOrDefault(p => p.Item2 == valueHostCreator);
					if(existing != null) {
						if (existing.Item1 == rank)
							return;
						_valueHostCreators.Remove(existing);
					}
					_valueHostCreators.Add(Tuple.Create(rank, valueHostCreator));
					_valueHostCreators.Sort((l, r) => {	return r.Item1 - l.Item1; });
				}
			}

			/// <summary>
			/// Returns the first non-null result in rank order, or null when no creator accepts the
			/// property.
			/// </summary>
			public static IValueHost CreateValueHost(IPropertyHost ph)
			{
				foreach(var creatorRec in PropertyHost._valueHostCreators) {
					var result = creatorRec.Item2(ph);
					if (result != null) {
						return result;
					}
				}
				return null;
			}
			#endregion

			#region Applying values

			/// <summary>
			/// Enums count as numeric, so their default load sets the zero value; bool and char do
			/// not count.
			/// </summary>
			public static bool IsNumericType(Type type)
			{
				return type == typeof(byte) ||
					type == typeof(sbyte) ||
					type == typeof(short) ||
					type == typeof(ushort) ||
					type == typeof(int) ||
					type == typeof(uint) ||
					type == typeof(long) ||
					type == typeof(ulong) ||
					type == typeof(float) ||
					type == typeof(double) ||
					type == typeof(decimal) ||
					type.IsEnum;
			}

			/// <summary>
			/// Precedence: the TGT default applies first; otherwise the descriptor resets the value
			/// when it can. Failing that, numeric types and enums are set to zero and reference
			/// types to null. Any other value type, such as bool or a struct, is left unchanged.
			/// </summary>
			public void LoadDefaultValue(IControlContext context)
			{
				var tgdDefaultValue = (TGTInfo != null) ? TGTInfo.DefaultValue : null;
				PropertyDescriptor descriptor = this.Descriptor;
				
				if(tgdDefaultValue == null) {
					if(descriptor.CanResetValue(Host.Content)) {
						descriptor.ResetValue(Host.Content);
						return; // the property has value now
					}

					var propType = descriptor.PropertyType;
					if(propType.IsValueType) {
						if(IsNumericType(propType)) {
							var defaultValue = Activator.CreateInstance(propType);
							SetFromValueHolder(
								new SimpleValueHolder(defaultValue), context);
							return; // the property has value now
						}
					}
					else {
						SetFromValueHolder(null, context);
						return; // the property reset to null
					}
				}
				else {
					SetFromValueHolder(tgdDefaultValue, context);
				}
			}

			/// <summary>
			/// Reports whether loading the default would make a difference. With a TGT default, it
			/// compares the serialized default against the serialized current value, ignoring case,
			/// and ignoreValue is unused. Without one, an int gives false for ignoreValue 0 and
			/// true for 3, and a reference type gives true for any non-null ignoreValue.
			/// </summary>
			public bool CanLoadDefaultValue(object ignoreValue)
			{
				var tgdDefaultValue = (TGTInfo != null) ? TGTInfo.DefaultValue : null;
				var descriptor = this.Descriptor;

				if (tgdDefaultValue == null) {
					// there is no default value in *.tgt
					// the property should be resetable.
					var baseType = Host?.Content?.GetType();
					// We need to test that the component supports the property
					// because we get inherited properties from a list of different
					// component types.
					if (baseType != null && baseType.GetProperty(descriptor.Name) != null) {
						// Reset counts only when the content type itself declares a property of
						// that name and is, or derives from, the descriptor's component type.
						if (baseType == descriptor.ComponentType ||
							baseType.IsSubclassOf(descriptor.ComponentType)) {
							if (descriptor.CanResetValue(Host.Content)) {
								return true;
							}
						}
					}

					var propType = descriptor.PropertyType;
					if (propType.IsValueType) {
						if (IsNumericType(propType)) {
							var defaultValue = Activator.CreateInstance(propType);
							if (!object.Equals(ignoreValue, defaultValue)) {
 								return true;
							}
						}
					}
					else if (ignoreValue != null) {
						return true;
					}
				}
				else {
					string tgdString = Serializers.SerializeValueHolder(this.CreateValueHolder());
					if (!string.Equals(
						Serializers.SerializeValueHolder(tgdDefaultValue), tgdString,
						StringComparison.OrdinalIgnoreCase)) {
						return true;
					}
				}
				return false;
			}

			#endregion

			#region Bindings
			/// <summary>
			/// Reads and writes directly through the value service, without undo or value-host
			/// handling.
			/// </summary>
			public object Value {
				get { return Host.GetValueThroughDescriptor(Descriptor); }
				set { Host.SetValueThroughDescriptor(value, Descriptor); }
			}

			private PropertyDataBinding _binding;

			/// <summary>
			/// Gets or sets the binding for the property.
			/// </summary>
			public PropertyDataBinding Binding {
				get { return _binding; }
				set {
					if (_binding != value) {
						var editor = this.Host == null ? null : this.Host.Editor;
						if (editor != null && editor.IsCollectingUndo) {
							editor.AddUndoAction(new UndoPropertyBindingChange(
								editor, Host.Name, Descriptor.Name, _binding, value));
						}
						_binding = value;
						this.NotifyPropertyChanged("IsBound");
						this.NotifyPropertyChanged();
					}
				}
			}

			public bool IsBound => _binding != null;

			public bool IsBindable => this.TGTInfo.IsBindable;

			/// <summary>
			/// Never returns null: with no binding, it returns a new unbound one using the TGT
			/// binding mode as both mode and allowed mode, the default write event and a refresh
			/// time of 0.
			/// </summary>
			public PropertyDataBinding GetBindingCopy()
			{
				PropertyDataBinding result;
				if (_binding != null) {
					result = _binding.Clone();
				}
				else {
					result = new PropertyDataBinding(null, TGTInfo.BindingMode,
						TGTInfo.BindingMode, TGTInfo.DefaultWriteEvent, 0, null);
				}

				return result;
			}
			#endregion

			public string Name {
				get { return Descriptor.Name; }
			}


			public PropertyHost(ContentHost host, PropertyDescriptor descriptor, Property tgtInfo)
				: base(host, descriptor, tgtInfo)
			{
				// Creators registered after this point do not affect hosts that already exist.
				_valueHost = CreateValueHost(this);
			}

			#region Clone

			/// <summary>
			/// The clone gets its own value host from the creators, loaded by a TGD round trip
			/// while undo collection is switched off; the finally block restores the previous
			/// setting. The binding copy bypasses the setter, so no undo is recorded.
			/// </summary>
			public PropertyHost CloneFor(ContentHost host)
			{
				var clone = new PropertyHost(host, this.Descriptor, this.TGTInfo);
				if(_valueHost != null) {
					var editor = host.Editor;
					bool collectUndo = editor.IsCollectingUndo;
					try {
						editor.IsCollectingUndo = false;
						var tgdValue = _valueHost.ToTGDValue();
						clone._valueHost.FromTGDValue(tgdValue, editor);
					} finally {
						editor.IsCollectingUndo = collectUndo;
					}
				}
				if(this._binding != null) {
					clone._binding = this.GetBindingCopy();
				}
				return clone;
			}
			#endregion


			#region Validation

			/// <summary>
			/// Calls DmpValidation with the property name and always reports valid.
			/// </summary>
			public override bool ValidateNodeData(IValidatorContext validator,
				string controlContextName,
				SearchPath location)
			{
				this.DmpValidation(Descriptor.Name);
				return true;
			}
			#endregion

			#region IPathNode Members

			/// <summary>
			/// Only "binding" and "Value" resolve, case-sensitively, and each yields null when that
			/// child is absent.
			/// </summary>
			public override IPathNode NextPathNode(SearchPath.Node node)
			{
				switch (node.NodeName)
				{
				case "binding":
					if (this.Binding != null) {
						return this.Binding; // This is an internal virtual child
					}
					break;
				case "Value":
					if (this.ValueHost != null) {
						return this.ValueHost;
					}
					break;
				}
				return null;
			}

			/// <summary>
			/// A path node is added only when a child exists, and is reused for Value after the
			/// binding. A Stop from the binding skips Value, and the node is popped before
			/// returning.
			/// </summary>
			public override TraverseResult WalkChildren(NodeWalkerDelegate handler, SearchPath location)
			{
				var tr = TraverseResult.Continue;
				SearchPath.Node node = null;
				if (this.Binding != null) {
					if (node == null)
						node = location.SafeAdd();
					node.SafeSet("binding", null, null);
					tr = handler(this.Binding, location);
				}
				if (tr != TraverseResult.Stop && this.ValueHost != null) {
					if (node == null)
						node = location.SafeAdd();
					node.SafeSet("Value", null, null);
					tr = handler(this.ValueHost, location);
				}
				if (node != null)
					location.SafeRemoveLast();
				return tr;
			}
			#endregion
		}

		#endregion

		#region EventHost

		/// <summary>
		/// Host for one event of the content, holding the action list that runs when it fires.
		/// </summary>
		[DebuggerDisplay("{Descriptor.Name}")]
		public class EventHost : MemberHost, TGDLib.ITGDReferenceReporter, IEventHost
		{
			#region Fields and Properties

			public new EventDescriptor Descriptor {
				get {
					return base.Descriptor as EventDescriptor;
				}
			}

			public new Event TGTInfo {
				get {
					return base.TGTInfo as Event;
				}
			}

			private EventActionList _actionList;

			/// <summary>
			/// Changes are detected by reference. Undo is recorded if collecting, then both
			/// ActionList and HasActionList are notified.
			/// </summary>
			public EventActionList ActionList {
				get { return _actionList; }
				set {
					if (_actionList != value) {
						var editor = this.Host == null ? null : this.Host.Editor;
						if (editor != null && editor.IsCollectingUndo) {
							editor.AddUndoAction(new UndoEventActionsChanged(
								editor, Host.Name, Descriptor.Name, _actionList, value));
						}
						_actionList = value;
						this.NotifyPropertyChanged();
						this.NotifyPropertyChanged("HasActionList");
					}
				}
			}

			public bool HasActionList => _actionList != null;

			/// <summary>
			/// Never null; a host with no actions gives an empty list.
			/// </summary>
			public EventActionList GetActionListCopy()
			{
				EventActionList result;
				if (_actionList != null) {
					result = _actionList.Clone();
				}
				else {
					result = new EventActionList();
				}
				return result;
			}

			#endregion

			#region Initialization

			public EventHost(ContentHost host, EventDescriptor descriptor, Event tgtInfo)
				: base(host, descriptor, tgtInfo)
			{}

			#endregion

			#region Clone

			/// <summary>
			/// The copied action list bypasses the setter, so no undo is recorded.
			/// </summary>
			public EventHost CloneFor(ContentHost host)
			{
				var clone = new EventHost(host, this.Descriptor, this.TGTInfo);
				if(this._actionList != null) {
					clone._actionList = this.GetActionListCopy();
				}
				return clone;
			}

			#endregion

			#region Validation
			public override bool ValidateNodeData(IValidatorContext validator,
				string contextControlName,
				SearchPath location)
			{
				this.DmpValidation(Descriptor.Name);
				return true;
			}

			/// <summary>
			/// An event with no actions is valid; otherwise the action list validates, with the
			/// node delegate passed on.
			/// </summary>
			public override bool ValidateAgainst(IValidatorContext validator,
				string contextControlName, SearchPath location = null, NodeValidationDelegate nvd = null)
			{
				if (this.ActionList == null)
					return true;

				return this.ActionList.ValidateAgainst(validator,
					contextControlName,
					location, nvd);
			}
			#endregion

			#region Report references

			/// <summary>
			/// Registers only MCSourceToAxis references with a valid system variable name, passing
			/// the negation of IsEditable as the second argument.
			/// </summary>
			public virtual void ReportReferences(ITGDReferenceRegistry registry)
			{
				if (this.ActionList != null) {
					foreach (var action in this.ActionList.Actions) {
						foreach (var mcSource in action.MCSourceRefs) {
							var sourceToAxis = mcSource as MCSourceToAxis;
							if (sourceToAxis != null) {
								if (sourceToAxis.HasValidSysVariableName)
									registry.RegisterAxisParam(sourceToAxis.SysVariableName, !sourceToAxis.IsEditable);
							}
						}
					}
				}
			}
			#endregion

			#region IPathNode Members

			public override IPathNode NextPathNode(SearchPath.Node node)
			{
				if (node.NodeName == "@Actions") {
					return this.ActionList; // This is an internal virtual child
				}
				return null;
			}

			/// <summary>
			/// Hands straight to the action list without adding a path node for the event itself.
			/// </summary>
			public override TraverseResult WalkChildren(NodeWalkerDelegate handler, SearchPath location)
			{
				return this.ActionList != null ? this.ActionList.WalkChildren(handler, location) : TraverseResult.Continue;
			}

			#endregion
		}

		#endregion

		#region EditorComponentFlags

		/// <summary>
		/// Flags live in one string: single-character flags are written bare, and longer flags are
		/// wrapped in bars. For example, adding "H" and then "Lock" gives "H|Lock|".
		/// </summary>
		public static class EditorComponentFlags
		{
			/// <summary>
			/// Returns the start of the flag at pos, its length, and where the next one begins; -1
			/// marks the end. For "H|Lock|": pos 0 gives 0 with length 1 and next 1. Pos 1 gives 2
			/// with length 4 and next 7. Pos 7 is past the end and gives -1.
			/// </summary>
			public static int NextFlag(string flags, int pos, out int length, out int nextPos)
			{
				if (string.IsNullOrEmpty(flags) || pos < 0 || pos >= flags.Length) {
					length = nextPos = -1;
					return -1;
				}
				if (flags[pos] == '|') {
					int nextBar = flags.IndexOf('|', pos + 1);
					// Without a closing bar, the flag runs to the end of the string and scanning
					// stops.
					if (nextBar < 0) {
						length = flags.Length - pos - 1;
						nextPos = -1;
					}
					else {
						length = nextBar - pos - 1;
						nextPos = nextBar + 1;
					}
					return pos + 1;
				}
				nextPos = pos + 1;
				length = 1;
				return pos;

			}

			/// <summary>
			/// Case-sensitive, whole-flag match. For example, "Lock" is found in "H|Lock|", but "L"
			/// is not, because letters inside a barred flag are never tested on their own.
			/// </summary>
			public static bool HasFlag(string flags, string flag)
			{
				if(string.IsNullOrEmpty(flags))
					return false;

				int next = 0;
				int position, length;
				// NextFlag updates next on each call, and a next of -1 makes the following call
				// return -1, which ends the loop.
				while((position = NextFlag(flags, next, out length, out next)) >= 0) {
					if (flag.Length != length)
						continue;
					if (string.CompareOrdinal(flag, 0, flags, position, length) == 0)
						return true;
				}
				return false;
			}

			/// <summary>
			/// Adds nothing if the flag is already present. A null flags string works because
			/// concatenation treats null as empty, so AddFlag(null, "H") gives "H".
			/// </summary>
			public static string AddFlag(string flags, string flag)
			{
				if(!HasFlag(flags, flag)) {
					if(flag.Length == 1) {
						flags += flag;
					}
					else {
						flags += "|" + flag + "|";
					}
				}
				return flags;
			}
		}
		#endregion
	}
}
