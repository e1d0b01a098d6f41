using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.HMIComponents;
using Jalvador.SharedLibrary;
using static Jalvador.TGDLib.SearchPath;
using System.Windows.Ink;
using System.IO;
using System.Windows.Interop;
using Forms = System.Windows.Forms;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Windows.Input.StylusPlugIns;
using Jalvador.PlugIns.HMIDesigner.ImageLibrary;

namespace Jalvador.PlugIns.HMIDesigner
{
    public partial class SelectLibraryImageEditorPopup : EditorPopup
    {
        IHmiPropertyItemDescriptor _pd;
        Action<IHmiPropertyItemDescriptor, string[]> _onSelected;
        bool _isLoadingImages;
        public override string HelpKeyword { get { return "HMI/HMI_Content_Layout"; } }
        public override System.Windows.IInputElement FocusTarget
        {
            get { return System.Windows.Input.FocusManager.GetFocusedElement(this); }
        }

        public bool IsLoadingImages
        {
            get { return _isLoadingImages; }
            set
            {
                if (_isLoadingImages != value)
                {
                    _isLoadingImages = value;
                    NotifyPropertyChanged("IsLoadingImages");
                }
            }
        }

        /// <param name="pd">Target property for the image</param>
        public SelectLibraryImageEditorPopup(IHmiPropertyItemDescriptor pd, Action<IHmiPropertyItemDescriptor, string[]> onSelected)
        {
            // Both arguments are required; ApplyAndClose uses them after the popup has closed.
            _pd = pd ?? throw new ArgumentNullException("pd");
            _onSelected = onSelected ?? throw new ArgumentNullException("onSelected");
            DataContext = pd;
            SetDefaultLockedState(false, true);
            // Stays true until the deferred load below finishes.
            IsLoadingImages = true;
            InitializeComponent();

            // The image loader is asynchronous, so there is a bit of latency
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Load all images of the standard library
                __imageLibraryBrowser.AllItems = ImageLibraryManager.Instance.StdLib.EnumerateImages().ToList();

                // Attached after the initial load so later selection changes mark the popup
                // modified.
                __imageLibraryBrowser.SelectionChanged += new EventHandler(OnDataChanged);
                IsLoadingImages = false;
            }), DispatcherPriority.ContextIdle);
        }

        private void OnDataChanged(object sender, EventArgs e)
        {
            IsModified = true;
        }

        #region EditorPopup overrides

        // Standard enter processing - don't want behaviour the TextBox standard behaviour
        protected override void OnEnterPressed(System.Windows.Input.KeyEventArgs e)
        {
            if (SuspendEnterEscapeOrCancel)
                return;
            _isClosedByKey = true;
            ApplyAndClose();
            e.Handled = true;
        }

        protected override void OnEscapeOrCancelPressed(KeyEventArgs e)
        {
            if (IsModified)
            {
                // Handle by OnClosingOrCanceling
                return;
            }
            // default behaviour
            base.OnEscapeOrCancelPressed(e);
        }

        public override void ApplyAndClose()
        {
            string[] filepaths = null;
            // We do not want any existing images to be reloaded here
            if (__imageLibraryBrowser.SelectedItemVariants != null)
                filepaths = (from img in __imageLibraryBrowser.SelectedItemVariants
                             select img.File).ToArray();

            // Force close because the image selector holds a reference to this object (only required when we're caching the images)
            ForceClose(false);
            // Called after closing, so the callback's own messages and selection changes act on
            // the owner popup rather than this one.
            _onSelected(_pd, filepaths);
        }

        #endregion
    }
}
