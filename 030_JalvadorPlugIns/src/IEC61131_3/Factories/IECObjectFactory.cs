/*
 * Imports or creates program units inside IEC task or library containers of a project, and finds a
 * container from its remote state. The import path and the create path both call
 * IECResourceDictionary.SelectItem so the user can pick or create the target container. A
 * container that is running is stopped only after the user confirms; if the user declines, nothing
 * is added and null is returned. Every descriptor comes from ServiceManager, so those services
 * must be registered before any of these methods or the constructor runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Markup;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.MathLib;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.PlugIns.IEC61131_3.Services;
using Jalvador.PlugIns.IEC61131_3.Views;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Global;

namespace Jalvador.PlugIns.IEC61131_3.Factories
{
    public class IECObjectFactory : ItemFactoryBase
    {
        /// <summary>
        /// Forwards the params array as a sequence. A null array casts to null, which the other
        /// overload treats as an empty chain.
        /// </summary>
        internal static ISubItem ImportSubItem(IProject project, string name, string fileName, ProgramStorage_t? storage, SelectItemGroupInfo groupInfo, params IItemDescriptorBase[] descriptorChain)
        {
            return ImportSubItem(project, name, fileName, storage, groupInfo, (IEnumerable<IItemDescriptorBase>)descriptorChain);
        }

        /// <summary>
        /// Returns the sub item that the chosen container's ImportProgram produces. It returns null
        /// when no container is chosen or when the user refuses to stop a running one.
        /// </summary>
        internal static ISubItem ImportSubItem(IProject project, string name, string fileName, ProgramStorage_t? storage, SelectItemGroupInfo groupInfo, IEnumerable<IItemDescriptorBase> descriptorChain)
        {
            // Unlike CreateSubItemCore, this method always offers both task and library, even when
            // a hint is given; the hint only goes to the dialog.
            List<IProjectItemDescriptor> possibleParents = new List<IProjectItemDescriptor>();
            possibleParents.Add(ServiceManager.GetService<TaskDescriptor>());
            possibleParents.Add(ServiceManager.GetService<LibraryDescriptor>());
            // The caption text is the task friendly name and the library friendly name joined by a
            // slash.
            string typeStr = ServiceManager.GetService<TaskDescriptor>().FriendlyName
                + "/"
                + ServiceManager.GetService<LibraryDescriptor>().FriendlyName;
            // The first element of the chain hints at the parent kind. The last element is the
            // sibling to import beside, but only if it is a sub item descriptor; for a one-element
            // chain that holds a project descriptor, the cast fails and sibling is null.
            IProjectItemDescriptor parentHintDescriptor = (descriptorChain == null ? null : descriptorChain.FirstOrDefault()) as IProjectItemDescriptor;
            ISubItemDescriptor sibling = (descriptorChain == null ? null : descriptorChain.LastOrDefault()) as ISubItemDescriptor;

            IECContainer iecProject = IECResourceDictionary.SelectItem(project.MainWindow.Window,
                                                                       project.MainWindow,
                                                                       possibleParents,
                                                                       storage,
                                                                       false,
                                                                       groupInfo,
                                                                       true,
                                                                       string.Format(Localizable.FmtSelectProgramsToImportTo, name),
                                                                       string.Format(Localizable.FmtSelectProgramsToAddTo, typeStr, name),
                                                                       string.Format(Localizable.FmtCreateNew___, typeStr),
                                                                       string.Format(Localizable.FmtCreateNew___, typeStr),
                                                                       possibleParents[0].IconKey, // icon for selection dialog
                                                                       parentHintDescriptor) as IECContainer;
            if (iecProject != null)
            {
                IRunnableItem runnable = iecProject as IRunnableItem;
                // Programs cannot be added to a running container. OK stops the container, and
                // Cancel returns null and leaves it running.
                if (runnable != null && runnable.IsRunning)
                {
                    if (MPMessageBox.Show(MPMessageBox.Outlook.OutlookDisplaySaveChangesPromptMsgV1, project.MainWindow.Window, Localizable.TitleAddProgram, Localizable.PromptIECRunningCantAddProgram, Pelrorix.Windows.Controls.TaskDialogButton.OKCancel, Pelrorix.Windows.Controls.TaskDialogResult.OK, true) == Pelrorix.Windows.Controls.TaskDialogResult.OK)
                        (iecProject as IRunnableItem).Stop(-1);
                    else
                        return null;
                }
                return iecProject.ImportProgram(project.MainWindow.Window, Jalvador.Themes.WindowLocation.Right, fileName, name, sibling);
            }
            return null;
        }

        /// <summary>
        /// iecProject starts as null, so the user always chooses the container, and the name is
        /// always checked for duplicates.
        /// </summary>
        internal static ISubItem CreateSubItem(IProject project, string name, ProgramStorage_t? storage, SelectItemGroupInfo groupInfo, POUDescriptor descriptor, IEnumerable<IItemDescriptorBase> context)
        {
            IECContainer iecProject = null;
            return CreateSubItemCore(project, name, ref iecProject, true, storage, groupInfo, descriptor, context);
        }

        /// <summary>
        /// The container is passed by ref. A non-null container skips the dialog, and a container
        /// chosen in the dialog is written back so the caller can reuse it for further items.
        /// validateName set to false skips the duplicate-name check.
        /// </summary>
        internal static ISubItem CreateSubItemCore(IProject project, string name, ref IECContainer iecProject, bool validateName, ProgramStorage_t? storage, SelectItemGroupInfo groupInfo, POUDescriptor descriptor, IEnumerable<IItemDescriptorBase> context)
        {
            IProjectItemDescriptor parentDescriptorHint = context == null ? null : (context.FirstOrDefault() as IProjectItemDescriptor);
            List<IProjectItemDescriptor> possibleParents = new List<IProjectItemDescriptor>();
            // With no project descriptor as the first context element, both task and library are
            // offered; otherwise only the hinted kind is offered.
            if (parentDescriptorHint == null)
            {
                possibleParents.Add(ServiceManager.GetService<TaskDescriptor>());
                possibleParents.Add(ServiceManager.GetService<LibraryDescriptor>());
            }
            else
            {
                possibleParents.Add(parentDescriptorHint);
            }

            // One caption string built from the offered descriptors' friendly names, with "/" as
            // the separator.
            string typeStr = possibleParents.Select(d => d.FriendlyName).Format("/");

            if (iecProject == null)
                iecProject = IECResourceDictionary.SelectItem(project.MainWindow.Window,
                                                              project.MainWindow,
                                                              possibleParents,
                                                              storage,
                                                              !storage.HasValue,
                                                              groupInfo,
                                                              true,
                                                              Localizable.TitleSelectIECTaskOrLibrary,
                                                              string.Format(Localizable.FmtSelectProgramsToAddTo, typeStr, name),
                                                              string.Format(Localizable.FmtCreateNew___, typeStr),
                                                              string.Format(Localizable.FmtCreateNew___, typeStr),
                                                              possibleParents[0].IconKey, // icon for selection dialog
                                                              parentDescriptorHint) as IECContainer;
            if (iecProject != null)
            {
                if (validateName)
                {
                    // The duplicate check runs before the running-container prompt, so a clashing
                    // name throws before anything is stopped.
                    foreach (IECObjectPOU item in iecProject.Programs)
                    {
                        // The comparison ignores case, so "Main" and "MAIN" count as the same name
                        // and raise ApplicationException.
                        if (string.Compare(item.ItemName, name, true) == 0)
                            throw new ApplicationException(Localizable.ErrSuchItemExists);
                    }
                }
                IRunnableItem runnable = iecProject as IRunnableItem;
                if (runnable != null && runnable.IsRunning)
                {
                    if (MPMessageBox.Show(MPMessageBox.Outlook.OutlookDisplaySaveChangesPromptMsgV1, project.MainWindow.Window, Localizable.TitleAddProgram, Localizable.PromptIECRunningCantAddProgram, Pelrorix.Windows.Controls.TaskDialogButton.OKCancel, Pelrorix.Windows.Controls.TaskDialogResult.OK, true) == Pelrorix.Windows.Controls.TaskDialogResult.OK)
                        runnable.Stop(-1);
                    else
                        return null;
                }
                // The result wraps the container, the descriptor and the name.
                return new SubItem_POU(iecProject, descriptor, name);
            }
            return null;
        }


        /// <summary>
        /// Returns the first IEC container in the controller's project whose RemoteState equals rs
        /// under ==. It returns null when the chain from Controller through MainWindow to Project
        /// is broken or when no container matches.
        /// </summary>
        public static IECContainer ItemFromRemoteState(IProjectItemRemoteState rs)
        {
            if (rs.Controller != null
                && rs.Controller.MainWindow != null
                && rs.Controller.MainWindow.Project != null)
            {
                var candidates = rs.Controller.MainWindow.Project.Items.OfType<IECContainer>();

                foreach (IECContainer candidate in candidates)
                {
                    // Containers that have no Project are skipped.
                    if (candidate.Project != null)
                    {
                        if (candidate.RemoteState == rs)
                            return candidate;
                    }
                }
            }
            return null;
        }



        /// <summary>
        /// Registers the task, library and encrypted task descriptors with the base item factory.
        /// </summary>
        public IECObjectFactory()
            : base(new ItemDescriptor[] { 
                ServiceManager.GetService<TaskDescriptor>(),
                ServiceManager.GetService<LibraryDescriptor>(),
                ServiceManager.GetService<EncryptedTaskDescriptor>()})
        {

        }
    }
}
