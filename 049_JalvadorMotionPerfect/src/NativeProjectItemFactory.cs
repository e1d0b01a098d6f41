/*
 * Defines and registers the native project item types: plain and encrypted BASIC programs and
 * libraries, real-time libraries, text and temporary files, robot programs and libraries, and the
 * fixed-name MC_CONFIG item. The singleton factory passes every descriptor to ItemFactoryBase and
 * maps the editable ones to editor contexts. Each descriptor derives its extension, icon and
 * description from a ProgramType_t. Each also sets its capability flags and upload action and
 * creates the matching item object. Editable descriptors and MC_CONFIG load a file through a
 * LineAnalyzer, which rejects non-printable characters and can split lines that are too long for
 * the controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using Jalvador.MotionPerfect.Editor.BASIC;
using Jalvador.MotionPerfect.Editor.MC_CONFIG;
using Jalvador.MotionPerfect.Editor.ROBOT;
using Jalvador.MotionPerfect.Editor.TXT;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.TextEditing;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Singleton: the private constructor runs once, for _instance.
    /// </summary>
    class NativeProjectItemFactory : ItemFactoryBase
    {
        /// <summary>
        /// Static initializers run in textual order, so _cidBAL and _cidEBAL exist before _cidBAS
        /// and _cidEBAS are built and list them as dependencies. Moving these lines below those two
        /// would pass nulls into the dependency arrays.
        /// </summary>
        public static readonly ItemDescriptor _cidBAL = new BASIC_Library_ItemDescriptor();
        public static readonly ItemDescriptor _cidEBAL = new Encrypted_BASIC_Library_ItemDescriptor();
        /// <summary>
        /// The basic program item descriptor.
        /// </summary>
        public static readonly ItemDescriptor _cidBAS = new BASIC_ItemDescriptor();
        public static readonly ItemDescriptor _cidEBAS = new Encrypted_BASIC_ItemDescriptor();
        public static readonly ItemDescriptor _cidTXT = new TEXT_ItemDescriptor();
        public static readonly ItemDescriptor _cidMCConfig = new MCConfigItemDescriptor();
        public static readonly ItemDescriptor _cidTEMP = new TEMP_ItemDescriptor();
        public static readonly ItemDescriptor _cidTempVolatile = new TEMPVolatile_ItemDescriptor();
        public static readonly ItemDescriptor _cidFIFO = new TEMPFIFO_ItemDescriptor();
        public static readonly ItemDescriptor _cidTempText = new TempText_ItemDescriptor();
        /// <summary>
        /// One descriptor class serves two types here; the ProgramType_t argument selects the tags
        /// and the extension.
        /// </summary>
        public static readonly ItemDescriptor _cidROBOT = new RobotProgram_ItemDescriptor(ProgramType_t.robot);
        public static readonly ItemDescriptor _cidROBOT_BASIC = new RobotProgram_ItemDescriptor(ProgramType_t.robotBasic);
        public static readonly ItemDescriptor _cidROBOTLibrary = new RobotLibrary_ItemDescriptor(ProgramType_t.robotLibrary);
        public static readonly ItemDescriptor _cidROBOT_BASICLibrary = new RobotLibrary_ItemDescriptor(ProgramType_t.robotBasicLibrary);
        public static readonly ItemDescriptor _cidRTBL = new Real_Time_BASIC_Library_ItemDescriptor();
        public static readonly ItemDescriptor _cidERTBL = new Encrypted_Real_Time_BASIC_Library_ItemDescriptor();

        /// <summary>
        /// _instance is declared after all descriptor fields, so they are already set when its
        /// constructor hands them to the base class.
        /// </summary>
        private static NativeProjectItemFactory _instance = new NativeProjectItemFactory();
        public static NativeProjectItemFactory Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Registers the descriptors with ItemFactoryBase in this order, including two defined
        /// elsewhere, then assigns an editor context creator to each editable type.
        /// </summary>
        private NativeProjectItemFactory()
            : base(new ItemDescriptor[] {
                _cidBAS, _cidBAL, _cidEBAS, _cidEBAL, _cidTXT, _cidMCConfig, _cidTEMP, _cidTempVolatile, _cidFIFO, _cidTempText, RemoteProjectDataItem._descriptor, _cidROBOT, _cidROBOT_BASIC, _cidROBOTLibrary, _cidROBOT_BASICLibrary, _cidRTBL, _cidERTBL, GlobalDataManager.Descriptor
            })
        {

            // Plain and robot BASIC programs share the BAS context, the three BASIC library types
            // share the library context, and text and temporary files share the TXT context. The
            // encrypted descriptors and _cidFIFO get no creator here.
            ProgramEditorContextFactory.AssignCreator(_cidBAS, (editor) => new ProgramEditorContext_BAS(editor, null));
            ProgramEditorContextFactory.AssignCreator(_cidROBOT_BASIC, (editor) => new ProgramEditorContext_BAS(editor, null));
            ProgramEditorContextFactory.AssignCreator(_cidBAL, (editor) => new ProgramEditorContext_BAS_Library(editor));
            ProgramEditorContextFactory.AssignCreator(_cidRTBL, (editor) => new ProgramEditorContext_BAS_Library(editor));
            ProgramEditorContextFactory.AssignCreator(_cidROBOT_BASICLibrary,(editor) => new ProgramEditorContext_BAS_Library(editor));
            ProgramEditorContextFactory.AssignCreator(_cidMCConfig, (editor) => new Editor.MC_CONFIG.ProgramEditorContext_MC_CONFIG(editor));
            ProgramEditorContextFactory.AssignCreator(_cidROBOT, (editor) => new ProgramEditorContext_Robot(editor));
            ProgramEditorContextFactory.AssignCreator(_cidROBOTLibrary, (editor) => new ProgramEditorContext_RobotLibrary(editor));
            ProgramEditorContextFactory.AssignCreator(_cidTXT, (editor) => new ProgramEditorContext_TXT(editor));
            ProgramEditorContextFactory.AssignCreator(_cidTEMP, (editor) => new ProgramEditorContext_TXT(editor));
            ProgramEditorContextFactory.AssignCreator(_cidTempVolatile, (editor) => new ProgramEditorContext_TXT(editor));
            ProgramEditorContextFactory.AssignCreator(_cidTempText, (editor) => new ProgramEditorContext_TXT(editor));
        }

        /// <summary>
        /// Pairs a line splitter with the controller's limits. The analyzer implements
        /// IMaxCharsPerLineProvider itself and passes itself to the splitter, so the splitter reads
        /// MaxCharsPerLine and CharEncoding from here.
        /// </summary>
        private class LineAnalyzer<TLineSplitter> :
            IMaxCharsPerLineProvider,
            ILineAnalyzer
            where TLineSplitter : ILineSplitter, new()
        {
            private Controller _controller;
            /// <summary>
            /// The new() constraint lets each analyzer create its own splitter instance.
            /// </summary>
            private TLineSplitter _lineSplitter = new TLineSplitter();

            public LineAnalyzer(Controller c)
            {
                _controller = c;
            }

            #region ILineAnalyzer Members

            /// <summary>
            /// Analyzes the program at <paramref name="sourceFile"/> for lines that need to be split.
            /// If there are no lines to split, the source file is copied to <paramref name="destinationFile"/> when the two differ.</summary>
            public void AnalyzeAndConvert(IProject project, string sourceFile, string destinationFile)
            {
                string sourceCode = TextProjectItemBase.LoadSourceCode(sourceFile);

                // Any character that is neither printable nor whitespace aborts the load, and its
                // numeric code goes into the message.
                foreach (char c in sourceCode)
                {
                    if (!c.IsPrintable() && !char.IsWhiteSpace(c))
                    {
                        throw new ApplicationException(string.Format(StringTable.StrCanNotLoadNonPrintableCharacter, (int)c));
                    }
                }

                int lineCount;
                string newSource = SplitLongLines(sourceCode, out lineCount);
                // Paths are compared case-insensitively; different paths mean the content must end
                // up in a second file.
                bool isSaveAs = string.Compare(destinationFile, sourceFile, true) != 0;
                // Splitting inserts line breaks, so a changed length is taken as the sign that at
                // least one line was split.
                bool hasLongLines = newSource.Length != sourceCode.Length;
                if (hasLongLines)
                {
                    // The user decides. AutoCorrect keeps hasLongLines true, so the split source
                    // is saved. Continue keeps the original text. Cancel throws
                    // CancelableOperationException, which stops the load.
                    switch (LoadProgramLineLengthWarningAction.ShowLongLineWarning(project.MainWindow, sourceFile))
                    {
                        case LoadProgramLineLengthWarningAction.LoadProgramAction.AutoCorrect:
                            hasLongLines = true;
                            break;
                        case LoadProgramLineLengthWarningAction.LoadProgramAction.Continue:
                            hasLongLines = false;
                            break;
                        case LoadProgramLineLengthWarningAction.LoadProgramAction.Cancel:
                            throw new CancelableOperationException();
                    }
                }

                // Without splitting, the file is copied only when source and destination differ;
                // for the same path nothing is written.
                if (!hasLongLines)
                {
                    if (isSaveAs)
                    {
                        System.IO.File.Copy(sourceFile, destinationFile, true);
                    }
                }
                else
                {
                    // The split text is written to the destination, even when that is the source
                    // file itself.
                    TextProjectItemBase.SaveSourceCode(project, newSource, destinationFile);
                }
            }

            /// <summary>
            /// Analyzes the given source code and splits the lines which are too long for serial Jalvador controllers.
            /// </summary>
            /// <param name="sourceCode">the source code to analyze</param>
            /// <param name="lineCount">Returns the number of lines after splitting. Counts a splitted line only one time.</param>
            /// <returns>A string that contains the modified source code. The source code is the same as the given one if
            /// the given source has no lines longer than the maximum on the commuincation port.</returns>
            public string SplitLongLines(string sourceCode, out int lineCount)
            {
                return _lineSplitter.SplitLongLines(sourceCode, this, out lineCount);
            }

            #endregion

            #region IMaxCharsPerLineProvider Members

            /// <summary>
            /// Asked from the controller on every read, so it reflects the controller the analyzer
            /// was built with.
            /// </summary>
            public int MaxCharsPerLine
            {
                get { return ProgramEditor.GetMaxCharsPerLine(_controller); }
            }

            public Encoding CharEncoding
            {
                get { return CommunicationsPort.GetEncoding(); }
            }
            #endregion
        }

        #region file type descriptors
        /// <summary>
        /// Common base for native types. Every base-class argument except the capabilities, search
        /// order, extensions and dependencies is derived from the ProgramType_t.
        /// </summary>
        public abstract class NativeProjectItemDescriptor : FixedSuffixItemDescriptor
        {
            #region Construction
            private IEnumerable<IItemDescriptorBase> _dependencyTypes;

            public NativeProjectItemDescriptor(
                ProgramType_t type,
                uint searchOrder,
                ProjectItemTypeCapabilities capabilities,
                IEnumerable<string> fileExtensions,
                IEnumerable<IItemDescriptorBase> dependencyTypes)
                : base(type.GetFileExtension(), type.IconFromProgramType(), type.DescriptionFromProgramType(), false, type.ToString(), type, 0, capabilities, searchOrder, fileExtensions, type.UIGroupFromProgramType())
            {
                _dependencyTypes = dependencyTypes;
            }
            #endregion

            #region IItemDescriptor Members

            /// <summary>
            /// Adds nothing to the base load; the editable subclass replaces it.
            /// </summary>
            public override IDisposable LoadProjectItem(
                IProject project,
                string name,
                ProgramStorage_t? storage,
                string fileToLoadFrom,
                out IProjectItem projectItem)
            {
                return base.LoadProjectItem(project, name, storage, fileToLoadFrom, out projectItem);
            }

            /// <summary>
            /// Delegates to Program.GetItemCRC with this descriptor's Type.
            /// </summary>
            public override byte[] GetSerializedItemCRC(
                string itemName,
                XmlElement serializedItem,
                string projectFolder)
            {
                return Program.GetItemCRC(itemName, serializedItem, Type, projectFolder);
            }

            /// <summary>
            /// Check the name of an item. There will be checked whether the name is a valid program name and whether a
            /// program with the given name already exists.
            /// </summary>
            public override bool CanBeItemName(IProject project, IItemBase item, string name, out string error)
            {
                // Checks run from the cheapest to the controller-specific: empty name, then
                // syntax, then the controller, whose answer is final once reached.
                if (string.IsNullOrWhiteSpace(name))
                {
                    error = Localizable.ErrEmptyName;
                    return false;
                }

                error = string.Empty;

                if (!ProjectItemNameChecker.IsNameOK(name, true))
                {
                    error = Localizable.ErrInvalidProgramName;
                    return false;
                }


                // Uses the project's controller, else the global one; with neither, any
                // syntactically valid name passes.
                IController controller = project.Controller ?? MPSingletons.Controller;
                if (controller != null)
                {
                    return controller.CanBeItemName(name, false, out error);
                }

                return true;
            }

            /// <summary>
            /// Accepts any file, with a null error.
            /// </summary>
            public override bool CanImport(IProject project, string itemFile, out string error)
            {
                error = null;
                return true;
            }

            /// <summary>
            /// Can be null: only the plain and encrypted BASIC program descriptors pass a list.
            /// </summary>
            public override IEnumerable<IItemDescriptorBase> DependencyTypes
            {
                get { return _dependencyTypes; }
            }

            #endregion
        }

        /// <summary>
        /// Contract for checking and splitting a file while it is loaded, built per controller by
        /// ILineAnalyzerFactory.
        /// </summary>
        public interface ILineAnalyzer
        {
            void AnalyzeAndConvert(IProject project, string sourceFile, string destinationFile);
            string SplitLongLines(string sourceCode, out int lineCount);
        }

        public interface ILineAnalyzerFactory
        {
            ILineAnalyzer CreateLineAnalyzer(IController controller);
        }

        /// <summary>
        /// Native types whose source users can edit; loading goes through a LineAnalyzer that uses
        /// TLineSplitter.
        /// </summary>
        public abstract class EditableNativeProjectItemDescriptor<TLineSplitter> : NativeProjectItemDescriptor, ILineAnalyzerFactory
            where TLineSplitter : ILineSplitter, new()
        {
            public EditableNativeProjectItemDescriptor(
                ProgramType_t type,
                uint searchOrder,
                ProjectItemTypeCapabilities capabilities,
                IEnumerable<string> fileExtensions,
                IEnumerable<IItemDescriptorBase> dependencyTypes)
                // an editable program's source is what the debugger opens, read-only, for its process
                : base(type, searchOrder, capabilities | ProjectItemTypeCapabilities.DebuggerReadOnly, fileExtensions, dependencyTypes)
            {
            }

            /// <summary>
            /// Creates the item first so its FileNameAndPath can be the destination, then analyzes
            /// fileToLoadFrom into it. Any exception from the analyzer, including a user cancel,
            /// propagates. On success it returns null, so the caller has nothing to dispose.
            /// </summary>
            public override IDisposable LoadProjectItem(
                IProject project,
                string name,
                ProgramStorage_t? storage,
                string fileToLoadFrom,
                out IProjectItem projectItem)
            {
                IProjectItem item = CreateProjectItem(project, name, storage);
                CreateLineAnalyzer(project.Controller).AnalyzeAndConvert(project, fileToLoadFrom, item.FileNameAndPath);
                projectItem = item;
                return null;
            }

            #region ILineAnalyzerFactory Members

            /// <summary>
            /// A controller that is not a Controller instance reaches the analyzer as null through
            /// the as-cast.
            /// </summary>
            public ILineAnalyzer CreateLineAnalyzer(IController controller)
            {
                return new LineAnalyzer<TLineSplitter>(controller as Controller);
            }
            #endregion
        }

        /// <summary>
        /// Plain BASIC program: editable and auto-uploaded, and its dependencies are the plain and
        /// encrypted BASIC library types.
        /// </summary>
        private class BASIC_ItemDescriptor : EditableNativeProjectItemDescriptor<ProgramEditorContext_BAS_base.LineSplitter_BAS>
        {
            // A valid BASIC source file is of type "MINOLIN"
            public override IEnumerable<string> Tags
            {
                get { return new string[] { "MINOLIN" }; }
            }

            public BASIC_ItemDescriptor()
                : base(
                    ProgramType_t.basic,
                    1,
                ProjectItemTypeCapabilities.UserCanEdit |
                ProjectItemTypeCapabilities.UserCanExport |
                ProjectItemTypeCapabilities.CanUpload |
                ProjectItemTypeCapabilities.CanDownload |
                ProjectItemTypeCapabilities.UserCanDelete |
                ProjectItemTypeCapabilities.CanDeleteFromController |
                ProjectItemTypeCapabilities.CanBeStartupProgram |
                ProjectItemTypeCapabilities.UserCanView |
                ProjectItemTypeCapabilities.UserCanCreate,
                new string[] { ProgramType_t.basic.GetFileExtension() },
                new IItemDescriptorBase[] { _cidBAL, _cidEBAL })
            {
            }

            public override IProjectItem CreateProjectItem(IProject project, string name, ProgramStorage_t? storage)
            {
                return new Program_BASIC(project, this, name);
            }

            public override CheckOnUpload ActionOnUpload
            {
                get { return CheckOnUpload.AutoUpload; }
            }
        }

        /// <summary>
        /// Encrypted BASIC program: unlike the plain type, it lacks UserCanEdit and UserCanCreate,
        /// adds CanBeHeld, is not a line-analyzer factory and has no upload check.
        /// </summary>
        private class Encrypted_BASIC_ItemDescriptor : NativeProjectItemDescriptor
        {
            // A valid BASIC source file is of type "MINOLIN"
            public override IEnumerable<string> Tags
            {
                get { return new string[] { "MINOLIN" }; }
            }

            public Encrypted_BASIC_ItemDescriptor()
                : base(
                ProgramType_t.encryptedBasic,
                1,
                ProjectItemTypeCapabilities.UserCanExport |
                ProjectItemTypeCapabilities.CanUpload |
                ProjectItemTypeCapabilities.CanDownload |
                ProjectItemTypeCapabilities.UserCanDelete |
                ProjectItemTypeCapabilities.CanDeleteFromController |
                ProjectItemTypeCapabilities.CanBeStartupProgram |
                ProjectItemTypeCapabilities.UserCanView |
                ProjectItemTypeCapabilities.CanBeHeld,
                new string[] { ProgramType_t.encryptedBasic.GetFileExtension() },
                new IItemDescriptorBase[] { _cidBAL, _cidEBAL })
            {
            }

            /// <summary>
            /// Uses the same Program_BASIC class as the plain type; the descriptor passed in tells
            /// them apart.
            /// </summary>
            public override IProjectItem CreateProjectItem(IProject project, string name, ProgramStorage_t? storage)
            {
                return new Program_BASIC(project, this, name);
            }

            public override CheckOnUpload ActionOnUpload
            {
                get { return CheckOnUpload.None; }
            }
        }

        /// <summary>
        /// Editable BASIC library, auto-uploaded, with no dependency list.
        /// </summary>
        private class BASIC_Library_ItemDescriptor : EditableNativeProjectItemDescriptor<ProgramEditorContext_BAS_base.LineSplitter_BAS>
        {
            // A valid BASIC source file is of type "MINOLIN"
            public override IEnumerable<string> Tags
            {
                get { return new string[] { "MINOLIN", "LIBRARY" }; }
            }

            public BASIC_Library_ItemDescriptor()
                : base(
                ProgramType_t.basicLibrary,
                1,
                ProjectItemTypeCapabilities.UserCanEdit |
                ProjectItemTypeCapabilities.UserCanExport |
                ProjectItemTypeCapabilities.CanUpload |
                ProjectItemTypeCapabilities.CanDownload |
                ProjectItemTypeCapabilities.UserCanDelete |
                ProjectItemTypeCapabilities.CanDeleteFromController |
                ProjectItemTypeCapabilities.CanBeStartupProgram |
                ProjectItemTypeCapabilities.UserCanView |
                ProjectItemTypeCapabilities.UserCanCreate,
                new string[] { ProgramType_t.basicLibrary.GetFileExtension() },
                null)
            {
            }

            public override IProjectItem CreateProjectItem(IProject project, string name, ProgramStorage_t? storage)
            {
                // project is cast with as, so a project that is not a Project reaches the item as
                // null.
                return new Program_BASIC_Library(project as Project, this, name);
            }

            public override CheckOnUpload ActionOnUpload
            {
                get { return CheckOnUpload.AutoUpload; }
            }
        }

        /// <summary>
        /// Encrypted BASIC library: no editing or creation, adds CanBeHeld, and has no upload
        /// check.
        /// </summary>
        private class Encrypted_BASIC_Library_ItemDescriptor : NativeProjectItemDescriptor
        {
            // A valid BASIC source file is of type "MINOLIN"
            public override IEnumerable<string> Tags
            {
                get { return new string[] { "MINOLIN", "LIBRARY" }; }
            }

            public Encrypted_BASIC_Library_ItemDescriptor()
                : base(
                ProgramType_t.encryptedBasicLibrary,
                1,
                ProjectItemTypeCapabilities.UserCanExport |
                ProjectItemTypeCapabilities.CanUpload |
                ProjectItemTypeCapabilities.CanDownload |
                ProjectItemTypeCapabilities.UserCanDelete |
                ProjectItemTypeCapabilities.CanDeleteFromController |
                ProjectItemTypeCapabilities.CanBeStartupProgram |
                ProjectItemTypeCapabilities.UserCanView |
                ProjectItemTypeCapabilities.CanBeHeld,
                new string[] { ProgramType_t.encryptedBasicLibrary.GetFileExtension() },
                null)
            {
            }

            public override IProjectItem CreateProjectItem(IProject project, string name, ProgramStorage_t? storage)
            {
                return new Program_BASIC_Library(project as Project, this, name);
            }
            /// <summary>
            /// After the base synchronization, calls UpdateFunctions on each encrypted library item
            /// of this descriptor. The descriptor check skips items of other descriptors that share
            /// the item class.
            /// </summary>
            public override void OnProjectSynchronized(IProject p)
            {
                base.OnProjectSynchronized(p);

                // Update type of encrypted programs
                foreach (Program_BASIC_Library program in p.Items.OfType<Program_BASIC_Library>())
                {
                    if (program.IsItemEncrypted && program.Descriptor == this)
                    {
                        program.UpdateFunctions();
                    }
                }
            }
            public override CheckOnUpload ActionOnUpload
            {
                get { return CheckOnUpload.None; }
            }
        }

        /// <summary>
        /// Editable real-time BASIC library, split with the BAS line splitter and auto-uploaded.
        /// </summary>
        private class Real_Time_BASIC_Library_ItemDescriptor : EditableNativeProjectItemDescriptor<ProgramEditorContext_BAS_base.LineSplitter_BAS>
        {
            // A valid BASIC source file is of type "MINOLIN"
            public override IEnumerable<string> Tags
            {
                get { return new string[] { "MINOLIN", "LIBRARY", "REAL_TIME" }; }
            }

            public Real_Time_BASIC_Library_ItemDescriptor()
                : base(
                ProgramType_t.realtimeBasicLibrary,
                1,
                ProjectItemTypeCapabilities.UserCanEdit |
                ProjectItemTypeCapabilities.UserCanExport |
                ProjectItemTypeCapabilities.CanUpload |
                ProjectItemTypeCapabilities.CanDownload |
                ProjectItemTypeCapabilities.UserCanDelete |
                ProjectItemTypeCapabilities.CanDeleteFromController |
                ProjectItemTypeCapabilities.CanBeStartupProgram |
                ProjectItemTypeCapabilities.UserCanView |
                ProjectItemTypeCapabilities.UserCanCreate,
                new string[] { ProgramType_t.realtimeBasicLibrary.GetFileExtension() },
                null)
                {}

            public override IProjectItem CreateProjectItem(IProject project, string name, ProgramStorage_t? storage)
            {
                return new Program_Real_Time_BASIC_Library(project as Project, this, name);
            }

            public override CheckOnUpload ActionOnUpload
            {
                get { return CheckOnUpload.AutoUpload; }
            }
        }

        /// <summary>
        /// Encrypted real-time BASIC library; its capabilities mirror the encrypted BASIC library.
        /// </summary>
        private class Encrypted_Real_Time_BASIC_Library_ItemDescriptor : NativeProjectItemDescriptor
        {
            // A valid BASIC source file is of type "MINOLIN"
            public override IEnumerable<string> Tags
            {
                get { return new string[] { "MINOLIN", "LIBRARY", "REAL_TIME" }; }
            }

            public Encrypted_Real_Time_BASIC_Library_ItemDescriptor()
                : base(
                ProgramType_t.encryptedRealtimeBasicLibrary,
                1,
                ProjectItemTypeCapabilities.UserCanExport |
                ProjectItemTypeCapabilities.CanUpload |
                ProjectItemTypeCapabilities.CanDownload |
                ProjectItemTypeCapabilities.UserCanDelete |
                ProjectItemTypeCapabilities.CanDeleteFromController |
                ProjectItemTypeCapabilities.CanBeStartupProgram |
                ProjectItemTypeCapabilities.UserCanView |
                ProjectItemTypeCapabilities.CanBeHeld,
                new string[] { ProgramType_t.encryptedRealtimeBasicLibrary.GetFileExtension() },
                null)
            {}

            public override IProjectItem CreateProjectItem(IProject project, string name, ProgramStorage_t? storage)
            {
                return new Program_Real_Time_BASIC_Library(project as Project, this, name);
            }
            /// <summary>
            /// Same refresh as the encrypted BASIC library, applied to real-time library items with
            /// this descriptor.
            /// </summary>
            public override void OnProjectSynchronized(IProject p)
            {
                base.OnProjectSynchronized(p);

                // Update type of encrypted programs
                foreach (Program_Real_Time_BASIC_Library program in p.Items.OfType<Program_Real_Time_BASIC_Library>())
                {
                    if (program.IsItemEncrypted && program.Descriptor == this)
                    {
                        program.UpdateFunctions();
                    }
                }
            }

            public override CheckOnUpload ActionOnUpload
            {
                get { return CheckOnUpload.None; }
            }
        }

        /// <summary>
        /// Text file: editable and split with the TXT line splitter; upload is asked for rather
        /// than automatic.
        /// </summary>
        private class TEXT_ItemDescriptor : EditableNativeProjectItemDescriptor<ProgramEditorContext_TXT.LineSplitter_TXT>
        {
            public override IEnumerable<string> Tags
            {
                get { return new string[] { "FILES" }; }
            }

            public TEXT_ItemDescriptor()
                : base(
                ProgramType_t.textFile,
                1,
                ProjectItemTypeCapabilities.UserCanEdit |
                ProjectItemTypeCapabilities.UserCanExport |
                ProjectItemTypeCapabilities.CanUpload |
                ProjectItemTypeCapabilities.CanDownload |
                ProjectItemTypeCapabilities.UserCanDelete |
                ProjectItemTypeCapabilities.CanDeleteFromController |
                ProjectItemTypeCapabilities.CanBeStartupProgram |
                ProjectItemTypeCapabilities.UserCanView |
                ProjectItemTypeCapabilities.UserCanCreate,
                new string[] { ProgramType_t.textFile.GetFileExtension() }, null)
            {
            }

            public override IProjectItem CreateProjectItem(IProject project, string name, ProgramStorage_t? storage)
            {
                return new Program_TEXT(project, this, name);
            }

            public override CheckOnUpload ActionOnUpload
            {
                get { return CheckOnUpload.DoNotAutoUploadButAskForUpload; }
            }
        }

        /// <summary>
        /// Temporary file: read-only and importable rather than creatable. It is not a
        /// line-analyzer factory, so it loads through the base path.
        /// </summary>
        private class TEMP_ItemDescriptor : NativeProjectItemDescriptor
        {
            public override IEnumerable<string> Tags
            {
                get { return new string[] { "FILES" }; }
            }

            public TEMP_ItemDescriptor()
                : base(
                ProgramType_t.tempFile,
                1,
                ProjectItemTypeCapabilities.ReadOnly |
                ProjectItemTypeCapabilities.UserCanExport |
                ProjectItemTypeCapabilities.CanUpload |
                ProjectItemTypeCapabilities.CanDownload |
                ProjectItemTypeCapabilities.UserCanDelete |
                ProjectItemTypeCapabilities.CanDeleteFromController |
                ProjectItemTypeCapabilities.CanBeStartupProgram |
                ProjectItemTypeCapabilities.UserCanView |
                ProjectItemTypeCapabilities.UserCanImport,
                new string[] { ProgramType_t.tempFile.GetFileExtension() }, null)
            {
            }

            public override IProjectItem CreateProjectItem(IProject project, string name, ProgramStorage_t? storage)
            {
                return new Program_TEMP(project, this, name);
            }

            public override CheckOnUpload ActionOnUpload
            {
                get { return CheckOnUpload.DoNotAutoUploadButAskForUpload; }
            }
        }

        /// <summary>
        /// Volatile temporary file; it registers the tempFile extension, the same as
        /// TEMP_ItemDescriptor.
        /// </summary>
        private class TEMPVolatile_ItemDescriptor : NativeProjectItemDescriptor
        {
            public override IEnumerable<string> Tags
            {
                get { return new string[] { "FILES" }; }
            }

            public TEMPVolatile_ItemDescriptor()
                : base(
                ProgramType_t.tempVolatileFile,
                1,
                ProjectItemTypeCapabilities.ReadOnly |
                ProjectItemTypeCapabilities.UserCanExport |
                ProjectItemTypeCapabilities.CanUpload |
                ProjectItemTypeCapabilities.CanDownload |
                ProjectItemTypeCapabilities.UserCanDelete |
                ProjectItemTypeCapabilities.CanDeleteFromController |
                ProjectItemTypeCapabilities.CanBeStartupProgram |
                ProjectItemTypeCapabilities.UserCanView |
                ProjectItemTypeCapabilities.UserCanImport,
                new string[] { ProgramType_t.tempFile.GetFileExtension() }, null)
            {
            }

            public override IProjectItem CreateProjectItem(IProject project, string name, ProgramStorage_t? storage)
            {
                return new Program_TempVolatile(project, this, name);
            }

            public override CheckOnUpload ActionOnUpload
            {
                get { return CheckOnUpload.DoNotAutoUploadButAskForUpload; }
            }
        }

        /// <summary>
        /// FIFO file: only view, export, delete and import, with no upload, download, startup or
        /// controller-side delete.
        /// </summary>
        private class TEMPFIFO_ItemDescriptor : NativeProjectItemDescriptor
        {
            public override IEnumerable<string> Tags
            {
                get { return new string[] { "FILES" }; }
            }

            public TEMPFIFO_ItemDescriptor()
                : base(
                ProgramType_t.fifoFile,
                1,
                ProjectItemTypeCapabilities.ReadOnly |
                ProjectItemTypeCapabilities.UserCanExport |
                ProjectItemTypeCapabilities.UserCanDelete |
                ProjectItemTypeCapabilities.UserCanView |
                ProjectItemTypeCapabilities.UserCanImport,
                new string[] { ProgramType_t.fifoFile.GetFileExtension() }, null)
            {
            }

            public override IProjectItem CreateProjectItem(IProject project, string name, ProgramStorage_t? storage)
            {
                return new Program_TempFIFO(project, this, name);
            }

            public override CheckOnUpload ActionOnUpload
            {
                get { return CheckOnUpload.DoNotAutoUploadButAskForUpload; }
            }
        }

        /// <summary>
        /// Temporary text file: read-only, without the import capability, and also registered with
        /// the tempFile extension.
        /// </summary>
        private class TempText_ItemDescriptor : NativeProjectItemDescriptor
        {
            public override IEnumerable<string> Tags
            {
                get { return new string[] { "FILES" }; }
            }

            public TempText_ItemDescriptor()
                : base(
                ProgramType_t.tempTextFile,
                1,
                ProjectItemTypeCapabilities.ReadOnly |
                ProjectItemTypeCapabilities.UserCanExport |
                ProjectItemTypeCapabilities.CanUpload |
                ProjectItemTypeCapabilities.CanDownload |
                ProjectItemTypeCapabilities.UserCanDelete |
                ProjectItemTypeCapabilities.CanDeleteFromController |
                ProjectItemTypeCapabilities.CanBeStartupProgram |
                ProjectItemTypeCapabilities.UserCanView,
                new string[] { ProgramType_t.tempFile.GetFileExtension() }, null)
            {
            }

            public override IProjectItem CreateProjectItem(IProject project, string name, ProgramStorage_t? storage)
            {
                return new Program_TempText(project, this, name);
            }

            public override CheckOnUpload ActionOnUpload
            {
                get { return CheckOnUpload.DoNotAutoUploadButAskForUpload; }
            }
        }

        //both classes, RobotProgram and RobotLibrary, support both ROBOT and ROBOT_BASIC actions, identified by the type given in the constructor
        private class RobotProgram_ItemDescriptor : EditableNativeProjectItemDescriptor<ProgramEditorContext_BAS_base.LineSplitter_BAS>
        {
            /// <summary>
            /// robotBasic programs add the MINOLIN tag; plain robot programs carry only ROBOTICS.
            /// </summary>
            public override IEnumerable<string> Tags
            {
                get { return (Type == ProgramType_t.robotBasic) ? new string[] { "MINOLIN", "ROBOTICS" } : new string[] { "ROBOTICS" }; }
            }

            /// <summary>
            /// type selects the extension and the derived icon, description and UI group.
            /// </summary>
            public RobotProgram_ItemDescriptor(ProgramType_t type)
                : base(type,
                       1,
                ProjectItemTypeCapabilities.UserCanEdit |
                ProjectItemTypeCapabilities.UserCanExport |
                ProjectItemTypeCapabilities.CanUpload |
                ProjectItemTypeCapabilities.CanDownload |
                ProjectItemTypeCapabilities.UserCanDelete |
                ProjectItemTypeCapabilities.CanDeleteFromController |
                ProjectItemTypeCapabilities.CanBeStartupProgram |
                ProjectItemTypeCapabilities.UserCanView |
                ProjectItemTypeCapabilities.UserCanCreate,
                new string[] { type.GetFileExtension() },
                null)
            {
            }

            public override IProjectItem CreateProjectItem(IProject project, string name, ProgramStorage_t? storage)
            {
                return new RobotProgram(project, this, name);
            }

            public override CheckOnUpload ActionOnUpload
            {
                get { return CheckOnUpload.AutoUpload; }
            }
        }

        private class RobotLibrary_ItemDescriptor : EditableNativeProjectItemDescriptor<ProgramEditorContext_BAS_base.LineSplitter_BAS>
        {
            public override IEnumerable<string> Tags
            {
                // robotBasicLibrary adds MINOLIN to the LIBRARY and ROBOTICS tags.
                get { return (Type == ProgramType_t.robotBasicLibrary) ? new string[] { "LIBRARY", "MINOLIN", "ROBOTICS"  } : new string[] { "LIBRARY", "ROBOTICS" }; }
            }

            public RobotLibrary_ItemDescriptor(ProgramType_t type)
                : base(type,
                       1,
                ProjectItemTypeCapabilities.UserCanEdit |
                ProjectItemTypeCapabilities.UserCanExport |
                ProjectItemTypeCapabilities.CanUpload |
                ProjectItemTypeCapabilities.CanDownload |
                ProjectItemTypeCapabilities.UserCanDelete |
                ProjectItemTypeCapabilities.CanDeleteFromController |
                ProjectItemTypeCapabilities.CanBeStartupProgram |
                ProjectItemTypeCapabilities.UserCanView |
                ProjectItemTypeCapabilities.UserCanCreate,
                new string[] { type.GetFileExtension() },
                null)
            {
            }

            public override IProjectItem CreateProjectItem(IProject project, string name, ProgramStorage_t? storage)
            {
                return new RobotLibrary(project, this, name);
            }

            public override CheckOnUpload ActionOnUpload
            {
                get { return CheckOnUpload.AutoUpload; }
            }
        }

        /// <summary>
        /// MC_CONFIG has a single fixed name and internal storage. It is not a
        /// NativeProjectItemDescriptor, so it repeats the CRC, import and load logic itself and
        /// uses the BAS line splitter.
        /// </summary>
        public class MCConfigItemDescriptor : FixedNameItemDescriptor, ILineAnalyzerFactory
        {
            public const string mcConfigName = "MC_CONFIG";
            private const ProgramType_t mcConfigType = ProgramType_t.mcConfig;

            public override IEnumerable<string> Tags
            {
                get { return new string[] { "CONFIG" }; }
            }

            public MCConfigItemDescriptor()
                : base(
                mcConfigName,
                mcConfigType.GetFileExtension(),
                mcConfigType.IconFromProgramType(),
                mcConfigType.DescriptionFromProgramType(),
                false,
                mcConfigType.ToString(),
                mcConfigType,
                ProgramStorage_t.internalStorage,
                ProjectItemTypeCapabilities.UserCanEdit |
                ProjectItemTypeCapabilities.CanBeStartupProgram |
                ProjectItemTypeCapabilities.UserCanView |
                ProjectItemTypeCapabilities.UserCanExport |
                ProjectItemTypeCapabilities.CanUpload |
                ProjectItemTypeCapabilities.CanDownload,
                new string[] { mcConfigType.GetFileExtension() },
                mcConfigType.UIGroupFromProgramType())
            {
                // FixedItemName holds the name without its suffix, as GetNameNoSuffix returns it.
                FixedItemName = GetNameNoSuffix(mcConfigName);
            }

            public override IProjectItem CreateProjectItem(IProject project, string name, ProgramStorage_t? storage)
            {
                return new Program_MC_CONFIG(project, this, name);
            }

            public override byte[] GetSerializedItemCRC(
                string itemName,
                XmlElement serializedItem,
                string projectFolder)
            {
                return Program.GetItemCRC(itemName, serializedItem, Type, projectFolder);
            }

            /// <summary>
            /// Only FixedItemName passes, compared case-insensitively; any other name gets the
            /// MC_CONFIG error.
            /// </summary>
            public override bool CanBeItemName(IProject project, IItemBase item, string name, out string error)
            {
                error = string.Empty;
                if (string.Compare(name, FixedItemName, true) == 0)
                {
                    return true;
                }
                else
                {
                    error = StringTable.ErrInvalidProgramName_MC_CONFIG;
                    return false;
                }
            }

            public override bool CanImport(IProject project, string itemFile, out string error)
            {
                error = null;
                return true;
            }

            /// <summary>
            /// Same load path as the editable descriptors: create the item, then analyze the file
            /// into its path.
            /// </summary>
            public override IDisposable LoadProjectItem(
            IProject project,
            string name,
            ProgramStorage_t? storage,
            string fileToLoadFrom,
            out IProjectItem projectItem)
            {
                IProjectItem item = CreateProjectItem(project, name, storage);
                CreateLineAnalyzer(project.Controller).AnalyzeAndConvert(project, fileToLoadFrom, item.FileNameAndPath);
                projectItem = item;
                return null;
            }

            #region ILineAnalyzerFactory Members

            /// <summary>
            /// Always uses the BAS line splitter, whatever the controller.
            /// </summary>
            public ILineAnalyzer CreateLineAnalyzer(IController controller)
            {
                return new LineAnalyzer<ProgramEditorContext_BAS_base.LineSplitter_BAS>(controller as Controller);
            }

            public override CheckOnUpload ActionOnUpload
            {
                get { return CheckOnUpload.AutoUpload; }
            }
            #endregion
        }
        #endregion
    }
}
