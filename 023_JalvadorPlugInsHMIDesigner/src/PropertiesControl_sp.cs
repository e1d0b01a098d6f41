/*
 * Shows the properties of whatever is selected in the main window's active document, and keeps
 * that view up to date. The nested tool subscribes to the window's active-document event when it
 * wakes up, and drops that subscription and the current context when it hibernates.
 * SetCurrentContext uses the document content as an IActiveElementProvider. If the content is not
 * one yet, it waits for the document's ContentChanged and tries again. Assigning Context moves
 * every event subscription and attached property from the old provider to the new one. A flag
 * keeps selections made by code in the combo box from being sent back to the provider as if the
 * user had picked them.
 */
#region --- using ---

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Collections;
using Jalvador.HMIComponents;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Functionalities;
using Jalvador.HMIComponents.Editor;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using Jalvador.PlugIns.HMIDesigner.Properties;

#endregion

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// Interaction logic for PropertiesControl.xaml
    /// </summary>
    public partial class PropertiesControl : UserControl , IToolControl, INotifyPropertyChanged, IHelp
    {
        /// <summary>
        /// Ties this control to the tool lifecycle: hibernation stops all tracking and wake-up
        /// starts it again.
        /// </summary>
        private class MyTool : Tool<PropertiesControl>
        {
            #region --- ctor ---

            /// <summary>
            /// Every instance passes the same static factory, so all of them share one default
            /// position.
            /// </summary>
            internal MyTool(PropertiesControl control) : base(control, _factory) 
            {
                this.Title = Localizable.tProperties;
            }
            #endregion

            #region --- protected methods ---
            protected override void OnHibernate()
            {
                // Unsubscribing first means no SetCurrentContext call can run during the teardown;
                // setting Context to null then goes through the setter, which unhooks the
                // provider's events.
                MainWindow.ActiveDocumentChanged -= _control.OnActiveDocumentChanged;
                _control.Context = null;
                if (_control._activeDocument != null)
                {
                    _control._activeDocument.ContentChanged -= _control.OnActiveDocumentContentChanged;
                    _control._activeDocument = null;
                }
                base.OnHibernate();
            }

            protected override void OnWakeUp()
            {
                base.OnWakeUp();
                // Removing the handler before adding it keeps a single subscription even if
                // OnWakeUp runs twice without a hibernate in between.
                MainWindow.ActiveDocumentChanged -= _control.OnActiveDocumentChanged;
                MainWindow.ActiveDocumentChanged += _control.OnActiveDocumentChanged;
                // Picks up a document that became active while the tool was hibernating.
                _control.SetCurrentContext();
            }
            #endregion
        }

        #region --- private fields ---
        private static ToolPositionSettings _defaultPosition = new ToolPositionSettings(SizeToContent.Manual);
        /// <summary>
        /// Both static fields are created in textual order, so _defaultPosition already exists when
        /// the factory is built.
        /// </summary>
        private static ToolFactory<PropertiesControl> _factory = new ToolFactory<PropertiesControl>(_defaultPosition, KnownFunctionalities.None);        

        MyTool _tool;
        /// <summary>
        /// Document whose ContentChanged this control may be subscribed to; it is the only
        /// reference used to unsubscribe later.
        /// </summary>
        IDocumentContainer _activeDocument;
        /// <summary>
        /// Backing field for ComboItems: the full element list bound to the combo box.
        /// </summary>
        IEnumerable<object> _comboItems;
        /// <summary>
        /// Backing field for Context; change it only through the property so that event
        /// subscriptions stay paired.
        /// </summary>
        IActiveElementProvider _context;
        #endregion

        #region --- properties ---
        public static ToolFactory Factory
        {
            get{return _factory;}
        }

        public ITool Tool
        {
            get { return _tool; }
        }

        /// <summary>
        /// This is the property which is required by Jalvador.SharedLibrary.IToolControl
        /// </summary>
        public IInputElement DefaultFocusedElement
        {
            // No element is named for focus; the getter returns null.
            get{ return null; }
        }
        #endregion

        #region --- IHelp Implementation ---

        public string HelpKeyword
        {
            get { return "HMI/HMI_Page_Editor"; }
        }

        #endregion

        #region --- ctor ---
        /// <summary>
        /// True while combo box selection changes come from the user. It is cleared while code sets
        /// ComboItems or SelectedItem, so ComboBox_SelectionChanged does not push that selection
        /// back to the provider.
        /// </summary>
        bool _selectionChangedInComboBox = true;
        //Constructor of the PropertiesControl. It associates this control with a HMI tool.
        public PropertiesControl()
        {
            _tool = new MyTool(this);
            InitializeComponent();
        }
        #endregion

        /// <summary>
        /// Must run on the UI thread, because it ends up setting WPF properties through Context.
        /// </summary>
        internal void SetCurrentContext()
        {
            IDocumentContainer activeDoc = _tool.MainWindow.ActiveDocument;
            // The previous document is always detached, even when it is the same document, so the
            // subscription below never doubles.
            if (_activeDocument != null)
                _activeDocument.ContentChanged -= OnActiveDocumentContentChanged;
            this.Context = activeDoc == null ? null : activeDoc.Content as IActiveElementProvider;
            // Subscribes only while the content is not a provider. Once the content becomes one,
            // the next call detaches the handler and does not add it again.
            if(this.Context == null && activeDoc != null)
            {
                activeDoc.ContentChanged -= this.OnActiveDocumentContentChanged;
                activeDoc.ContentChanged += this.OnActiveDocumentContentChanged;
            }
            _activeDocument = activeDoc;
        }
        private void OnActiveDocumentChanged(object sender, EventArgs args)
        {
            SetCurrentContext();
        }
        private void OnActiveDocumentContentChanged(object sender, EventArgs args)
        {
            SetCurrentContext();
        }

        #region --- dependency properties ---

        public IEnumerable<object> ComboItems
        {
            get
            {
                return _comboItems;
            }
            set
            {
                // Uses a reference comparison: a new collection raises PropertyChanged, but
                // changes made inside the same collection instance do not.
                if (_comboItems != value)
                {
                    _comboItems = value;
                    NotifyPropertyChanged();
                }
            }
        }
        #endregion

        #region --- dependency properties ---
        /// <summary>
        /// Setting the same provider again does nothing. Otherwise the old provider is fully
        /// unhooked before the new one is hooked, so handlers never fire for a provider that was
        /// replaced.
        /// </summary>
        public IActiveElementProvider Context
        {
            get
            {
                return _context;
            }
            set
            {
                if (_context != value)
                {
                    if (_context != null)
                    {
                        _context.ActiveElementChanged -= this.OnActiveElementChanged;
                        _context.ElementCollectionChanged -= this.OnElementCollectionChanged;
                        IPropertyGridDescriptorsProvider old = _context as IPropertyGridDescriptorsProvider;
                        if (old != null)
                        {
                            // Clears the descriptor providers on the host before unsubscribing, so
                            // the grid no longer uses the old provider's descriptors.
                            _InstanceHost.ClearValue(PropertyGridInstanceHostControl.PropertyDescriptorsProviderProperty);
                            _InstanceHost.ClearValue(PropertyGridInstanceHostControl.EventDescriptorsProviderProperty);
                            old.PropertyDescriptorsChanged -= OnPropertyDescriptorsChanged;
                            old.EventDescriptorsChanged -= OnEventDescriptorsChanged;
                        }
                        // Removes the validator and font source that were attached for the old
                        // context. The new context sets them again below if it supplies them.
                        ValidatorHelper.SetValidator(this,null);
                        FormsFontEditorControl.SetFontCollectionSource(this, null);
                    }
                    _context = value;

                    if (_context != null)
                    {
                        _context.ActiveElementChanged += this.OnActiveElementChanged;
                        _context.ElementCollectionChanged += this.OnElementCollectionChanged;
                        IEnumerable<object> objects = _context.GetActiveElements;
                        // The active elements are copied into an array, so the host keeps a
                        // snapshot that later enumeration of the provider cannot change.
                        _InstanceHost.Instances = objects == null ? null : objects.ToArray();
                        IPropertyGridDescriptorsProvider descProvider = _context as IPropertyGridDescriptorsProvider;
                        if (descProvider != null)
                        {
                            _InstanceHost.PropertyDescriptorsProvider = descProvider.PropertyDescriptorsProvider;
                            _InstanceHost.EventDescriptorsProvider = descProvider.EventDescriptorsProvider;
                            descProvider.PropertyDescriptorsChanged += OnPropertyDescriptorsChanged;
                            descProvider.EventDescriptorsChanged += OnEventDescriptorsChanged;
                        }
                        IEnumerable<object> elements = _context.GetAllElements;
                        // Suppresses echo while the combo list and selection are filled from the
                        // provider.
                        _selectionChangedInComboBox = false;
                        this.ComboItems = elements;
                        // Only a single active element is shown as selected. For example, two
                        // selected elements give Count() 2, so SelectedItem becomes null.
                        _comboBox.SelectedItem = (objects != null && objects.Count() == 1) ? objects.FirstOrDefault() : null;
                        // The name context is given only for a single selection and is cleared for
                        // none or for several.
                        ValidatorHelper.SetControlNameContext(_InstanceHost, (objects != null && objects.Count() == 1) ? new ContentHostNameProxy(objects.FirstOrDefault() as ContentHost) : null);
                        _selectionChangedInComboBox = true;
                        IActiveElementProviderWithValidator withValidator = _context as IActiveElementProviderWithValidator;
                        if(withValidator != null)
                        {
                            ValidatorHelper.SetValidator(this, withValidator.Validator as IValidatorInEditorContext);
                        }
                        // Fonts for the font editor come from the shared HMI font collection
                        // whenever a context is present.
                        FormsFontEditorControl.SetFontCollectionSource(this, RootItem.HmiFontCollectionProviderInstance);
                    }
                    else
                    {
                        // With no context, the grid, the combo list and the name context are all
                        // emptied.
                        _InstanceHost.Instances = null;
                        _InstanceHost.PropertyDescriptorsProvider = null;
                        this.ComboItems = null;
                        ValidatorHelper.SetControlNameContext(_InstanceHost, null);
                    }
                }
            }
        }

        /// <summary>
        /// Deferred so that several descriptor changes in a row can lead to one refresh of the
        /// grid.
        /// </summary>
        private void OnPropertyDescriptorsChanged(object sender, EventArgs e)
        {
            _InstanceHost.DeferredUpdateProperties();
        }

        private void OnEventDescriptorsChanged(object sender, EventArgs e)
        {
            _InstanceHost.DeferredUpdateEvents();
        }

        /// <summary>
        /// Rebuilds the combo list when elements are added or removed. The flag stops the resulting
        /// selection change from reaching the provider.
        /// </summary>
        private void OnElementCollectionChanged(object sender, EventArgs e)
        {
            _selectionChangedInComboBox = false;
            if (_context != null)
            {
                this.ComboItems = _context.GetAllElements;
            }
            else
            {
                this.ComboItems = null;
            }
            _selectionChangedInComboBox = true;
        }

        private void OnActiveElementChanged(object sender, EventArgs args)
        {
            // Does nothing but clear the view once dispatcher shutdown has begun or when there is
            // no context.
            if (_context != null && !Dispatcher.HasShutdownStarted && !Dispatcher.HasShutdownStarted)
            {
                IEnumerable<object> elements = _context.GetActiveElements;
                // An empty selection becomes null, so "nothing selected" has a single
                // representation.
                var newValue = elements != null && elements.Any()?elements.ToArray() : null;
                var oldValue = _InstanceHost.Instances;
                // Reassigns only when the selection really differs, which avoids reloading the
                // grid. SequenceEqual depends on order: [a,b] against [a,b] keeps the old value,
                // while [a,b] against [b,a] reassigns.
                if ((newValue == null && oldValue != null) || (newValue != null && oldValue == null) || ((newValue != null && oldValue != null) && !Enumerable.SequenceEqual(newValue, oldValue)))
                {
                    _InstanceHost.Instances = newValue;
                }
                _selectionChangedInComboBox = false;
                // Keeps the combo box in line with the provider without calling SetActiveElements
                // again.
                _comboBox.SelectedItem = (newValue != null && newValue.Length == 1) ? newValue[0] : null;
                _selectionChangedInComboBox = true;
                ValidatorHelper.SetControlNameContext(_InstanceHost, newValue != null && newValue.Length == 1 ? new ContentHostNameProxy(newValue[0] as ContentHost) : null);
            }
            else
            {
                _InstanceHost.Instances = null;
                ValidatorHelper.SetControlNameContext(_InstanceHost, null);
            }
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_selectionChangedInComboBox && _context != null)
            {
                // A pick made by the user becomes a one-element selection; clearing the combo box
                // sends null.
                _context.SetActiveElements(_comboBox.SelectedItem == null ? null : new object[] { _comboBox.SelectedItem });
            }
        }
        #endregion

        #region --- INotifyPropertyChanged Members ---

        /// <summary>
        /// Raises property changed event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the caller's name, so calling it from the ComboItems setter
        /// raises PropertyChanged with "ComboItems".
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName]string propertyName = null)
        {
            if (null != PropertyChanged)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
