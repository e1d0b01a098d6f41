/*
 * Represents a program held in a controller's internal storage. Remove and Rename each run on a
 * background thread through CancelableOperation: they log progress, open a file transfer helper
 * for the duration, and send the NEW or RENAME command through the controller's command queue.
 * Cancellation or a failed command raises an ApplicationException naming the item. CodeSize holds
 * the compiled size and is reset to zero when compiled state is invalidated.
 */
using System;
using System.ComponentModel;

using Jalvador.SharedLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.MotionPerfect
{
    public class RemoteStateInternal : RemoteStateBase
    {
        #region Construction

        public RemoteStateInternal(Controller controller, string name, IProjectItemDescriptor descriptor) :
            base(controller, name, descriptor, ProgramStorage_t.internalStorage)
        {
        }
        #endregion
        #region Methods
        
        public override void Remove()
        {
            CancelableOperation.ExecuteInThread(delegate(SimpleCommunicationsContext oc)
            {
                CancelableOperation.Progress.LogMessage(string.Format(StringTable.MsgRemovingProgramX, DisplayName));

                // The helper is told whether the item type is an HMI type and is disposed once the
                // command finishes or throws.
                using (Controller.CreateFileTransferHelper(Type.IsHMIType()))
                {
                    // The cancel flag is checked first, so a cancelled operation never sends the
                    // command.
                    if (oc.Cancel || !NEW.Execute(Controller.CommandQueue, ItemName, oc))
                        throw new ApplicationException(string.Format(StringTable.StrFailedToRemoveItem_0_, DisplayName));
                }
            },
            new SimpleCommunicationsContext(),
            100);
        }
        
        public override void Rename(string newName)
        {
            CancelableOperation.ExecuteInThread(delegate(SimpleCommunicationsContext oc)
            {
                CancelableOperation.Progress.LogMessage(string.Format(StringTable.MsgRenamingProgramXtoY, DisplayName, newName));

                using (Controller.CreateFileTransferHelper(Type.IsHMIType()))
                {
                    if (oc.Cancel || !RENAME.Execute(Controller.CommandQueue, ItemName, newName, oc))
                        throw new ApplicationException(string.Format(StringTable.StrFailedToRenameItem_0_To_1_, DisplayName, newName));
                }
            },
            new SimpleCommunicationsContext(),
            0);
        }

        #endregion
        #region State

        private int _codeSize;

        public int CodeSize
        {
            get { return _codeSize; }
            set
            {
                if (_codeSize != value)
                {
                    _codeSize = value;
                    NotifyPropertyChanged("CodeSize");
                }
            }
        }

        /// <summary>
        /// Resetting to 0 notifies listeners only if a size had been recorded.
        /// </summary>
        public override void InvalidateCompiledState()
        {
            CodeSize = 0;
        }

        #endregion
    }
}
