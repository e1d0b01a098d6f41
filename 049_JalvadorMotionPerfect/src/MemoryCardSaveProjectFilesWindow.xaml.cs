using System.Windows;

namespace Jalvador.MotionPerfect
{
    using SharedLibrary;

    /// <summary>
    /// Chooses the files to save (Save Project Wizard)
    /// </summary>
    public partial class MemoryCardSaveProjectFilesWindow : Jalvador.Themes.TWindow, IHelp
    {
        public string HelpKeyword => "MotionPerfect/Memory_Card_Manager";

        /// <summary>
        /// Constructor
        /// </summary>
        public MemoryCardSaveProjectFilesWindow(Project p)
        {
            // The data context is set before InitializeComponent so bindings in the markup resolve
            // against the project on first load.
            this.DataContext = p;
            InitializeComponent();
            this.__viewFiles.ItemsSource = p.Items;
        }

        /// <summary>
        /// Event handler to accept user button clicks
        /// </summary>
        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult already closes a modal dialog; Close() also covers the case
            // where the window was shown modeless.
            DialogResult = true;
            Close();
        }
    }
}
