/*
 * Models an encrypted BASIC library project item. It is registered with LibraryManager for as long
 * as the object lives. Its debugging abilities depend on features the controller reports. Resume
 * and step requests are forwarded to the main module of the target process, since the library is
 * not run on its own.
 */
namespace Jalvador.SharedLibrary
{
    using System;
    using System.Windows;
    using Jalvador.CommunicationsLibrary;
    using Jalvador.SharedLibrary.Interfaces;


    /// <summary>
    /// Represents a BASIC encrypted library that exports functions.
    /// </summary>
    public class Program_BASIC_Library : Program_BASIC
    {
        /// <summary>
        /// The static constructor runs once per type, so the drag-drop mapping is added before any
        /// instance or static member is used.
        /// </summary>
        static Program_BASIC_Library()
        {
            DragDropManager.AddDragDropMapping(DragDropManager.RootContainerGroupType, typeof(Program_BASIC_Library));
        }

        public Program_BASIC_Library(IProject p, FixedSuffixItemDescriptor descriptor, string name)
            : base(p, descriptor, name)
        {
            // Registration happens on construction; the matching Unregister is in OnDispose.
            LibraryManager.Register(this);
        }
        
        protected override void OnDispose(bool isDisposing)
        {
            if (isDisposing)
            {
                // Unregistered only on explicit disposal, not from a finalizer path, before base
                // cleanup runs.
                LibraryManager.Unregister(this);
            }
            base.OnDispose(isDisposing);
        }

        public override bool BreakpointsSupported
        {
            get
            {
                // Breakpoints need both the base class support and the controller's
                // library-specific feature; a missing controller gives false.
                return base.BreakpointsSupported && Controller != null &&
                       Controller.SupportsFeature("BASIC_Library_Breakpoints");
            }
        }

        public override bool WatchVariablesSupported
        {
            get
            {
                // Unlike breakpoints, this ignores the base class and depends only on the
                // controller feature.
                return Controller != null &&
                       Controller.SupportsFeature("BASIC_Library_WatchVariables");
            }
        }

        public void UpdateFunctions()
        {
            try
            {
                // Any exception from raising the change is logged as a warning and not rethrown,
                // so callers like OnAddedByUser continue.
                RaiseCodeFileChanged(this);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Warning, ex.Message, ex);
            }
        }

        public override void OnAddedByUser(FrameworkElement sender, ItemOrigin origin)
        {
            base.OnAddedByUser(sender, origin);

            // This is a special case. See related comments to Jalvador.SharedLibrary.LibraryManager.LibraryNameRequestedEventArgs.IsItemEncrypted.
            if (IsItemEncrypted)
                UpdateFunctions();
        }

        public override void Resume(int processNumber)
        {
            // The process number is resolved to its main module; if that module is not an
            // IRunnableItem the call does nothing.
            IRunnableItem runnable = Controller.FindProcess(processNumber).MainModule as IRunnableItem;
            if (runnable != null)
                runnable.Resume(processNumber);
        }

        public override void StepRun(int processNumber)
        {
            IRunnableItem runnable = Controller.FindProcess(processNumber).MainModule as IRunnableItem;
            if (runnable != null)
                runnable.StepRun(processNumber);
        }
    }
}
