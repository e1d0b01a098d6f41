/*
 * Provides the document editor for a ProfileItem in a CAM library, plus a nested Hibernated type
 * that stores the library and profile names so an open editor can be written to XML and reopened
 * later. HibernationManager builds those records from XML, from an open editor or from a project
 * item. Hibernated.AwakeIn turns the names back into a profile. It closes its container when the
 * profile is gone, cannot be viewed or is already open; otherwise it builds and installs a new
 * editor. The editor asks for confirmation before the profile type changes. When its container
 * closes, it disposes its views and detaches from the profile.
 */
using Jalvador.BaseLib;
using Jalvador.ProfilesLib.Factories;
using Jalvador.ProfilesLib.Logic;
using Jalvador.ProfilesLib.Models;
using Jalvador.SharedLibrary;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;


namespace Jalvador.PlugIns.CamGenTool
{
    public partial class CamGenEditor : UserControlWithBindingProxy, IDocumentControl, IHelp
    {
        #region Hibernation
        public class Hibernated : IHibernatedContent
        {
            /// <summary>
            /// These attribute names are shared by ToXml and FromXml, so renaming one stops saved
            /// hibernations from being read back.
            /// </summary>
            private const string s_keyLibraryName = "Library";
            private const string s_keyProfileName = "Profile";

            private string _libraryName;
            private string _profileName;

            /// <summary>
            /// Reads the names straight from the editor, so the editor must hold a profile that has
            /// a Parent library.
            /// </summary>
            public Hibernated(CamGenEditor editor)
            {
                _libraryName = editor.Profile.Parent.ItemName;
                _profileName = editor.Profile.ItemName;
            }
            /// <summary>
            /// Fields are filled only from the two known attributes; an element with neither leaves
            /// both null, and ToXml then returns null.
            /// </summary>
            public Hibernated(XElement content)
            {
                ((IHibernatedContent)this).FromXml(content);
            }
            /// <summary>
            /// Expects a ProfileItem whose Parent is its library; the names are taken exactly as in
            /// the other constructor.
            /// </summary>
            public Hibernated(IItemBase item)
            {
                ProfileItem profile = item as ProfileItem;
                _libraryName = profile.Parent.ItemName;
                _profileName = profile.ItemName;
            }

            /// <summary>
            /// Attribute names must match the keys exactly; any other attribute is skipped, and a
            /// missing one leaves its field unchanged.
            /// </summary>
            public void FromXml(XElement node)
            {
                foreach (XAttribute attrib in node.Attributes())
                {
                    switch (attrib.Name.ToString())
                    {
                        case s_keyLibraryName:
                            _libraryName = attrib.Value;
                            break;
                        case s_keyProfileName:
                            _profileName = attrib.Value;
                            break;
                    }
                }
            }
            public XElement ToXml()
            {
                // A record without both names produces no element at all rather than a partial
                // one.
                if (string.IsNullOrEmpty(_libraryName) || string.IsNullOrEmpty(_profileName))
                    return null;

                return new XElement(HibernationManager.CamGenItemTypeKey,
                    new XAttribute(s_keyLibraryName, _libraryName),
                    new XAttribute(s_keyProfileName, _profileName)
                    );
            }

            /// <summary>
            /// Resolves the stored names to a profile and either reuses an open document or fills
            /// the given container, closing that container in every path that returns null.
            /// </summary>
            public IDocumentControl AwakeIn(IDocumentContainer container, bool activate)
            {
                // The library is looked up by name across the whole project of the main window.
                CamGenItem root = MPSingletons.MainWindow.Project.FindItemByName<CamGenItem>(_libraryName);
                if (root == null)
                {
                    container.Close();
                    return null;
                }
                // The first child whose name compares equal under string.Compare (case-sensitive)
                // is used; a child that is not a ProfileItem gives null and closes the container.
                ProfileItem profile = root.ChildItems.FirstOrDefault(i => string.Compare(i.ItemName, _profileName) == 0) as ProfileItem;
                if (profile == null)
                {
                    container.Close();
                    return null;
                }

                // If some open document already shows this profile, no second editor is built and
                // the passed container is closed whatever activate is.
                foreach (IDocumentContainer doc in MPSingletons.MainWindow.OpenDocuments)
                {
                    if (doc.DataContext == profile)
                    {
                        if (activate)
                        {
                            // When activation is requested, the existing document is brought
                            // forward only while its library still allows viewing; otherwise that
                            // document is closed as well.
                            if (profile.Parent.Descriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanView))
                                doc.Activate();
                            else
                                doc.Close();
                        }
                        container.Close();
                        return null;
                    }
                }

                // check capabilities for the root
                if (!profile.Parent.Descriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanView))
                {
                    container.Close();
                    return null;
                }

                // The new editor is disabled, not hidden, when the library allows viewing but not
                // editing.
                var editor = new CamGenEditor(profile);
                // Setting Container also subscribes to its Closed event, which drives the cleanup
                // in OnContainerClosed.
                editor.Container = container;
                container.Content = editor;
                container.Title = profile.DisplayName;
                container.DataContext = profile;
                editor.IsEnabled = profile.Parent.Descriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanEdit);
                // Activate shows the document in front; Install adds it without bringing it
                // forward.
                if (activate)
                    container.Activate();
                else
                    container.Install();
                return editor;
            }
            /// <summary>
            /// completeMatch is set to the same value as the result: true only when both names are
            /// equal, and false for any other hibernation type.
            /// </summary>
            public bool Match(IHibernatedContent obj, out bool completeMatch)
            {
                completeMatch = false;
                if (obj is Hibernated hib)
                    return completeMatch = string.Compare(hib._libraryName, _libraryName) == 0 && string.Compare(hib._profileName, _profileName) == 0;
                return false;
            }
        }

        #endregion

        #region Construction
        /// <summary>
        /// This constructor sets no DataContext, proxy channels or profile subscription, so Profile
        /// stays null.
        /// </summary>
        public CamGenEditor()
        {
            CreateSettings();
            InitializeComponent();
        }
        public CamGenEditor(ProfileItem dataContext)
        {
            CreateSettings();

            // The proxy channels and DataContext are set before InitializeComponent runs.
            Proxy.AddChannel(new BindingTargetProxyChannel<OutputType>("OutputType", typeof(ProfileItem)));
            Proxy.AddChannel(new BindingTargetProxyChannel<MovementType>("MoveType", typeof(ProfileItem)));
            DataContext = dataContext;

            InitializeComponent();

            // The subscription is removed again in OnContainerClosed.
            if (Profile != null)
                Profile.PropertyChanging += OnProfilePropertyChanging;
        }

        private IDocumentContainer _container;

        /// <summary>
        /// Only a change of ProfileType prompts. Any answer other than Yes throws
        /// OperationCanceledException to the code that raised PropertyChanging.
        /// </summary>
        private void OnProfilePropertyChanging(object sender, PropertyChangingEventArgs e)
        {
            if (e.PropertyName == nameof(Profile.ProfileType))
            {
                if (MPMessageBox.Show(
                    MPMessageBox.Outlook.Question,
                    MPSingletons.MainWindow.Window,
                    Properties.Localizable.StrChangeProfileType,
                    Properties.Localizable.StrChangeProfileTypeWarning,
                    Pelrorix.Windows.Controls.TaskDialogButton.Cancel,
                    Pelrorix.Windows.Controls.TaskDialogResult.Yes,
                    true) != Pelrorix.Windows.Controls.TaskDialogResult.Yes)
                    throw new OperationCanceledException();
            }
        }

        /// <summary>
        /// Null whenever DataContext is not a ProfileItem.
        /// </summary>
        public ProfileItem Profile => DataContext as ProfileItem;
        #endregion

        #region IDocumentControl
        /// <summary>
        /// Element and attribute names for the saved editor layout read and written by FromXml,
        /// ToXml and the 2D view serializers.
        /// </summary>
        private const string s_keyEditor = "Editor";
        private const string s_keyActiveTab = "ActiveTab";
        private const string s_key2DView = "View2D";
        private const string s_keyIsExpanded = "IsExpanded";
        private const string s_keyAutoHide = "AutoHide";

        public IDocumentContainer Container
        {
            get { return _container; }
            set
            {
                if (_container != value)
                {
                    _container = value;
                    _container.Closed += OnContainerClosed;
                    NotifyPropertyChanged(nameof(Container));
                }
            }
        }

        private bool _isExpanded = true;
        private bool _autoHide = false;
        private IDocumentControlSettings _settings;

        public override string HelpKeyword => "CamGen/CamGen_Editor";

        /// <summary>
        /// Child views are disposed first, then the editor itself; after that the profile handler
        /// is detached and the profile's undo stack is reset.
        /// </summary>
        private void OnContainerClosed(object sender, EventArgs e)
        {
            if (__2DView != null)
                __2DView.Dispose();
            if (__CodeView != null)
                __CodeView.Dispose();
            if (__profilePropertiesPanel != null)
                __profilePropertiesPanel.Dispose();

            Dispose();
            if (Profile != null)
            {
                Profile.PropertyChanging -= OnProfilePropertyChanging;
                Profile.ResetUndoStack();
            }
        }

        public IInputElement DefaultFocusedElement => null;
        public IToolBarContainer ToolBars => null;

        /// <summary>
        /// Two serializers: the first nests the 2D view state in a child element, and the second
        /// stores the tab and panel state as attributes.
        /// </summary>
        private void CreateSettings()
        {
            _settings = new DocumentControlSettingsBase(
                new DocumentControlSettingsSerializer(x => _2DViewFromXml(x), _2DViewToXml),
                new DocumentControlSettingsSerializer(x => FromXml(x), ToXml)
                );
        }

        /// <summary>
        /// Only child elements named View2D are handed to __2DView; other children are ignored.
        /// </summary>
        private void _2DViewFromXml(XElement element)
        {
            foreach (var attrib in element.Elements().OfType<XElement>())
            {
                if (attrib.Name == s_key2DView)
                    __2DView.FromXml(attrib);
            }
        }
        /// <summary>
        /// With a null or empty name the element is called Editor; the same rule applies in ToXml.
        /// </summary>
        private XElement _2DViewToXml(string elementName)
        {
            return new XElement(string.IsNullOrEmpty(elementName) ? s_keyEditor : elementName,
                __2DView.ToXml(s_key2DView)
                );
        }
        private void FromXml(XElement element)
        {
            // The defaults passed are tab 0, expanded true and auto-hide false.
            __tabViews.SelectedIndex = element.GetAttributeValueOrDefault(s_keyActiveTab, 0);
            IsExpanded = element.GetAttributeValueOrDefault(s_keyIsExpanded, true);
            AutoHide = element.GetAttributeValueOrDefault(s_keyAutoHide, false);
        }
        private XElement ToXml(string elementName)
        {
            return new XElement(string.IsNullOrEmpty(elementName) ? s_keyEditor : elementName,
                new XAttribute(s_keyActiveTab, __tabViews.SelectedIndex),
                new XAttribute(s_keyIsExpanded, IsExpanded),
                new XAttribute(s_keyAutoHide, AutoHide)
                );
        }

        /// <summary>
        /// The notified name s_keyIsExpanded is the string IsExpanded, which equals the property
        /// name, so bindings see the change; AutoHide works the same way.
        /// </summary>
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    NotifyPropertyChanged(s_keyIsExpanded);
                }
            }
        }
        public bool AutoHide
        {
            get { return _autoHide; }
            set
            {
                if (_autoHide != value)
                {
                    _autoHide = value;
                    NotifyPropertyChanged(s_keyAutoHide);
                }
            }
        }

        public IDocumentControlSettings Settings => _settings;

        /// <summary>
        /// Lists group, library and profile from outermost to innermost and drops nulls, so an
        /// editor without a profile yields an empty sequence.
        /// </summary>
        public System.Collections.IEnumerable DataPath => new object[]
        {
            Profile?.Parent?.Group,
            Profile?.Parent,
            Profile,
        }.Where(p => p != null);

        /// <summary>
        /// Null without a profile; otherwise the project comes from the profile's parent library.
        /// </summary>
        public IProject Project => Profile == null ? null : Profile.Parent.Project;

        public bool IsIncludedByRunningProgram => false;
        #endregion

        /// <summary>
        /// Singleton that ties CamGen profiles to this editor and creates Hibernated records from
        /// each kind of source.
        /// </summary>
        public class HibernationManager : Singleton<HibernationManager>, IHibernationManager
        {
            public const string CamGenItemTypeKey = "CamGen";

            public string EditorTitle => Properties.Localizable.StrEditor;
            public ResourceKey EditorIconKey => Themes.IconSet.Profile;

            public IHibernatedContent CreateHibernation(XElement element)
            {
                return new Hibernated(element);
            }
            /// <summary>
            /// Any document that is not a CamGenEditor gives null.
            /// </summary>
            public IHibernatedContent CreateHibernation(IDocumentControl parameter)
            {
                if (!(parameter is CamGenEditor))
                    return null;
                return new Hibernated(parameter as CamGenEditor);
            }
            public IHibernatedContent CreateHibernation(IItemBase item, EditorOpenArgs args)
            {
                // Items this manager does not edit give null instead of a record.
                if (!HiberbationManangerExtensions.IsEditorFor(this, item))
                    return null;
                return new Hibernated(item);
            }

            public bool IsHibernatorOf(IDocumentControl doc)
            {
                return doc is CamGenEditor;
            }
            /// <summary>
            /// The EditorOpenArgs are not consulted: this editor is the default whenever it can
            /// edit the item.
            /// </summary>
            public bool IsDefaultEditorFor(IItemBase item, EditorOpenArgs args)
            {
                return HiberbationManangerExtensions.IsEditorFor(this, item);
            }
            /// <summary>
            /// Only profile descriptors are accepted.
            /// </summary>
            public bool IsEditorFor(IItemDescriptorBase item)
            {
                return item is ProfileDescriptor;
            }
            public bool IsTextEditor => false;
            public IDocumentContentSerializer GetSerializer()
            {
                return new CamGenDocumentSerializer();
            }

            public IItemViewFactory ItemPreviewFactory => null;
        }
    }
}
