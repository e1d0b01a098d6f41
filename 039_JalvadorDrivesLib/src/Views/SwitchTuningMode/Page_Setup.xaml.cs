/*
 * Page where the user picks the new drive tuning mode. On each activation and each retry, it
 * rebuilds three mode descriptors and splits them. The one whose ID or alternative ID equals the
 * drive's current tuning mode becomes CurrentMode. The others become Descriptors, the list offered
 * as new choices. The retry handler first rereads the drive settings, so a changed current mode is
 * picked up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Jalvador.DrivesLib.Themes;
using Jalvador.SharedLibrary;
using d = Jalvador.DrivesLib.Properties;
using v = Jalvador.DrivesLib.Models.Functions.SwitchTuningMode;

namespace Jalvador.DrivesLib.Views.SwitchTuningMode
{
    /// <summary>
    /// Interaction logic for Page_Setup.xaml
    /// </summary>
    public partial class Page_Setup : SwitchTuningModePageBase
    {
        private TuningModeDescriptor _currentMode;
        private IEnumerable<TuningModeDescriptor> _descriptors;

        public Page_Setup(WizardDialog dialog)
            : base(d.Localizable.StrSelectTuningMode, d.Localizable.StrSelectNewDriveTuningMode, dialog)
        {
            InitializeComponent();
        }

        protected override bool RecognizeState(Models.IFunctionState state)
        {
            return state is v.State_Setup;
        }

        public override void OnActivatePage()
        {
            base.OnActivatePage();

            LoadCurrentMode();
        }

        private void LoadCurrentMode()
        {
            var tempList = new List<TuningModeDescriptor>();

            TuningModeDescriptor mode = null;
            foreach (var item in EnumTuningModes())
            {
                // With current mode "3", descriptor "3" becomes CurrentMode and "1" and "5" are
                // listed. With no matching mode, CurrentMode ends null and all three are listed.
                // If several matched, the last one would win. FirstOrDefault on strings returns
                // null when no alternative ID matches.
                if (item.ID != Context.Tuning.TuningMode && (item.AltIDs == null || item.AltIDs.FirstOrDefault(m => m == Context.Tuning.TuningMode) == null))
                {
                    tempList.Add(item);
                }
                else
                {
                    mode = item;
                }
            }

            // Both setters compare by reference. LoadCurrentMode always builds new objects, so
            // every call notifies bindings, except when CurrentMode stays null.
            CurrentMode = mode;
            Descriptors = tempList;
        }

        public TuningModeDescriptor CurrentMode
        {
            get => _currentMode;
            private set
            {
                if (_currentMode != value)
                {
                    _currentMode = value;
                    NotifyPropertyChanged(nameof(CurrentMode));
                }
            }
        }

        public IEnumerable<TuningModeDescriptor> Descriptors
        {
            get => _descriptors;
            private set
            {
                if (_descriptors != value)
                {
                    _descriptors = value;
                    NotifyPropertyChanged(nameof(Descriptors));
                }
            }
        }

        private IEnumerable<TuningModeDescriptor> EnumTuningModes()
        {
            // Creates new descriptors on each call, each given the page's Context as the shared
            // model; each descriptor subscribes to that model in its constructor.
            return new[] {
                new TuningModeDescriptor("1", Enumerable.Empty<string>(), d.Localizable.TitleTuningLessMode, d.Localizable.DescriptionTuningLessMode, IconSet.TuningLess_48, Context),
                new TuningModeDescriptor("3", Enumerable.Empty<string>(), d.Localizable.TitleOneParameterAutoTuningMode, d.Localizable.DescriptionOneParameterAutoTuningMode, IconSet.TuningAuto_48, Context),
                new TuningModeDescriptor("5", Enumerable.Empty<string>(), d.Localizable.TitleManualTuningMode, d.Localizable.DescriptionManualTuningMode, IconSet.TuningManual_48, Context)
            };
        }

        private void OnRetryGetCurrentMode(object sender, RoutedEventArgs e)
        {
            try
            {
                // If reading the settings throws, LoadCurrentMode is skipped, the previous lists
                // stay in place, and the error text is shown in a message box.
                Context.Tuning.ReadDriveSettings();
                LoadCurrentMode();
            }
            catch (Exception ex)
            {
                MPMessageBox.Show(MPMessageBox.Outlook.Error, this, SharedLibrary.Properties.Localizable.StrError, ex.Message, true);
            }
        }
    }
}
