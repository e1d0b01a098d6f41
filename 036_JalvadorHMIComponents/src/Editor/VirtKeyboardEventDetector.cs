/*
 * Tracks which control hosts of an HMIEditor have events that open a virtual keypad, and supplies
 * the focused edit mode for the popup virtual keyboard control. It listens to the editor's host
 * add and remove events, each host's EventHostsChanged, each event host's PropertyChanged and each
 * action list's CollectionChanged, and reparses the affected event hosts on each. The set of event
 * hosts holding an EventActionOpenKeyPad decides IsVirtKbdUsed, and IsVirtKbdUsedChanged fires
 * when that value flips. For display, PrepareForDisplay picks a startup layout, ExtendUI hands the
 * mode a selector bound to this object, and each new SelectedKeyboardLayout sets the keyboard
 * style and highlights the hosts using that layout.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Markup;
using System.Windows.Controls;
using Jalvador.HMIComponents.Properties;
using Jalvador.TGDLib;
using System.IO;
using Jalvador.BaseLib;
using System.Windows;

namespace Jalvador.HMIComponents.Editor
{
    internal class VirtKeyboardEventDetector : NotifyPropertyChangedBase, IFocusedModeProvider
    {
        /// <summary>
        /// Property looked up by this exact name on the popup content's type to apply a layout.
        /// </summary>
        private const string KeyboardStylePropertyName = "KeyboardStyle";
        private HMIEditor _editor;
        /// <summary>
        /// InputType of the last open-keypad action applied by PrepareForDisplay; ExtendUI selects
        /// it first.
        /// </summary>
        private string _startupLayout;
        /// <summary>
        /// Found in PrepareForDisplay; while null, SetLayout writes no value and only rebuilds the
        /// highlights.
        /// </summary>
        private PropertyDescriptor _layoutProperty;
        /// <summary>
        /// Set by ExtendUI; until then SetLayout does not hand highlights to any mode.
        /// </summary>
        private IMode_FocusedEdit _editMode;

        private void OnControlHostAdded(object sender, ControlHostEventArgs arg)
        {
            AddSource(arg.ControlHost);
        }

        private void OnControlHostRemoved(object sender, ControlHostEventArgs arg)
        {
            RemoveSource(arg.ControlHost);
        }

        /// <summary>
        /// Subset of the tracked event hosts whose list holds at least one EventActionOpenKeyPad;
        /// its count alone decides IsVirtKbdUsed.
        /// </summary>
        private HashSet<ContentHost.EventHost> _virtKbdEventHolders = new HashSet<ContentHost.EventHost>();
        /// <summary>
        /// Every event host that has been parsed and is still subscribed, with or without an
        /// open-keypad action.
        /// </summary>
        private HashSet<ContentHost.EventHost> _trackedEventHosts = new HashSet<ContentHost.EventHost>();
        /// <summary>
        /// Owner hosts of keypad actions using the selected layout, without duplicates; this same
        /// instance is given to the edit mode, and SetLayout clears and refills it in place.
        /// </summary>
        private List<ControlHost> _highlighted = new List<ControlHost>();


        /// <summary>
        /// Only subscribes to the editor; a host is tracked once it reaches AddSource, either
        /// through ControlHostAdded or a direct call.
        /// </summary>
        public VirtKeyboardEventDetector(HMIEditor editor)
        {
            if (editor == null)
            {
                throw new ArgumentNullException("editor");
            }

            _editor = editor;
            _editor.ControlHostAdded -= OnControlHostAdded;
            _editor.ControlHostAdded += OnControlHostAdded;
            _editor.ControlHostRemoved -= OnControlHostRemoved;
            _editor.ControlHostRemoved += OnControlHostRemoved;
        }

        /// <summary>
        /// A replaced ActionList is parsed again, which subscribes to the new list's collection
        /// changes and rechecks it for keypad actions.
        /// </summary>
        private void OnActionListPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ActionList")
            {
                var src = sender as ContentHost.EventHost;
                if (src != null)
                {
                    ParseActions(src, true);
                }
            }
        }

        /// <summary>
        /// Marks eh as tracked, subscribes to its list's collection changes, and puts eh into or
        /// out of the keypad set. The event fires only when generateEvent is true and IsVirtKbdUsed
        /// actually changed: a first keypad action anywhere turns it from false to true, while a
        /// second one changes nothing.
        /// </summary>
        private void ParseActions(ContentHost.EventHost eh, bool generateEvent)
        {
            // Captured before any change so the final comparison sees only the effect of this
            // parse.
            bool oldIsUsed = IsVirtKbdUsed;
            _trackedEventHosts.Add(eh);

            bool hasVirtKbd = false;
            var actionList = eh.ActionList;
            if (actionList != null)
            {
                // Removing before adding keeps a single subscription when the same list is parsed
                // repeatedly.
                actionList.Actions.CollectionChanged -= OnActionCollectionChanged;
                actionList.Actions.CollectionChanged += OnActionCollectionChanged;

                // Only presence matters, so the scan stops at the first keypad action.
                foreach (var eaction in actionList.Actions)
                {
                    if (eaction is EventActionOpenKeyPad)
                    {
                        hasVirtKbd = true;
                        break;
                    }
                }
            }
            if (hasVirtKbd)
            {
                _virtKbdEventHolders.Add(eh);
            }
            else
            {
                _virtKbdEventHolders.Remove(eh);
            }
            if (generateEvent && oldIsUsed != IsVirtKbdUsed)
            {
                if (IsVirtKbdUsedChanged != null)
                {
                    IsVirtKbdUsedChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Any tracked event host whose action list raised the change is parsed again, so adding an
        /// open-keypad action to a list with none yet is picked up here as well.
        /// </summary>
        private void OnActionCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The sender is the collection, not its owner, so the owning event host is found by
            // reference among the tracked ones; a collection that no tracked host holds is
            // ignored.
            var collection = sender as ObservableCollection<EventActionBase>;
            if (collection != null)
            {
                ContentHost.EventHost eh = _trackedEventHosts.FirstOrDefault(
                    (evh) => evh.ActionList != null && evh.ActionList.Actions == collection);

                if (eh != null)
                {
                    ParseActions(eh, true);
                }
            }
        }

        public void AddSource(ControlHost src)
        {
            AddHostsFor(src, true);
        }

        /// <summary>
        /// Each handler is removed before it is added, so calling this again for the same host
        /// keeps one subscription per handler; every current event host is parsed.
        /// </summary>
        public void AddHostsFor(ControlHost src, bool generateEvent)
        {
            //add new ones
            src.EventHostsChanged -= OnEventHostListChanged;
            src.EventHostsChanged += OnEventHostListChanged;
            foreach (var eventHost in src.EventHosts)
            {
                eventHost.PropertyChanged -= OnActionListPropertyChanged;
                eventHost.PropertyChanged += OnActionListPropertyChanged;
                ParseActions(eventHost, generateEvent);
            }
        }

        private void RemoveHostsFor(ControlHost owner, bool generateEvent)
        {
            // Captured before removal so a single event can report the net change.
            bool oldIsUsed = IsVirtKbdUsed;

            owner.EventHostsChanged -= OnEventHostListChanged;
            // Iterates over a copy because matching hosts are removed from _trackedEventHosts
            // inside the loop, which would otherwise break the HashSet enumeration.
            foreach (var host in _trackedEventHosts.ToList())
            {
                // Event hosts are matched to their owner by reference.
                if (host.Host == owner)
                {
                    host.PropertyChanged -= OnActionListPropertyChanged;
                    var actionList = host.ActionList;
                    if (actionList != null)
                    {
                        actionList.Actions.CollectionChanged -= OnActionCollectionChanged;
                    }
                    _virtKbdEventHolders.Remove(host);
                    _trackedEventHosts.Remove(host);
                }
            }
            if (generateEvent && oldIsUsed != IsVirtKbdUsed)
            {
                if (IsVirtKbdUsedChanged != null)
                {
                    IsVirtKbdUsedChanged(this, EventArgs.Empty);
                }
            }
        }

        public void RemoveSource(ControlHost src)
        {
            RemoveHostsFor(src, true);
        }


        /// <summary>
        /// Rebuilds tracking for the sender by removing all its event hosts and adding the current
        /// ones with events suppressed, then raises IsVirtKbdUsedChanged at most once: replacing
        /// the only keypad event host with another goes true, false, true and fires nothing.
        /// </summary>
        private void OnEventHostListChanged(object sender, EventArgs args)
        {
            bool oldIsUsed = IsVirtKbdUsed;
            ControlHost senderHost = sender as ControlHost;
            if (senderHost != null)
            {
                RemoveHostsFor(senderHost, false);
                AddHostsFor(senderHost, false);
            }
            if (oldIsUsed != IsVirtKbdUsed)
            {
                if (IsVirtKbdUsedChanged != null)
                {
                    IsVirtKbdUsedChanged(this, EventArgs.Empty);
                }
            }

        }


        public event EventHandler IsVirtKbdUsedChanged;
        /// <summary>
        /// True while at least one tracked event host holds an open-keypad action.
        /// </summary>
        public bool IsVirtKbdUsed
        {
            get
            {
                return _virtKbdEventHolders.Count > 0;
            }
        }

        internal IEnumerable<KeyValuePair<System.ComponentModel.PropertyDescriptor, object>> GetVirtKeyboardParamListFromInstance(System.Windows.Forms.Control c)
        {
            return null;
        }

        #region IFocusedModeProvider Members

        /// <summary>
        /// Used both to get the popup host from the editor and to build the icon file name.
        /// </summary>
        public string ControlTypeFullName
        {
            get { return "Jalvador.HMI.Controls.TVBVirtKeyBoard"; }
        }

        /// <summary>
        /// Prefers a keypad event host whose owner ControlHost is in the editor selection; without
        /// one, the last such host in HashSet enumeration order is used, and that order is not
        /// defined.
        /// </summary>
        public void PrepareForDisplay()
        {
            ContentHost.EventHost chosenHost = null;
            foreach (var eventHost in _virtKbdEventHolders)
            {
                var ownerHost = eventHost.Host as ControlHost;
                if (ownerHost != null)
                {
                    chosenHost = eventHost;
                    if (_editor.Selection.Contains(ownerHost))
                    {
                        break;
                    }
                }
            }

            if (chosenHost != null && chosenHost.HasActionList)
            {
                // Looked up case-sensitively on the popup content's runtime type; if it is absent,
                // no layout is applied and _startupLayout keeps its earlier value.
                _layoutProperty = TypeDescriptor.GetProperties(this.ControlHost.Content.GetType()).Find(KeyboardStylePropertyName, false);
                if (_layoutProperty != null)
                {
                    // Every open-keypad action is applied in turn, so with several on the chosen
                    // host the last one's InputType becomes both the startup layout and the
                    // highlighted layout.
                    foreach (var eAction in chosenHost.ActionList.Actions)
                    {
                        var openKeypad = eAction as EventActionOpenKeyPad;
                        if (openKeypad != null)
                        {
                            _startupLayout = openKeypad.InputType;
                            SetLayout(openKeypad.InputType);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Converts the layout text with the property's TypeConverter and writes it to the popup
        /// content; a NotSupportedException is swallowed and the highlights are still rebuilt.
        /// </summary>
        private void SetLayout(string layoutValue)
        {
            //Set the common layout of the virtual keyboard
            if (_layoutProperty != null && _layoutProperty.Converter != null)
            {
                try
                {
                    object value = _layoutProperty.Converter.ConvertFromString(layoutValue);
                    _layoutProperty.SetValue(this.ControlHost.Content, value);
                }
                catch (NotSupportedException)
                {
                    //no problem, not all controls implement the converter.
                }
            }
            //highlight the proper keyboards according to the layout
            _highlighted.Clear();
            foreach (var eventHost in _virtKbdEventHolders)
            {
                var ownerHost = eventHost.Host as ControlHost;
                if (ownerHost != null)
                {
                    foreach (var eAction in eventHost.ActionList.Actions)
                    {
                        var openKeypad = eAction as EventActionOpenKeyPad;
                        // A host with several actions of the matching layout is added only once.
                        if (openKeypad != null &&
                            openKeypad.InputType == layoutValue && !_highlighted.Contains(ownerHost))
                        {
                            _highlighted.Add(ownerHost);
                        }
                    }
                }
            }
            // Passes the same list instance, so the mode sees later refills without another
            // assignment.
            if (_editMode != null)
            {
                _editMode.HighlightedControls = _highlighted;
            }
        }

        public ControlHost ControlHost
        {
            get
            {
                // Each read asks the editor again for the popup host of this control type.
                return _editor.GetOrCreatePopupHost(this.ControlTypeFullName);
            }
        }
        public string ToolTip
        {
            get
            {
                return Localizable.StrVirtualKeyboardSettings;
            }
        }

        /// <summary>
        /// Distinct InputType values in first-seen order across all keypad event hosts; for example
        /// "Numeric", "Text", "Numeric" gives two entries.
        /// </summary>
        public IEnumerable<string> AvailableKeyboardLayouts
        {
            get
            {
                List<string> layouts = new List<string>();
                foreach (var eventHost in _virtKbdEventHolders)
                {
                    foreach (var eAction in eventHost.ActionList.Actions)
                    {
                        var openKeypad = eAction as EventActionOpenKeyPad;
                        if (openKeypad != null && !layouts.Contains(openKeypad.InputType))
                        {
                            layouts.Add(openKeypad.InputType);
                        }
                    }
                }
                return layouts;
            }
        }

        private string _selectedKeyboardLayout;
        public string SelectedKeyboardLayout
        {
            get
            {
                return _selectedKeyboardLayout;
            }
            set
            {
                // Setting the current value again does not reapply the layout or refresh the
                // highlights.
                if (_selectedKeyboardLayout != value)
                {
                    _selectedKeyboardLayout = value;
                    NotifyPropertyChanged("SelectedKeyboardLayout");
                    SetLayout(value);
                }
            }
        }


        /// <summary>
        /// Sets _editMode first so the SelectedKeyboardLayout assignment pushes highlights into
        /// this mode; if the startup layout is already selected nothing is reapplied, but the mode
        /// still receives the current highlights below.
        /// </summary>
        public System.Windows.FrameworkElement ExtendUI(IMode_FocusedEdit mode)
        {
            this._editMode = mode;
            KeyboardTypeSelectorControl control = new KeyboardTypeSelectorControl();
            SelectedKeyboardLayout = _startupLayout;
            control.DataContext = this;
            mode.HighlightedControls = _highlighted;
            return control;
        }

        public string ControlIconPath
        {
            get
            {
                string skinId = _editor.SkinId;
                // Example: skin "Dark" gives <assembly
                // folder>\TGT\Icons\Dark\Jalvador.HMI.Controls.TVBVirtKeyBoard.png.
                return Path.Combine(Path.GetDirectoryName(typeof(TGDData).Assembly.Location), "TGT\\Icons", skinId, string.Format("{0}.png", ControlTypeFullName));
            }
        }

        #endregion

    }


}
