/*
 * Holds the parent TaskDialogWindow, the items to delete and an optional prompt for its markup,
 * and exposes the markup's local-files checkbox as a nullable answer and as a visibility switch.
 */
using Pelrorix.Windows.Controls;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Interaction logic for DeleteProgramAction.xaml
    /// </summary>
    public partial class DeleteProgramAction : System.Windows.Controls.UserControl
    {
        public System.Nullable<bool> RemoveLocalFiles
        {
            get
            {
                // Null while the checkbox field is unset, and also when the checkbox is in its
                // indeterminate state.
                return __checkDeleteLocalFiles?.IsChecked;
            }
        }
        
        public System.Collections.IList ItemsToDelete { get; private set; }
        
        public string CustomPrompt { get; private set; }
        
        public bool AllowLocalFilesCheckbox
        {
            set
            {
                // Before InitializeComponent has created the checkbox, the assignment is dropped
                // and is not stored for later.
                if (__checkDeleteLocalFiles != null) 
                    __checkDeleteLocalFiles.Visibility = value 
                                                       ? System.Windows.Visibility.Visible
                                                       : System.Windows.Visibility.Collapsed;
            }
        }
        
        private readonly TaskDialogWindow _parentWindow;
        public DeleteProgramAction(TaskDialogWindow parentWindow, 
                                   System.Collections.IList itemsToDelete, 
                                   string customPrompt)
        {
            _parentWindow = parentWindow;
            ItemsToDelete = itemsToDelete;
            CustomPrompt = customPrompt;
            // The properties are assigned before InitializeComponent, so they already hold their
            // values while the markup loads.
            InitializeComponent();
        }

        /// <summary>
        /// Uses string.Empty as the prompt.
        /// </summary>
        public DeleteProgramAction(TaskDialogWindow parentWindow, 
                                   System.Collections.IList itemsToDelete)
            : this(parentWindow, itemsToDelete, string.Empty)
        {
        }
    }
}
