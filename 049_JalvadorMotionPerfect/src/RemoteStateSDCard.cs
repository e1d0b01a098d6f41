using System;

using Jalvador.SharedLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// An item kept as a file on the controller's memory card (in its project items folder; the
    /// file name is the item name with its type's extension). Remove and rename are FILE commands
    /// run in that folder.
    /// </summary>
    public class RemoteStateSDCard : RemoteStateBase
    {
        #region Construction

        public RemoteStateSDCard(Controller controller, string name, IProjectItemDescriptor descriptor, long size)
            : base(controller, name, descriptor, ProgramStorage_t.sdcardStorage)
        {
            _size = size;
        }

        #endregion

        #region State

        private readonly long _size;

        /// <summary>
        /// Size of the file in bytes, as the card's directory gave it.
        /// </summary>
        public long Size
        {
            get { return _size; }
        }

        public string FileName
        {
            get { return Descriptor.GetFileName(ItemName); }
        }

        #endregion

        #region Methods

        public override void Remove()
        {
            CancelableOperation.ExecuteInThread(delegate(SimpleCommunicationsContext oc)
            {
                CancelableOperation.Progress.LogMessage(string.Format(StringTable.MsgRemovingProgramX, DisplayName));

                using (new Controller.mcLocker(Controller))
                using (new Controller.mcProjectItemsFolderChanger(Controller, oc))
                {
                    if (oc.Cancel || !FILE.ExecuteDEL(Controller.CommandQueue, FileName, oc))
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

                using (new Controller.mcLocker(Controller))
                using (new Controller.mcProjectItemsFolderChanger(Controller, oc))
                {
                    if (oc.Cancel || !FILE.ExecuteREN(Controller.CommandQueue, FileName, Descriptor.GetFileName(newName), oc))
                        throw new ApplicationException(string.Format(StringTable.StrFailedToRenameItem_0_To_1_, DisplayName, newName));
                }
            },
            new SimpleCommunicationsContext(),
            0);
        }

        #endregion
    }
}
