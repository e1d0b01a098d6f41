/*
 * Backs a WPF resource dictionary for an HMI toolbox by declaring static routed UI commands and
 * the CanExecute and Execute handlers bound to them. Most handlers find a toolbox category or
 * component through the data context of the command's original source. They ask the user to
 * confirm or edit, change the category or component, and then persist the owning library with a
 * single Save(null). The export path runs through PrepareTempFolder, which makes an empty
 * temporary folder. Each library and its resource files are saved into that folder, FastZip zips
 * the folder into the chosen package file, and a finally block deletes the folder.
 * ExportToolBoxTabAsPack builds an in-memory copy of a toolbox tab as a new library and passes it
 * through the same export path.
 */
namespace Jalvador.PlugIns.HMIDesigner
{
   using System;
   using System.Collections;
   using System.Collections.Generic;
   using System.Collections.ObjectModel;
   using System.ComponentModel;
   using System.IO;
   using System.Linq;
   using System.Windows;
   using System.Windows.Controls;
   using System.Windows.Input;
   using System.Windows.Media.Imaging;
   using System.Windows.Threading;
   using BaseLib;
   using ComponentLib;
   using HMIComponents.Editor;
   using ICSharpCode.SharpZipLib.Zip;
   using Microsoft.Win32;
   using Properties;
   using SharedLibrary;
   using static SharedLibrary.NameControl;
   using SharedLibrary.ToolBox;
   using Pelrorix.Windows.Controls;
   using Themes;
   using TGDLib;

   public partial class HMIToolboxControlResourceDictionary : ResourceDictionary
   {
      /// <summary>
      /// Both delete commands get localized display text and Commands as their owner type. The
      /// other commands are bare instances, told apart only by object identity.
      /// </summary>
      public static RoutedUICommand Cmd_Delete_Category = new RoutedUICommand(
            SharedLibrary.Properties.Localizable.CmdDelete, "Cmd_Delete_Category", typeof(Commands));

      public static RoutedUICommand Cmd_Delete_Component = new RoutedUICommand(
            SharedLibrary.Properties.Localizable.CmdDelete, "Cmd_Delete_Component", typeof(Commands));

      public static RoutedUICommand Cmd_ItemProperties = new RoutedUICommand();
      public static RoutedUICommand Cmd_Manage = new RoutedUICommand();
      public static RoutedUICommand Cmd_DbgReplaceExisting = new RoutedUICommand();
      public static RoutedUICommand Cmd_DbgOpenLibraryLocation = new RoutedUICommand();
      public static RoutedUICommand Cmd_PackStdLibrary = new RoutedUICommand();
      public static RoutedUICommand Cmd_ExportToolBoxTab = new RoutedUICommand();
      public static RoutedUICommand Cmd_ImportToolBoxTab = new RoutedUICommand();
      public static RoutedUICommand Cmd_CreateStdLibCategory = new RoutedUICommand();
      public static RoutedUICommand Cmd_ExportCustomLibrary = new RoutedUICommand();
      /// <summary>
      /// Declared after every command field. Static initializers run in textual order, so all
      /// commands already exist when this instance's constructor loads the XAML.
      /// </summary>
      public static readonly HMIToolboxControlResourceDictionary Instance = new HMIToolboxControlResourceDictionary();

      public HMIToolboxControlResourceDictionary()
      {
         InitializeComponent();
      }

      #region Commands

      #region Delete Category

      /// <summary>
      /// Enabled only when the source's data context is a category whose parent library is
      /// user-defined, so categories of the standard library cannot be deleted. Routing stops here
      /// so ancestor bindings are not asked.
      /// </summary>
      private void Cmd_Delete_Category_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
         e.CanExecute = e.OriginalSource.GetDataContext<HMIComponentLibraryToolBoxCategory>() != null &&
                        e.OriginalSource.GetDataContext<HMIComponentLibraryToolBoxCategory>().Parent.IsUserDefined;
         e.ContinueRouting = false;
      }

      /// <summary>
      /// Asks for confirmation first, with No as the default. It then removes the category from its
      /// library, removes its custom components and schedules its icon file for deletion. The
      /// library is saved once, after all changes.
      /// </summary>
      private void Cmd_Delete_Category_Execute(object sender, ExecutedRoutedEventArgs e)
      {
         //Retreive the element (Category)
         HMIComponentLibraryToolBoxCategory category =
            e.OriginalSource.GetDataContext<HMIComponentLibraryToolBoxCategory>();
         if (category != null)
         {
            string s = string.Format(SharedLibrary.Properties.Localizable.StrAreYouSureYouWantToDelete_0_, category.Name);
            if (MPMessageBox.Show(MPMessageBox.Outlook.New, e.OriginalSource,
                   SharedLibrary.Properties.Localizable.StrDelete,
                   s, TaskDialogButton.YesNo, TaskDialogResult.No) != TaskDialogResult.Yes)
            {
               return;
            }

            // The category is detached from the library before its components are removed.
            category.Parent.Categories.Remove(category);
            // ToArray takes a snapshot, so the loop does not enumerate Components while
            // RemoveCustom may change it. Only HMIToolBoxLibraryComponent entries are removed by
            // Id.
            foreach (HMIToolBoxLibraryComponent childItem in category.Components.ToArray().OfType<HMIToolBoxLibraryComponent>())
            {
               category.RemoveCustom(childItem.Id);
            }

            if (category.Icon != null)
            {
               // The icon path is rebuilt from the category Id and the library's resource folder,
               // not read from the Icon object.
               category.Parent.RegisterFileDelete(HMIComponentLibrary.GenerateIconFileName(category.Id, category.Parent.ResourceFolder));
            }

            category.Parent.Save(null);
         }
      }

      #endregion

      #region Delete Component
      /// <summary>
      /// Always enabled. Execute quietly does nothing when no component is found.
      /// </summary>
      private void Cmd_Delete_Component_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
         e.CanExecute = true;
         e.ContinueRouting = false;
      }

      /// <summary>
      /// A component with no Category cannot be deleted and is skipped without a prompt. After the
      /// user confirms, the component is removed from its category by Id and the library is saved.
      /// </summary>
      private void Cmd_Delete_Component_Execute(object sender, ExecutedRoutedEventArgs e)
      {
         HMIToolBoxLibraryComponent component = e.OriginalSource.GetDataContext<HMIToolBoxLibraryComponent>();
         if (component != null)
         {
            HMIComponentLibraryToolBoxCategory category = component.Category;
            if (category != null)
            {
               string s = string.Format(SharedLibrary.Properties.Localizable.StrAreYouSureYouWantToDelete_0_, component.Name);
               if (MPMessageBox.Show(MPMessageBox.Outlook.New, e.OriginalSource,
                      SharedLibrary.Properties.Localizable.StrDelete,
                      s, TaskDialogButton.YesNo, TaskDialogResult.No) != TaskDialogResult.Yes)
               {
                  return;
               }

               category.RemoveCustom(component.Id);
               category.Parent.Save(null);
            }
         }
      }

      #endregion

      #region Item Properties

      private void Cmd_ItemProperties_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
         e.CanExecute = true;
         e.ContinueRouting = false;
      }

      private static FrameworkElement FindPlacementElement(DependencyObject start)
      {
         return start as FrameworkElement;
      }

      /// <summary>
      /// Opens the properties window prefilled with the component's name, icon path, maximum icon
      /// size and description. Only a true dialog result applies changes. The library is saved only
      /// when something changed, and the event is marked handled whether or not the dialog was
      /// accepted.
      /// </summary>
      private void Cmd_ItemProperties_Execute(object sender, ExecutedRoutedEventArgs e)
      {
         HMIToolBoxLibraryComponent component = e.OriginalSource.GetDataContext<HMIToolBoxLibraryComponent>();
         if (component != null)
         {
            // A component without an icon passes a null icon path to the window.
            string iconFile = component.Icon?.UriSource.LocalPath;
            ToolBoxItemPropertiesWindow win =
               new ToolBoxItemPropertiesWindow(component.Name, iconFile, component.MaxIconSize, component.Description);
            win.ItemName = component.Name;
            win.ItemIconAllowed = true;
            win.ItemDescription = component.Description;

            if (MPSingletons.MainWindow.ShowChildDialog(FindPlacementElement(e.OriginalSource as DependencyObject),
                   win) == true)
            {
               bool bNeedReloadCategories = false;
               if (win.NameChanged)
               {
                  // The stored name is trimmed.
                  component.Name = win.ItemName.Trim();
                  bNeedReloadCategories = true;
               }

               if (win.IconChanged)
               {
                  string selectedImageFile = win.IconFile?.Trim();

                  // An empty or whitespace-only icon path means the user cleared the icon. The old
                  // file is registered for deletion and the icon is dropped.
                  if (string.IsNullOrEmpty(selectedImageFile))
                  {
                     if (component.Icon != null)
                     {
                        component.Category.Parent.RegisterFileDelete(component.Icon.UriSource.LocalPath);
                        component.Icon = null;
                     }
                  }
                  else
                  {
                     // generate new icon file name for the component
                     string targetIconFile =
                        HMIComponentLibrary.GenerateIconFileName(component.Id, component.Category.Parent.ResourceFolder);
                     // Paths are compared case-insensitively. If the user picked the file that
                     // already sits at the generated target name, the icon is left as it is, but
                     // the library is still saved because IconChanged was set.
                     if (!string.Equals(targetIconFile, selectedImageFile, StringComparison.OrdinalIgnoreCase))
                     {
                        // RegisterFileReplace returns the path to use from here on. The image is
                        // then scaled to MaxIconSize and loaded through a file URI.
                        selectedImageFile = component.Category.Parent.RegisterFileReplace(targetIconFile, selectedImageFile);
                        // always scale when accessing it from the project
                        HMIComponentLibrary.EnsureIconSize(selectedImageFile, component.MaxIconSize.Width, component.MaxIconSize.Height);
                        component.Icon = new BitmapImage(new Uri("file:///" + selectedImageFile));
                     }
                  }

                  bNeedReloadCategories = true;
               }

               // A null description and an empty one count as different. For example, a stored
               // null and a window value of "" give "" != null, so the description is set to ""
               // and the library is saved.
               string newDescription = win.ItemDescription?.Trim();
               if (component.Description != newDescription)
               {
                  bNeedReloadCategories = true;
                  component.Description = newDescription;
               }

               if (bNeedReloadCategories)
               {
                  component.Category.Parent.Save(null);
               }
            }
         }

         e.Handled = true;
      }

      #endregion

      #region Manage

      private void Cmd_Manage_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
         e.CanExecute = true;
         e.ContinueRouting = false;
      }

      /// <summary>
      /// Opens the library manager for any toolbox item, including items that are not HMI library
      /// components.
      /// </summary>
      private void Cmd_Manage_Execute(object sender, ExecutedRoutedEventArgs e)
      {
         IToolBoxItem item = e.OriginalSource.GetDataContext<IToolBoxItem>();
         if (item != null)
         {
            ComponentLibManagerWindow win = new ComponentLibManagerWindow(item);

            MPSingletons.MainWindow.ShowChildDialog(FindPlacementElement(e.OriginalSource as DependencyObject), win);
         }

         e.Handled = true;
      }

      #endregion

      #region Replace Existing

      private void Cmd_DbgReplaceExisting_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
         e.CanExecute = true;
         e.ContinueRouting = false;
      }

      /// <summary>
      /// Replaces a library component with the one currently selected in the active page editor.
      /// The active editor is the first opened document marked IsSelected, and its content must be
      /// a PageEditor. The early returns for errors leave the event unhandled.
      /// </summary>
      private void Cmd_DbgReplaceExisting_Execute(object sender, ExecutedRoutedEventArgs e)
      {
         HMIToolBoxLibraryComponent target = e.OriginalSource.GetDataContext<IToolBoxItem>() as HMIToolBoxLibraryComponent;
         if (target != null)
         {
            PageEditor editor = null;
            RootItem parentContainer = RootItem.GetOrCreate(MPSingletons.MainWindow.Project);

            if(parentContainer == null)
               return;

            foreach (IDocumentContainer item in parentContainer.OpenedDocuments)
            {
               if (item.IsSelected)
               {
                  editor = item.Content as PageEditor;
                  break;
               }
            }

            if (editor == null)
            {
               MPMessageBox.Show(MPMessageBox.Outlook.ToDo, e.OriginalSource,
                  SharedLibrary.Properties.Localizable.StrError,
                  Properties.Localizable.StrNoActiveDocumentFound_, true);
               return;
            }

            HMIComponentLibraryToolBoxCategory category = target.Category;
            if (category != null)
            {
               // Only selection roots are taken, and RemoveContained filters them further. Exactly
               // one element must remain: more than one, or none, shows an error and stops.
               var selected = editor.EditorControl.Selection.GetSelectedRootsOnly().ToArray();
               selected = editor.RemoveContained(selected);

               if (selected.Length > 1)
               {
                  MPMessageBox.Show(MPMessageBox.Outlook.ToDo, e.OriginalSource,
                     SharedLibrary.Properties.Localizable.StrError,
                     Properties.Localizable.StrOnlyOneComponentCanBeReplacedAtATime_SeletcOneComponentOnly_Please_, true);
                  return;
               }

               if (selected.Length > 0)
               {
                  // The callback forwards the descriptor, preview and resource info to AddCustom
                  // on the target category, together with the component being replaced and the
                  // editor's validator. The library is saved afterwards.
                  editor.AddSelectedToCustomComponentLibrary(selected, category,
                     (cd, preview, targetCategory, ri) =>
                     {
                        targetCategory.AddCustom(cd, preview, target, ri, editor.Validator);
                     });

                  category.Parent.Save(null);
               }
               else
               {

                  MPMessageBox.Show(MPMessageBox.Outlook.ToDo, e.OriginalSource,
                     SharedLibrary.Properties.Localizable.StrError,
                     Properties.Localizable.StrNoSelectedComponentInTheEditorToUse_,
                     true);
                  return;
               }
            }
         }

         e.Handled = true;
      }

      #endregion

      #region Open Library Location

      private void Cmd_DbgOpenLibraryLocation_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
         e.CanExecute = true;
         e.ContinueRouting = false;
      }

      /// <summary>
      /// The category comes from the data context, or from the owning category of a library
      /// component when the context is a component. The library file name is formatted into a
      /// localized argument string for explorer.exe.
      /// </summary>
      private void Cmd_DbgOpenLibraryLocation_Execute(object sender, ExecutedRoutedEventArgs e)
      {
         HMIComponentLibraryToolBoxCategory category = e.OriginalSource.GetDataContext<HMIComponentLibraryToolBoxCategory>();

         if (category == null)
         {
            HMIToolBoxLibraryComponent item = e.OriginalSource.GetDataContext<IToolBoxItem>() as HMIToolBoxLibraryComponent;
            if (item != null)
            {
               category = item.Category;
            }
         }

         if (category == null)
            return;

         string open_command = string.Format(Properties.Localizable.Str_select_0_, category.Parent.FileName);
         System.Diagnostics.Process.Start("explorer.exe", open_command);
         e.Handled = true;
      }

      #endregion

      #region Export/Import MpPlugin config

      /// <summary>
      /// Returns the package path, or null when libs is null or empty, when the selector returns
      /// null (the user cancelled), or when an exception occurs. An exception is shown to the user
      /// as a message. The selector gets the temporary content folder and the UI reference and
      /// returns the target file path.
      /// </summary>
      public static string ExportToolBoxPackage(IEnumerable<HMIComponentLibrary> libs,
         Func<string, FrameworkElement, string> targetFileNameSelector,
         FrameworkElement uiPlacementReference)
      {
         if (libs == null || !libs.Any())
            return null;

         string sourceFilePath = null;

         string tempExportContentFolder = null;
         try
         {
            tempExportContentFolder = PrepareTempFolder(@"HmiLibExport");

            //select target file
            sourceFilePath = targetFileNameSelector(tempExportContentFolder, uiPlacementReference);

            if (sourceFilePath != null)
            {
               Dictionary<string, string> exportedResources = new Dictionary<string, string>();
               int libIndex = 0;
               //build lib file
               foreach (HMIComponentLibrary componentLib in libs)
               {
                  //save lib file
                  string libSuffix = libIndex == 0 ? string.Empty : "_" + libIndex;
                  libIndex++;
                  string libFileName = Path.GetFileName(sourceFilePath);
                  libFileName = Path.Combine(tempExportContentFolder,
                     Path.GetFileNameWithoutExtension(libFileName) + libSuffix + HMIComponentLibrary.FileExtension);
                  componentLib.Save(libFileName);

                  //prepare resources
                  foreach (var r in componentLib.EnumResourceFiles())
                  {
                     // Resources are keyed by Item1, and the first source path seen for a key is
                     // kept. Later libraries cannot replace it.
                     string key = r.Item1;
                     if (exportedResources.ContainsKey(key))
                        continue;

                     exportedResources[key] = r.Item2;
                  }

                  //copy resources
                  foreach (KeyValuePair<string, string> r in exportedResources)
                  {
                     // Files are copied by file name alone into the flat temporary folder with
                     // overwrite on, so two keys with the same file name end up as one file.
                     string dstKey = Path.GetFileName(r.Key);
                     dstKey = Path.Combine(tempExportContentFolder, dstKey);
                     File.Copy(r.Value, dstKey, true);
                  }
               }

               FastZip fastZip = new FastZip();
               // Recursive zip with no filter: everything in the temporary folder, including
               // subfolders, goes into the package.
               fastZip.CreateZip(sourceFilePath, tempExportContentFolder, true, null);
            }

            return sourceFilePath;
         }
         catch (Exception ex)
         {
            MPMessageBox.Show(MPMessageBox.Outlook.ToDo, null,
               SharedLibrary.Properties.Localizable.StrError, ex.Message, true);
            // Falls through to the final return null once the finally block has run.
            sourceFilePath = null;
         }
         finally
         {
            try
            {
               // Cleanup failures are ignored so they cannot replace the result or the error
               // already shown.
               if (tempExportContentFolder != null)
                  Directory.Delete(tempExportContentFolder, true);
            }
            catch
            {
            }
         }

         return null;
      }

      /// <summary>
      /// Any existing folder of this name under the temp path is deleted first, so every call
      /// starts from an empty folder.
      /// </summary>
      private static string PrepareTempFolder(string folderName)
      {
         string baseTempFolder = Path.GetTempPath();
         string tempExportContentFolder = Path.Combine(baseTempFolder, folderName);
         if (Directory.Exists(tempExportContentFolder))
            Directory.Delete(tempExportContentFolder, true);
         Directory.CreateDirectory(tempExportContentFolder);
         return tempExportContentFolder;
      }

      private void Cmd_PackStdLibrary_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
         e.CanExecute = true;
         e.ContinueRouting = false;
      }

      /// <summary>
      /// Packs every library that is not user-defined. The selector shows the update window, which
      /// starts at the last used folder. It stores the chosen folder in settings and propagates the
      /// change across domains, then returns the fixed file "HmiStdLib.tlbpck" in that folder.
      /// Cancelling returns null, and nothing is written.
      /// </summary>
      private void Cmd_PackStdLibrary_Execute(object sender, ExecutedRoutedEventArgs e)
      {
         ExportToolBoxPackage(HMIComponentLibrary.ComponentLibraries.Where(x => !x.IsUserDefined),
            (srcContentFolder, uiPlacement) =>
            {
               StdLibraryUpdateWindow w = new StdLibraryUpdateWindow { Owner = Window.GetWindow(uiPlacement) };
               w.DstFolder = Properties.Settings.Default.LastStdLibPathExport;
               if (MPSingletons.MainWindow.ShowChildDialog(uiPlacement, w) == true)
               {
                  Properties.Settings.Default.LastStdLibPathExport = w.DstFolder;
                  Properties.Settings.Default.Save();
                  MPSingletons.App.PropagateSettingsChangesCrossDomains<Properties.Settings>();
                  return Path.Combine(w.DstFolder, "HmiStdLib.tlbpck");
               }

               return null;
            }, sender as FrameworkElement);

         e.Handled = true;
      }

      /// <summary>
      /// Export a toolbox tab as a package with all categories as custom
      /// </summary>
      public static bool ExportToolBoxTabAsPack(ToolBoxContentControlEx.TabBase tab, FrameworkElement uiPlacementReference)
      {
         string tempExportContentFolder = null;
         try
         {
            // This folder name differs from the one ExportToolBoxPackage uses. PrepareTempFolder
            // deletes any existing folder of its name, so a shared name would wipe this library's
            // folder during the inner export.
            tempExportContentFolder = PrepareTempFolder(@"HmiLibExport.ExportLib");

            //create a new tooblox lib
            HMIComponentLibrary lib = new HMIComponentLibrary(tempExportContentFolder,true, tab.Name, HMIComponentLibrary.GererateNewGuid());
            // Only HMI library categories are copied. Each gets a new Guid and a fresh component
            // collection inside the new library, and its resource files are added by file name.
            foreach (HMIComponentLibraryToolBoxCategory category in tab.Categories.OfType<HMIComponentLibraryToolBoxCategory>())
            {
               foreach (Tuple<string, string> rf in category.EnumResourceFiles())
               {
                  lib.AddResourceFile(rf.Item2, Path.GetFileName(rf.Item2));
               }

               ObservableCollectionEx<IToolBoxComponent> newComponents = new ObservableCollectionEx<IToolBoxComponent>();
               HMIComponentLibraryToolBoxCategory newCat = new HMIComponentLibraryToolBoxCategory(category.Name, lib,newComponents, HMIComponentLibrary.GererateNewGuid(), null);
               foreach (HMIToolBoxLibraryComponent component in category.Components.OfType<HMIToolBoxLibraryComponent>())
               {
                  string srcPreview = null;
                  // A preview is kept only when a file for the component's Id exists in the new
                  // library's resource folder. Otherwise the copy has no preview.
                  if (component.Preview != null)
                  {
                     srcPreview = Path.Combine(lib.ResourceFolder,
                        HMIComponentLibrary.GeneratePreviewFileName(component.Id));
                     if (!File.Exists(srcPreview))
                     {
                        srcPreview = null;
                     }
                  }

                  // Only components whose descriptor is a ComponentDescriptor are copied. The copy
                  // keeps the Id, name and descriptions and takes a cloned Resources object when
                  // one exists.
                  if (component.ComponentDescriptor is ComponentDescriptor tgtDsc)
                     newComponents.Add(new HMIToolBoxLibraryComponent(
                        newCat,
                        tgtDsc,
                        component.Name,
                        component.Resources?.Clone(),
                        srcPreview != null ? new Uri(srcPreview, UriKind.Absolute) : null,
                        component.Id, component.Descriptions));
               }

               lib.Categories.Add(newCat);
            }

            // The selector asks for a .tlbpck path through a save dialog with "CustomPack" as the
            // default name. Cancelling makes ExportToolBoxPackage return null, and this method
            // returns false.
            if (ExportToolBoxPackage(new HMIComponentLibrary[] { lib },
                   (contentFolder, uip) =>
                   {
                      FileSaveDialog sfd = new FileSaveDialog("Folder.Export.tlbpck");
                      sfd.Filter = $"{SharedLibrary.Properties.Localizable.StrToolBoxPackFiles} |*.tlbpck";
                      sfd.FileName = "CustomPack";
                      sfd.AddExtension = true;
                      sfd.RestoreDirectory = true;
                      if (sfd.ShowDialog(uip) != true)
                         return null;

                      return sfd.FileName;
                   }, uiPlacementReference) == null)
               return false;

            return true;
         }
         catch (Exception ex)
         {
            MPMessageBox.Show(MPMessageBox.Outlook.ToDo, uiPlacementReference,
               SharedLibrary.Properties.Localizable.StrError, ex.Message, true);
         }
         finally
         {
            try
            {
               if (tempExportContentFolder != null)
                  Directory.Delete(tempExportContentFolder, true);
            }
            catch
            {
            }
         }

         return false;
      }

      internal void Cmd_ExportToolBoxTab_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
         // Enabled only when the command parameter is a toolbox tab. The event is marked handled
         // in both cases.
         if (e.Parameter is ToolBoxContentControlEx.TabBase)
            e.CanExecute = true;
         else
            e.CanExecute = false;
         e.Handled = true;
      }

      internal void Cmd_ExportToolBoxTab_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         ToolBoxContentControlEx.TabBase tab = e.Parameter as ToolBoxContentControlEx.TabBase;
         if (tab != null)
         {
            ExportToolBoxTabAsPack(tab, sender as FrameworkElement);
         }
      }

      private void Cmd_ImportToolBoxTab_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
         // Enabled only when the parameter is the toolbox settings object.
         if (e.Parameter is ToolBoxContentControlSettingsEx)
            e.CanExecute = true;
         else
            e.CanExecute = false;
         e.Handled = true;
      }

      #endregion

      #region Create category in std library

      internal void Cmd_CreateStdLibCategory_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
         // Enabled only when the sender sits inside a ToolBoxContentControlEx in the visual tree.
         // A null sender is passed straight to the lookup.
         e.CanExecute = (sender as DependencyObject).FindVisualParent<ToolBoxContentControlEx>() != null;
         e.Handled = true;
      }

      /// <summary>
      /// Returns an error message, or null when the name is valid. The general PageEditor rules are
      /// checked first. Then the name is rejected if a category of the data-context library already
      /// has it. The comparison is ordinal and case-sensitive, so "Buttons" passes when "buttons"
      /// exists.
      /// </summary>
      public static string CategoryNameValidator(object sender, string name)
      {
         string res = PageEditor.CategoryNameValidator(sender, name);
         if (res != null)
            return res;

         HMIComponentLibrary comLib = sender.GetDataContext<HMIComponentLibrary>();
         if (comLib != null && comLib.Categories.Any(x => x.Name == name))
         {
            return string.Format(Properties.Localizable.StrCategory_0_AlreadyExists, name);
         }

         return null;
      }

      internal void Cmd_CreateStdLibCategory_Execute(object sender, ExecutedRoutedEventArgs e)
      {
         // The target is the first library that is not user-defined. Without one, the command does
         // nothing.
         HMIComponentLibrary stdLib = HMIComponentLibrary.ComponentLibraries.FirstOrDefault(x => !x.IsUserDefined);
         if (stdLib == null)
            return;

         // A blank or whitespace-only name creates nothing, yet the handler still returns true.
         // GetOrCreateCategory is used, so an existing name is not added twice.
         NameDialogNew.OnOkHandlerDelegate okAction = (s, n) =>
         {
            if (!string.IsNullOrWhiteSpace(n))
               stdLib.GetOrCreateCategory(n);
            return true;
         };
         // The dialog's DataContext is the standard library, which CategoryNameValidator looks up
         // through its sender to check for duplicate names.
         NameDialogNew dlg = new NameDialogNew(Properties.Localizable.StrChooseTheCategoryName, CategoryNameValidator)
         {
            CharacterCasing = CharacterCasing.Normal, OnOk = okAction, DataContext = stdLib
         };

         MPSingletons.MainWindow.ShowChildDialog(sender as FrameworkElement, dlg);
      }

      #endregion

      internal void Cmd_ExportCustomLibrary_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
         e.CanExecute = (sender as DependencyObject).FindVisualParent<ToolBoxContentControlEx>() != null;
         e.Handled = true;
      }

      internal void Cmd_ExportCustomLibrary_Execute(object sender, ExecutedRoutedEventArgs e)
      {
         ToolBoxContentControlEx lib = (sender as DependencyObject).FindVisualParent<ToolBoxContentControlEx>();
         if (lib != null)
         {
            // Only HMI library categories are offered for export, in the order AllCategories
            // yields them.
            List<ToolBoxCategory> selectionList = new List<ToolBoxCategory>(lib.AllCategories.Count());
            foreach (var category in lib.AllCategories)
            {
               if (category is HMIComponentLibraryToolBoxCategory)
                  selectionList.Add(category);
            }

            LibraryExportWindow win = new LibraryExportWindow(selectionList, lib.ToolBoxDynamicDictionary);
            MPSingletons.MainWindow.ShowChildDialog(sender as FrameworkElement, win);
         }
      }
      #endregion

      #region Configuration

      private void SettingsButton_Click(object sender, RoutedEventArgs e)
      {
         ToolBoxContentControlEx lib = (sender as DependencyObject).FindVisualParent<ToolBoxContentControlEx>();
         if (lib != null && lib.Config != null)
         {
            // The configuration is saved and then reloaded with all categories and the config
            // label, and only when the configuration UI returns true.
            if (lib.Config.RunConfigUI(lib, sender as FrameworkElement))
            {
               lib.Config.SaveConfig(lib);
               lib.Config.LoadConfig(lib, lib.AllCategories, lib.ConfigLabel);
            }
         }
      }

      #endregion

      #region Configuration dlg

      /// <summary>
      /// A node for a tree of markable entries. IsMarked is a nullable bool, so it holds three
      /// states.
      /// </summary>
      private class Item : NotifyPropertyChangedBase
      {
         private bool? _isMarked;
         private Item _parent;

         public bool? IsMarked
         {
            get { return _isMarked; }
            set
            {
               // Change notifications are raised only when the value actually changes.
               if (_isMarked != value)
               {
                  _isMarked = value;
                  NotifyPropertyChanged(nameof(IsMarked));
               }
            }
         }

         public Item Parent
         {
            get => _parent;
            set
            {
               if (_parent != value)
               {
                  _parent = value;
                  NotifyPropertyChanged(nameof(Parent));
               }
            }
         }

         /// <summary>
         /// Created once and exposed without a setter. Callers change its contents, never replace
         /// it.
         /// </summary>
         public ObservableCollection<Item> Children { get; } = new ObservableCollection<Item>();
      }

      #endregion
   }
}
