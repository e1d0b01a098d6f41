using System;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect;
using Jalvador.SharedLibrary;
using Xunit;

namespace MotionPerfect.Tests
{
    /// <summary>
    /// The storage mask a transfer of a program takes (the controller's GetStorageMask, as the
    /// EtherCAT plug-in's and the controller's transfers call it).
    /// </summary>
    public class StorageMaskTests
    {
        [Fact]
        public void AFlashProgramIsTransferredUnderTheFlashMaskAndOthersUnderTheSDCardMask()
        {
            // an ENI file's storage (ProgramStorage_t.FLASH) and the EtherCAT plug-in's mask name
            Assert.Equal(StorageMask.Flash, Controller.GetStorageMask(ProgramStorage_t.FLASH));
            Assert.Equal(StorageMask.FlashStorage, Controller.GetStorageMask(ProgramStorage_t.USER_FLASH));
            Assert.Equal(StorageMask.None, Controller.GetStorageMask(ProgramStorage_t.FLASH) & StorageMask.SDCard);

            // any storage other than flash maps to the SD card mask
            Assert.Equal(StorageMask.SDCard, Controller.GetStorageMask(ProgramStorage_t.sdcardStorage));
            Assert.Equal(StorageMask.SDCard, Controller.GetStorageMask(ProgramStorage_t.internalStorage));

            Assert.Equal(StorageMask.Flash | StorageMask.SDCard,
                Controller.ProgramStorageToMask(Controller.ProgramStorageToMask(StorageMask.None, ProgramStorage_t.FLASH), ProgramStorage_t.sdcardStorage));
        }
    }
}
