/*
 * Hosts a popup that edits one IRawValueModel and hands the result back through callbacks supplied
 * by the caller. The constructor packs the model, the presenter choices and any description or
 * enumerated-value lists into a Data_VM, and ValueEditorTemplate picks the editor template from
 * that data. While the popup is open, every RawValue change marks it modified. Enter or a double
 * click leads to ApplyAndClose, which passes the model and descriptions to the callbacks only when
 * the model has no errors. Closing unsubscribes and sets DataModel to null, after which OnOpened
 * subscribes nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using Jalvador.CustomControlsLib.ViewModels;
using Jalvador.SharedLibrary;

namespace Jalvador.CustomControlsLib
{
    /// <summary>
    /// Change-notifying holder for the popup's inputs. Each setter raises PropertyChanged only when
    /// the value actually differs.
    /// </summary>
    public class Data_VM : Jalvador.BaseLib.NotifyPropertyChangedBase
    {
        private IRawValueModel _model;
        public IRawValueModel Model
        {
            get { return _model; }
            set
            {
                if (_model != value)
                {
                    _model = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private ValuePresenterMask _presenter;
        public ValuePresenterMask Presenter
        {
            get { return _presenter; }
            set
            {
                if (_presenter != value)
                {
                    _presenter = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private ValuePresenterMask _valuePresenter;
        /// <summary>
        /// Flag mask of the presenters the editor may offer, as opposed to Presenter, the single
        /// one shown first.
        /// </summary>
        public ValuePresenterMask ValuePresenters 
        {
            get { return _valuePresenter; }
            set
            {
                if (_valuePresenter != value)
                {
                    _valuePresenter = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private List<string> _descriptionsCollection;
        public List<string> DescriptionsCollection
        {
            get { return _descriptionsCollection; }
            set
            {
                if (_descriptionsCollection != value)
                {
                    _descriptionsCollection = value;
                    NotifyPropertyChanged();
                }
            }
        }
    
        private List<string> _enumeratedValuesCollection;
        public List<string> EnumeratedValuesCollection 
        {
            get { return _enumeratedValuesCollection; }
            set
            {
                if (_enumeratedValuesCollection != value)
                {
                    _enumeratedValuesCollection = value;
                    NotifyPropertyChanged();
                }
            }
        }
           
        public Data_VM(IRawValueModel model, ValuePresenterMask presenter, ValuePresenterMask valuePresenters, List<string> descriptionsCollection, List<string> enumeratedValuesCollection)
        {
            Model = model;
            Presenter = presenter;
            ValuePresenters = valuePresenters;
            DescriptionsCollection = descriptionsCollection;
            EnumeratedValuesCollection = enumeratedValuesCollection;
        }
    }

    /// <summary>
    /// Interaction logic for ValueEditorPopup.xaml
    /// </summary>
    public partial class ValueEditorPopup : EditorPopup
    {
        /// <summary>
        /// Set to null in OnClosed.
        /// </summary>
        public Data_VM DataModel { get; private set; } 
        /// <summary>
        /// Callbacks given by the caller, and either may be null.
        /// </summary>
        readonly Action<IRawValueModel> _applyValue;
        readonly Action<List<string>> _applyDescriptions;

        #region Properties
        /// <summary>
        /// Chosen in priority order: a non-empty enumerated list, then non-empty descriptions, then
        /// bool or bool?, then string, else the general value editor. For example, a bool model
        /// with descriptions gets dtValueEditorTemplate, because descriptions are checked before
        /// the type.
        /// </summary>
        public DataTemplate ValueEditorTemplate
        {
            get
            {
                if (DataModel != null && DataModel.Model != null)
                {
                    if (DataModel.EnumeratedValuesCollection != null && DataModel.EnumeratedValuesCollection.Any())
                    {
                        return Resources["dtEnumeratedValuesEditorTemplate"] as DataTemplate;
                    }
                    else if (DataModel.DescriptionsCollection != null && DataModel.DescriptionsCollection.Any())
                    {
                        return Resources["dtValueEditorTemplate"] as DataTemplate;
                    }
                    else if (DataModel.Model.ValueType == typeof(bool) || DataModel.Model.ValueType == typeof(bool?))
                    {
                        return Resources["dtBooleanEditorTemplate"] as DataTemplate;
                    }
                    else if (DataModel.Model.ValueType == typeof(string))
                    {
                        return Resources["dtStringEditorTemplate"] as DataTemplate;
                    }
                    
                    return Resources["dtValueEditorTemplate"] as DataTemplate;
                }

                return null;
            }
        }
        #endregion Properties

        #region Constructor
        public ValueEditorPopup(string title, IRawValueModel model, Action<IRawValueModel> applyValue, ValuePresenterMask presenter = ValuePresenterMask.Decimal, ValuePresenterMask valuePresenters = ValuePresenterMask.All, List<string> descriptionsCollection = null, Action<List<string>> applyDescriptions = null, List<string> enumeratedValuesCollection = null)
        {
            // When empty values are allowed, a blank entry is put first in the caller's own list,
            // which is changed in place.
            if (enumeratedValuesCollection != null && enumeratedValuesCollection.Any() && model.AllowEmptyValue)
            {
                enumeratedValuesCollection.Insert(0, "");
            }

            DataModel = new Data_VM(model, presenter, valuePresenters, descriptionsCollection, enumeratedValuesCollection);

            Title = title;
            _applyValue = applyValue;
            _applyDescriptions = applyDescriptions;

            // DataModel and DataContext are both set before InitializeComponent, so the XAML's
            // bindings to this popup see the data from the start.
            DataContext = this;

            SetDefaultLockedState(true, true);
            InitializeComponent();
        }
        #endregion Constructor

        #region Methods
        protected override void OnOpened(EventArgs e)
        {
            base.OnOpened(e);

            // Focus is queued rather than taken at once; see DefferedBeginEdit.
            DefferedBeginEdit();

            // From here on, every RawValue change marks the popup modified.
            if (DataModel != null) DataModel.Model.PropertyChanged += Model_PropertyChanged;
        }
        protected override void OnClosed(EventArgs e)
        {
            if (DataModel != null)
            {
                DataModel.Model.PropertyChanged -= Model_PropertyChanged;

                // Clearing the view model's references drops the model and the lists this popup
                // held.
                DataModel.Model = null;
                DataModel.EnumeratedValuesCollection = null;
                DataModel.DescriptionsCollection = null;
                DataModel = null;
            }

            base.OnClosed(e);
        }
        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "RawValue")
            {
                if (DataModel != null)
                {
                    IsModified = true;
                }
            }
        }
        public override void ApplyAndClose()
        {
            // If the model has errors, nothing is applied and the popup stays open.
            if (!DataModel.Model.HasErrors)
            {
                if (_applyValue != null)
                {
                    _applyValue(DataModel.Model);
                    // Descriptions are applied only together with a value callback. Without
                    // applyValue neither callback runs, but the popup still closes.
                    if (_applyDescriptions != null)
                        _applyDescriptions(DataModel.DescriptionsCollection);
                }

                ForceClose(false);
            }
        }
        protected override void OnEnterPressed(KeyEventArgs e)
        {
            // For string models without an enumerated list, Enter is left unhandled and nothing is
            // applied. Any other model applies and closes, subject to the error check in
            // ApplyAndClose.
            if (DataModel.Model.ValueType == typeof(string))
            {
                if (DataModel.EnumeratedValuesCollection == null || !DataModel.EnumeratedValuesCollection.Any())
                    return;
            }

            ApplyAndClose();
            e.Handled = true;
        }
        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only enumerated-list editors and bool or bool? editors apply on a double click.
            // Other editors leave the event unhandled.
            if ((DataModel.EnumeratedValuesCollection != null && DataModel.EnumeratedValuesCollection.Any()) ||
                (DataModel.Model.ValueType == typeof(bool) || DataModel.Model.ValueType == typeof(bool?)))
            {
                ApplyAndClose();
                e.Handled = true;
            }
        }

        public override IInputElement FocusTarget
        {
            get
            {
                // Looks up the named parts the templates may contain and returns the first
                // suitable one. The order is the text box, then the list box's selected item
                // container, then whichever radio button is checked, and finally the editor
                // itself.
                if (ValueEditorTemplate != null)
                {
                    TextBox textBox = __Editor.FindVisualChildByName<TextBox>("__value");
                    ListBox listBox = __Editor.FindVisualChildByName<ListBox>("__lbEnumeratedValues");
                    RadioButton emptyButton = __Editor.FindVisualChildByName<RadioButton>("__emptyButton");
                    RadioButton trueButton = __Editor.FindVisualChildByName<RadioButton>("__trueButton");
                    RadioButton falseButton = __Editor.FindVisualChildByName<RadioButton>("__falseButton");

                    if (textBox != null)
                    {
                        return textBox;
                    }
                    else if (listBox != null)
                    {
                        // May be null when nothing is selected or the selected item has no
                        // generated container. In that case the radio buttons are not tried.
                        return listBox.ItemContainerGenerator.ContainerFromItem(listBox.SelectedItem) as IInputElement;
                    }

                    if (emptyButton != null)
                    {
                        // IsChecked is a nullable bool, and only a definite true counts.
                        if (emptyButton.IsChecked.HasValue)
                        {
                            if (emptyButton.IsChecked.Value)
                            {
                                return emptyButton;
                            }
                        }
                    }

                    if (trueButton != null)
                    {
                        if (trueButton.IsChecked.HasValue)
                        {
                            if (trueButton.IsChecked.Value)
                            {
                                return trueButton;
                            }
                        }
                    }

                    if (falseButton != null)
                    {
                        if (falseButton.IsChecked.HasValue)
                        {
                            if (falseButton.IsChecked.Value)
                            {
                                return falseButton;
                            }
                        }
                    }
                    
                    return __Editor;
                }
                else
                {
                    return __Editor;
                }
            }
        }

        /// <summary>
        /// Only a TextBox target gets focus here. It is posted at Loaded dispatcher priority, so it
        /// runs after pending data binding and render work; the target itself is looked up at once
        /// when the popup opens.
        /// </summary>
        private void DefferedBeginEdit()
        {
            IInputElement inputElement = FocusTarget;

            TextBox textBox = inputElement as TextBox;
            if (textBox != null)
            {
                Dispatcher.BeginInvoke(new Action(() => SetFocusToValueControl(textBox)), DispatcherPriority.Loaded);
            }
        }
        /// <summary>
        /// Selecting all means typing replaces the whole value. Focus is set both logically and as
        /// keyboard focus.
        /// </summary>
        private void SetFocusToValueControl(TextBox textBox)
        {
            textBox.Focus();
            textBox.SelectAll();
            textBox.Focus();
            Keyboard.Focus(textBox);
        }
        #endregion Methods
    }
}
