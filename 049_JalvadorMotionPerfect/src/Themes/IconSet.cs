/*
 * Declares a fixed table of icon resource keys as static readonly fields on a class that extends
 * Jalvador.Themes.IconSet. Each field builds one ResKey from its own field name (via nameof), the
 * owning type, two dimension values and one or more tuples pairing an integer with an image file
 * name. Every entry except Application lists a PNG first and an SVG last. C# runs these
 * initializers once, in declaration order, on first use of the class, so all callers share one
 * ResKey instance per field. Several small keys also list a larger key's PNG, so those keys share
 * image files.
 */
using System;
using System.Windows;

namespace Jalvador.MotionPerfect.Themes
{
    /// <summary>
    /// Inside this class the simple name IconSet resolves to this derived type, not the base class.
    /// Each typeof(IconSet) below therefore passes Jalvador.MotionPerfect.Themes.IconSet to ResKey,
    /// and writing the base name there would attach keys to a different owner type. Within every
    /// tuple list the integers never decrease, and most lists are just 96 with a PNG and 134 with
    /// an SVG.
    /// </summary>
    public class IconSet : Jalvador.Themes.IconSet
    {
        /// <summary>
        /// This is the only entry with no SVG and with two tuples sharing one integer, 192: an .ico
        /// and a .png. The .ico file is named after ProjectFolder, not Application, so editing that
        /// file affects this key.
        /// </summary>
        public static readonly ResKey Application = new ResKey(nameof(Application), typeof(IconSet), 16, 16, Tuple.Create(192, "ProjectFolder.ico"), Tuple.Create(192, "Application.png"));
        /// <summary>
        /// The dimensions 60 and 16 are unequal. Code that assumes the two values match, as they do
        /// for most keys, does not hold here.
        /// </summary>
        public static readonly ResKey Arrow2sides = new ResKey(nameof(Arrow2sides), typeof(IconSet), 60, 16, Tuple.Create(96, "Arrow2sides.png"), Tuple.Create(134, "Arrow2sides.svg"));
        public static readonly ResKey AxisParameters = new ResKey(nameof(AxisParameters), typeof(IconSet), 24, 24, Tuple.Create(96, "AxisParameters.png"), Tuple.Create(134, "AxisParameters.svg"));
        /// <summary>
        /// This variant lists only its own 16 files. Unlike Connect_16 and similar keys, it does
        /// not reference the PNG of the 24 key AxisParameters.
        /// </summary>
        public static readonly ResKey AxisParameters_16 = new ResKey(nameof(AxisParameters_16), typeof(IconSet), 16, 16, Tuple.Create(96, "AxisParameters_16.png"), Tuple.Create(134, "AxisParameters_16.svg"));
        /// <summary>
        /// The dimensions 13 and 9 are unequal and neither matches the 16 or 24 used by most keys.
        /// </summary>
        public static readonly ResKey ButtonInsertArrow = new ResKey(nameof(ButtonInsertArrow), typeof(IconSet), 13, 9, Tuple.Create(96, "ButtonInsertArrow.png"), Tuple.Create(134, "ButtonInsertArrow.svg"));
        public static readonly ResKey CANIO_16 = new ResKey(nameof(CANIO_16), typeof(IconSet), 16, 16, Tuple.Create(96, "CANIO_16.png"), Tuple.Create(134, "CANIO_16.svg"));
        public static readonly ResKey Close24 = new ResKey(nameof(Close24), typeof(IconSet), 24, 24, Tuple.Create(96, "Close24.png"), Tuple.Create(134, "Close24.svg"));
        /// <summary>
        /// nameof produces CloseButton_Normal with an underscore, while both files use a dot,
        /// CloseButton.Normal. The key name and the file stem are therefore not textually equal.
        /// Renaming the field changes only the key name.
        /// </summary>
        public static readonly ResKey CloseButton_Normal = new ResKey(nameof(CloseButton_Normal), typeof(IconSet), 16, 16, Tuple.Create(96, "CloseButton.Normal.png"), Tuple.Create(134, "CloseButton.Normal.svg"));
        public static readonly ResKey CommEthernet = new ResKey(nameof(CommEthernet), typeof(IconSet), 16, 16, Tuple.Create(96, "CommEthernet.png"), Tuple.Create(134, "CommEthernet.svg"));
        public static readonly ResKey CommPCI = new ResKey(nameof(CommPCI), typeof(IconSet), 16, 16, Tuple.Create(96, "CommPCI.png"), Tuple.Create(134, "CommPCI.svg"));
        public static readonly ResKey CommSerial = new ResKey(nameof(CommSerial), typeof(IconSet), 16, 16, Tuple.Create(96, "CommSerial.png"), Tuple.Create(134, "CommSerial.svg"));
        public static readonly ResKey CommUSB = new ResKey(nameof(CommUSB), typeof(IconSet), 16, 16, Tuple.Create(96, "CommUSB.png"), Tuple.Create(134, "CommUSB.svg"));
        public static readonly ResKey Config = new ResKey(nameof(Config), typeof(IconSet), 16, 16, Tuple.Create(96, "Config.png"), Tuple.Create(134, "Config.svg"));
        /// <summary>
        /// Three tuples: 96 with the 16 PNG, 144 with ConnectDirect_24.png, 201 with the SVG. The
        /// middle integer scales from the first as the size suffixes do: 144/96 = 24/16 = 1.5.
        /// Likewise 201 = 134 × 1.5.
        /// </summary>
        public static readonly ResKey ConnectDirect_16 = new ResKey(nameof(ConnectDirect_16), typeof(IconSet), 16, 16, Tuple.Create(96, "ConnectDirect_16.png"), Tuple.Create(144, "ConnectDirect_24.png"), Tuple.Create(201, "ConnectDirect_16.svg"));
        /// <summary>
        /// ConnectDirect_24.png is also the middle file of ConnectDirect_16, so replacing it
        /// changes both keys.
        /// </summary>
        public static readonly ResKey ConnectDirect_24 = new ResKey(nameof(ConnectDirect_24), typeof(IconSet), 24, 24, Tuple.Create(96, "ConnectDirect_24.png"), Tuple.Create(134, "ConnectDirect_24.svg"));
        public static readonly ResKey Connections_16 = new ResKey(nameof(Connections_16), typeof(IconSet), 16, 16, Tuple.Create(96, "Connections_16.png"), Tuple.Create(134, "Connections_16.svg"));
        /// <summary>
        /// The SVG here is paired with 268 (134 × 2), not the 201 used by ConnectDirect_16 and the
        /// other 16-plus-24 keys. Copying a neighbour's tuple list over this one would change that
        /// integer.
        /// </summary>
        public static readonly ResKey ConnectSync_16 = new ResKey(nameof(ConnectSync_16), typeof(IconSet), 16, 16, Tuple.Create(96, "ConnectSync_16.png"), Tuple.Create(144, "ConnectSync_24.png"), Tuple.Create(268, "ConnectSync_16.svg"));
        /// <summary>
        /// ConnectSync_24.png is shared with ConnectSync_16.
        /// </summary>
        public static readonly ResKey ConnectSync_24 = new ResKey(nameof(ConnectSync_24), typeof(IconSet), 24, 24, Tuple.Create(96, "ConnectSync_24.png"), Tuple.Create(134, "ConnectSync_24.svg"));
        /// <summary>
        /// Same three-tuple layout as ConnectDirect_16, with ConnectTool_24.png listed as the 144
        /// entry.
        /// </summary>
        public static readonly ResKey ConnectTool_16 = new ResKey(nameof(ConnectTool_16), typeof(IconSet), 16, 16, Tuple.Create(96, "ConnectTool_16.png"), Tuple.Create(144, "ConnectTool_24.png"), Tuple.Create(201, "ConnectTool_16.svg"));
        /// <summary>
        /// ConnectTool_24.png is shared with ConnectTool_16.
        /// </summary>
        public static readonly ResKey ConnectTool_24 = new ResKey(nameof(ConnectTool_24), typeof(IconSet), 24, 24, Tuple.Create(96, "ConnectTool_24.png"), Tuple.Create(134, "ConnectTool_24.svg"));
        /// <summary>
        /// Lists Connect_24.png at 144, the same file as the first entry of Connect_24.
        /// </summary>
        public static readonly ResKey Connect_16 = new ResKey(nameof(Connect_16), typeof(IconSet), 16, 16, Tuple.Create(96, "Connect_16.png"), Tuple.Create(144, "Connect_24.png"), Tuple.Create(201, "Connect_16.svg"));
        /// <summary>
        /// Changing Connect_24.png alters both this key and Connect_16.
        /// </summary>
        public static readonly ResKey Connect_24 = new ResKey(nameof(Connect_24), typeof(IconSet), 24, 24, Tuple.Create(96, "Connect_24.png"), Tuple.Create(134, "Connect_24.svg"));
        /// <summary>
        /// The dimensions are 22 by 22, a size not used by any other key here.
        /// </summary>
        public static readonly ResKey ControllerLockOverlay = new ResKey(nameof(ControllerLockOverlay), typeof(IconSet), 22, 22, Tuple.Create(96, "ControllerLockOverlay.png"), Tuple.Create(134, "ControllerLockOverlay.svg"));
        public static readonly ResKey ConvertToText = new ResKey(nameof(ConvertToText), typeof(IconSet), 24, 24, Tuple.Create(96, "ConvertToText.png"), Tuple.Create(134, "ConvertToText.svg"));
        /// <summary>
        /// Same pattern again: Disconnect_24.png at 144 and the SVG at 201.
        /// </summary>
        public static readonly ResKey Disconnect_16 = new ResKey(nameof(Disconnect_16), typeof(IconSet), 16, 16, Tuple.Create(96, "Disconnect_16.png"), Tuple.Create(144, "Disconnect_24.png"), Tuple.Create(201, "Disconnect_16.svg"));
        /// <summary>
        /// Disconnect_24.png is shared with Disconnect_16.
        /// </summary>
        public static readonly ResKey Disconnect_24 = new ResKey(nameof(Disconnect_24), typeof(IconSet), 24, 24, Tuple.Create(96, "Disconnect_24.png"), Tuple.Create(134, "Disconnect_24.svg"));
        public static readonly ResKey EncryptProject24 = new ResKey(nameof(EncryptProject24), typeof(IconSet), 24, 24, Tuple.Create(96, "EncryptProject24.png"), Tuple.Create(134, "EncryptProject24.svg"));
        public static readonly ResKey FindInProject24 = new ResKey(nameof(FindInProject24), typeof(IconSet), 24, 24, Tuple.Create(96, "FindInProject24.png"), Tuple.Create(134, "FindInProject24.svg"));
        public static readonly ResKey FolderClose16 = new ResKey(nameof(FolderClose16), typeof(IconSet), 16, 16, Tuple.Create(96, "FolderClose16.png"), Tuple.Create(134, "FolderClose16.svg"));
        /// <summary>
        /// At 64 by 64 this is one of the larger keys, with the same dimensions as
        /// TerminalConnection.
        /// </summary>
        public static readonly ResKey FolderProject = new ResKey(nameof(FolderProject), typeof(IconSet), 64, 64, Tuple.Create(96, "FolderProject.png"), Tuple.Create(134, "FolderProject.svg"));
        public static readonly ResKey FolderWithDocumentsAndRobot_32 = new ResKey(nameof(FolderWithDocumentsAndRobot_32), typeof(IconSet), 32, 32, Tuple.Create(96, "FolderWithDocumentsAndRobot_32.png"), Tuple.Create(134, "FolderWithDocumentsAndRobot_32.svg"));
        /// <summary>
        /// Lists the 32 PNG at 192 instead of a 24 PNG at 144. The ratio still matches the
        /// suffixes, 192/96 = 32/16 = 2, and the SVG is at 268 = 134 × 2.
        /// </summary>
        public static readonly ResKey Folder_MemoryCard_16 = new ResKey(nameof(Folder_MemoryCard_16), typeof(IconSet), 16, 16, Tuple.Create(96, "Folder_MemoryCard_16.png"), Tuple.Create(192, "Folder_MemoryCard_32.png"), Tuple.Create(268, "Folder_MemoryCard_16.svg"));
        /// <summary>
        /// Folder_MemoryCard_32.png is also listed by Folder_MemoryCard_16 at 192.
        /// </summary>
        public static readonly ResKey Folder_MemoryCard_32 = new ResKey(nameof(Folder_MemoryCard_32), typeof(IconSet), 32, 32, Tuple.Create(96, "Folder_MemoryCard_32.png"), Tuple.Create(134, "Folder_MemoryCard_32.svg"));
        /// <summary>
        /// Uses the 16-plus-24 layout: Functionality_24.png at 144, SVG at 201.
        /// </summary>
        public static readonly ResKey Functionality_16 = new ResKey(nameof(Functionality_16), typeof(IconSet), 16, 16, Tuple.Create(96, "Functionality_16.png"), Tuple.Create(144, "Functionality_24.png"), Tuple.Create(201, "Functionality_16.svg"));
        /// <summary>
        /// Functionality_24.png is shared with Functionality_16.
        /// </summary>
        public static readonly ResKey Functionality_24 = new ResKey(nameof(Functionality_24), typeof(IconSet), 24, 24, Tuple.Create(96, "Functionality_24.png"), Tuple.Create(134, "Functionality_24.svg"));
        public static readonly ResKey GotoSourceCode = new ResKey(nameof(GotoSourceCode), typeof(IconSet), 16, 16, Tuple.Create(96, "GotoSourceCode.png"), Tuple.Create(134, "GotoSourceCode.svg"));
        public static readonly ResKey Help16 = new ResKey(nameof(Help16), typeof(IconSet), 16, 16, Tuple.Create(96, "Help16.png"), Tuple.Create(134, "Help16.svg"));
        public static readonly ResKey HelpMinoLin = new ResKey(nameof(HelpMinoLin), typeof(IconSet), 24, 24, Tuple.Create(96, "HelpMinoLin.png"), Tuple.Create(134, "HelpMinoLin.svg"));
        public static readonly ResKey History = new ResKey(nameof(History), typeof(IconSet), 24, 24, Tuple.Create(96, "History.png"), Tuple.Create(134, "History.svg"));
        public static readonly ResKey IntelligentDrives = new ResKey(nameof(IntelligentDrives), typeof(IconSet), 24, 24, Tuple.Create(96, "IntelligentDrives.png"), Tuple.Create(134, "IntelligentDrives.svg"));
        public static readonly ResKey IntelligentDrives_16 = new ResKey(nameof(IntelligentDrives_16), typeof(IconSet), 16, 16, Tuple.Create(96, "IntelligentDrives_16.png"), Tuple.Create(134, "IntelligentDrives_16.svg"));
        public static readonly ResKey JogAxes = new ResKey(nameof(JogAxes), typeof(IconSet), 24, 24, Tuple.Create(96, "JogAxes.png"), Tuple.Create(134, "JogAxes.svg"));
        /// <summary>
        /// The dimensions 94 by 92 are unequal. This field differs from Key_Icon16 and Key_Icon24
        /// only by letter case, and C# treats these as separate names.
        /// </summary>
        public static readonly ResKey Key_icon = new ResKey(nameof(Key_icon), typeof(IconSet), 94, 92, Tuple.Create(96, "Key_icon.png"), Tuple.Create(134, "Key_icon.svg"));
        /// <summary>
        /// Lists Key_Icon24.png at 144, following the 16-plus-24 layout with its SVG at 201.
        /// </summary>
        public static readonly ResKey Key_Icon16 = new ResKey(nameof(Key_Icon16), typeof(IconSet), 16, 16, Tuple.Create(96, "Key_Icon16.png"), Tuple.Create(144, "Key_Icon24.png"), Tuple.Create(201, "Key_Icon16.svg"));
        /// <summary>
        /// Key_Icon24.png is shared with Key_Icon16.
        /// </summary>
        public static readonly ResKey Key_Icon24 = new ResKey(nameof(Key_Icon24), typeof(IconSet), 24, 24, Tuple.Create(96, "Key_Icon24.png"), Tuple.Create(134, "Key_Icon24.svg"));
        public static readonly ResKey LabelIcon = new ResKey(nameof(LabelIcon), typeof(IconSet), 16, 16, Tuple.Create(96, "LabelIcon.png"), Tuple.Create(134, "LabelIcon.svg"));
        /// <summary>
        /// At 6 by 8 these are the smallest dimensions in the table, and they are unequal.
        /// </summary>
        public static readonly ResKey LockedByIncluder = new ResKey(nameof(LockedByIncluder), typeof(IconSet), 6, 8, Tuple.Create(96, "LockedByIncluder.png"), Tuple.Create(134, "LockedByIncluder.svg"));
        /// <summary>
        /// The keys from here through mcSaveToCard share the mc name prefix. Most are 24 by 24, and
        /// each lists only its own two files.
        /// </summary>
        public static readonly ResKey mcCreateFolder = new ResKey(nameof(mcCreateFolder), typeof(IconSet), 24, 24, Tuple.Create(96, "mcCreateFolder.png"), Tuple.Create(134, "mcCreateFolder.svg"));
        public static readonly ResKey mcDeleteFile = new ResKey(nameof(mcDeleteFile), typeof(IconSet), 24, 24, Tuple.Create(96, "mcDeleteFile.png"), Tuple.Create(134, "mcDeleteFile.svg"));
        public static readonly ResKey mcDeleteFolder = new ResKey(nameof(mcDeleteFolder), typeof(IconSet), 24, 24, Tuple.Create(96, "mcDeleteFolder.png"), Tuple.Create(134, "mcDeleteFolder.svg"));
        public static readonly ResKey mcFormatCard = new ResKey(nameof(mcFormatCard), typeof(IconSet), 24, 24, Tuple.Create(96, "mcFormatCard.png"), Tuple.Create(134, "mcFormatCard.svg"));
        /// <summary>
        /// The dimensions 32 and 24 are unequal, the same as mcSaveProjectToCard below.
        /// </summary>
        public static readonly ResKey mcLoadProjectFromCard = new ResKey(nameof(mcLoadProjectFromCard), typeof(IconSet), 32, 24, Tuple.Create(96, "mcLoadProjectFromCard.png"), Tuple.Create(134, "mcLoadProjectFromCard.svg"));
        public static readonly ResKey mcSaveProjectToCard = new ResKey(nameof(mcSaveProjectToCard), typeof(IconSet), 32, 24, Tuple.Create(96, "mcSaveProjectToCard.png"), Tuple.Create(134, "mcSaveProjectToCard.svg"));
        public static readonly ResKey mcSaveToCard = new ResKey(nameof(mcSaveToCard), typeof(IconSet), 24, 24, Tuple.Create(96, "mcSaveToCard.png"), Tuple.Create(134, "mcSaveToCard.svg"));
        public static readonly ResKey Memory = new ResKey(nameof(Memory), typeof(IconSet), 16, 16, Tuple.Create(96, "Memory.png"), Tuple.Create(134, "Memory.svg"));
        public static readonly ResKey MemoryCard = new ResKey(nameof(MemoryCard), typeof(IconSet), 16, 16, Tuple.Create(96, "MemoryCard.png"), Tuple.Create(134, "MemoryCard.svg"));
        /// <summary>
        /// The dimensions are 48 by 48, as in ProjectNew_48.
        /// </summary>
        public static readonly ResKey ModifyProject = new ResKey(nameof(ModifyProject), typeof(IconSet), 48, 48, Tuple.Create(96, "ModifyProject.png"), Tuple.Create(134, "ModifyProject.svg"));
        public static readonly ResKey Modules = new ResKey(nameof(Modules), typeof(IconSet), 16, 16, Tuple.Create(96, "Modules.png"), Tuple.Create(134, "Modules.svg"));
        public static readonly ResKey MultiKey_icon24 = new ResKey(nameof(MultiKey_icon24), typeof(IconSet), 24, 24, Tuple.Create(96, "MultiKey_icon24.png"), Tuple.Create(134, "MultiKey_icon24.svg"));
        /// <summary>
        /// At 100 by 100 this has the largest equal dimensions in the table.
        /// </summary>
        public static readonly ResKey Oops = new ResKey(nameof(Oops), typeof(IconSet), 100, 100, Tuple.Create(96, "Oops.png"), Tuple.Create(134, "Oops.svg"));
        public static readonly ResKey ProgramBreakpointEnableIcon = new ResKey(nameof(ProgramBreakpointEnableIcon), typeof(IconSet), 16, 16, Tuple.Create(96, "ProgramBreakpointEnableIcon.png"), Tuple.Create(134, "ProgramBreakpointEnableIcon.svg"));
        public static readonly ResKey ProgramBreakpointsRemoveAllIcon = new ResKey(nameof(ProgramBreakpointsRemoveAllIcon), typeof(IconSet), 16, 16, Tuple.Create(96, "ProgramBreakpointsRemoveAllIcon.png"), Tuple.Create(134, "ProgramBreakpointsRemoveAllIcon.svg"));
        public static readonly ResKey ProjectCreate_16 = new ResKey(nameof(ProjectCreate_16), typeof(IconSet), 16, 16, Tuple.Create(96, "ProjectCreate_16.png"), Tuple.Create(134, "ProjectCreate_16.svg"));
        public static readonly ResKey ProjectEncryptor = new ResKey(nameof(ProjectEncryptor), typeof(IconSet), 32, 32, Tuple.Create(96, "ProjectEncryptor.png"), Tuple.Create(134, "ProjectEncryptor.svg"));
        /// <summary>
        /// The longest list here, with four tuples: 96 with _16.png, 144 with _24.png, 192 with
        /// _32.png, and 268 with the SVG. The integers follow the suffix ratios 24/16 = 1.5 and
        /// 32/16 = 2.
        /// </summary>
        public static readonly ResKey ProjectFolder_16 = new ResKey(nameof(ProjectFolder_16), typeof(IconSet), 16, 16, Tuple.Create(96, "ProjectFolder_16.png"), Tuple.Create(144, "ProjectFolder_24.png"), Tuple.Create(192, "ProjectFolder_32.png"), Tuple.Create(268, "ProjectFolder_16.svg"));
        /// <summary>
        /// ProjectFolder_24.png is shared with ProjectFolder_16 at 144.
        /// </summary>
        public static readonly ResKey ProjectFolder_24 = new ResKey(nameof(ProjectFolder_24), typeof(IconSet), 24, 24, Tuple.Create(96, "ProjectFolder_24.png"), Tuple.Create(134, "ProjectFolder_24.svg"));
        /// <summary>
        /// ProjectFolder_32.png is shared with ProjectFolder_16 at 192.
        /// </summary>
        public static readonly ResKey ProjectFolder_32 = new ResKey(nameof(ProjectFolder_32), typeof(IconSet), 32, 32, Tuple.Create(96, "ProjectFolder_32.png"), Tuple.Create(134, "ProjectFolder_32.svg"));
        /// <summary>
        /// ProjectImport, ProjectLoad, ProjectNew and ProjectSync all use the unequal dimensions 96
        /// and 48. Their 16 or 48 variants are separate keys with their own files.
        /// </summary>
        public static readonly ResKey ProjectImport = new ResKey(nameof(ProjectImport), typeof(IconSet), 96, 48, Tuple.Create(96, "ProjectImport.png"), Tuple.Create(134, "ProjectImport.svg"));
        public static readonly ResKey ProjectLoad = new ResKey(nameof(ProjectLoad), typeof(IconSet), 96, 48, Tuple.Create(96, "ProjectLoad.png"), Tuple.Create(134, "ProjectLoad.svg"));
        public static readonly ResKey ProjectLoad_16 = new ResKey(nameof(ProjectLoad_16), typeof(IconSet), 16, 16, Tuple.Create(96, "ProjectLoad_16.png"), Tuple.Create(134, "ProjectLoad_16.svg"));
        public static readonly ResKey ProjectNew = new ResKey(nameof(ProjectNew), typeof(IconSet), 96, 48, Tuple.Create(96, "ProjectNew.png"), Tuple.Create(134, "ProjectNew.svg"));
        public static readonly ResKey ProjectNew_48 = new ResKey(nameof(ProjectNew_48), typeof(IconSet), 48, 48, Tuple.Create(96, "ProjectNew_48.png"), Tuple.Create(134, "ProjectNew_48.svg"));
        /// <summary>
        /// The _small suffix stands where most keys use a number, but the dimensions, 16 by 16,
        /// match the _16 keys.
        /// </summary>
        public static readonly ResKey ProjectNew_small = new ResKey(nameof(ProjectNew_small), typeof(IconSet), 16, 16, Tuple.Create(96, "ProjectNew_small.png"), Tuple.Create(134, "ProjectNew_small.svg"));
        public static readonly ResKey ProjectSave_16 = new ResKey(nameof(ProjectSave_16), typeof(IconSet), 16, 16, Tuple.Create(96, "ProjectSave_16.png"), Tuple.Create(134, "ProjectSave_16.svg"));
        public static readonly ResKey ProjectSync = new ResKey(nameof(ProjectSync), typeof(IconSet), 96, 48, Tuple.Create(96, "ProjectSync.png"), Tuple.Create(134, "ProjectSync.svg"));
        public static readonly ResKey ProjectSync_16 = new ResKey(nameof(ProjectSync_16), typeof(IconSet), 16, 16, Tuple.Create(96, "ProjectSync_16.png"), Tuple.Create(134, "ProjectSync_16.svg"));
        public static readonly ResKey ReplaceInProject16 = new ResKey(nameof(ReplaceInProject16), typeof(IconSet), 16, 16, Tuple.Create(96, "ReplaceInProject16.png"), Tuple.Create(134, "ReplaceInProject16.svg"));
        public static readonly ResKey SimulatorAddIcon = new ResKey(nameof(SimulatorAddIcon), typeof(IconSet), 32, 32, Tuple.Create(96, "SimulatorAddIcon.png"), Tuple.Create(134, "SimulatorAddIcon.svg"));
        public static readonly ResKey Solution16 = new ResKey(nameof(Solution16), typeof(IconSet), 16, 16, Tuple.Create(96, "Solution16.png"), Tuple.Create(134, "Solution16.svg"));
        /// <summary>
        /// Terminal and Terminal0 are both 24 by 24 and list separate files. The numbered _16 keys
        /// that follow each have their own 16 files too.
        /// </summary>
        public static readonly ResKey Terminal = new ResKey(nameof(Terminal), typeof(IconSet), 24, 24, Tuple.Create(96, "Terminal.png"), Tuple.Create(134, "Terminal.svg"));
        public static readonly ResKey Terminal0 = new ResKey(nameof(Terminal0), typeof(IconSet), 24, 24, Tuple.Create(96, "Terminal0.png"), Tuple.Create(134, "Terminal0.svg"));
        public static readonly ResKey Terminal0_16 = new ResKey(nameof(Terminal0_16), typeof(IconSet), 16, 16, Tuple.Create(96, "Terminal0_16.png"), Tuple.Create(134, "Terminal0_16.svg"));
        public static readonly ResKey Terminal5_16 = new ResKey(nameof(Terminal5_16), typeof(IconSet), 16, 16, Tuple.Create(96, "Terminal5_16.png"), Tuple.Create(134, "Terminal5_16.svg"));
        public static readonly ResKey Terminal6_16 = new ResKey(nameof(Terminal6_16), typeof(IconSet), 16, 16, Tuple.Create(96, "Terminal6_16.png"), Tuple.Create(134, "Terminal6_16.svg"));
        public static readonly ResKey Terminal7_16 = new ResKey(nameof(Terminal7_16), typeof(IconSet), 16, 16, Tuple.Create(96, "Terminal7_16.png"), Tuple.Create(134, "Terminal7_16.svg"));
        /// <summary>
        /// At 64 by 64 this matches FolderProject.
        /// </summary>
        public static readonly ResKey TerminalConnection = new ResKey(nameof(TerminalConnection), typeof(IconSet), 64, 64, Tuple.Create(96, "TerminalConnection.png"), Tuple.Create(134, "TerminalConnection.svg"));
        public static readonly ResKey TerminalCopyPasteRunIcon = new ResKey(nameof(TerminalCopyPasteRunIcon), typeof(IconSet), 16, 16, Tuple.Create(96, "TerminalCopyPasteRunIcon.png"), Tuple.Create(134, "TerminalCopyPasteRunIcon.svg"));
        public static readonly ResKey Terminal_16 = new ResKey(nameof(Terminal_16), typeof(IconSet), 16, 16, Tuple.Create(96, "Terminal_16.png"), Tuple.Create(134, "Terminal_16.svg"));
        /// <summary>
        /// This key has no size suffix but its dimensions are 16. It lists Update24.png at 144 and
        /// its SVG at 201.
        /// </summary>
        public static readonly ResKey Update = new ResKey(nameof(Update), typeof(IconSet), 16, 16, Tuple.Create(96, "Update.png"), Tuple.Create(144, "Update24.png"), Tuple.Create(201, "Update.svg"));
        /// <summary>
        /// Update24.png is shared with Update, so replacing it changes both keys.
        /// </summary>
        public static readonly ResKey Update24 = new ResKey(nameof(Update24), typeof(IconSet), 24, 24, Tuple.Create(96, "Update24.png"), Tuple.Create(134, "Update24.svg"));
    }
}
