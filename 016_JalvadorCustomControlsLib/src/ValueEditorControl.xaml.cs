/*
 * Edits a RawValueModel as text shown through a selectable value presenter. For the Bits presenter
 * the value is also shown as a bank of individual bits kept in step with the text.
 * EnumValuePresenters picks which presenters are offered and SelectedPresenter picks the current
 * one; changing either runs through CurrentValuePresenter, whose setter refreshes the value and
 * builds or tears down Banks via ManageBanks. Typing updates the banks in txtValue_TextChanged,
 * while BanksPropertyChanged sends bit toggles back to RawValue and description edits back to
 * BitDescriptions. The control also acts as converter provider for its XAML ValueConverter and
 * registers a keyboard shortcut per presenter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Jalvador.CustomControlsLib.ViewModels;
using Jalvador.SharedLibrary;

namespace Jalvador.CustomControlsLib
{
    /// <summary>
    /// Interaction logic for ValueEditorControl.xaml
    /// </summary>
    public partial class ValueEditorControl : UserControl, IToolWithSelectablePresenter, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// A new non-null model runs ManageBanks. Setting the model to null leaves any existing
        /// Banks in place.
        /// </summary>
        public static readonly DependencyProperty ValueModelProperty = DependencyProperty.Register("ValueModel", typeof(RawValueModel), typeof(ValueEditorControl),
                 new PropertyMetadata(null, new PropertyChangedCallback(OnValueModelChanged)));
        public RawValueModel ValueModel
        {
            get { return (RawValueModel)GetValue(ValueModelProperty); }
            set { SetValue(ValueModelProperty, value); }
        }
        private static void OnValueModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ValueEditorControl editor = (ValueEditorControl)d;
                
            RawValueModel model = e.NewValue as RawValueModel;
            if (model != null)
            {
                editor.ManageBanks();
            }
        }

        /// <summary>
        /// Defaults to DecimalPresenter, and its callback maps the mask to one entry of
        /// ValuePresenters.
        /// </summary>
        public static readonly DependencyProperty SelectedPresenterProperty = DependencyProperty.Register("SelectedPresenter", typeof(ValuePresenterMask), typeof(ValueEditorControl),
                 new PropertyMetadata(ValuePresenterMask.DecimalPresenter, new PropertyChangedCallback(OnSelectedPresenterChanged)));
        public ValuePresenterMask SelectedPresenter
        {
            get { return (ValuePresenterMask)GetValue(SelectedPresenterProperty); }
            set { SetValue(SelectedPresenterProperty, value); }
        }
        private static void OnSelectedPresenterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ValueEditorControl editor = (ValueEditorControl)d;
                
            ValuePresenterMask selected = (ValuePresenterMask)e.NewValue;
            // A presenter matches when its Mask holds every bit of the selected mask. The first
            // match wins, and the result is null if none match.
            editor.CurrentValuePresenter = editor.ValuePresenters.Where(p => (p.Mask & selected) == selected).FirstOrDefault();
        }

        public static readonly DependencyProperty ValueVisibilityProperty = DependencyProperty.Register("ValueVisibility", typeof(Visibility), typeof(ValueEditorControl),
                 new PropertyMetadata(Visibility.Visible));
        public Visibility ValueVisibility
        {
            get { return (Visibility)GetValue(ValueVisibilityProperty); }
            set { SetValue(ValueVisibilityProperty, value); }
        }

        public static readonly DependencyProperty BitDescriptionsProperty = DependencyProperty.Register("BitDescriptions", typeof(List<string>), typeof(ValueEditorControl),
                 new PropertyMetadata(null, new PropertyChangedCallback(OnBitDescriptionsChanged)));
        public List<string> BitDescriptions
        {
            get { return (List<string>)GetValue(BitDescriptionsProperty); }
            set { SetValue(BitDescriptionsProperty, value); }
        }
        private static void OnBitDescriptionsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ValueEditorControl)d).ManageBitBanksDescriptions();
        }

        /// <summary>
        /// Flags for the presenters to offer, defaulting to All. Any change rebuilds the presenter
        /// list, the shortcuts and the current presenter.
        /// </summary>
        public static readonly DependencyProperty EnumValuePresentersProperty = DependencyProperty.Register("EnumValuePresenters", typeof(ValuePresenterMask), typeof(ValueEditorControl),
                 new PropertyMetadata(ValuePresenterMask.All, new PropertyChangedCallback(OnEnumValuePresentersChanged)));
        public ValuePresenterMask EnumValuePresenters
        {
            get { return (ValuePresenterMask)GetValue(EnumValuePresentersProperty); }
            set { SetValue(EnumValuePresentersProperty, value); }
        }
        private static void OnEnumValuePresentersChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ValueEditorControl)d).ManageValuePresenters();
        }

        private System.Collections.Generic.IEnumerable<Jalvador.SharedLibrary.IToolValueConverter> _valuePresenters;
        public System.Collections.Generic.IEnumerable<Jalvador.SharedLibrary.IToolValueConverter> ValuePresenters
        {
            get { return _valuePresenters; }
            private set
            {
                if (_valuePresenters != value)
                {
                    _valuePresenters = value;
                    NotifyPropertyChanged();
                }
            }
        }
        private Jalvador.SharedLibrary.IToolValueConverter _currentValuePresenter;
        public Jalvador.SharedLibrary.IToolValueConverter CurrentValuePresenter
        {
            get { return _currentValuePresenter; }
            set
            {
                if (_currentValuePresenter != value)
                {
                    _currentValuePresenter = value;
                    NotifyPropertyChanged();

                    // Raised even when only the display format changes, so the RawValue text is
                    // offered again through the new presenter.
                    if (ValueModel != null) ValueModel.Raise_RawValueChanged();
                    // Must come after the field update, because ManageBanks reads
                    // CurrentValuePresenter to decide whether banks should exist.
                    ManageBanks();
                }
            }
        }

        /// <summary>
        /// Non-null only while the Bits presenter is current. This control subscribes to it and
        /// disposes of it.
        /// </summary>
        private BitBanks _banks;
        public BitBanks Banks
        {
            get { return _banks; }
            set
            {
                if (_banks != value)
                {
                    _banks = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public ValueEditorControl()
        {
            InitializeComponent();

            // Bindings inside __spContainer resolve against this control's own properties.
            __spContainer.DataContext = this;

            // The ValueConverter resource from XAML is given this control as its
            // ConverterProvider. If the resource is missing or has another type, this step is
            // skipped.
            ValueConverter valueConverter = TryFindResource("ValueConverter") as ValueConverter;
            if (valueConverter != null)
            {
                valueConverter.ConverterProvider = this;
            }
            // Runs last, after the named elements exist. It fills ValuePresenters, picks the
            // presenter for the default SelectedPresenter and binds the shortcuts.
            ManageValuePresenters();
        }

        #region Bit Banks
        private void ManageBanks()
        {
            // With no presenter chosen this behaves like any non-Bits presenter.
            if (CurrentValuePresenter != null && CurrentValuePresenter.Mask == ValuePresenterMask.Bits)
            {
                // An existing Banks is left as it is, so the banks are built once per switch into
                // Bits rather than on every call.
                if (ValueModel != null && Banks == null)
                {
                    // Text with errors starts the banks at 0 and is kept away from Convert, which
                    // throws on text it cannot parse.
                    ulong value = ValueModel.HasErrors ? 0 : ConvertRawValueToUlong(ValueModel);

                    Banks = new BitBanks(value, ValueModel.ValueType, BitDescriptions);
                    // Paired with the unsubscribe below, which runs before disposal.
                    Banks.PropertyChanged += BanksPropertyChanged;
                }
            }
            else if (Banks != null)
            {
                Banks.PropertyChanged -= BanksPropertyChanged;
                Banks.Dispose();
                Banks = null;
            }
        }
        private void BanksPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A bit toggle comes back as a new ValueNumber, which is written as decimal text. For
            // example, banks at 5 with RawValue "5" write nothing, while "05" is replaced by "5".
            if (e.PropertyName == "ValueNumber")
            {
                BitBanks banks = (BitBanks)sender;
                string value = banks.ValueNumber.ToString();
                if (!value.Equals(ValueModel.RawValue))
                    ValueModel.RawValue = value;
            }

            // Copies an edited bit's name into BitDescriptions at index BitNumber. The list must
            // therefore have an entry for every bit that can be renamed.
            if (e.PropertyName == "DescriptionChangedBit" && BitDescriptions != null)
            {
                Bit bit = ((BitBanks)sender).DescriptionChangedBit;
                BitDescriptions[bit.BitNumber] = bit.FriendlyName;
            }
        }

        /// <summary>
        /// Runs when a new BitDescriptions list is set. If no bit has been renamed yet, the banks
        /// take the new list. Once a bit has been renamed, the banks are repopulated only if the
        /// list's entry for that bit differs from the bit's current name.
        /// </summary>
        private void ManageBitBanksDescriptions()
        {
            if (CurrentValuePresenter != null && CurrentValuePresenter.Mask == ValuePresenterMask.Bits && Banks != null)
            {
                if (Banks.DescriptionChangedBit == null)
                {
                    Banks.PopulateDescriptions(BitDescriptions);
                }
                else if (Banks.DescriptionChangedBit != null && BitDescriptions != null)
                {
                    if (!Banks.DescriptionChangedBit.FriendlyName.Equals(BitDescriptions[Banks.DescriptionChangedBit.BitNumber]))
                    {
                        Banks.PopulateDescriptions(BitDescriptions);
                    }  
                }
            }
        }
        #endregion Bit Banks

        /// <summary>
        /// ValuePresenters gets a fresh List on each call, so its reference check always sees a
        /// change and raises a notification.
        /// </summary>
        private void ManageValuePresenters()
        {
            ValuePresenters = new List<IToolValueConverter>(ToolValueConverterResourceDictionary.EnumValuePresenters(EnumValuePresenters));

            // Uses the same match rule as OnSelectedPresenterChanged. The assignment may build or
            // remove banks through the setter.
            CurrentValuePresenter = ValuePresenters.Where(p => (p.Mask & SelectedPresenter) == SelectedPresenter).FirstOrDefault();

            // Clears every input binding on the control, so presenters dropped from
            // EnumValuePresenters lose their shortcuts. Each new binding passes this control as
            // the command parameter.
            InputBindings.Clear();
            foreach (IToolValueConverter presenter in ValuePresenters)
            {
                InputBindings.Add(new InputBinding(presenter.ConverterCommand, presenter.Shortcut) { CommandParameter = this });
            }
        }

        /// <summary>
        /// Acts only in Bits mode with valid text. PopulateBanks runs only when the number differs,
        /// which stops the echo after BanksPropertyChanged has written the banks' own value back.
        /// </summary>
        private void txtValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (CurrentValuePresenter != null && CurrentValuePresenter.Mask == ValuePresenterMask.Bits && ValueModel != null && !ValueModel.HasErrors)
            {
                ulong value = ConvertRawValueToUlong(ValueModel);

                if (Banks != null && Banks.ValueNumber != value)
                {
                    Banks.PopulateBanks(value);
                }
            }
        }

        /// <summary>
        /// Reads RawValue as an unsigned number for the banks. Non-double types are parsed by
        /// Convert.ToUInt64 under the current culture, so "255" gives 255. Both callers check
        /// HasErrors before calling.
        /// </summary>
        private ulong ConvertRawValueToUlong(RawValueModel model)
        {
            ulong value = 0;
            // Null, empty or negative text counts as 0.
            if (!string.IsNullOrEmpty(model.RawValue) && !model.RawValue.Trim().StartsWith("-"))
            {
                // Doubles are parsed then converted, so "3.7" becomes 4 after rounding; oversized
                // input throws from Convert.
                if (model.ValueType == typeof(double))
                    value = Convert.ToUInt64(Convert.ToDouble(model.RawValue, System.Globalization.CultureInfo.InvariantCulture));
                else
                    value = Convert.ToUInt64(model.RawValue);
            }

            return value;
        }
    }
}
