/*
 * A dialog that edits a binding manager's address range as start, count and end, and switches auto
 * binding on or off. The three range properties update each other so that EndIndex = StartIndex +
 * Count - 1 keeps holding. The IDataErrorInfo indexer checks bounds and running items, and asks
 * the manager whether the range is free and large enough. OK first applies the range through
 * Reinitialize. If auto binding was turned off, it then asks whether to reset every auto binding.
 * Finally it writes AutoBindingMode.
 */
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using Jalvador.SharedLibrary.Global;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.XSD;
using Jalvador.Themes;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Interaktionslogik für EditRangeDlg.xaml
    /// </summary>
    public partial class EditRangeDlg : TWindow, IDataErrorInfo, INotifyPropertyChanged
    {
        private IBindingManager _bindingManager;
        private int _startIndex;
        private int _count;
        private int _endIndex;
        /// <summary>
        /// Current state of the auto toggle; _initialAutoOn keeps its value from when the dialog
        /// opened, so a change can be detected.
        /// </summary>
        private bool _autoOn = false;
        private bool _initialAutoOn = false;

        public EditRangeDlg(IBindingManager bindingManager)
        {
            _bindingManager = bindingManager;
            // A null Project or GlobalData gives null here, which is not equal to None, so auto
            // binding then counts as on.
            if (_bindingManager.Project?.GlobalData?.AutoBindingMode != AutoBindingMode.None)
            {
                _autoOn = true;
                _initialAutoOn = true;
            }
            InitializeComponent();
            // StartIndex is set while Count is still 0, so EndIndex becomes StartIndex - 1 for a
            // moment. Setting Count then fixes EndIndex. For example, start 10 and count 5 end
            // with EndIndex 14.
            StartIndex = _bindingManager.StartIndex;
            MaxIndex = _bindingManager.MaxIndex;
            Count = _bindingManager.Count;
            // MaxIndex has no notifying setter, so all four values are announced here after they
            // are set.
            NotifyPropertyChanged(nameof(StartIndex));
            NotifyPropertyChanged(nameof(MaxIndex));
            NotifyPropertyChanged(nameof(EndIndex));
            NotifyPropertyChanged(nameof(Count));
        }

        public int MaxIndex { get; }

        public int StartIndex
        {
            get => _startIndex;
            set
            {
                if (_startIndex != value)
                {
                    _startIndex = value;
                    NotifyPropertyChanged(nameof(StartIndex));
                    // Moving the start keeps the count and shifts the end: start 10→12 with count
                    // 5 gives end 16. The following line recomputes the same count, so the Count
                    // setter's guard stops there.
                    EndIndex = _startIndex + Count - 1;
                    Count = EndIndex - _startIndex + 1; 
                }
            }
        }

        public int Count
        {
            get => _count;
            set
            {
                if (_count != value)
                {
                    _count = value;
                    // Through EndIndex's setter, Count is recomputed to the value it already has,
                    // so the inequality guards end the mutual updates after one round.
                    EndIndex = _startIndex + _count - 1;
                    NotifyPropertyChanged(nameof(Count));
                }
            }
        }

        public int EndIndex
        {
            get => _endIndex;
            set
            {
                if (_endIndex != value)
                {
                    _endIndex = value;
                    // Editing the end keeps the start and changes the count: start 10 and end 19
                    // give count 10.
                    Count = _endIndex - _startIndex + 1;
                    NotifyPropertyChanged(nameof(EndIndex));
                }
            }
        }

        public bool IsAutoOn
        {
            get => _autoOn;
            set
            {
                if (_autoOn != value)
                {
                    _autoOn = value;
                    NotifyPropertyChanged(nameof(IsAutoOn));
                    // StartIndex is announced again because the indexer's availability checks
                    // depend on IsAutoOn. This lets bindings re-validate.
                    NotifyPropertyChanged(nameof(StartIndex));
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public bool HasErrors => !string.IsNullOrEmpty(Error);

        /// <summary>
        /// A null column name makes the indexer run every check and return the first failure.
        /// </summary>
        public string Error => this[null];

        public string this[string columnName]
        {
            get
            {
                if (_bindingManager?.Project != null)
                {
                    // Any running item blocks the edit, whatever column is asked about.
                    if (_bindingManager.Project.Items.OfType<IRunnableItem>().Any(item => item.IsRunning))
                    {
                        return Localizable.StrCan_tEditRangeWhileProgramIsRunning_;
                    }
                }
                var any = string.IsNullOrEmpty(columnName);
                if (any || columnName == nameof(StartIndex))
                {
                    if (StartIndex < 0 || StartIndex > MaxIndex)
                    {
                        return string.Format(Localizable.StrStartAddressMustBeInRange0_0_, MaxIndex);
                    }
                    if (StartIndex > EndIndex)
                    {
                        return Localizable.StrEndAddressMustBeBiggerOrEqualToTheStartAddress;
                    }
                }
                if (any || columnName == nameof(EndIndex))
                {
                    if (EndIndex < 0 || EndIndex > MaxIndex)
                    {
                        return string.Format(Localizable.StrEndAddressMustBeInRange0_0_, MaxIndex);
                    }
                    if (EndIndex < StartIndex)
                    {
                        return Localizable.StrEndAddressMustBeBiggerOrEqualToTheStartAddress;
                    }
                }
                if (any || columnName == nameof(Count))
                {
                    if (Count <= 0)
                    {
                        return Localizable.StrCountHasToBePositiveValue;
                    }
                    if (StartIndex > MaxIndex)
                    {
                        return Localizable.StrRangeExceedsMaximumSize_LowerTheStartAddressOrNumberOfValues_;
                    }
                    if (EndIndex > MaxIndex)
                    {
                        return string.Format(Localizable.StrEndAddressMustBeInRange0_0_, MaxIndex);
                    }

                    
                }
                // If the auto toggle changed since opening, (-1, -1) is passed as the current
                // range. Otherwise the manager's existing range is passed, for example start 10
                // and count 5 give (10, 14).
                var currentRange = _initialAutoOn != _autoOn
                    ? (-1, -1)
                    : (_bindingManager.StartIndex, _bindingManager.StartIndex + _bindingManager.Count - 1);
                if (IsAutoOn && _bindingManager != null && !_bindingManager.IsRangeAvailable((StartIndex, EndIndex), currentRange))
                {
                    return Localizable.StrRangeIsNotAvailable_HasUserDefinedEntriesInsideTheSlectedRange_;
                }
                if (IsAutoOn && _bindingManager != null && !_bindingManager.VirtualMemoryManager.DoesRangeHasEnoughSpace(Count))
                {
                    return Localizable.StrRangeIsNotBigEnoughForCurrentlyDefinedAutoEntries;
                }
                // An empty string means no error; HasErrors relies on this.
                return string.Empty;
            }
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // The range is applied before the auto-binding prompt, so declining the prompt still
            // keeps the new range.
            if (StartIndex >= 0)
            {
                _bindingManager.Reinitialize(StartIndex, Count);
            }

            var project = _bindingManager?.Project;
            if (project == null)
            {
                DialogResult = true;
                return;
            }

            // Runs only when auto was on at opening and is now off.
            if (_autoOn != _initialAutoOn && !_autoOn)
            {
                // Asks only if some global variable, or some binding target of an item, currently
                // has an auto binding.
                if(project.GlobalData.Variables.Any(v => v.Binding?.IsAuto == true)
                   || project.Items.OfType<IVariableBindingInfoService>().Any(item => item.GetBindingTargets().Any(v => v.Binding?.IsAuto == true)))
                {
                    if (MPMessageBox.Show(MPMessageBox.Outlook.Warning, project.MainWindow, 
                            Localizable.StrDisableAutoBindings, Localizable.StrThisWillResetAllAutoBindingRelatedConfigurationInYourProjectAndRemoveAllAutoBindings_AreYouSureYouWantToContinue_)
                        == Pelrorix.Windows.Controls.TaskDialogResult.Yes)
                    {
                        // Every variable, auto or not, gets APIAccess none and IsRetain false.
                        // Only auto-bound ones are passed to SetBindingToAuto.
                        foreach (var variable in project.GlobalData.Variables)
                        {
                            variable.APIAccess = apiaccess_t.none;
                            variable.IsRetain = false;
                            if (variable?.Binding?.IsAuto == true)
                            {
                                GlobalData_ResourceDictionary.SetBindingToAuto(variable, variable.Manager?.Project);
                            }
                        }
                        foreach (var runnableItem in project.Items.OfType<IVariableBindingInfoService>())
                        {
                            // Each item's targets are changed inside its own batch-editing scope,
                            // which is disposed after that item.
                            using (runnableItem.BeginBatchBindingEditing())
                            {
                                foreach (var symbol in runnableItem.GetBindingTargets())
                                {
                                    symbol.APIAccess = apiaccess_t.none;
                                    symbol.IsRetain = false;
                                    if (symbol != null && symbol.Binding?.IsAuto == true)
                                    {
                                        GlobalData_ResourceDictionary.SetBindingToAuto(symbol, symbol.Manager?.Project);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Declining restores the toggle, so the block below keeps auto binding on.
                        _autoOn = true;//cancel current change
                    }
                }
            }

            // Turning auto on changes the mode only when it was None, so any other existing mode
            // is kept. Turning it off always sets None.
            if (IsAutoOn)
            {
                if (_bindingManager.Project.GlobalData.AutoBindingMode == AutoBindingMode.None)
                {
                    _bindingManager.Project.GlobalData.AutoBindingMode = AutoBindingMode.AutoOn;
                } 
            }
            else
            {
                _bindingManager.Project.GlobalData.AutoBindingMode = AutoBindingMode.None;
            }


            DialogResult = true;
        }

        private void OnCount_Clicked(object sender, RoutedEventArgs e)
        {
            // A non-positive count becomes 1, and through the setter the end equals the start.
            // Otherwise the end is recomputed from the current start and count.
            if (Count <= 0)
            {
                Count = 1;
            }
            else
            {
                EndIndex = StartIndex + Count - 1;
            }
        }
    }
}
