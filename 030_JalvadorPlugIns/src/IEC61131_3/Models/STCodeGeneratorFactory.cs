/*
 * Offers Structured Text as a program language to the host and creates new ST programs from given
 * source code. CreateProgram makes a POU sub-item and lets the user confirm name and type in
 * AddNewProgramWindow, then adds the program to its container. It imports the declaration part of
 * the source into the program's group and saves the code part through a newly opened editor view.
 * With AddToGlobalDefines it also appends a startup line to the container's global defines.
 * OnRegister and OnUnregister add and remove this factory under ProgramLanguageName.
 */
using System;
using System.Linq;
using System.Windows;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.IEC61131_3;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.PlugIns.IEC61131_3.Services;
using Jalvador.PlugIns.IEC61131_3.Factories;
using Jalvador.PlugIns.IEC61131_3.Views;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    class STCodeGeneratorFactory : FactoryBase, IProgramGeneratorFactory
    {
        private class STFactory : IItemViewFactory
        {
            public virtual FrameworkElement CreateView(object dataContext, IMainWindow mainWindow)
            {
                FrameworkElement view = null;

                // The view is chosen by the data context's string form. When it contains
                // VAR_GLOBAL the context is shown in JalvadorEditVars, and a null context falls
                // through to JalvadorEditTypes.
                if (dataContext?.ToString().Contains("VAR_GLOBAL") == true)
                    view = new JalvadorEditVars(null);
                else
                    view = new JalvadorEditTypes();

                view.DataContext = dataContext;

                return view;
            }

            public virtual IViewManipulator CreateEditor(FrameworkElement view, IMainWindow mainWindow)
            {
                // The object initializer sets MainWindow before View. The View setter can then
                // attach and load the view with the main window already in place.
                return new JalvadorEditManipulator() { MainWindow = mainWindow, View = view };
            }
        }

        public IXmlTransform CreateGenerator(IProject project)
        {
            return new STCodeGenerator(project);
        }

        public IItemBase CreateProgram(FrameworkElement sender, string itemName, string sourceCode, IProject project, ProgramFactoryFlags options)
        {
            IMainWindow mainWindow = project.MainWindow;

            // Without the ST task descriptor no sub-item can be created, and the method returns
            // null.
            POUDescriptor descriptor = TaskDescriptor.DescriptorST;
            ProgramStorage_t? programStorage = default(ProgramStorage_t);

            if (descriptor != null)
            {
                var itemDescriptors = new System.Collections.Generic.List<IItemDescriptorBase> { descriptor };
                IECContainer container = null;
                SubItem_POU subProgram = null;
                // Creation is retried while subProgram is null. A failure in creation itself
                // returns null, cancellation returns null, and any other exception caught below
                // clears subProgram and starts another round.
                while (subProgram == null)
                {
                    var descriptors = new System.Collections.Generic.List<IItemDescriptorBase>
                    {
                        ServiceManager.GetService<TaskDescriptor>(),
                    };
                    // Unless the program goes to the global defines, libraries are offered as a
                    // place for it alongside tasks.
                    if (((int)options & (int)ProgramFactoryFlags.AddToGlobalDefines) != (int)ProgramFactoryFlags.AddToGlobalDefines)
                    {
                        descriptors.Add(ServiceManager.GetService<LibraryDescriptor>());
                    }

                    // container is passed by ref and filled in here; the global defines step at
                    // the end uses it.
                    subProgram = IECObjectFactory.CreateSubItemCore(project, itemName, ref container, false, programStorage, null, descriptor, descriptors) as SubItem_POU;
                    if (subProgram != null)
                    {
                        try
                        {
                            // Later flag tests override earlier ones, so Udfb wins over SubProgram
                            // and AddToGlobalDefines always forces Main. For example,
                            // SubProgram|Udfb gives UDFB, and Udfb|AddToGlobalDefines gives Main.
                            POUType addNewProgramType = POUType.Main;
                            if (((int)options & (int)ProgramFactoryFlags.Main) == (int)ProgramFactoryFlags.Main)
                            {
                                addNewProgramType = POUType.Main;
                            }
                            if (((int)options & (int)ProgramFactoryFlags.SubProgram) == (int)ProgramFactoryFlags.SubProgram)
                            {
                                addNewProgramType = POUType.SubProgram;
                            }
                            if (((int)options & (int)ProgramFactoryFlags.Udfb) == (int)ProgramFactoryFlags.Udfb)
                            {
                                addNewProgramType = POUType.UDFB;
                            }
                            if (((int)options & (int)ProgramFactoryFlags.AddToGlobalDefines) == (int)ProgramFactoryFlags.AddToGlobalDefines)
                            {
                                addNewProgramType = POUType.Main;
                            }

                            AddNewProgramWindow addNewWindow = new AddNewProgramWindow(subProgram.Container, addNewProgramType)
                            {
                                GenerateOption = options,
                                ProgramName = itemName,
                                K5Language = POULanguage.ST
                            };
                            // Language and program type are fixed by this factory and the flags,
                            // so the dialog may change only the name and the other details.
                            addNewWindow.DisableLanguageSelection();
                            addNewWindow.DisableProgramTypeChange();

                            try
                            {
                                bool? dialogRes = subProgram.Project.MainWindow.ShowChildDialog(sender, addNewWindow);
                                if (dialogRes == true)
                                {
                                    // An existing program with the same name is deleted only when
                                    // the dialog reports a duplicate and the caller passed
                                    // Overwrite.
                                    if (addNewWindow.HasDuplicateProgramName && ((int)options & (int)ProgramFactoryFlags.Overwrite) == (int)ProgramFactoryFlags.Overwrite)
                                    {
                                        subProgram.Container.DeleteProgram(subProgram.Container.FindProgram(addNewWindow.ProgramName));
                                    }

                                    string programNameError = ServiceManager.GetService<IECNameGenerator>().ValidateNewProgramOrTypeName(addNewWindow.ProgramName, addNewWindow.Project, null);
                                    // When validation returns an error message no program is
                                    // added; Program stays null and the method returns null below.
                                    if (string.IsNullOrEmpty(programNameError))
                                    {
                                        subProgram.Program = subProgram.Container.AddNewProgram(addNewWindow.ProgramName, addNewWindow.ProgramDesc,
                                            addNewWindow.ProgramLanguage, addNewWindow.K5ExecStyle,
                                            subProgram, VirtualFolder.FromContext(sender, subProgram.Container.EnsureDefaultProgramFolder((addNewWindow.K5ExecStyle == POUType.SubProgram), (addNewWindow.K5ExecStyle == POUType.UDFB))),
                                            addNewWindow.OpenVariablesEditor, true, addNewWindow.AddInOutVarsToUDFB, false, null);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Errors from the dialog or from adding the program are shown to
                                // the user and not rethrown. The null check below then ends the
                                // call.
                                MPErrorReport.ReportError(subProgram.Project.MainWindow.Window, Localizable.TitleError, ex);
                            }

                            if (subProgram.Program == null)
                            {
                                return null;
                            }
                        }
                        catch (Exception e)
                        {
                            subProgram = null;
                            if (e.IsCancel())
                            {
                                return null;
                            }
                        }
                    }
                    else
                    {
                        return null;
                    }
                }

                if ((subProgram != null) && (subProgram.Program != null))
                {
                    // Tabs become spaces of the configured width. With NewTabSize 4, "\tx := 1;"
                    // becomes "    x := 1;".
                    string tabAsSpace = new String(' ', (int)EditorSettings.Default.NewTabSize);
                    sourceCode = sourceCode.Replace("\t", tabAsSpace);

                    string code = string.Empty, variables = string.Empty;
                    // Declarations and code body are separated: declarations go into the program's
                    // variable group, and only the body becomes the editor text.
                    STCodeGenerator.SplitCode(sourceCode, out code, out variables);

                    var grp = subProgram.Program.Group;
                    if (grp != null)
                    {
                        grp.ImportVariables(variables, null, false);
                    }
                    // The code is saved through an opened editor view. Text is set, the view is
                    // marked modified, and SaveContents writes it back to the program. A null
                    // CancelEventArgs is passed.
                    ItemViewHibernation itemView = new ItemViewHibernation();
                    itemView.OpenItemWindow(subProgram.Program);
                    ItemViewControl viewControl = itemView.ItemViewControl();
                    if (viewControl != null)
                    {
                        viewControl.View.Text = code;
                        viewControl.View.IsModified = true;
                        ((IItemViewBase)viewControl.View).SaveContents(null);
                    }
                }

                // For global defines, "#OnStartup <program name>" is appended on a new line after
                // the existing text. Each view showing the defines is then reloaded so it displays
                // the new text.
                if (subProgram?.Program != null && (options & ProgramFactoryFlags.AddToGlobalDefines) == ProgramFactoryFlags.AddToGlobalDefines)
                {
                    System.Text.StringBuilder sbGlobalDefines = new System.Text.StringBuilder(container.GlobalDefines.Text);
                    sbGlobalDefines.AppendLine();
                    sbGlobalDefines.AppendLine(String.Format("#OnStartup {0}", subProgram?.Program.DisplayName));
                    container.GlobalDefines.Text = sbGlobalDefines.ToString();

                    foreach (IItemViewBase view in container.GlobalDefines.AttachedViews)
                    {
                        view.LoadContents(true);
                    }
                }

                return subProgram?.Program;
            }

            return null;
        }


        /// <summary>
        /// Previews use a read-only ST control with the no-op editor.
        /// </summary>
        private ItemPreviewFactoryBaseT<PreviewSTControl, NoOpItemEditor> _previewFactory = new ItemPreviewFactoryBaseT<PreviewSTControl, NoOpItemEditor>();
        public IItemViewFactory PreviewFactory { get { return _previewFactory; } }

        /// <summary>
        /// Editing pairs JalvadorEditTypes with JalvadorEditManipulator, so the host's edit
        /// commands reach the view.
        /// </summary>
        private ItemPreviewFactoryBaseT<JalvadorEditTypes, JalvadorEditManipulator> _editFactory = new ItemPreviewFactoryBaseT<JalvadorEditTypes, JalvadorEditManipulator>();
        public IItemViewFactory EditorFactory { get { return _editFactory; } }

        /// <summary>
        /// This name is both the name shown for the language and the key under App.CodeGeneration.
        /// Install and uninstall must use the same string.
        /// </summary>
        public string ProgramLanguageName
        {
            get { return "IEC 61131-3 ST"; }
        }

        /// <summary>
        /// A new array is returned on each call, holding the ST task descriptor and the ST library
        /// descriptor.
        /// </summary>
        public System.Collections.Generic.IEnumerable<IItemDescriptorBase> Descriptors
        {
            get
            {
                return new IItemDescriptorBase[]
                {
                    TaskDescriptor.DescriptorST,
                    LibraryDescriptor.DescriptorST,
                };
            }
        }

        protected override void OnRegister()
        {
            ((IComponentHost)MPSingletons.App).InstallComponent("App.CodeGeneration", ProgramLanguageName, this);
        }

        protected override void OnUnregister()
        {
            ((IComponentHost)MPSingletons.App).UninstallComponent("App.CodeGeneration", ProgramLanguageName);
        }
    }
}
