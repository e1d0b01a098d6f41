/*
 * Describes the programs to transfer and the flags that record a transfer's progress. ProgramEntry
 * pairs a local file with a device program name, type, storage and download mode. Transfers set
 * its success flag.
 */
using System;

namespace Jalvador.CommunicationsLibrary
{
    public partial class ProgramProtocol
    {
        /// <summary>
        /// Constructors that do not take a download type copy this value, so changing it affects
        /// only entries created afterwards.
        /// </summary>
        public static ProgramDownloadType_t DefaultProgramDownloadType = ProgramDownloadType_t.replace;

        /// <summary>
        /// All descriptive properties are fixed at construction, and only success changes later.
        /// fileCRC is the expected CRC that ProgramCheck uses for encrypted types. It stays 0 when
        /// a constructor without it is used.
        /// </summary>
        public class ProgramEntry
        {
            public string fileName { get; private set; }
            public ushort fileCRC { get; private set; }
            public string programName { get; private set; }
            public ProgramType_t programType { get; private set; }
            public ProgramStorage_t programStorage { get; private set; }
            public ProgramDownloadType_t programDownload { get; private set; }

            /// <summary>
            /// Set per program by load, save and check. ProgramCheck resets it before each check.
            /// </summary>
            public bool success = false;

            public ProgramEntry(string fileName, string programName, ProgramType_t programType)
            {
                this.fileName = fileName;
                this.programName = programName;
                this.programType = programType;
                this.programStorage = ProgramStorage_t.internalStorage;
                this.programDownload = ProgramProtocol.DefaultProgramDownloadType;
            }

            public ProgramEntry(string fileName, ushort fileCRC, string programName, ProgramType_t programType)
            {
                this.fileName = fileName;
                this.fileCRC = fileCRC;
                this.programName = programName;
                this.programType = programType;
                this.programStorage = ProgramStorage_t.internalStorage;
                this.programDownload = ProgramProtocol.DefaultProgramDownloadType;
            }

            public ProgramEntry(string fileName, string programName, ProgramType_t programType, ProgramStorage_t programStorage)
            {
                this.fileName = fileName;
                this.programName = programName;
                this.programType = programType;
                this.programStorage = programStorage;
                this.programDownload = ProgramProtocol.DefaultProgramDownloadType;
            }

            public ProgramEntry(string fileName, ushort fileCRC, string programName, ProgramType_t programType, ProgramStorage_t programStorage)
            {
                this.fileName = fileName;
                this.fileCRC = fileCRC;
                this.programName = programName;
                this.programType = programType;
                this.programStorage = programStorage;
                this.programDownload = ProgramProtocol.DefaultProgramDownloadType;
            }

            public ProgramEntry(string fileName, ushort fileCRC, string programName, ProgramType_t programType, ProgramStorage_t programStorage, ProgramDownloadType_t programDownload)
            {
                this.fileName = fileName;
                this.fileCRC = fileCRC;
                this.programName = programName;
                this.programType = programType;
                this.programStorage = programStorage;
                this.programDownload = programDownload;
            }

            /// <summary>
            /// Copies the descriptive fields but not success, which starts as false in the copy.
            /// </summary>
            public ProgramEntry(ProgramEntry other)
            {
                this.fileName = other.fileName;
                this.fileCRC = other.fileCRC;
                this.programName = other.programName;
                this.programType = other.programType;
                this.programStorage = other.programStorage;
                this.programDownload = other.programDownload;
            }
        }

        /// <summary>
        /// Any non-zero value stops the transfer loops. Routines add done only when no other bit
        /// was set, and AnalyzeExitStatus reads the bits to choose the message.
        /// </summary>
        [Flags]
        enum ProgramExitFlags_t
        {
            done = 1,
            commandError = 2,
            userAbort = 4,
            remoteFileError = 8,
            localFileError = 16,
            communicationsError = 32
        }

        /// <summary>
        /// deleteAll is set by ProgramLoad. start, acknowledge and the remote error bits are set by
        /// the fast receive thread from the characters it reads.
        /// </summary>
        [Flags]
        enum ProgramRunFlags_t
        {
            deleteAll = 1,
            start = 2,
            acknowledge = 4,
            remoteOutOfMemoryError = 8,
            remoteTimeoutError = 0x10,
            remoteLineTooLongError = 0x20,
            remoteCannotCreateFileError = 0x40,
            remoteCannotLockFileError = 0x80
        }

        /// <summary>
        /// fast and fastWithStorage stream framed data alongside a receive thread. slowEdProg1
        /// passes the program name with each EDPROG command, while slowEdProg SELECTs the program
        /// first.
        /// </summary>
        public enum ProgramTransferType_t
        {
            fast,
            slowEdProg1,
            slowEdProg,
            fastWithStorage
        }

        /// <summary>
        /// Chosen per entry by GetCommunicationsTransferType and used by the fast load,
        /// ProgramCheck and ProgramSave.
        /// </summary>
        enum communicationsTransferType_t
        {
             line_by_line,
             direct_block,
             encode64_block
        }
    }
}
