using System;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using System.Windows.Controls;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect.ProjectCheck
{
    /// <summary>
    /// The model items for selecting a property for number check.
    /// </summary>
    public partial class ResolveAutoRunItem : System.Windows.ResourceDictionary
    {
        /// <summary>
        /// One dictionary per thread. The UserControls it holds belong to the thread that created
        /// them.
        /// </summary>
        [ThreadStatic]
        private static ResolveAutoRunItem _instance;
        public static ResolveAutoRunItem Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ResolveAutoRunItem();
                }
                return _instance;
            }
        }

        public ResolveAutoRunItem()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The data template selecting a conflictiong <see cref="IConfigablilityReadOnly"/> controller item setting.
        /// </summary>
        public System.Windows.DataTemplate ItemTemplate
        {
            // Returns null if the key is missing from the XAML or the resource has another type.
            get { return this["ResolveAutoRunItemTemplate"] as System.Windows.DataTemplate; }
        }

        /// <summary>
        /// The usercontol where to show <see cref="IConfigablilityReadOnly"/> controller item setting selection.
        /// </summary>
        public UserControl ResolveAutoRunMessageContent
        {
            // The key must match the resource key in the XAML exactly, or this returns null.
            get { return this["ResolveAutoRunMessageContent"] as UserControl; }
        }

        /// <summary>
        /// The usercontol where to show <see cref="IConfigablilityReadOnly"/> controller item setting selection.
        /// </summary>
        public UserControl ResolveAutoRunFailedMessageContent
        {
            get { return this["ResolveAutoRunFailedMessageContent"] as UserControl; }
        }
    }
}
