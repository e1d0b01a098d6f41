/*
 * Declares a plugin-side set of icon resource keys, one public static readonly ResKey field per
 * image, so each image has a named field in place of a raw string. Every key is built once, during
 * type initialization, from a key string, the owning type, a pixel width and height, and one or
 * two (int, file name) pairs. How those values turn into images is up to ResKey and the base class
 * in Jalvador.Themes. This class adds no methods or instance state, only these field initializers
 * and an empty constructor.
 */
using System;
using Jalvador.Themes;

namespace Jalvador.PlugIns.IEC61131_3.Themes {
    
    /// <summary>
    /// Plugin icon keys. Inside this class the name IconSet means this derived class, not the
    /// Jalvador.Themes.IconSet base, so every typeof(IconSet) below names this plugin type. Each
    /// field passes a key string equal to the field name, a width and height, and an array that
    /// pairs an int with a file name: 96 with a .png and, where present, 134 with a .svg.
    /// </summary>
    public class IconSet : Jalvador.Themes.IconSet {

        /// <summary>
        /// Public parameterless constructor with an empty body. It chains to the base's
        /// parameterless constructor, so that one must stay accessible. It sets nothing up per
        /// instance, since every field in this class is static.
        /// </summary>
        public IconSet() {
        }

        /// <summary>
        /// The key string is a literal, not nameof, so renaming this or any field leaves its key
        /// unchanged unless the literal is edited to match. Fields are static readonly, so their
        /// references cannot be reassigned after the type initializes. In every two-entry array
        /// here, the 96 pair comes before the 134 pair. The ButtonAdd group below is all 16 by 16,
        /// with both a .png and a .svg named after the key.
        /// </summary>
        public static readonly ResKey ButtonAddAI = new ResKey("ButtonAddAI", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "ButtonAddAI.png"), new Tuple<int, string>(134, "ButtonAddAI.svg") });

        public static readonly ResKey ButtonAddAO = new ResKey("ButtonAddAO", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "ButtonAddAO.png"), new Tuple<int, string>(134, "ButtonAddAO.svg") });

        public static readonly ResKey ButtonAddBlock = new ResKey("ButtonAddBlock", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "ButtonAddBlock.png"), new Tuple<int, string>(134, "ButtonAddBlock.svg") });

        public static readonly ResKey ButtonAddDI = new ResKey("ButtonAddDI", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "ButtonAddDI.png"), new Tuple<int, string>(134, "ButtonAddDI.svg") });

        public static readonly ResKey ButtonAddDO = new ResKey("ButtonAddDO", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "ButtonAddDO.png"), new Tuple<int, string>(134, "ButtonAddDO.svg") });

        public static readonly ResKey ButtonAddGlobal = new ResKey("ButtonAddGlobal", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "ButtonAddGlobal.png"), new Tuple<int, string>(134, "ButtonAddGlobal.svg") });

        public static readonly ResKey ButtonAddStruct = new ResKey("ButtonAddStruct", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "ButtonAddStruct.png"), new Tuple<int, string>(134, "ButtonAddStruct.svg") });

        public static readonly ResKey ButtonAddTABLE = new ResKey("ButtonAddTABLE", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "ButtonAddTABLE.png"), new Tuple<int, string>(134, "ButtonAddTABLE.svg") });

        public static readonly ResKey ButtonAddVR = new ResKey("ButtonAddVR", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "ButtonAddVR.png"), new Tuple<int, string>(134, "ButtonAddVR.svg") });

        public static readonly ResKey ButtonAddVar = new ResKey("ButtonAddVar", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "ButtonAddVar.png"), new Tuple<int, string>(134, "ButtonAddVar.svg") });

        /// <summary>
        /// The 16 in this key is part of the string itself; it matches the 16 by 16 size given
        /// here, but nothing ties the two together. Changing the width or height argument would not
        /// change the key text.
        /// </summary>
        public static readonly ResKey Constants16 = new ResKey("Constants16", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Constants16.png"), new Tuple<int, string>(134, "Constants16.svg") });

        public static readonly ResKey CopyType = new ResKey("CopyType", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "CopyType.png"), new Tuple<int, string>(134, "CopyType.svg") });

        /// <summary>
        /// One of two keys whose file names differ from the key text. The png is DefaultFBIcon.png
        /// but the svg is DefaultFBIcon24.svg, so file names cannot be rebuilt from the key alone.
        /// It is also one of two 24 by 24 entries, the other being HelpIEC.
        /// </summary>
        public static readonly ResKey DefaultFBIcon = new ResKey("DefaultFBIcon", typeof(IconSet), 24, 24, new[] { new Tuple<int, string>(96, "DefaultFBIcon.png"), new Tuple<int, string>(134, "DefaultFBIcon24.svg") });

        /// <summary>
        /// A separate 16 by 16 key for the same kind of image as DefaultFBIcon. Its key, png and
        /// svg all carry the 16 suffix, so the two sizes stay distinct keys instead of one key with
        /// two sizes.
        /// </summary>
        public static readonly ResKey DefaultFBIcon16 = new ResKey("DefaultFBIcon16", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "DefaultFBIcon16.png"), new Tuple<int, string>(134, "DefaultFBIcon16.svg") });

        /// <summary>
        /// Last of the opening run of 16 by 16 keys that carry both formats. Next comes a run of
        /// FBD entries whose arrays hold only the 96 png pair.
        /// </summary>
        public static readonly ResKey ExecutionOrder = new ResKey("ExecutionOrder", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "ExecutionOrder.png"), new Tuple<int, string>(134, "ExecutionOrder.svg") });

        /// <summary>
        /// The FBD toolbox keys are 32 by 32 and list a single tuple, so no 134 svg pair exists for
        /// them. Adding an svg later means appending a second tuple to this array, after the 96
        /// pair as elsewhere.
        /// </summary>
        public static readonly ResKey FBD_Block_ToolBox = new ResKey("FBD_Block_ToolBox", typeof(IconSet), 32, 32, new[] { new Tuple<int, string>(96, "FBD_Block_ToolBox.png") });

        /// <summary>
        /// Non-square at 33 by 25, unlike its 32 by 32 neighbours. The width and height are passed
        /// through as written; nothing in this class checks them against the actual image file.
        /// </summary>
        public static readonly ResKey FBD_Break_ToolBox = new ResKey("FBD_Break_ToolBox", typeof(IconSet), 33, 25, new[] { new Tuple<int, string>(96, "FBD_Break_ToolBox.png") });

        public static readonly ResKey FBD_Coil_ToolBox = new ResKey("FBD_Coil_ToolBox", typeof(IconSet), 32, 32, new[] { new Tuple<int, string>(96, "FBD_Coil_ToolBox.png") });

        public static readonly ResKey FBD_Comment_ToolBox = new ResKey("FBD_Comment_ToolBox", typeof(IconSet), 32, 32, new[] { new Tuple<int, string>(96, "FBD_Comment_ToolBox.png") });

        public static readonly ResKey FBD_Contact_ToolBox = new ResKey("FBD_Contact_ToolBox", typeof(IconSet), 32, 32, new[] { new Tuple<int, string>(96, "FBD_Contact_ToolBox.png") });

        public static readonly ResKey FBD_Corner_ToolBox = new ResKey("FBD_Corner_ToolBox", typeof(IconSet), 32, 32, new[] { new Tuple<int, string>(96, "FBD_Corner_ToolBox.png") });

        public static readonly ResKey FBD_Jump_ToolBox = new ResKey("FBD_Jump_ToolBox", typeof(IconSet), 32, 32, new[] { new Tuple<int, string>(96, "FBD_Jump_ToolBox.png") });

        public static readonly ResKey FBD_Label_ToolBox = new ResKey("FBD_Label_ToolBox", typeof(IconSet), 32, 32, new[] { new Tuple<int, string>(96, "FBD_Label_ToolBox.png") });

        public static readonly ResKey FBD_LeftRail_ToolBox = new ResKey("FBD_LeftRail_ToolBox", typeof(IconSet), 32, 32, new[] { new Tuple<int, string>(96, "FBD_LeftRail_ToolBox.png") });

        /// <summary>
        /// Although listed among the 32 by 32 toolbox keys, this one is 16 by 16 and has no ToolBox
        /// suffix. The sizes are per field, not per name prefix.
        /// </summary>
        public static readonly ResKey FBD_Link = new ResKey("FBD_Link", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "FBD_Link.png") });

        public static readonly ResKey FBD_OR_ToolBox = new ResKey("FBD_OR_ToolBox", typeof(IconSet), 32, 32, new[] { new Tuple<int, string>(96, "FBD_OR_ToolBox.png") });

        /// <summary>
        /// Another 16 by 16, png-only FBD key without the ToolBox suffix, like FBD_Link.
        /// </summary>
        public static readonly ResKey FBD_Order = new ResKey("FBD_Order", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "FBD_Order.png") });

        public static readonly ResKey FBD_RightRail_ToolBox = new ResKey("FBD_RightRail_ToolBox", typeof(IconSet), 32, 32, new[] { new Tuple<int, string>(96, "FBD_RightRail_ToolBox.png") });

        public static readonly ResKey FBD_Variable_ToolBox = new ResKey("FBD_Variable_ToolBox", typeof(IconSet), 32, 32, new[] { new Tuple<int, string>(96, "FBD_Variable_ToolBox.png") });

        /// <summary>
        /// Carries both the png and the svg pair. The neighbouring GlobalVariables key has only the
        /// png.
        /// </summary>
        public static readonly ResKey GlobalDefines = new ResKey("GlobalDefines", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "GlobalDefines.png"), new Tuple<int, string>(134, "GlobalDefines.svg") });

        /// <summary>
        /// png-only, unlike LocalVariables below, which also lists an svg. Callers of these two
        /// keys therefore get different sets of file entries.
        /// </summary>
        public static readonly ResKey GlobalVariables = new ResKey("GlobalVariables", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "GlobalVariables.png") });

        /// <summary>
        /// 24 by 24 with both formats, and unlike DefaultFBIcon its svg name matches the key text.
        /// </summary>
        public static readonly ResKey HelpIEC = new ResKey("HelpIEC", typeof(IconSet), 24, 24, new[] { new Tuple<int, string>(96, "HelpIEC.png"), new Tuple<int, string>(134, "HelpIEC.svg") });

        public static readonly ResKey Keyword16 = new ResKey("Keyword16", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Keyword16.png"), new Tuple<int, string>(134, "Keyword16.svg") });

        /// <summary>
        /// The three Ladder keys are 32 by 32 and png-only, the same shape as the FBD toolbox
        /// entries.
        /// </summary>
        public static readonly ResKey Ladder_DoubleCoil = new ResKey("Ladder_DoubleCoil", typeof(IconSet), 32, 32, new[] { new Tuple<int, string>(96, "Ladder_DoubleCoil.png") });

        public static readonly ResKey Ladder_HorizontalLine = new ResKey("Ladder_HorizontalLine", typeof(IconSet), 32, 32, new[] { new Tuple<int, string>(96, "Ladder_HorizontalLine.png") });

        public static readonly ResKey Ladder_ParallelContacts = new ResKey("Ladder_ParallelContacts", typeof(IconSet), 32, 32, new[] { new Tuple<int, string>(96, "Ladder_ParallelContacts.png") });

        public static readonly ResKey LocalVariables = new ResKey("LocalVariables", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "LocalVariables.png"), new Tuple<int, string>(134, "LocalVariables.svg") });

        /// <summary>
        /// Non-square at 16 by 15, one of three such keys. The others are SFC_EditReference and
        /// SFC_Renumber.
        /// </summary>
        public static readonly ResKey LD_AlignCoils = new ResKey("LD_AlignCoils", typeof(IconSet), 16, 15, new[] { new Tuple<int, string>(96, "LD_AlignCoils.png") });

        public static readonly ResKey MatchCase16 = new ResKey("MatchCase16", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "MatchCase16.png"), new Tuple<int, string>(134, "MatchCase16.svg") });

        /// <summary>
        /// Start of six Program keys. All are 16 by 16 with both png and svg named after the key.
        /// Program_FFLD sits after Program_LD, so the fields are not strictly alphabetical, and
        /// their order in the file only sets their textual initialization order.
        /// </summary>
        public static readonly ResKey Program_FBD = new ResKey("Program_FBD", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Program_FBD.png"), new Tuple<int, string>(134, "Program_FBD.svg") });

        public static readonly ResKey Program_IL = new ResKey("Program_IL", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Program_IL.png"), new Tuple<int, string>(134, "Program_IL.svg") });

        public static readonly ResKey Program_LD = new ResKey("Program_LD", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Program_LD.png"), new Tuple<int, string>(134, "Program_LD.svg") });

        public static readonly ResKey Program_FFLD = new ResKey("Program_FFLD", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Program_FFLD.png"), new Tuple<int, string>(134, "Program_FFLD.svg") });

        public static readonly ResKey Program_SFC = new ResKey("Program_SFC", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Program_SFC.png"), new Tuple<int, string>(134, "Program_SFC.svg") });

        public static readonly ResKey Program_ST = new ResKey("Program_ST", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Program_ST.png"), new Tuple<int, string>(134, "Program_ST.svg") });

        /// <summary>
        /// The SFC toolbox keys, like the FBD ones, are 32 by 32 with a single png pair.
        /// </summary>
        public static readonly ResKey SFC_Convergence_ToolBox = new ResKey("SFC_Convergence_ToolBox", typeof(IconSet), 32, 32, new[] { new Tuple<int, string>(96, "SFC_Convergence_ToolBox.png") });

        public static readonly ResKey SFC_DivergenceLB_ToolBox = new ResKey("SFC_DivergenceLB_ToolBox", typeof(IconSet), 32, 32, new[] { new Tuple<int, string>(96, "SFC_DivergenceLB_ToolBox.png") });

        public static readonly ResKey SFC_DivergenceTR_ToolBox = new ResKey("SFC_DivergenceTR_ToolBox", typeof(IconSet), 32, 32, new[] { new Tuple<int, string>(96, "SFC_DivergenceTR_ToolBox.png") });

        /// <summary>
        /// 16 by 15 and png-only, matching LD_AlignCoils and SFC_Renumber rather than the 16 by 16
        /// keys around it.
        /// </summary>
        public static readonly ResKey SFC_EditReference = new ResKey("SFC_EditReference", typeof(IconSet), 16, 15, new[] { new Tuple<int, string>(96, "SFC_EditReference.png") });

        public static readonly ResKey SFC_InitStep_ToolBox = new ResKey("SFC_InitStep_ToolBox", typeof(IconSet), 32, 32, new[] { new Tuple<int, string>(96, "SFC_InitStep_ToolBox.png") });

        public static readonly ResKey SFC_Jump_ToolBox = new ResKey("SFC_Jump_ToolBox", typeof(IconSet), 32, 32, new[] { new Tuple<int, string>(96, "SFC_Jump_ToolBox.png") });

        /// <summary>
        /// From here through SFC_Open_P1, the keys are 16 by 16 with one png pair. Key text and
        /// file base name match, for example "SFC_Open_P0" and "SFC_Open_P0.png".
        /// </summary>
        public static readonly ResKey SFC_Next = new ResKey("SFC_Next", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "SFC_Next.png") });

        public static readonly ResKey SFC_Open_Action = new ResKey("SFC_Open_Action", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "SFC_Open_Action.png") });

        public static readonly ResKey SFC_Open_Condition = new ResKey("SFC_Open_Condition", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "SFC_Open_Condition.png") });

        public static readonly ResKey SFC_Open_N = new ResKey("SFC_Open_N", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "SFC_Open_N.png") });

        public static readonly ResKey SFC_Open_Notes = new ResKey("SFC_Open_Notes", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "SFC_Open_Notes.png") });

        public static readonly ResKey SFC_Open_P0 = new ResKey("SFC_Open_P0", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "SFC_Open_P0.png") });

        public static readonly ResKey SFC_Open_P1 = new ResKey("SFC_Open_P1", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "SFC_Open_P1.png") });

        /// <summary>
        /// Third 16 by 15 key; width and height are passed in that order, so 16 is the width.
        /// </summary>
        public static readonly ResKey SFC_Renumber = new ResKey("SFC_Renumber", typeof(IconSet), 16, 15, new[] { new Tuple<int, string>(96, "SFC_Renumber.png") });

        public static readonly ResKey SFC_Step_ToolBox = new ResKey("SFC_Step_ToolBox", typeof(IconSet), 32, 32, new[] { new Tuple<int, string>(96, "SFC_Step_ToolBox.png") });

        public static readonly ResKey SFC_Transition_ToolBox = new ResKey("SFC_Transition_ToolBox", typeof(IconSet), 32, 32, new[] { new Tuple<int, string>(96, "SFC_Transition_ToolBox.png") });

        /// <summary>
        /// Five ST toolbox keys, each 32 by 32 and png-only. The tb_stbut keys further down point
        /// at separate files in the Toolbar folder.
        /// </summary>
        public static readonly ResKey ST_Case_ToolBox = new ResKey("ST_Case_ToolBox", typeof(IconSet), 32, 32, new[] { new Tuple<int, string>(96, "ST_Case_ToolBox.png") });

        public static readonly ResKey ST_For_ToolBox = new ResKey("ST_For_ToolBox", typeof(IconSet), 32, 32, new[] { new Tuple<int, string>(96, "ST_For_ToolBox.png") });

        public static readonly ResKey ST_If_ToolBox = new ResKey("ST_If_ToolBox", typeof(IconSet), 32, 32, new[] { new Tuple<int, string>(96, "ST_If_ToolBox.png") });

        public static readonly ResKey ST_Repeat_ToolBox = new ResKey("ST_Repeat_ToolBox", typeof(IconSet), 32, 32, new[] { new Tuple<int, string>(96, "ST_Repeat_ToolBox.png") });

        public static readonly ResKey ST_While_ToolBox = new ResKey("ST_While_ToolBox", typeof(IconSet), 32, 32, new[] { new Tuple<int, string>(96, "ST_While_ToolBox.png") });

        /// <summary>
        /// Back to 16 by 16 keys with both formats, running through ZoomOut.
        /// </summary>
        public static readonly ResKey SwapItemStyle = new ResKey("SwapItemStyle", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "SwapItemStyle.png"), new Tuple<int, string>(134, "SwapItemStyle.svg") });

        public static readonly ResKey UDFB = new ResKey("UDFB", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "UDFB.png"), new Tuple<int, string>(134, "UDFB.svg") });

        /// <summary>
        /// Four VarComplex keys, each with a png and svg named after its key.
        /// </summary>
        public static readonly ResKey VarComplexIn = new ResKey("VarComplexIn", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "VarComplexIn.png"), new Tuple<int, string>(134, "VarComplexIn.svg") });

        public static readonly ResKey VarComplexInOut = new ResKey("VarComplexInOut", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "VarComplexInOut.png"), new Tuple<int, string>(134, "VarComplexInOut.svg") });

        public static readonly ResKey VarComplexMid = new ResKey("VarComplexMid", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "VarComplexMid.png"), new Tuple<int, string>(134, "VarComplexMid.svg") });

        public static readonly ResKey VarComplexOut = new ResKey("VarComplexOut", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "VarComplexOut.png"), new Tuple<int, string>(134, "VarComplexOut.svg") });

        public static readonly ResKey ZoomIn = new ResKey("ZoomIn", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "ZoomIn.png"), new Tuple<int, string>(134, "ZoomIn.svg") });

        /// <summary>
        /// Last key with a 134 svg pair. Every key after this uses a single png under the Toolbar
        /// folder.
        /// </summary>
        public static readonly ResKey ZoomOut = new ResKey("ZoomOut", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "ZoomOut.png"), new Tuple<int, string>(134, "ZoomOut.svg") });

        /// <summary>
        /// Key text and file name part ways from here. The key keeps a tb_ prefix, while the file
        /// path drops it and adds a Toolbar folder, so "tb_stbutcase" maps to
        /// Toolbar\stbutcase.png. The doubled backslash in the literal is a C# escape for one
        /// backslash. This key is 22 by 16.
        /// </summary>
        public static readonly ResKey tb_stbutcase = new ResKey("tb_stbutcase", typeof(IconSet), 22, 16, new[] { new Tuple<int, string>(96, "Toolbar\\stbutcase.png") });

        public static readonly ResKey tb_stbutfor = new ResKey("tb_stbutfor", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\stbutfor.png") });

        public static readonly ResKey tb_stbutif = new ResKey("tb_stbutif", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\stbutif.png") });

        /// <summary>
        /// 31 by 16, one of the wider toolbar keys along with tb_stbutcase at 22 and tb_stbutwhile
        /// at 28. The other toolbar keys are 16 by 16.
        /// </summary>
        public static readonly ResKey tb_stbutrepeat = new ResKey("tb_stbutrepeat", typeof(IconSet), 31, 16, new[] { new Tuple<int, string>(96, "Toolbar\\stbutrepeat.png") });

        /// <summary>
        /// 28 pixels wide by 16 high; the width argument comes first, as in every constructor call
        /// here.
        /// </summary>
        public static readonly ResKey tb_stbutwhile = new ResKey("tb_stbutwhile", typeof(IconSet), 28, 16, new[] { new Tuple<int, string>(96, "Toolbar\\stbutwhile.png") });

        /// <summary>
        /// Thirteen tb_fbdbut keys follow, all 16 by 16 with one png in Toolbar. A fourteenth,
        /// tb_fbdbutcomment, is declared after the SFC group.
        /// </summary>
        public static readonly ResKey tb_fbdbutselect = new ResKey("tb_fbdbutselect", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\fbdbutselect.png") });

        public static readonly ResKey tb_fbdbutblock = new ResKey("tb_fbdbutblock", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\fbdbutblock.png") });

        public static readonly ResKey tb_fbdbutvar = new ResKey("tb_fbdbutvar", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\fbdbutvar.png") });

        public static readonly ResKey tb_fbdbutline = new ResKey("tb_fbdbutline", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\fbdbutline.png") });

        public static readonly ResKey tb_fbdbutcorner = new ResKey("tb_fbdbutcorner", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\fbdbutcorner.png") });

        public static readonly ResKey tb_fbdbutbreak = new ResKey("tb_fbdbutbreak", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\fbdbutbreak.png") });

        public static readonly ResKey tb_fbdbutlabel = new ResKey("tb_fbdbutlabel", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\fbdbutlabel.png") });

        public static readonly ResKey tb_fbdbutjump = new ResKey("tb_fbdbutjump", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\fbdbutjump.png") });

        public static readonly ResKey tb_fbdbutleftrail = new ResKey("tb_fbdbutleftrail", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\fbdbutleftrail.png") });

        public static readonly ResKey tb_fbdbutcontact = new ResKey("tb_fbdbutcontact", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\fbdbutcontact.png") });

        public static readonly ResKey tb_fbdbutorrail = new ResKey("tb_fbdbutorrail", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\fbdbutorrail.png") });

        public static readonly ResKey tb_fbdbutcoil = new ResKey("tb_fbdbutcoil", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\fbdbutcoil.png") });

        public static readonly ResKey tb_fbdbutrightrail = new ResKey("tb_fbdbutrightrail", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\fbdbutrightrail.png") });

        /// <summary>
        /// Start of the tb_ldbut keys, 16 by 16 and png-only, with the same rule of dropping tb_
        /// from the key to get the file name under Toolbar.
        /// </summary>
        public static readonly ResKey tb_ldbutcontact = new ResKey("tb_ldbutcontact", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\ldbutcontact.png") });

        public static readonly ResKey tb_ldbutcontactafter = new ResKey("tb_ldbutcontactafter", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\ldbutcontactafter.png") });

        public static readonly ResKey tb_ldbutcontactpara = new ResKey("tb_ldbutcontactpara", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\ldbutcontactpara.png") });

        public static readonly ResKey tb_ldbutrung = new ResKey("tb_ldbutrung", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\ldbutrung.png") });

        public static readonly ResKey tb_ldbutrungafter = new ResKey("tb_ldbutrungafter", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\ldbutrungafter.png") });

        public static readonly ResKey tb_ldbutcoilbefore = new ResKey("tb_ldbutcoilbefore", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\ldbutcoilbefore.png") });

        public static readonly ResKey tb_ldbutcoilafter = new ResKey("tb_ldbutcoilafter", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\ldbutcoilafter.png") });

        public static readonly ResKey tb_ldbutcoilparallel = new ResKey("tb_ldbutcoilparallel", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\ldbutcoilparallel.png") });

        public static readonly ResKey tb_ldbutfb = new ResKey("tb_ldbutfb", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\ldbutfb.png") });

        public static readonly ResKey tb_ldbutfbafter = new ResKey("tb_ldbutfbafter", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\ldbutfbafter.png") });

        public static readonly ResKey tb_ldbutfbpara = new ResKey("tb_ldbutfbpara", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\ldbutfbpara.png") });

        public static readonly ResKey tb_ldbutjump = new ResKey("tb_ldbutjump", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\ldbutjump.png") });

        public static readonly ResKey tb_ldbuthorz = new ResKey("tb_ldbuthorz", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\ldbuthorz.png") });

        public static readonly ResKey tb_ldbutcomment = new ResKey("tb_ldbutcomment", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\ldbutcomment.png") });

        /// <summary>
        /// Seven tb_sfcbut keys, built the same way as the other tb_ entries.
        /// </summary>
        public static readonly ResKey tb_sfcbutstep = new ResKey("tb_sfcbutstep", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\sfcbutstep.png") });

        public static readonly ResKey tb_sfcbuttrans = new ResKey("tb_sfcbuttrans", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\sfcbuttrans.png") });

        public static readonly ResKey tb_sfcbutjump = new ResKey("tb_sfcbutjump", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\sfcbutjump.png") });

        public static readonly ResKey tb_sfcbutinit = new ResKey("tb_sfcbutinit", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\sfcbutinit.png") });

        public static readonly ResKey tb_sfcbutmaincorner = new ResKey("tb_sfcbutmaincorner", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\sfcbutmaincorner.png") });

        public static readonly ResKey tb_sfcbutdiv = new ResKey("tb_sfcbutdiv", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\sfcbutdiv.png") });

        public static readonly ResKey tb_sfcbutconv = new ResKey("tb_sfcbutconv", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\sfcbutconv.png") });

        /// <summary>
        /// Belongs with the tb_fbdbut keys above but is declared after the SFC group. Placement has
        /// no effect on its key or file name.
        /// </summary>
        public static readonly ResKey tb_fbdbutcomment = new ResKey("tb_fbdbutcomment", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\fbdbutcomment.png") });

        /// <summary>
        /// The ffld_tb keys follow a different rule from tb_. The key keeps its full text, and the
        /// file name adds a _16 suffix inside the Toolbar folder, so "ffld_tb_contact" maps to
        /// Toolbar\ffld_tb_contact_16.png. All are 16 by 16.
        /// </summary>
        public static readonly ResKey ffld_tb_contact = new ResKey("ffld_tb_contact", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\ffld_tb_contact_16.png") });

        /// <summary>
        /// The inverted variants insert _inverted before the _16 suffix in the file name; the key
        /// ends with _inverted.
        /// </summary>
        public static readonly ResKey ffld_tb_contact_inverted = new ResKey("ffld_tb_contact_inverted", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\ffld_tb_contact_inverted_16.png") });

        public static readonly ResKey ffld_tb_contact_P = new ResKey("ffld_tb_contact_P", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\ffld_tb_contact_P_16.png") });

        public static readonly ResKey ffld_tb_contact_P_inverted = new ResKey("ffld_tb_contact_P_inverted", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\ffld_tb_contact_P_inverted_16.png") });

        public static readonly ResKey ffld_tb_contact_N = new ResKey("ffld_tb_contact_N", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\ffld_tb_contact_N_16.png") });

        public static readonly ResKey ffld_tb_contact_N_inverted = new ResKey("ffld_tb_contact_N_inverted", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\ffld_tb_contact_N_inverted_16.png") });

        public static readonly ResKey ffld_tb_coil = new ResKey("ffld_tb_coil", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\ffld_tb_coil_16.png") });

        public static readonly ResKey ffld_tb_coil_inverted = new ResKey("ffld_tb_coil_inverted", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\ffld_tb_coil_inverted_16.png") });

        public static readonly ResKey ffld_tb_coil_P = new ResKey("ffld_tb_coil_P", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\ffld_tb_coil_P_16.png") });

        /// <summary>
        /// Coil keys S and R follow the same pattern: the letter is kept as is in both key and file
        /// name, followed by _16.png.
        /// </summary>
        public static readonly ResKey ffld_tb_coil_S = new ResKey("ffld_tb_coil_S", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\ffld_tb_coil_S_16.png") });

        public static readonly ResKey ffld_tb_coil_R = new ResKey("ffld_tb_coil_R", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\ffld_tb_coil_R_16.png") });

        public static readonly ResKey ffld_tb_coil_N = new ResKey("ffld_tb_coil_N", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\ffld_tb_coil_N_16.png") });

        /// <summary>
        /// The three line keys differ only in their last word: hor, ver and combo.
        /// </summary>
        public static readonly ResKey ffld_tb_line_hor = new ResKey("ffld_tb_line_hor", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\ffld_tb_line_hor_16.png") });

        public static readonly ResKey ffld_tb_line_ver = new ResKey("ffld_tb_line_ver", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\ffld_tb_line_ver_16.png") });

        public static readonly ResKey ffld_tb_line_combo = new ResKey("ffld_tb_line_combo", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\ffld_tb_line_combo_16.png") });

        public static readonly ResKey ffld_tb_block = new ResKey("ffld_tb_block", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\ffld_tb_block_16.png") });

        /// <summary>
        /// The data_in and data_out keys, plus the inverted input form, are again 16 by 16 with one
        /// png pair.
        /// </summary>
        public static readonly ResKey ffld_tb_data_in = new ResKey("ffld_tb_data_in", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\ffld_tb_data_in_16.png") });

        public static readonly ResKey ffld_tb_data_in_inverted = new ResKey("ffld_tb_data_in_inverted", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\ffld_tb_data_in_inverted_16.png") });

        public static readonly ResKey ffld_tb_data_out = new ResKey("ffld_tb_data_out", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\ffld_tb_data_out_16.png") });

        public static readonly ResKey ffld_tb_jump = new ResKey("ffld_tb_jump", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\ffld_tb_jump_16.png") });

        public static readonly ResKey ffld_tb_return = new ResKey("ffld_tb_return", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\ffld_tb_return_16.png") });

        public static readonly ResKey ffld_tb_row = new ResKey("ffld_tb_row", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\ffld_tb_row_16.png") });

        public static readonly ResKey ffld_tb_network = new ResKey("ffld_tb_network", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\ffld_tb_network_16.png") });

        /// <summary>
        /// Last key in the class. Any new ffld_tb key must repeat the same three-part pattern: key
        /// literal, 16 by 16 size, and a Toolbar path ending in _16.png.
        /// </summary>
        public static readonly ResKey ffld_tb_comment = new ResKey("ffld_tb_comment", typeof(IconSet), 16, 16, new[] { new Tuple<int, string>(96, "Toolbar\\ffld_tb_comment_16.png") });
    }
}
