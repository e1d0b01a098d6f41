using System.Collections.Generic;
using System.Windows;
using Jalvador.PlugIns.IEC61131_3.Factories;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    /// <summary>
    /// The constructors of the editor host: it shows the editor view of a program, file, recipe or
    /// spy list, or of a step or transition of an SFC program, in a document container (none for
    /// a hidden editor used to search).
    /// </summary>
    public partial class ItemViewControl
    {
        public ItemViewControl(IECObject item, IDocumentContainer container)
            : this(item, container, false)
        {
        }

        /// <summary>
        /// With isHidden the view is created for searching only: no toolbars are filled.
        /// </summary>
        public ItemViewControl(IECObject item, IDocumentContainer container, bool isHidden)
        {
            Initialize();
            InitContainer(item, container);
            View = item != null ? ViewFactory.CreateView(item) : null;
            LoadContent(isHidden);
        }

        /// <summary>
        /// The editor of a step or transition of an SFC program, made by its SFC editor.
        /// </summary>
        public ItemViewControl(SFCChildContext context, IDocumentContainer container)
        {
            _sfcChildContext = context;
            Initialize();
            InitContainer(context, container);
            View = context != null ? K5EditSFC.CreateViewFromContext(context) : null;
            LoadContent(container == null);
        }

        private void Initialize()
        {
            _commands = new List<object>();
            _commandsDebug = new List<object>();
            _commandsSpecific = new List<object>();
            InitializeComponent();
            CreateSettings();
        }
    }
}
