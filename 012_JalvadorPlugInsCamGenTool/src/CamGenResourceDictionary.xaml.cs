/*
 * Provides the CamGen plug-in's XAML resources and the routed commands that act on CamGen tree
 * items and their profiles. A lazily created, per-thread instance of the dictionary hands out a
 * menu item, a toolbar button, a help menu item and tree-view styles by resource key. The static
 * constructor creates the commands and binds only the open command, class-wide, to every Window;
 * the other handlers are private instance methods not bound in this code. Most CanExecute handlers
 * use the shared CanExecute helper, which checks that the item or profile under the element
 * belongs to a real project and that its descriptor enables a capability. Most Execute handlers do
 * their work inside the main window's RunTryCatchBlock.
 */
namespace Jalvador.PlugIns.CamGenTool
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Windows;
    using System.Windows.Input;
    using Pelrorix.Windows.Controls;
    using Jalvador.CommunicationsLibrary;
    using Jalvador.SharedLibrary;
    using Jalvador.ProfilesLib.Models;

    public partial class CamGenResourceDictionary : ResourceDictionary
    {
        /// <summary>
        /// ThreadStatic gives each thread its own copy, and a field initializer would run only for
        /// the first thread, so the Instance getter creates the object lazily instead.
        /// </summary>
        [ThreadStatic]
        private static CamGenResourceDictionary _instance;
        /// <summary>
        /// Each command is created in the static constructor with localized display text, its own
        /// field name as command name and this type as owner.
        /// </summary>
        public static RoutedCommand Cmd_OpenCamGen;
        public static RoutedUICommand Cmd_AddProfile;
        public static RoutedUICommand Cmd_DeleteAllProfiles;
        public static RoutedUICommand Cmd_Copy;
        public static RoutedUICommand Cmd_Rename;
        public static readonly RoutedUICommand Cmd_Edit;
        public static readonly RoutedUICommand Cmd_SaveToFile;

        /// <summary>
        /// Runs once, before any member is used, so the command objects exist before resources or
        /// bindings refer to them.
        /// </summary>
        static CamGenResourceDictionary()
        {
            Cmd_OpenCamGen = new RoutedUICommand(Properties.Localizable.TitleCamGen, "Cmd_OpenCamGen", typeof(CamGenResourceDictionary));
            Cmd_AddProfile = new RoutedUICommand(Properties.Localizable.TitleAddNewCamProfile, "Cmd_AddProfile", typeof(CamGenResourceDictionary));
            Cmd_DeleteAllProfiles = new RoutedUICommand(Properties.Localizable.TitleDeleteAllProfiles, "Cmd_DeleteAllProfiles", typeof(CamGenResourceDictionary));
            Cmd_Copy = new RoutedUICommand(SharedLibrary.Properties.Localizable.CmdProgramCopy, "Cmd_Copy", typeof(CamGenResourceDictionary));
            Cmd_Rename = new RoutedUICommand(SharedLibrary.Properties.Localizable.TitleRename, "Cmd_Rename", typeof(CamGenResourceDictionary));
            Cmd_Edit = new RoutedUICommand(SharedLibrary.Properties.Localizable.CmdEdit, "Cmd_Edit", typeof(CamGenResourceDictionary));
            Cmd_SaveToFile = new RoutedUICommand(SharedLibrary.Properties.Localizable.StrSaveToFile_, "Cmd_SaveToFile", typeof(CamGenResourceDictionary));

            // A class binding on Window routes Cmd_OpenCamGen from any element in any window to
            // the two static handlers, so no window needs its own CommandBinding.
            CommandManager.RegisterClassCommandBinding(typeof(Window),
                new CommandBinding(Cmd_OpenCamGen, Cmd_OpenCamGen_Execute, Cmd_OpenCamGen_CanExecute));
        }

        public CamGenResourceDictionary()
        {
            // Loads the XAML markup, which defines the resource keys read by the static accessors
            // below.
            this.InitializeComponent();
        }

        /// <summary>
        /// The first read on a thread parses the XAML; later reads on that thread reuse the object,
        /// while another UI thread builds its own dictionary and gets different resource objects.
        /// </summary>
        private static CamGenResourceDictionary Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new CamGenResourceDictionary();
                }

                return _instance;
            }
        }

        /// <summary>
        /// The ResourceDictionary indexer returns null for an absent key, so a missing resource
        /// shows up as a null result rather than an exception.
        /// </summary>
        public static object GetMenuItem()
        {
            return Instance["miCamGenTool"];
        }

        public static object GetToolBarButton()
        {
            return Instance["btnCamGenTool"];
        }

        /// <summary>
        /// The as cast yields null when the key is missing or holds something other than a Style.
        /// </summary>
        public static Style CamTreeViewItemStyle
        {
            get { return Instance["CamTreeViewItemStyle"] as Style; }
        }

        public static Style CamTreeViewItemStyleInPackage
        {
            get { return Instance["CamTreeViewItemStyleInPackage"] as Style; }
        }

        public static object GetCamGenHelpMenuItem()
        {
            return Instance["miCamGenHelp"];
        }

        /// <summary>
        /// Returns true only when obj is a FrameworkElement whose DataContext is an IProjectItem,
        /// or else a ProfileItem, whose project is a real project and whose descriptor (the
        /// parent's, for a profile) enables the capability. IProjectItem is tested first, so a data
        /// context that is both uses its own descriptor. A null obj or a non-element gives false.
        /// </summary>
        private static bool CanExecute(object obj, ProjectItemTypeCapabilities capabilities)
        {
            var element = obj as FrameworkElement;
            var canExecute = false;
            if (element != null)
            {
                var item = element.DataContext as IProjectItem;
                if (item != null)
                    canExecute = item.Project.IsProject && item.Descriptor.IsCapabilityEnabled(capabilities);
                else
                {
                    var profile = element.DataContext as ProfileItem;
                    if (profile != null)
                        canExecute = profile.Parent.Project.IsProject && profile.Parent.Descriptor.IsCapabilityEnabled(capabilities);
                }
            }

            return canExecute;
        }

        /// <summary>
        /// The check is not tied to a tree item, so it uses the main window's project and the
        /// CamGen descriptor singleton; with no main window or project the command is disabled.
        /// </summary>
        private static void Cmd_OpenCamGen_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var mw = MPSingletons.MainWindow;
            e.CanExecute = mw != null && mw.Project != null && mw.Project.IsProject &&
                           CamGenItemDescriptor.Instance.IsCapabilityEnabled(ProjectItemTypeCapabilities.CamGenConfiguration);
        }

        private static void Cmd_OpenCamGen_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var mw = MPSingletons.MainWindow;
            // Execute can run without a preceding CanExecute, so the project is checked again
            // before the dialog opens.
            if (mw.Project != null && mw.Project.IsProject)
            {
                mw.RunTryCatchBlock(() =>
                {
                    var dlg = new CamGenControl(mw.Project);
                    dlg.RunDialog();
                });
            }
        }

        /// <summary>
        /// Adding a profile needs ControllerEdit on the item or profile under the clicked element.
        /// </summary>
        private void Cmd_AddProfile_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanExecute(e.OriginalSource, ProjectItemTypeCapabilities.ControllerEdit);
        }

        private void Cmd_AddProfile_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            MPSingletons.MainWindow.RunTryCatchBlock(() =>
            {
                var element = e.OriginalSource as FrameworkElement;
                // Only the CamGen node itself adds a profile; a ProfileItem passes CanExecute but
                // leaves this handler doing nothing.
                if (element != null && element.DataContext is CamGenItem)
                {
                    var item = element.DataContext as CamGenItem;
                    // The new profile is created in the node's group with an empty name and RAM
                    // storage; a null result from CreateProfile adds nothing.
                    var selectGroupInfo = new SelectItemGroupInfo(false, item.Group);
                    var newProfile = CamGenItemDescriptor.CreateProfile(item.Project, string.Empty,
                        ProgramStorage_t.PROGRAM_RAM, null, selectGroupInfo);
                    if (newProfile != null)
                    {
                        newProfile.OnAddedByUser(element);
                    }
                }
            }, ex => ex.IsCancel());
        }

        private void Cmd_DeleteAllProfiles_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanExecute(e.OriginalSource, ProjectItemTypeCapabilities.UserCanDelete);
        }

        private void Cmd_DeleteAllProfiles_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var mw = MPSingletons.MainWindow;
            mw.RunTryCatchBlock(() =>
            {
                var element = e.OriginalSource as FrameworkElement;
                if (element != null && element.DataContext is CamGenItem)
                {
                    // The dialog's default is Yes, and any answer other than Yes leaves the
                    // profiles untouched.
                    if (MPMessageBox.Show(MPMessageBox.Outlook.Default,  mw.Window,
                        Properties.Localizable.TitleDeleteAllProfiles, Properties.Localizable.StrDoYouWantToDeleteAllProfiles,
                        TaskDialogButton.YesNo, TaskDialogResult.Yes) == TaskDialogResult.Yes)
                    {
                        (element.DataContext as CamGenItem).RemoveAll();
                    }
                }
            }, ex => ex.IsCancel());
        }

        private void Cmd_Copy_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanExecute(e.OriginalSource, ProjectItemTypeCapabilities.ControllerEdit);
        }

        private void Cmd_Copy_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            MPSingletons.MainWindow.RunTryCatchBlock(() =>
            {
                var element = e.OriginalSource as FrameworkElement;
                if (element != null)
                {
                    var p = element.DataContext as ProfileItem;
                    if (p != null)
                    {
                        // CanExecute is not guaranteed to have run, so ControllerEdit on the
                        // parent is checked again before the name dialog opens.
                        if (!(p.Parent.Descriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.ControllerEdit)))
                            return;

                        // The validator lambda returns false and shows a tooltip on the first
                        // failing rule, in this order: empty name, controller naming rules,
                        // descriptor naming rules, then a name already used by a sibling.
                        var newName = RenameDlg.ShowRenameDlg(element.Parent.GetTreeViewItemHeaderFromContextMenu(), p.DisplayName,
                        (s, n) =>
                        {
                            if (string.IsNullOrEmpty(n))
                            {
                                s.ShowNameProblemTooltip(SharedLibrary.Properties.Localizable.ErrEmptyName);
                                return false;
                            }

                            // When the parent, its project or its controller is null, both
                            // naming-rule checks are skipped and only the empty and duplicate
                            // checks apply.
                            var presetValue = p.Parent;
                            if (presetValue != null)
                            {
                                if (presetValue.Project != null && presetValue.Project.Controller != null)
                                {
                                    var errorMsg = string.Empty;
                                    if (!presetValue.Project.Controller.CanBeItemName(n, false, out errorMsg))
                                    {
                                        s.ShowNameProblemTooltip(errorMsg);
                                        return false;
                                    }

                                    if (!presetValue.Descriptor.CanBeItemName(presetValue.Project, null, n, out errorMsg))
                                    {
                                        s.ShowNameProblemTooltip(errorMsg);
                                        return false;
                                    }
                                }
                            }

                            foreach (var item in p.Parent.ChildItems)
                            {
                                // The comparison ignores case, so with an existing profile named
                                // "Cam1" the name "CAM1" is rejected.
                                if (String.Compare(item.DisplayName, n, true) == 0)
                                {
                                    s.ShowNameProblemTooltip(Properties.Localizable.StrAProfileWithThisNameExists);
                                    return false;
                                }
                            }

                            return true;
                        }, MPSingletons.MainWindow, Properties.Localizable.TitleCopyProfile, Jalvador.Themes.WindowLocation.Center);

                        // Failures while copying are logged as errors here and do not reach
                        // RunTryCatchBlock's handling.
                        try
                        {
                            CancelableOperation.ExecuteInUIContext(oc =>
                            {
                                var newProfile = p.Copy(newName);
                                if (newProfile != null)
                                {
                                    newProfile.OnAddedByUser(element);
                                }
                            });
                        }
                        catch (Exception ex)
                        {
                            Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                        }

                    }
                }
            }, ex => ex.IsCancel());
        }

        /// <summary>
        /// This reads sender, the element holding the binding: if its data supports renaming,
        /// CanRename alone decides; otherwise the UserCanRename capability of the item under
        /// OriginalSource decides.
        /// </summary>
        private void Cmd_Rename_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var element = sender as FrameworkElement;
            if (element != null)
            {
                var item = element.DataContext as INamedItem;
                if (item != null && item.IsSupportRename)
                {
                    e.CanExecute = item.CanRename;
                    return;
                }
            }

            e.CanExecute = CanExecute(e.OriginalSource, ProjectItemTypeCapabilities.UserCanRename);
        }

        private void Cmd_Rename_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            MPSingletons.MainWindow.RunTryCatchBlock(() =>
            {
                var element = e.OriginalSource as FrameworkElement;
                if (element != null)
                {
                    // Only profiles are renamed here; other data contexts are ignored even when
                    // CanExecute allowed the command.
                    var p = element.DataContext as ProfileItem;
                    if (p != null)
                        p.Rename(element.Parent.GetTreeViewItemHeaderFromContextMenu());
                }
            }, ex => ex.IsCancel());
        }

        private void Cmd_Edit_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanExecute(e.OriginalSource, ProjectItemTypeCapabilities.CamGenConfiguration);
        }

        private void Cmd_Edit_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // Uses sender, not e, because MouseDoubleClickHandler calls this with null event args;
            // the method never reads e.
            var element = sender as FrameworkElement;
            if (element != null && element.DataContext is ProfileItem && (element.DataContext as ProfileItem).Parent.Project.IsProject)
            {
                var profile = element.DataContext as ProfileItem;
                // Without CamGenConfiguration the user gets a tooltip under the element instead of
                // a silent no-op.
                if (!profile.Parent.Descriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.CamGenConfiguration))
                {
                    var uiel = sender as UIElement;
                    if (uiel != null)
                    {
                        ShowNoEditMsg(uiel, Properties.Localizable.ErrCannotOpenNoRights);
                    }
                    return;
                }

                MPSingletons.MainWindow.RunTryCatchBlock(() =>
                {
                    // The profile opens as a document in the main window, wrapped in the editor's
                    // Hibernated type.
                    MPSingletons.MainWindow.OpenDocumentContent(new CamGenEditor.Hibernated(profile), true, false);
                });
            }
        }

        /// <summary>
        /// Shows a popup below target holding the prohibited icon and the given content.
        /// </summary>
        internal static void ShowNoEditMsg(UIElement target, object content)
        {
            (new TooltipPopup()).Show(target, System.Windows.Controls.Primitives.PlacementMode.Bottom, new IconAndMessage(SharedLibrary.Themes.IconSet.ProhibitedIcon24, content));
        }

        private void MouseDoubleClickHandler(object sender, System.Windows.Input.MouseButtonEventArgs args)
        {
            // Passes null args, so Cmd_Edit_Execute works from sender alone.
            this.Cmd_Edit_Execute(sender, null);
        }

        private void Cmd_SaveToFile_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanExecute(e.OriginalSource, ProjectItemTypeCapabilities.UserCanExport);
        }

        private void Cmd_SaveToFile_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // Like Edit, this takes the profile from sender rather than OriginalSource.
            var element = sender as FrameworkElement;
            if(element != null)
            {
                var data = element.DataContext;
                var profile = data as ProfileItem;
                if (profile != null && profile.Parent.Project.IsProject)
                {
                    // Is Export enabled for this profile?
                    if(profile.Parent.Descriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanExport))
                    {
                        // Yes...
                        MPSingletons.MainWindow.RunTryCatchBlock(() =>
                        {
                            // Disable autoupdate and send project
                            profile.Parent.PrepareForProjectCheck();

                            // Filter for known extensions
                            var descriptor = profile.Descriptor;
                            // With no descriptor or no extensions, no dialog appears and nothing
                            // is exported.
                            if (descriptor != null && descriptor.FileExtensions != null && descriptor.FileExtensions.Count() > 0)
                            {
                                var filter = new StringBuilder();
                                if (descriptor.FileExtensions != null)
                                {
                                    foreach (var ext in descriptor.FileExtensions)
                                    {
                                        // Each extension gets its own "name|pattern|" pair; for a
                                        // friendly name "Cam" and extensions ".a" and ".b" this
                                        // yields "Cam|*.a|Cam|*.b|", and the trailing bar joins
                                        // the all-files entry, which must itself be a
                                        // description|pattern pair.
                                        filter.Append(string.Format("{0}|*{1}|", descriptor.FriendlyName, ext));
                                    }
                                }
                                filter.Append(SharedLibrary.Properties.Localizable.FilterAllFiles);

                                // Save file dlg
                                var dlg = new FileSaveDialog(SharedLibrary.Properties.Localizable.StrExport);
                                dlg.Title = SharedLibrary.Properties.Localizable.StrSaveToFile_;
                                dlg.AddExtension = true;
                                dlg.FileName = profile.DisplayName;
                                dlg.Filter = filter.ToString();
                                // ShowDialog returns a nullable bool, and only true exports;
                                // cancel or null leaves the file system untouched.
                                if (dlg.ShowDialog() == true)
                                {
                                    profile.ExportToFile(dlg.FileName);
                                }
                            }
                        }, true);
                    }
                }
            }
        }
    }
}
