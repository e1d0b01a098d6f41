using System;
using System.Collections.Generic;
using System.Windows;
using System.IO;
using System.Diagnostics;
using System.Xml;
using Jalvador.TGDLib;
using Jalvador.SharedLibrary;
using Jalvador.BaseLib;
using Jalvador.HMIComponents;
using Jalvador.HMIComponents.Editor;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// This object represents one HMI page inside parsed HMI design.
    /// </summary>
    [DebuggerDisplay("PageItem {ItemName}")]
    public class PageItem : NotifyPropertyChangedBase, ISubItem, IDisposable, IDragDropSource, IDragDropDataSource
    {
        //! Page file extension
        public const string PageFileExtension = @"TGD";

        //! Page file extension prepended with dot
        public const string PageFileExtensionWithDot = @"." + PageFileExtension;

        //! Page bin file extension
        public const string PageBinFileExtension = @"BTGD";

        //! Page bin file extension prepended with dot
        public const string PageBinFileExtensionWithDot = @"." + PageBinFileExtension;

        /// <summary>
        /// Identifier of the page in runtime
        /// </summary>
        public readonly long RuntimeObjectID;

        #region P:HMIPage

        private HMIPage _page;        

        //! Back reference to HMI page data
        /*! This reference may or may not be loaded on design object
         */
        public HMIPage Page
        {
            get { return _page; }
            set { if (_page != value) { _page = value; NotifyPropertyChanged(_keyPage); } }
        }

        #endregion

        #region P:Design

        private DesignItem _design;

        public DesignItem Design { get { return _design; } }

        #endregion

        #region M:.ctor

        //! Construction
        /*! Constructs empty page item.
         *  \see LoadFromXml
         */
        public PageItem(DesignItem design)
        {
            if (design == null) throw new ArgumentNullException(nameof(design));
            _design = design;
            // Each instance gets a new runtime identifier, so a page loaded twice yields two
            // distinct IDs.
            RuntimeObjectID = HMIObjectIDGenerator.Generate();
        }

        #endregion

        #region IProjectItem members

        public ISubItemDescriptor Descriptor { get { return GetDescriptor(); } }

        public IProjectItem Parent => _design;

        private ISubItemDescriptor GetDescriptor()
        {
            return _design.IsLibrary ? HMIDesignerPlugInAccessor.HMIRootFactory._pageInLibrarySubItemDescriptor : HMIDesignerPlugInAccessor.HMIRootFactory._pageInDesignSubItemDescriptor;
        }

        public string DisplayName
        {
            get { return Page?.Name; }
        }

        public string ItemName
        {
            get { return DisplayName; }
        }

        public virtual bool IsSupportRename { get { return true; } }

        public virtual void Rename(FrameworkElement sender)
        {
            if (CanRename)
            {
                // Passed by ref so ChoosePageName can change it; it is later read with .Value,
                // which would throw if it came back null.
                bool? overwrite = true;
                string newName = Design.Owner.ChoosePageName(sender, ItemName, Properties.Localizable.MsgEnterNewNameForPage, ref overwrite);
                // An empty or null name means the user cancelled, and nothing is renamed.
                if (!string.IsNullOrEmpty(newName))
                {
                    try
                    {
                        Design.Owner.RenamePage(Page, newName, overwrite.Value);
                    }
                    catch (Exception ex)
                    {
                        // Rename failures are reported to the user rather than propagated to the
                        // caller.
                        MPErrorReport.ReportError(Application.Current.MainWindow, Properties.Localizable.MsgErrorCompletingOperation, ex);
                    }                        
                }
            }
        }

        /// <summary>
        /// Reads Page without a null check, so it throws if no page has been loaded yet.
        /// </summary>
        public bool CanRename => (Page.IsEncrypted == false) && HMIDesignerPlugInAccessor.HMIRootFactory._designItemDescriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanRename);

        #endregion

        #region P:FileName

        public string FileName => this.Page.FileName;

        public string FileNameAndPath => _design.Owner.GetItemFullPathName(this.Page.FileName);

        #endregion

        #region ISubItem implementation

        IItemDescriptorBase IItemBase.Descriptor
        {
            get { return Descriptor; }
        }

        //! Called when page item added by user
        /*! Called by plugin framework after page item has been added 
         *  and user cancelled dialog for page name.
         *  As pages with empty contents are not created we open page editor and ask
         *  user to save his changes after he has a chance to draw at least one component.
         */
        public void OnAddedByUser(FrameworkElement sender, ItemOrigin origin)
        {
            if (_design == null) return;

            // Without a main window the editor cannot be opened, so the call does nothing.
            if (_design.Owner.Project.MainWindow == null) return; // pages cannot be added without main window

            // Opens the editor right away because an empty page is not created until the user has
            // drawn something and saved.
            PageEditor.RequestOpenEditor(_design.Owner.Project.MainWindow, this, true);
        }

        //! Called when page item is about to be deleted
        public void OnDelete()
        {
        }

        public void RemoveSubItem(ISubItem item, bool deleteLocalFiles)
        {
        }

        public IEnumerable<IItemBase> ChildItems => null;

        #endregion

        #region IProjectItem Members

        public void Rename(string newName)
        {
            var design = Design; // watch for changes on Design property

            if (!string.IsNullOrEmpty(newName))
            {
                // Always overwrites; unlike the interactive Rename, no name dialog or error
                // reporting is involved.
                design.Owner.RenamePage(Page, newName, true);
            }
        }

        public IProject Project => Design?.Project;

        #endregion

        #region M:Dispose

        public void Dispose()
        {
        }

        #endregion

        // notes: for now, only TGD pages are expected
        #region M:SaveAsXml

        public void SaveAsXml(IXmlWriter sw, Func<string, string> pageFileModifier)
        {
            sw.WriteStartElement(_keyPage);

            // notes: pageFileModifier is opportunity to modify file extensions, and such
            string pageFileName = _page.FileName;

            if (pageFileModifier != null)
            {
                // The modifier lets the caller change the stored file name, for example its
                // extension, without touching the page itself.
                pageFileName = pageFileModifier(pageFileName);
            }

            sw.WriteAttributeString(_keyFileName, pageFileName);

            // The template attribute is written only when set, so pages not built from a template
            // produce no attribute.
            if (string.IsNullOrEmpty(_page.TGTTemplate) == false)
            {
                // if page file was generated from TGT template, then make  refereence to that file
                // this helps with building configuration files, and also helps SHC copy TGT files from client
                sw.WriteAttributeString(_keyTemplate, _page.TGTTemplate);
            }

            sw.WriteEndElement();
        }

        #endregion

        #region M:LoadFromXml

        public void LoadFromXml(XmlElement element)
        {
            string pageFileName = element.GetAttribute(_keyFileName);

            // A missing or empty File attribute makes the whole page entry invalid.
            if (string.IsNullOrEmpty(pageFileName)) throw new ApplicationException(Properties.Localizable.MsgFileNameCannotBeNullOrEmpty);

            this._page = _design.Owner.GetOrCreatePageFor(pageFileName);
            // GetAttribute returns an empty string for a missing attribute, so TGTTemplate becomes
            // empty rather than null.
            this._page.TGTTemplate = element.GetAttribute(_keyTemplate);
        }

        public void LoadFromXml(XmlReader reader)
        {
            string template = null;
            reader.ReadXmlNode(
                // reads attributes...
                (n, v) =>
                {
                    // Only the File and Template attributes are accepted; any other attribute ends
                    // the read with DenySubnodes.
                    if (n == _keyFileName)
                    {
                        string pageFileName = reader.Value;
                        if (string.IsNullOrEmpty(pageFileName))
                            throw new ApplicationException(
                                Properties.Localizable.MsgFileNameCannotBeNullOrEmpty);

                        this._page = _design.Owner.GetOrCreatePageFor(pageFileName);
                    }
                    else if (n == _keyTemplate)
                        template = reader.Value;
                    else
                        return XmlNodeReadResult.DenySubnodes;

                    return XmlNodeReadResult.Ok;
                },
                // reads child nodes
                null);

            if (template != null && this._page != null)
                this._page.TGTTemplate = template;
        }

        public static PageItem FromXML(DesignItem parent, XmlElement element)
        {
            PageItem item = new PageItem(parent);

            item.LoadFromXml(element);

            return item;
        }

        public static PageItem FromXML(DesignItem parent, XmlReader reader)
        {
            PageItem item = new PageItem(parent);

            item.LoadFromXml(reader);

            return item;
        }

        #endregion

        #region M:FileFromPageName

        /// <summary>
        /// Generates file name with TGD extension.
        /// </summary>
        public static string FileFromPageName(string pageName)
        {
            return Path.ChangeExtension(pageName, PageItem.PageFileExtension);
        }

        #endregion

        #region Keys

        public const string _keyFileName = @"File";
        private const string _keyTemplate = @"Template";
        public const string _keyPage = @"Page";

        #endregion

        #region M:CreateContent

        public void CreateEmptyContent(DesignItem forDevice, IEnumerable<Jalvador.TGDLib.Property> propertyDefaultValues)
        {
            HMIPage.CreateEmptyTGD(
                this.FileNameAndPath, 
                forDevice.Device, 
                propertyDefaultValues, 
                forDevice.Compatibility);
        }

        #endregion

        #region M:CheckStartPage

        internal void MakeStartup()
        {
            if (_design != null && _design.Owner.MainDesign != null)
            {
                _design.Owner.MainDesign.StartupPage = Page.Name;
            }
        }

        #endregion

        #region P:HasExposedContent

        public bool HasExposedContent
        {
            get
            {
                // Unencrypted pages always expose their content.
                if (Page.IsEncrypted == false) return true;

                // The result for an encrypted page is cached after the first successful lookup. A
                // null page leaves the cache unset, so the lookup is tried again next time.
                if (_encryptedHasExposedContent.HasValue == false)
                {
                    var pg = Design.Owner.GetPage(Page.Name);
                    if (pg != null)
                        _encryptedHasExposedContent = (pg is ETGDData epgd && epgd.HasData == true);
                }

                // Returns false until a page has been found.
                return _encryptedHasExposedContent.GetValueOrDefault();
            }
        }

        private bool? _encryptedHasExposedContent;

        #endregion

        #region P:IsEditableItem

        public bool IsEditableItem => _page != null && _page.IsEncrypted == false;

        #endregion

        #region P:CanDelete

        public bool CanDelete => (Page.IsEncrypted == false) && HMIDesignerPlugInAccessor.HMIRootFactory._designItemDescriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanDelete);

        #endregion

        #region M:Validate

        //! Validate page against appropriate TGD or TGT object and report referenced objects to central design registry
        /*! This page may or may not be loaded by or open in design object at the time this is called. Page may or may not
         *  be connected to parent MP project (in development client on IC) or to jalvador project (in Motion Perfect). It is
         *  also possible that page is not used by current configuration at all.
         */
        public void Validate(bool reportErrors)
        {
            // The list exists only when errors are to be reported; a null list skips collection
            // and leaves the owner's stored errors unchanged.
            List<JalvadorValidationError> valErrors = reportErrors ? new List<JalvadorValidationError>() : null;
            _ = MPSingletons.MainWindow;

            // validate against TGD (chance to add references to tgo/tgt/op objects)
            SearchPath location = new SearchPath();
            location.PageName = Page.Name;
            location.DesignName = this.Design.ItemName;

            // An open editor holds the live, possibly unsaved state, so it is validated in
            // preference to the stored page.
            PageEditor pe = Design.Owner.FindOpenedPageEditor(this.Page.Name);

            if (pe != null)
            {
                pe.EditorControl.PageHost.ValidateAgainst(pe.Validator, _keyPage, location, delegate(IValidatable node, IValidatorContext ctx, string currentClassName, SearchPath loc)
                {
                    // give component chance to report references
                    ITGDReferenceReporter refReporter = node as ITGDReferenceReporter;

                    // Components that report axis-parameter references send them to the shared
                    // usage registry during validation.
                    if (refReporter != null) refReporter.ReportReferences(SimpleRefRegistry.Instance);
                });

                if (valErrors != null)
                {
                    // extend encountered validation errors with errors for this page to give a (partially) complete error list
                    IEnumerable<JalvadorValidationError> valErrs = (pe.EditorControl.PageHost as IValid).ValidationErrorsWithPath(location);

                    if (valErrs != null)
                    {
                        valErrors.AddRange(valErrs);
                    }
                }
            }
            else
            {
                TGDData pg = Design.Owner.GetPage(this.Page.Name);

                TGDValidator validator = new TGDValidator(Design, pg);

                // Unlike the open-editor path, this one passes no callback, so component
                // references are not reported.
                pg.ValidateAgainst(validator, pg.Name, location);

                if (valErrors != null)
                {
                    // extend encountered validation errors with errors for this page to give a (partially) complete error list
                    IEnumerable<JalvadorValidationError> valErrs = pg.ValidationErrorsWithPath(location);

                    if (valErrs != null)
                    {
                        valErrors.AddRange(valErrs);
                    }
                }
            }

            if (valErrors != null)
            {
                // The result replaces this page's errors in the owner's registry, even when the
                // list is empty.
                Design.Owner.SetValidationErrors(valErrors, this);
            }
        }

        private class SimpleRefRegistry : Jalvador.BaseLib.Singleton<SimpleRefRegistry>, ITGDReferenceRegistry
        {
            #region ITGDReferenceRegistry Members

            public void RegisterAxisParam(string paramName, bool rdonly)
            {
                AxisParametersUsage.Instance.RegisterUsage(paramName, rdonly);
            }

            #endregion
        }

        #endregion

        #region M:DragDropHelper

        public void DoDragDrop(DependencyObject source)
        {
            // Keyed by type so drop targets can ask for PageItem data directly.
            DataObject data = new DataObject(typeof(PageItem), this);

            // Blocks until the drag-and-drop operation finishes.
            System.Windows.DragDrop.DoDragDrop(source, data, System.Windows.DragDropEffects.Move);
        }

        public DragDropEffects FillDragData(System.Windows.IDataObject dataObject)
        {
            dataObject.SetData(typeof(PageItem), this);

            return System.Windows.DragDropEffects.Move;
        }

        #endregion
    }
}
