using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.TextEditing;
using Pelrorix.Windows.Controls;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    /// <summary>
    /// The XML text editor of the project's EC_EXTEND item: the item's file in an
    /// <see cref="EC_EXTENDXmlTextEditor"/>, saved with Save, and switched to the guided editor
    /// (<see cref="EC_EXTENDGuidedEditorControl"/>) on the caret's line.
    /// </summary>
    public partial class EC_EXTENDXmlTextEditorControl : UserControl, INotifyPropertyChanged, IDocumentControl, ITextEditorControl
    {
        private const string _keyToolBarEdit = "ToolBarEdit";

        private EC_EXTENDItem _item;
        private IDocumentContainer _container;
        private readonly ToolBarContainerBase _toolBarContainer = new ToolBarContainerBase(HibernationManager.ItemTypeKey);
        private readonly IDocumentControlSettings _settings;

        public EC_EXTENDXmlTextEditorControl(EC_EXTENDItem item, IDocumentContainer container)
        {
            _item = item ?? throw new ArgumentNullException(nameof(item));
            _container = container ?? throw new ArgumentNullException(nameof(container));

            // The folding state is what the editor keeps per user.
            _settings = new DocumentControlSettingsBase(null, new DocumentControlSettingsSerializer(
                fromXml: x => __Editor.FoldingProvider?.FromXml(x),
                toXml: n => __Editor.FoldingProvider?.ToXml(n)));

            container.Content = this;
            container.Title = item.DisplayName;
            container.DataContext = item;
            container.Closing += OnContainer_Closing;
            container.Closed += OnContainer_Closed;

            InitializeComponent();

            __Editor.StatusMessage += (sender, message) => __Message.Text = message;
            __Editor.PropertyChanged += OnEditorPropertyChanged;
            __Editor.LoadContent(item);

            _toolBarContainer.RegisterToolbar(_keyToolBarEdit, __toolbarEdit, MPSingletons.MainWindow.ToolBarManager);
        }

        /// <summary>
        /// The item edited.
        /// </summary>
        public EC_EXTENDItem Item => _item;

        /// <summary>
        /// Whether the text differs from the item's file.
        /// </summary>
        public bool IsModified => __Editor != null && __Editor.IsModified;

        #region IDocumentControl, ITextEditorControl

        public IDocumentContainer Container => _container;

        public IInputElement DefaultFocusedElement => __Editor;

        public IToolBarContainer ToolBars => _toolBarContainer;

        public IDocumentControlSettings Settings => _settings;

        public IEnumerable DataPath => _item == null || _item.Group == null ? new object[] { _item } : new object[] { _item.Group, _item };

        public string HelpKeyword => "MotionPerfect/EtherCAT_EC_EXTEND_Editor";

        public TextProjectItemEditorBase TextEditor => __Editor;

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnEditorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(TextEditorBase.IsModified))
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsModified)));
        }

        #region Closing

        private void OnContainer_Closing(object sender, CancelEventArgs e)
        {
            __Editor.OnClose(e);
        }

        private void OnContainer_Closed(object sender, EventArgs e)
        {
            DetachItem();
        }

        private void DetachItem()
        {
            if (_container == null)
                return;
            _toolBarContainer.UnregisterToolbar(_keyToolBarEdit);
            _container.Closing -= OnContainer_Closing;
            _container.Closed -= OnContainer_Closed;
            _container.DataContext = null;
            _container.Content = null;
            _container = null;
            __Editor.PropertyChanged -= OnEditorPropertyChanged;
            _item = null;
        }

        #endregion

        #region Commands

        private void Cmd_Save_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = __Editor != null && __Editor.IsProgramDirty;
        }

        private void Cmd_Save_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            __Editor.SaveProgram(true);
        }

        private void Cmd_SelectionComment_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            CommentSelection(true);
        }

        private void Cmd_SelectionUnComment_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            CommentSelection(false);
        }

        private void CommentSelection(bool addComment)
        {
            try
            {
                __Editor.GetSelectedLines(true, out int line1, out int line2);
                __Editor.CommentProgramText(line1, line2, addComment);
            }
            catch (ApplicationException ex)
            {
                Logger.LogMessage(LogMessageType.Error, addComment ? SharedLibrary.Properties.Localizable.StrFailedToCommentTheText : SharedLibrary.Properties.Localizable.StrFailedToUncommentTheText, ex);
            }
        }

        /// <summary>
        /// Saves the text and opens the guided editor on the caret's line in place of this one.
        /// </summary>
        private void Cmd_SwitchToAlternateEditor_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            MPSingletons.MainWindow.RunTryCatchBlock(() =>
            {
                __Editor.SaveProgram(true);
                int lineIndex = __Editor.CaretPosition.Line - 1;
                var hibernated = EC_EXTENDGuidedEditorControl.HibernationManager.Instance.CreateHibernation(_item, new EditorOpenArgs(EditorOpenArgs.Purpose.Default, lineIndex));
                if (hibernated != null)
                {
                    Container.Close();
                    MPSingletons.MainWindow.OpenDocumentContent(hibernated, true, false);
                }
            });
        }

        private void Cmd_Folding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = __Editor != null && __Editor.FoldingProvider != null && __Editor.EnableFolding;
        }

        private void Cmd_CollapseAllSections_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            __Editor.FoldingProvider?.CollapseAllSections();
        }

        private void Cmd_ExpandAllSections_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            __Editor.FoldingProvider?.ExpandAllSections();
        }

        #endregion

        #region Hibernation

        /// <summary>
        /// Reopens the text editor of the project's EC_EXTEND item; it keeps no state of its own.
        /// </summary>
        private class Hibernated : IHibernatedContent
        {
            public void FromXml(XElement node)
            {
            }

            public XElement ToXml()
            {
                return new XElement(HibernationManager.ItemTypeKey);
            }

            /// <summary>
            /// Opens the editor on the project's EC_EXTEND item when the item type may be edited;
            /// an editor of the item already open as text is shown instead, one of another kind is
            /// closed once the user agrees. Whenever no editor is made the container is closed.
            /// </summary>
            public IDocumentControl AwakeIn(IDocumentContainer container, bool activate)
            {
                var window = MPSingletons.MainWindow;
                var item = EC_EXTENDItemDescriptor.Instance.IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanEdit) && window.Project != null && window.Project.IsProject
                    ? window.Project.Items.OfType<EC_EXTENDItem>().FirstOrDefault()
                    : null;
                if (item == null)
                {
                    container.Close();
                    return null;
                }

                var open = window.HasOpenedDocumentFor(item);
                if (open != null)
                {
                    if (Singleton<HibernationManager>.Instance.IsHibernatorOf(open.Content))
                    {
                        container.Close();
                        if (activate)
                            open.Activate();
                        return null;
                    }
                    if (MPMessageBox.Show(MPMessageBox.Outlook.Warning, window.Window,
                            string.Format(SharedLibrary.Properties.Localizable.Str_0_AlreadyOpenInAnotherEditor, "EC_EXTEND"),
                            string.Format(SharedLibrary.Properties.Localizable.Str_0_FileIsAlreadyOpenInAnotherEditor___, "EC_EXTEND", Singleton<HibernationManager>.Instance.EditorTitle),
                            TaskDialogButton.YesNo, TaskDialogResult.No) != TaskDialogResult.Yes)
                    {
                        container.Close();
                        return null;
                    }
                    open.Close();
                }

                var control = new EC_EXTENDXmlTextEditorControl(item, container);
                try
                {
                    if (activate)
                        container.Activate();
                    else
                        container.Install();
                }
                catch
                {
                    control.DetachItem();
                    throw;
                }
                return control;
            }

            public bool Match(IHibernatedContent obj, out bool completeMatch)
            {
                return completeMatch = obj is Hibernated;
            }
        }

        /// <summary>
        /// Registers the text editor of EC_EXTEND items (not their default editor: that is the guided one).
        /// </summary>
        public class HibernationManager : Singleton<HibernationManager>, IHibernationManager
        {
            public const string ItemTypeKey = "EC_EXTEND_Text";

            public string EditorTitle => SharedLibrary.Properties.Localizable.StrXMLEditor;

            public ResourceKey EditorIconKey => SharedLibrary.Themes.IconSet.ProgramXML;

            public IHibernatedContent CreateHibernation(XElement element) => new Hibernated();

            public IHibernatedContent CreateHibernation(IDocumentControl parameter) => parameter is EC_EXTENDXmlTextEditorControl ? new Hibernated() : null;

            public IHibernatedContent CreateHibernation(IItemBase item, EditorOpenArgs args) => this.IsEditorFor(item) ? new Hibernated() : null;

            public bool IsHibernatorOf(IDocumentControl doc) => doc is EC_EXTENDXmlTextEditorControl;

            public bool IsDefaultEditorFor(IItemBase item, EditorOpenArgs args) => false;

            public bool IsEditorFor(IItemDescriptorBase item) => item is EC_EXTENDItemDescriptor;

            public bool IsTextEditor => true;

            public IDocumentContentSerializer GetSerializer() => Singleton<Serializer>.Instance;

            public IItemViewFactory ItemPreviewFactory => null;

            private class Serializer : DocumentContentSerializerBase
            {
                public Serializer() : base(ItemTypeKey)
                {
                }
            }
        }

        #endregion
    }
}
