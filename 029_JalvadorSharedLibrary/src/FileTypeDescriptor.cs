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

        /// <summary>
        /// The icon the project and controller trees show for an item of the type.
        /// </summary>
        public static System.Windows.ResourceKey IconFromProgramType(this ProgramType_t type)
        {
            switch (type)
            {
                case ProgramType_t.basic:
                    return Themes.IconSet.ProgramBASIC;
                case ProgramType_t.encryptedBasic:
                    return Themes.IconSet.ProgramEncryptedBASIC;
                case ProgramType_t.basicLibrary:
                    return Themes.IconSet.ProgramBASICLibrary;
                case ProgramType_t.encryptedBasicLibrary:
                    return Themes.IconSet.ProgramEncryptedBASICLibrary;
                case ProgramType_t.realtimeBasicLibrary:
                    return Themes.IconSet.ProgramBASICFastLibrary;
                case ProgramType_t.encryptedRealtimeBasicLibrary:
                    return Themes.IconSet.ProgramEncryptedBASICFastLibrary;
                case ProgramType_t.GCode:
                    return Themes.IconSet.ProgramGCODE;
                case ProgramType_t.textFile:
                    return Themes.IconSet.ProgramTEXT;
                case ProgramType_t.iecProgram:
                    return Themes.IconSet.ProgramIEC;
                case ProgramType_t.encryptedIECProgram:
                    return Themes.IconSet.ProgramEncryptedIEC;
                case ProgramType_t.iecLibrary:
                    return Themes.IconSet.ProgramIECLibrary;
                case ProgramType_t.fifoFile:
                    return Themes.IconSet.ProgramFIFO16;
                case ProgramType_t.tempFile:
                    return Themes.IconSet.ProgramTemp16;
                case ProgramType_t.tempVolatileFile:
                    return Themes.IconSet.ProgramTempVolatile;
                case ProgramType_t.tempTextFile:
                    return Themes.IconSet.ProgramTempText;
                case ProgramType_t.binary:
                    return Themes.IconSet.BinaryItem;
                case ProgramType_t.mcConfig:
                    return Themes.IconSet.ProgramMC_Config;
                case ProgramType_t.robot:
                    return Themes.IconSet.ProgramROBOT;
                case ProgramType_t.robotBasic:
                    return Themes.IconSet.ProgramROBOT_BASIC;
                case ProgramType_t.robotLibrary:
                    return Themes.IconSet.ProgramRobotLibrary;
                case ProgramType_t.robotBasicLibrary:
                    return Themes.IconSet.ProgramRobotBASICLibrary;
                case ProgramType_t.recipe:
                    return Themes.IconSet.ProgramRecipe;
                case ProgramType_t.alarms:
                    return Themes.IconSet.ProgramAlarms;
                default:
                    return Themes.IconSet.Unknown_16;
            }
        }

        /// <summary>
        /// The name of the type that the trees and lists show; the type's own name where no text
        /// is given.
        /// </summary>
        public static string DescriptionFromProgramType(this ProgramType_t type)
        {
            switch (type)
            {
                case ProgramType_t.basic:
                    return Properties.Localizable.StrBASICProgram;
                case ProgramType_t.encryptedBasic:
                    return Properties.Localizable.StrEncryptedBASIC;
                case ProgramType_t.basicLibrary:
                    return Properties.Localizable.StrBASICLibrary;
                case ProgramType_t.encryptedBasicLibrary:
                    return Properties.Localizable.StrEncryptedBASICLibrary;
                case ProgramType_t.encryptedRealtimeBasicLibrary:
                    return Properties.Localizable.StrEncryptedRealTimeBasicLibrary;
                case ProgramType_t.textFile:
                    return Properties.Localizable.StrTextFile;
                case ProgramType_t.iecProgram:
                    return Properties.Localizable.StrIEC61131Programming;
                case ProgramType_t.encryptedIECProgram:
                    return Properties.Localizable.StrEncryptedIECTask;
                case ProgramType_t.iecLibrary:
                    return Properties.Localizable.StrIECLibrary;
                case ProgramType_t.tempFile:
                    return Properties.Localizable.StrTempFile;
                case ProgramType_t.tempVolatileFile:
                    return Properties.Localizable.StrVolatileTempFile;
                case ProgramType_t.tempTextFile:
                    return Properties.Localizable.StrTempTextFile;
                case ProgramType_t.binary:
                    return Properties.Localizable.StrBinaryFile;
                case ProgramType_t.mcConfig:
                    return Properties.Localizable.StrMCConfigFile;
                case ProgramType_t.hmiDesign:
                    return Properties.Localizable.StrHMIDesign;
                case ProgramType_t.hmiLibrary:
                    return Properties.Localizable.StrHMILibrary;
                case ProgramType_t.robot:
                    return Properties.Localizable.StrRobotProgram;
                case ProgramType_t.robotBasic:
                    return Properties.Localizable.StrRobotBASICProgram;
                case ProgramType_t.robotLibrary:
                    return Properties.Localizable.StrRobotLibrary;
                case ProgramType_t.robotBasicLibrary:
                    return Properties.Localizable.StrRobotBASICLibrary;
                case ProgramType_t.alarms:
                    return Properties.Localizable.StrAlarmDefinitions;
                default:
                    return type.ToString();
            }
        }
    }
}
