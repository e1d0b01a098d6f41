/*
 * Provides the dialog that adds a named category to the parent object-select window's CoE category
 * list. Its nested view model takes its starting category from the parent model. It checks that
 * the typed name is non-blank and not already used. When the user confirms, it fills the new
 * category in one of three ways, appends it, and makes it the parent's selected category. The OK
 * handler runs that step and then closes the dialog with a true result.
 */
using System.Linq;
using System.Windows;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Jalvador.Themes;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    public partial class EtherCAT_CoE_AddCategory : TWindow, IHelp
    {
        #region ViewModel
        internal class ViewModel : NotifyPropertyChangedBase
        {
            public EtherCAT_CoE_ObjectSelectWindow.ViewModel ParentModel { get; private set; }

            /// <summary>
            /// Starts as the parent's selected category. It is the source whose objects may be
            /// reused for the new category.
            /// </summary>
            Category_t _selectedCategory;
            public Category_t SelectedCategory
            {
                get { return _selectedCategory; }
                set
                {
                    if (_selectedCategory != value)
                    {
                        _selectedCategory = value;
                        NotifyPropertyChanged(nameof(SelectedCategory));
                    }
                }
            }

            bool _copyObjects = false;
            public bool CopyObjects
            {
                get { return _copyObjects; }
                set
                {
                    if (_copyObjects != value)
                    {
                        _copyObjects = value;
                        NotifyPropertyChanged(nameof(CopyObjects));
                    }
                }
            }

            string _name;
            public string Name
            {
                get { return _name; }
                set
                {
                    if (_name != value)
                    {
                        _name = value;
                        NotifyPropertyChanged(nameof(Name));
                        // CanAddCategory is computed from Name, so it is raised here to let
                        // bindings on it re-evaluate as the user types.
                        NotifyPropertyChanged(nameof(CanAddCategory));
                    }
                }
            }

            public bool CanAddCategory
            {
                get
                {
                    if (string.IsNullOrWhiteSpace(Name)) return false;
                    // The duplicate check compares with string ==, so it is case-sensitive. A name
                    // that differs only in letter case counts as new.
                    if (ParentModel.CoE_Info.Categories.Any(c => c.Name == Name)) return false;
                    return true;
                }
            }

            public ViewModel(EtherCAT_CoE_ObjectSelectWindow.ViewModel parentModel)
            {
                ParentModel = parentModel;
                SelectedCategory = parentModel.SelectedCategory;
                // Reusing objects is switched on by default only when the parent already had a
                // category selected.
                CopyObjects = SelectedCategory != null;
            }

            public void AddFilter()
            {
                var newCategory = new Category_t();
                newCategory.Name = Name;
                // The new category is filled in one of three ways. With copying on and a selected
                // category, it takes that category's Objects. With no selected category, the
                // parent fills it through UpdateCategoryFromList. With a selected category but
                // copying off, it is left with only its name.
                if (CopyObjects && SelectedCategory != null)
                {
                    newCategory.Objects = SelectedCategory.Objects;
                }
                else if (SelectedCategory == null)
                {
                    ParentModel.UpdateCategoryFromList(newCategory);
                }

                ParentModel.CoE_Info.Categories.Add(newCategory);
                // Selecting the new category in the parent model puts the user on it as soon as
                // the dialog closes.
                ParentModel.SelectedCategory = newCategory;
            }
        }
        #endregion

        public string HelpKeyword { get { return "MotionPerfect/EtherCAT_Device_CoE_Objects"; } }

        ViewModel _viewModel;

        internal EtherCAT_CoE_AddCategory(EtherCAT_CoE_ObjectSelectWindow.ViewModel viewModel)
        {
            // DataContext is assigned before InitializeComponent, so the bindings created from the
            // XAML resolve against this view model right away.
            DataContext = _viewModel = new ViewModel(viewModel);
            InitializeComponent();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // AddFilter changes the parent model before DialogResult is set. When the dialog
            // closes as accepted, the category is already in place.
            _viewModel.AddFilter();
            DialogResult = true;
        }
    }
}
