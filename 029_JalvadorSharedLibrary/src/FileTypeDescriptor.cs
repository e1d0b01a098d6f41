using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// What the project tree shows for a program type: the group of item kinds it is listed in.
    /// </summary>
    public static class FileTypeDescriptor
    {
        /// <summary>
        /// Robot, HMI and IEC items have groups of their own; temporary, FIFO, text and binary
        /// files are the low level native items; every other type is a native program.
        /// </summary>
        public static string UIGroupFromProgramType(this ProgramType_t type)
        {
            switch (type)
            {
                case ProgramType_t.robot:
                case ProgramType_t.robotBasic:
                case ProgramType_t.robotLibrary:
                case ProgramType_t.robotBasicLibrary:
                    return ItemDescriptor.UIGroup_Robotic;
                case ProgramType_t.hmiDesign:
                    return ItemDescriptor.UIGroup_HMID;
                case ProgramType_t.hmiLibrary:
                    return ItemDescriptor.UIGroup_HMIL;
                case ProgramType_t.iecProgram:
                case ProgramType_t.iecLibrary:
                case ProgramType_t.encryptedIECProgram:
                    return ItemDescriptor.UIGroup_IEC;
                case ProgramType_t.textFile:
                case ProgramType_t.fifoFile:
                case ProgramType_t.tempFile:
                case ProgramType_t.tempVolatileFile:
                case ProgramType_t.tempTextFile:
                case ProgramType_t.binary:
                    return ItemDescriptor.UIGroup_Native_Low;
                default:
                    return ItemDescriptor.UIGroup_Native;
            }
        }
    }
}
