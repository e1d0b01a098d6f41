/*
 * Runs package updates and shows a popup for a package group in the main window. UpdatePackages
 * looks at updates marked Update, checks that the controller supports them, asks to stop running
 * programs and motions, and gets a project key when any selected version has encrypted entries. It
 * then passes the Update-marked list to UpdatePackageCore, which backs up the project and adds
 * each selected version while a desktop layout saver is in scope. DisplayPackageTooltip finds the
 * tree node that holds a package group and shows a five-second balloon popup under it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.MotionPerfect.UI;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    public partial class MainWindow
    {
        private void UpdatePackages(IEnumerable<PackageUpdate> packagesToUpdate)
        {
            bool containsItems = false;
            List<IEncryptableItem> itemsWithEncryptedProperties = new List<IEncryptableItem>();
            HashSet<string> checksums = new HashSet<string>();
            foreach (var packageUpdate in packagesToUpdate)
            {
                if (packageUpdate.Package.UpdateAction == ItemGroupPackage.UpdateType.Update)
                {
                    // The flag becomes true once any Update-marked version has entries; for
                    // versions with 0 and 3 entries it ends up true.
                    containsItems |= packageUpdate.SelectedVersion.Entries.Any();
                    var encrypted = packageUpdate.SelectedVersion.Entries.Where(e => e.Type.IsEncrypted());
                    // If even one entry is encrypted, all of that version's entries are collected,
                    // not just the encrypted ones, and the set keeps one copy of an authority
                    // shared by several versions.
                    if (encrypted != null && encrypted.Any())
                    {
                        // add the package entries
                        itemsWithEncryptedProperties.AddRange(packageUpdate.SelectedVersion.Entries);
                        // add the authority checksum
                        checksums.Add(packageUpdate.SelectedVersion.EncryptingAuthority);
                    }
                }    
            }

            // When no Update-marked version has entries, the method returns before any prompt, and
            // nothing is updated.
            if (!containsItems)
            {
                // no prompts required
                return;
            }

            Controller controller = this.Controller;
            var unsupported = new StringBuilder();
            // This check covers every update passed in, including those not marked Update.
            foreach (PackageUpdate packageUpdate in packagesToUpdate)
            {
                if (!controller.SupportsPackage(packageUpdate.SelectedVersion))
                {
                    // Each unsupported version adds one CRLF-ended line of the form "name
                    // vversion" to the warning text.
                    unsupported.Append(String.Format("{0} v{1}\r\n", packageUpdate.SelectedVersion.DisplayName, packageUpdate.SelectedVersion.VersionString));
                }
            }

            // One unsupported version stops the whole batch after the warning.
            if (unsupported.Length > 0)
            {
                MPMessageBox.Show(MPMessageBox.Outlook.Warning, this, StringTable.StrTheFollowingPackagesAreNotSupportedByController, unsupported.ToString(), true);
                return;
            }

            // Because it comes after the support check, this prompt only appears for batches that
            // passed it; declining ends the method.
            if (!ConfirmStopRunningProgramsAndMotions(StringTable.StrUpdatePackages))
            {
                return;
            }

            // The key stays null when no collected entries are encrypted, and that null is passed
            // on to UpdatePackageCore.
            ProjectKeyRegistry key = null;

            if (itemsWithEncryptedProperties.Any())
            {
                // Encrypted contents need a valid serial number on the controller before any key
                // is asked for.
                if (!this.HasValidSerialNumber())
                {
                    MPMessageBox.Show(MPMessageBox.Outlook.Error, this, StringTable.StrEncryptedPackageContents, StringTable.StrPackagesContainsEncryptedContents_ButControllerDoesNotHaveAValidSerialNumber_, Pelrorix.Windows.Controls.TaskDialogButton.OK, Pelrorix.Windows.Controls.TaskDialogResult.OK, true);
                    return;
                }

                // The prompt gets every collected entry and the authority checksums; a null result
                // means the user gave no key, so the update stops.
                key = PromptForProjectKey(itemsWithEncryptedProperties, checksums, DataFieldMode.ReadOnly, StringTable.StrAProjectKeyIsNeededToImportItemsFromThePackage);
                if (key == null)
                {
                    return;
                }
            }

            // The sequence is filtered again and turned into a list, so only Update-marked
            // versions are added.
            UpdatePackageCore(packagesToUpdate.Where(p => p.Package.UpdateAction == ItemGroupPackage.UpdateType.Update).ToList(), key, StringTable.StrBeforePackagesUpdate);
        }

        

        /// <summary>
        /// Upgrades packages to a newer version.
        /// </summary>
        /// <param name="packagesToUpdate">The mapping of existing to new package version. Cannot be null.</param>
        /// <param name="keys">The key to use to decrypt packages items</param>
        /// <param name="backupTitle">Title of the backup archive that should be created in the project.</param>
        private void UpdatePackageCore(IEnumerable<PackageUpdate> packagesToUpdate, ProjectKeyRegistry keys, string backupTitle)
        {
            // The backup is made before any package is added, so the project state from before the
            // update is archived under the given title.
            this.Project.CreateBackup(backupTitle, true, false);

            // The saver wraps every addition and is disposed only after the last package has been
            // added.
            using (new DesktopLayoutSaver(this))
            {
                foreach (PackageUpdate update in packagesToUpdate)
                {
                    this.ProjectAddPackage(update.SelectedVersion, keys, true);
                }

            }
           
        }

        

        public void DisplayPackageTooltip(ItemGroupPackage packageGroup)
        {
            
            // Each node name belongs to one window: "__tviItemsSync" to the controller tree and
            // "__tviItems" to the project tree.
            string menu = "__tviItemsSync";
            var view = this.FindToolWindow("tool_ControllerTreeControl");
            
            // When a new project is created there is no project settings file and the controller tree is not visible
            // So fall back to the project tree
            if (view == null)
            {
                menu = "__tviItems";
                view = this.FindToolWindow("tool_ProjectTreeControl");
            }

            // If neither tree window is found, the controller tree is opened and its sync node is
            // used.
            if (view == null)
            {
                menu = "__tviItemsSync";
                view = this.OpenToolWindow("tool_ControllerTreeControl", true);
            }

            if (view != null)
            {
                var tree = view as ITreeViewControl;
                if (tree != null)
                {
                    var item = tree.GetNode(menu);
                    if (item != null)
                    {
                        foreach (var child in item.Items)
                        {
                            var group = child as IItemGroup;
                            if (group != null && group == packageGroup)
                            {
                                // If the child has no generated container, the search ends and no
                                // popup is shown.
                                var container = item.ItemContainerGenerator.ContainerFromItem(child);
                                var element = container as FrameworkElement;
                                if (element == null)
                                {
                                    break;
                                }
                                var toolTip = new TooltipPopup()
                                {
                                    Background = Brushes.Transparent,
                                    BorderBrush = Brushes.Transparent,
                                    BorderThickness = new Thickness(0),
                                    StaysOpen = false,
                                };

                                // The popup is attached at ApplicationIdle priority, after
                                // higher-priority work already queued on the dispatcher.
                                Dispatcher.BeginInvoke((Action)(() =>
                                {
                                    var cachedImage = element.FindVisualChildByType<Image>(true);
                                    // The image inside the node, if there is one, becomes the
                                    // anchor in place of the whole container.
                                    element = (cachedImage != null) ? cachedImage : element;
                                    var prev = element.ToolTip;
                                    toolTip.Closed += (o, e) =>
                                    {
                                        // restore the original tool tip
                                        element.ToolTip = prev;
                                    };
                                    // hijack the existing tooltips so hovering away from the control closes this popup tooltip
                                    element.ToolTip = toolTip;

                                    // show the tool tip
                                    toolTip.Show(element, PlacementMode.Bottom, new PackageAddedBalloonToolTip() { DataContext = packageGroup }, TimeSpan.FromSeconds(5));
                                }), DispatcherPriority.ApplicationIdle);
                                // Only the first matching child gets a popup; the method returns
                                // once the display is scheduled.
                                return;
                            }
                        }
                    }
                }
            }
        }
    }
}
