/*
 * Asks the user whether to update a set of packages: DisplayUpdatePackages builds the control,
 * shows it in a question message box with no standard buttons, and wires the control's own Update
 * and Cancel buttons to that box's window. Each PackageUpdate pairs a project package with its
 * candidate versions and the one selected, and the converter turns an update action into its
 * localized label for display.
 */
using Jalvador.SharedLibrary;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Pelrorix.Windows.Controls;
using Jalvador.BaseLib;

namespace Jalvador.MotionPerfect
{
    public partial class PackagesUpdateControl : UserControl
    {
        public enum UserChoice
        {
            Update,
            Cancel,
        }

        /// <summary>
        /// Set by InitializeHandlers; the button handlers close this window.
        /// </summary>
        private TaskDialogWindow _parent;

        public UserChoice Result { get; private set; }

        public static bool DisplayUpdatePackages(IEnumerable<PackageUpdate> packagesToUpdate, string title)
        {
            var mpwOwner = MPSingletons.MainWindow.Window;
            var content = new PackagesUpdateControl(packagesToUpdate);

            MPMessageBox.Show(mpwOwner,
                d =>
                    {
                        d.outlook = MPMessageBox.Outlook.Question;
                        d.header = title;
                        d.content = content;
                        d.button = TaskDialogButton.None;

                        // Hooks the control's buttons to the window of the dialog being
                        // configured.
                        content.InitializeHandlers(d.dlg.TaskDialogWindow);
                    });

            // True only when the Update button closed the box.
            return content.Result == UserChoice.Update;
        }

        public void InitializeHandlers(TaskDialogWindow dlg)
        {
            _parent = dlg;
            // Both buttons set DialogResult to true just to close the window; Result, not the
            // dialog result, tells the two choices apart.
            __buttonUpdate.Click += (a, b) => { Result = UserChoice.Update; _parent.DialogResult = true; };
            __buttonCancel.Click += (a, b) => { Result = UserChoice.Cancel; _parent.DialogResult = true; };
        }

        private PackagesUpdateControl(IEnumerable<PackageUpdate> packagesToUpdate)
        {
            // Default answer, so closing the box without pressing either button counts as Cancel.
            Result = UserChoice.Cancel;
            InitializeComponent();
            __packages.Packages = packagesToUpdate;
        }
    }

    public class PackageUpdate : NotifyPropertyChangedBase
    {
        private ItemPackage _selectedVersion;

        public static Array Actions
        {
            // All UpdateType values, ordered by their underlying value, for offering the actions
            // as choices.
            get { return Enum.GetValues(typeof(ItemGroupPackage.UpdateType)); }
        }

        public PackageUpdate(ItemGroupPackage package, IEnumerable<ItemPackage> versions)
        {
            Package = package;
            Versions = versions;
            // First throws on an empty sequence, so versions must hold at least one entry; the
            // first one starts selected.
            SelectedVersion = Versions.First();
        }

        public ItemGroupPackage Package { get; private set; }

        public IEnumerable<ItemPackage> Versions { get; private set; }

        public ItemPackage SelectedVersion
        {
            get
            {
                return _selectedVersion;
            }
            set
            {
                if (_selectedVersion != value)
                {
                    _selectedVersion = value;
                    NotifyPropertyChanged("SelectedVersion");
                }
            }
        }

    }

    public partial class PackageUpdateContent : UserControl
    {
        public IEnumerable<PackageUpdate> Packages
        {
            get { return (IEnumerable<PackageUpdate>)GetValue(PackagesProperty); }
            // Backed by a dependency property so markup can bind to the list.
            set { SetValue(PackagesProperty, value); }
        }

        public static readonly DependencyProperty PackagesProperty =
            DependencyProperty.Register("Packages", typeof(IEnumerable<PackageUpdate>), typeof(PackageUpdateContent));

        public PackageUpdateContent()
        {
            InitializeComponent();
        }

    }

    public class PackageUpdateActionToStringConverter :
        Singleton<PackageUpdateActionToStringConverter>,
        System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Read once when the type is initialized, so the labels keep the language in effect at
        /// that time.
        /// </summary>
        private readonly static string ACTION_UPDATE_STRING = LocalResources.StringTable.StrUpdate;
        private readonly static string ACTION_DONOTUPDATE_STRING = LocalResources.StringTable.StrDoNotUpdate;
        private readonly static string ACTION_NEVERUPDATE_STRING = LocalResources.StringTable.StrNeverUpdate;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            ItemGroupPackage.UpdateType? type = value as ItemGroupPackage.UpdateType?;
            // Anything that is not an UpdateType, including null, returns DoNothing so the binding
            // leaves its target unchanged.
            if (!type.HasValue)
                return System.Windows.Data.Binding.DoNothing;

            if (type.Value == ItemGroupPackage.UpdateType.Update)
                return ACTION_UPDATE_STRING;
            else if (type.Value == ItemGroupPackage.UpdateType.DoNotUpdate)
                return ACTION_DONOTUPDATE_STRING;
            else if (type.Value == ItemGroupPackage.UpdateType.NeverUpdate)
                return ACTION_NEVERUPDATE_STRING;

            // An UpdateType value outside the three named actions is likewise left unconverted.
            return System.Windows.Data.Binding.DoNothing;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Enum.ToObject(targetType, value);
        }
    }
}
