/*
 * Holds the editable model of robot definitions as a tree of RobotVM children and moves it to and
 * from the ROBOT_DEFINITIONS program section. LoadFromFile removes the existing view-model
 * children, reads each robot record through the section edit helper and wraps it with
 * AddRobotItem, then runs the check steps with undo collection paused. SaveToFile writes the
 * section back only when the model is modified. Robots and EnumAxesInUse are lazy read-only views
 * over the children, and ValidateIO walks the robots' I/O usage to find an I/O number claimed
 * twice. Field-validation requests from child objects are batched into one dispatcher callback
 * that re-checks the whole tree.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.SharedLibrary.TextEditing;

namespace Jalvador.PlugIns.RoboTool
{
	public class ROBOT_DEFINITIONS_ContentModel : BaseVM, IModified, IModifiable, IIOInUseEnumerable
	{
        /// <summary>
        /// Looks up a robot template by model name in the shared RoboDataService instance; the
        /// result comes straight from FindRobotTemplate.
        /// </summary>
        internal RoboPreset GetRobotPreset(string refModelName)
        {
            return RoboDataService.GetSingleton().FindRobotTemplate(refModelName);
        }

        /// <summary>
        /// Always returns a model, even a partly loaded one, so callers can still show whatever was
        /// read. Problems go into the caller's list. An exception that is not a cancellation
        /// becomes one Error entry with its message and no line. A cancellation is swallowed and
        /// adds no entry.
        /// </summary>
        public static ROBOT_DEFINITIONS_ContentModel LoadAndValidate(string path, List<ICompileCheckEntry> validationProblems)
        {
            var contentModel = new ROBOT_DEFINITIONS_ContentModel();

            try
            {
                contentModel.LoadFromFile(path);
                contentModel.ValidateContents(validationProblems);
            }
            catch (Exception ex)
            {
                if (!ex.IsCancel())
                {
                    validationProblems.Add(new ValidateEntry(CompileCheckEntryType.Error, ex.Message, null));
                }
            }

            return contentModel;
        }
        
        /// <summary>
        /// A compile-check entry that points into the robot definitions document. It can bring the
        /// user to the reported line through Select.
        /// </summary>
        public class ValidateEntry : ICompileCheckEntry, ILocationPresentation
        {
            public CompileCheckEntryType Type { get; private set; }
            public string Info { get; private set; }

            public ResourceKey DocumentIconKey => ROBOT_DEFINITIONS_ProjectItemDescriptor.Instance.IconKey;
            public string DocumentName => ROBOT_DEFINITIONS_ProjectItemDescriptor.SystemTaskName;
            public object DocumentLocation { get; private set; }
            public DataTemplate DocumentLocationTemplate => null;

            private int? _line;
            public int? Line => _line;

            public ValidateEntry(CompileCheckEntryType type, string info, int? line = null)
            {
                Type = type;
                _line = line;
                if (line.HasValue)
                    DocumentLocation = string.Format("({0})", line.Value);
                Info = info;
            }

            /// <summary>
            /// Finds the project item by the system task name. If no document is open for it, a
            /// guided-editor hibernation is created with the Select purpose and the stored line,
            /// then opened, and the method returns false. If the document is already open and a
            /// line is known, a text editor moves the caret to that line and returns true. A guided
            /// editor is asked to show the object on that line, and the method returns false.
            /// </summary>
            public bool Select()
            {
                IProject project;
                var mainWindow = MPSingletons.MainWindow;
                if (((project = mainWindow.Project) != null) && project.IsProject)
                {
                    var item = project.FindItemByName<ROBOT_DEFINITIONS_ProjectItem>(DocumentName);
                    if (item != null)
                    {
                        IDocumentControl dc;
                        var doc_cont = mainWindow.HasOpenedDocumentFor(item);
                        if (doc_cont == null)
                        {
                            var content = Singleton<ROBOT_DEFINITIONS_GuidedEditorControl.HibernationManager>.Instance.CreateHibernation(item,
                                            new EditorOpenArgs(EditorOpenArgs.Purpose.Select, _line));
                            if (content != null)
                            {
                                dc = mainWindow.OpenDocumentContent(content);
                            }
                        }
                        else if (_line.HasValue)
                        {
                            dc = doc_cont.Content;
                            if (dc != null)
                            {
                                if (dc is ITextEditorControl editorControl)
                                {
                                    editorControl.TextEditor.GotoPosition(new CaretPos() { Line = this._line.Value });
                                    return true;
                                }
                                else if (doc_cont.Content is ROBOT_DEFINITIONS_GuidedEditorControl guidedEditor)
                                {
                                    guidedEditor.ShowObjectOnLine(_line.Value);
                                }
                            }
                        }
                    }
                }
                return false;
            }
            
            public void AttemptTarget(IDocumentControl dc)
            {
            }
        }
        public void ValidateContents(List<ICompileCheckEntry> validationProblems)
		{
        }
        #region Undo

        /// <summary>
        /// One undo stack lives for the whole life of the model. LoadFromFile switches its
        /// IsCollecting off and on around the post-load steps.
        /// </summary>
        private UndoStack _undoStack = new UndoStack();
		public UndoStack UndoStack { get { return _undoStack; } }

		#endregion

        #region IModified

        /// <summary>
        /// Raises the change notification only when the value really changes. LoadFromFile bypasses
        /// this by writing the backing field directly.
        /// </summary>
        public override bool IsModified
        {
            get { return _isModified; }
            set { if (_isModified != value) { _isModified = value; NotifyPropertyChanged(nameof(IsModified)); } }
        }

        public int ModificationCount { get; private set; }

        /// <summary>
        /// Bumps the counter on every call, even when the model is already modified, so the count
        /// follows the number of edits rather than state changes.
        /// </summary>
        public void SetModified()
        {
            ++ModificationCount;
            IsModified = true;
        }

        #endregion

        #region IsEditing

        public bool IsEditing
        {
            get { return _isEditing; }
            set { if (_isEditing != value) { _isEditing = value; NotifyPropertyChanged(nameof(IsEditing)); } }
        }

        #endregion

        #region SelectedChild

        public object SelectedChild
        {
            // not sticking to standard practice because we actually want to be able to set this to null
            get { return _selectedChild; }
            set { if (_selectedChild != value) { _selectedChild = value; NotifyPropertyChanged(nameof(SelectedChild)); } }
        }
        
        #endregion

        /// <summary>
        /// Created once in the constructor and never replaced; only the getter is public.
        /// </summary>
        public IOLineUsage IOLines { get; private set; }

        /// <summary>
        /// Read from the data service once, at construction. IsRPSV2Supported, in contrast, is
        /// queried again on every read.
        /// </summary>
        public bool IsRPSV2Enabled { get; private set; }
        public bool IsRPSV2Supported => RoboDataService.GetRPS2_Supported();

        #region Clear
        
        /// <summary>
        /// Removes only the children that are BaseVM instances and keeps everything else. The index
        /// advances only when nothing was removed, because RemoveAt shifts later items down. For
        /// children [A(BaseVM), x, B(BaseVM)]: i=0 removes A, leaving [x, B]; i=0 keeps x and moves
        /// to i=1; B is then removed, leaving [x].
        /// </summary>
        internal void Clear()
        {
            for (var i = 0; i < this.Children.Count;)
            {
                if (this.Children[i] is BaseVM)
                {
                    this.Children.RemoveAt(i);
                }
                else
                {
                    ++i;
                }
            }
        }

        #endregion

        /// <summary>
        /// Returns the lowest robot index in 0..MaxRobots-1 that no existing robot uses. With
        /// robots at indices 0, 1 and 3 it returns 2. When every index is taken it returns -1, so
        /// callers must check for that before using the value.
        /// </summary>
        internal int NextFreeRobotIndex()
        {
            var robot = 0;
            for(; robot < RoboData.MaxRobots; ++robot)
            {
                if (!Robots.Any(x => { return (x.Index == robot); }))
                {
                    return robot;

                }
            }

            return -1; //error!
        }

        private bool _isModified;
        private bool _isEditing;
        private object _selectedChild;
        /// <summary>
        /// Holds the queued batch-validation callback while it waits to run. PropagateValidation
        /// uses it under the request lock, so only one callback is queued at a time.
        /// </summary>
        private DispatcherOperation _pendingValidation = null;
        
        public ROBOT_DEFINITIONS_ContentModel()
			: base(null)
		{
            IOLines = new IOLineUsage();

            // Captures the RPS2-enabled flag at creation. Later changes to the service setting are
            // not picked up by this instance.
            IsRPSV2Enabled = RoboDataService.GetSingleton().IsRPS2_Enabled;
		}

        /// <summary>
        /// Wraps the definition in a RobotVM owned by this model, adds it to the children, runs its
        /// validity check at once and marks the model modified. Every robot read during loading
        /// therefore also sets IsModified.
        /// </summary>
        internal RobotVM AddRobotItem(RobotDef r)
        {
            var n = new RobotVM(r, this);
            Children.Add(n);

            n.CheckValidity();

            IsModified = true;

            return n;
        }

        public void LoadFromFile(string path)
		{
            // Drops the current view-model children first, so a reload replaces the robots rather
            // than appending to them.
            this.Clear();

            using (var fileStream = System.IO.File.OpenRead(path))
            {
                // Robot records come from the ROBOT_DEFINITIONS section of the basic program,
                // opened read-only. If no helper can be created, the method returns before any
                // robot is added.
                using (var section_edit = MPSingletons.MainWindow.CreateProgramSectionEditHelper("ROBOT_DEFINITIONS", ProgramType_t.basic, ProgramSectionAccessMode.Read))
                {
                    if (section_edit == null)
                        return;

                    var sb = new StringBuilder();

                    foreach (var r in RoboDataProviderN.ReadBASSection_RobotDefsData(section_edit, out var used_robots, out var _))
                    {
                        var r_ext = RobotDef.CreateInstance(r, this);
                        // On the first robot type that cannot be created, its kinematic number is
                        // recorded and reading stops. No later records are added.
                        if (r_ext == null)
                        {
                            sb.AppendLine(string.Format(Jalvador.PlugIns.RoboTool.Properties.Localizable.StrRobotType_0_IsNotSupportedByThisVersionOfMotionPerfect, r.kinematic_number));
                            break;
                        }

                        AddRobotItem(r_ext);
                    }

                    if (sb.Length > 0)
                    {
                        MPMessageBox.Show(MPMessageBox.Outlook.Ignore, MPSingletons.MainWindow.Window, 
                            Jalvador.PlugIns.RoboTool.Properties.Localizable.StrFailedToReadRobotDataFile, sb.ToString(), true);
                        // After reporting an unsupported type, the method returns without the
                        // undo, check and modified-flag steps below.
                        return;
                    }
                }
            }

			// Undo collection is paused while the loaded state is parsed and checked, then
			// switched back on, so those steps are not collected on the undo stack.
			_undoStack.IsCollecting = false;

            ParseContents();
            CheckValidity();
            UpdateHasError();

			// Sets the backing field, not the property. This clears the flag raised by
			// AddRobotItem without firing an IsModified change notification.
			_isModified = false;

			_undoStack.IsCollecting = true;
		}

		/// <summary>
		/// Does nothing unless the model is modified. Writing needs the controller to be
		/// synchronized, or its connection to be cancelled; otherwise an ApplicationException stops
		/// the save before the section is touched.
		/// </summary>
		public void SaveToFile(string path)
		{
            if (IsModified)
            {
                if (!(MPSingletons.Controller.IsSynchronized || MPSingletons.Controller.ConnectionCancel))
                {
                    throw new ApplicationException(SharedLibrary.Properties.Localizable.StrProgramsAreNotSynchronized);
                }

                using (var section_edit = MPSingletons.MainWindow.CreateProgramSectionEditHelper("ROBOT_DEFINITIONS", ProgramType_t.basic, ProgramSectionAccessMode.ReadWrite))
                {
                    // The section is regenerated from this model through a read-write helper.
                    // SaveChanges must run inside the using block for the edit to be committed
                    // before the helper is disposed.
                    RoboDataProviderN.GenerateBASSection_RobotDefs(this, section_edit);

                    section_edit.SaveChanges();
                }

                IsModified = false;

            }
        }



        protected void ParseContents()
        {
        }

        /// <summary>
        /// A lazy projection: each enumeration walks the current children again, taking only
        /// RobotVM items and returning their RobotDef.
        /// </summary>
        public IEnumerable<RobotDef> Robots => Children.OfType<RobotVM>().Select(x => x.Robot);
        /// <summary>
        /// Yields one entry for each axis of each robot, in child order, and pairs each axis with
        /// its robot's Index rather than its position in the list.
        /// </summary>
        public IEnumerable<TupleRobotAxis> EnumAxesInUse
        {
            get
            {
                foreach (var robot in Robots)
                {
                    foreach (var axis in robot.Axes)
                    {
                        yield return new TupleRobotAxis(axis, robot.Index);
                    }
                }
            }
        }

        /// <summary>
        /// An immutable pairing of an axis with the index of the robot that owns it.
        /// </summary>
        public readonly struct TupleRobotAxis
        {
            public readonly RobotDef.AxisBase Axis;
            public readonly int Robot;

            public TupleRobotAxis(RobotDef.AxisBase axis, int robotIndex)
            {
                Axis = axis;
                Robot = robotIndex;
            }
        }
        /// <summary>
        /// Hands the same handler and RPS2 flag to each robot in turn; the robots report their own
        /// I/O usage.
        /// </summary>
        public void EnumIoInUse(EnumIoHandlerDelegate handler, bool rps2Enabled)
        {
            foreach (var r in Robots)
            {
                r.EnumIoInUse(handler, rps2Enabled);
            }
        }

        /// <summary>
        /// Returns the not-assigned text for a negative io, null when Root is not a content model,
        /// an empty string when no clash is found, and otherwise the message for the clash. The
        /// handler skips usages of the other direction and the caller's own slot (same axis, robot
        /// and context). When the io matches, the message depends on the other usage. For example,
        /// checking input 5 for robot 0 against an input 5 used as RevJog on axis 2 of robot 1
        /// picks the RevJog message that names robot 1.
        /// </summary>
        public string ValidateIO(int io, bool isInput, int axisIndex, int robotIndex, IOUsage context)
        {
            if (io < 0)
            {
                return SharedLibrary.Properties.Localizable.StrNotAssigned;
            }

            var r = Root as ROBOT_DEFINITIONS_ContentModel;
            if (r == null)
            {
                return null;
            }

            string error = string.Empty;
            r.EnumIoInUse((io_, input_, axisIndex_, mcAxis_, robot_, context_) =>
            {
                if (input_ != isInput)
                    return true;

                if (axisIndex_ == axisIndex && robot_ == robotIndex && context_ == context)
                    return true;

                var controlledRobot = robot_ == robotIndex;

                if (io == io_)
                {
                    if (isInput)
                    {
                        switch (context_)
                        {
                            case IOUsage.RevJog: error = controlledRobot ? 
                                            string.Format(Jalvador.PlugIns.RoboTool.Properties.Localizable.StrSameIOAssignedForREV_JOGOnAxis_0_1,
                                                axisIndex_, mcAxis_) : 
                                            string.Format(Jalvador.PlugIns.RoboTool.Properties.Localizable.StrSameIOAssignedForREV_JOGOnAxis_0_1_ofRobot2,
                                                axisIndex_, mcAxis_, robot_);
                                            break;
                            case IOUsage.FwdJog: error = controlledRobot ? 
                                            string.Format(Jalvador.PlugIns.RoboTool.Properties.Localizable.StrSameIOAssignedForFWD_JOGOnAxis_0_1,
                                                axisIndex_, mcAxis_) : 
                                            string.Format(Jalvador.PlugIns.RoboTool.Properties.Localizable.StrSameIOAssignedForFWD_JOGOnAxis_0_1_ofRobot2,
                                                 axisIndex_, mcAxis_, robot_);
                                            break;
                            default: error = controlledRobot ? 
                                            Jalvador.PlugIns.RoboTool.Properties.Localizable.StrSameIOAssigned : 
                                            string.Format(Jalvador.PlugIns.RoboTool.Properties.Localizable.StrSameIOAssignedToIOOfRobot0, robot_);
                                            break;
                        }
                    }
                    else
                    {
                        error = controlledRobot ? Jalvador.PlugIns.RoboTool.Properties.Localizable.StrSameIOAssigned : 
                                            string.Format(Jalvador.PlugIns.RoboTool.Properties.Localizable.StrSameIOAssignedToIOOfRobot0, robot_);
                    }
                }

                // Returns false once a clash message has been set, and true while none has.
                return string.IsNullOrEmpty(error);
            },
            r.IsRPSV2Enabled);

            return error;
        }

        /// <summary>
        /// Visits children depth-first before the node itself. Reading the indexer with a discard
        /// is done only for the side effect of evaluating that field on every BaseVM in the tree.
        /// </summary>
        void ValidateRecursive(BaseVM target, string fieldName)
        {
            foreach (var child in target.Children.OfType<BaseVM>())
            {
                ValidateRecursive(child, fieldName);
            }

            _ = target[fieldName];
        }

        /// <summary>
        /// Field names waiting for the next batch validation; also the lock object shared by the
        /// requester and the dispatcher callback.
        /// </summary>
        HashSet<string> _validation_requests = new HashSet<string>();

        /// <summary>
        /// Many requests arriving before the dispatcher runs collapse into one callback. The set
        /// drops duplicate field names, and the pending check stops a second BeginInvoke. The
        /// callback runs on the dispatcher of the thread that first queued it. It clears the
        /// pending marker under the lock, so a request that arrives during validation queues a new
        /// callback.
        /// </summary>
        protected override void PropagateValidation(BaseVM sender, string fieldName)
        {
            lock(_validation_requests)
            {
                _validation_requests.Add(fieldName);
                if(_pendingValidation == null)
                {
                    _pendingValidation = Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        lock (_validation_requests)
                        {
                            _pendingValidation = null;

                            foreach (var fn in _validation_requests)
                            {
                                ValidateRecursive(this, fn);
                            }
                        }
                    }));
                }
            }
        }
    }
}
