/*
 * Declares static, read-only keys that the program uses to look up cursors and images. Five cursor
 * keys are WPF ComponentResourceKey objects built from this class's type and an id string. Every
 * other field is a ResKey, built from an id string, this class as owner type, two integers and an
 * array of integer/file-name pairs, most often a PNG and an SVG. No method runs here. Each key is
 * created once during the type's static initialization, in declaration order, and is then shared
 * by every caller that reads the field. Because the class derives from Jalvador.Themes.IconSet,
 * static keys that base type declares can also be reached through this class's name.
 */
using System;
using System.Windows;

namespace Jalvador.SharedLibrary.Themes
{
    /// <summary>
    /// Resource keys for all icons in this library
    /// </summary>
    public class IconSet : Jalvador.Themes.IconSet
    {
        // cursors
        public static readonly ComponentResourceKey Cursor_Pan = new ComponentResourceKey(typeof(IconSet), "Cursor_Pan");
        /// <summary>
        /// Two ComponentResourceKey objects compare equal when both their type and their id match,
        /// so a lookup with this field finds a resource keyed with this class and the exact text
        /// "Cursor_Rotate". Inside this class, typeof(IconSet) binds to this derived type, not to
        /// Jalvador.Themes.IconSet. WPF also searches theme dictionaries in that type's assembly
        /// for such keys, so these cursors belong to this library's assembly.
        /// </summary>
        public static readonly ComponentResourceKey Cursor_Rotate = new ComponentResourceKey(typeof(IconSet), "Cursor_Rotate");
        /// <summary>
        /// Cursor_Zoom follows the cursor pattern: the id string repeats the field name exactly, so
        /// one search for the text finds both the field and any resource keyed on it.
        /// </summary>
        public static readonly ComponentResourceKey Cursor_Zoom = new ComponentResourceKey(typeof(IconSet), "Cursor_Zoom");
        /// <summary>
        /// The id is compared as a string with case, so a resource keyed "Cursor_Zoomrect" would
        /// not match this key even though it differs by a single letter.
        /// </summary>
        public static readonly ComponentResourceKey Cursor_ZoomRect = new ComponentResourceKey(typeof(IconSet), "Cursor_ZoomRect");
        /// <summary>
        /// Because the field is static readonly, no code outside the static initializer can
        /// reassign it, and every consumer reads the same key object. ComponentResourceKey still
        /// compares by value, so a new key built with this class and "Cursor_Move" would match as
        /// well.
        /// </summary>
        public static readonly ComponentResourceKey Cursor_Move = new ComponentResourceKey(typeof(IconSet), "Cursor_Move");

        // icons
        public static readonly ResKey ActiveStateHigh = new ResKey("ActiveStateHigh", typeof(IconSet), 24, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ActiveStateHigh.png"),
            new Tuple<int, string>(134, "ActiveStateHigh.svg")
        });

        /// <summary>
        /// Icon keys use ResKey instead of ComponentResourceKey and pass five arguments: an id
        /// string that in most entries repeats the field name, this class as owner type, two
        /// integers, and an array of Tuple&lt;int, string&gt; pairs. Each pair ties an integer to a
        /// file name. In this class every list opens with 96 and the integers rise from there. Here
        /// and in ActiveStateHigh above the two integers are 24 and 16, while most keys pass two
        /// equal values that match the number in their names.
        /// </summary>
        public static readonly ResKey ActiveStateLow = new ResKey("ActiveStateLow", typeof(IconSet), 24, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ActiveStateLow.png"),
            new Tuple<int, string>(134, "ActiveStateLow.svg")
        });

        /// <summary>
        /// Add16 lists three pairs instead of two. 96 names its own 16 PNG, 144 names Add24.png,
        /// and 201 names the 16 SVG. Add24.png is also the first file Add24 lists, so replacing
        /// that one file changes what both keys point at.
        /// </summary>
        public static readonly ResKey Add16 = new ResKey("Add16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Add16.png"),
            new Tuple<int, string>(144, "Add24.png"),
            new Tuple<int, string>(201, "Add16.svg")
        });
        /// <summary>
        /// Add24 has the common two-pair form, a PNG under 96 and an SVG under 134. It shares its
        /// PNG with Add16, but each key keeps its own SVG (Add16.svg and Add24.svg).
        /// </summary>
        public static readonly ResKey Add24 = new ResKey("Add24", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Add24.png"),
            new Tuple<int, string>(134, "Add24.svg")
        });

        /// <summary>
        /// The overlay keys pass 8 and 8, matching the 8 in their names. The same shape is used for
        /// Add8_Overlay below.
        /// </summary>
        public static readonly ResKey AddGreen8_Overlay = new ResKey("AddGreen8_Overlay", typeof(IconSet), 8, 8, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "AddGreen8_Overlay.png"),
            new Tuple<int, string>(134, "AddGreen8_Overlay.svg")
        });
        /// <summary>
        /// AddGreen16 has the same shape as Add16. Its 144 pair borrows AddGreen24.png, the file
        /// AddGreen24 lists first, and its 201 pair names a separate 16 SVG.
        /// </summary>
        public static readonly ResKey AddGreen16 = new ResKey("AddGreen16", typeof(IconSet), 16, 16,new Tuple<int, string>[] {
            new Tuple<int, string>(96, "AddGreen16.png"),
            new Tuple<int, string>(144, "AddGreen24.png"),
            new Tuple<int, string>(201, "AddGreen16.svg")
        });
        /// <summary>
        /// The PNG listed here is the same file AddGreen16 uses under 144. The SVG is not shared,
        /// because AddGreen16 names AddGreen16.svg.
        /// </summary>
        public static readonly ResKey AddGreen24 = new ResKey("AddGreen24", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "AddGreen24.png"),
            new Tuple<int, string>(134, "AddGreen24.svg")
        });
        /// <summary>
        /// Add8_Overlay is the non-green counterpart of AddGreen8_Overlay. It also passes 8 by 8
        /// and lists one PNG and one SVG of its own.
        /// </summary>
        public static readonly ResKey Add8_Overlay = new ResKey("Add8_Overlay", typeof(IconSet), 8, 8, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Add8_Overlay.png"),
            new Tuple<int, string>(134, "Add8_Overlay.svg")
        });

        /// <summary>
        /// AddGroup16's 201 pair names AddGroup24.svg rather than a 16 SVG, so both group keys
        /// point at the same vector file, the one AddGroup24 lists under 134.
        /// </summary>
        public static readonly ResKey AddGroup16 = new ResKey("AddGroup16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "AddGroup16.png"),
            new Tuple<int, string>(144, "AddGroup24.png"),
            new Tuple<int, string>(201, "AddGroup24.svg")
        });
        /// <summary>
        /// AddGroup24 lists its own PNG and the AddGroup24.svg that AddGroup16 also uses. Renaming
        /// that SVG would affect both keys.
        /// </summary>
        public static readonly ResKey AddGroup24 = new ResKey("AddGroup24", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "AddGroup24.png"),
            new Tuple<int, string>(134, "AddGroup24.svg")
        });

        /// <summary>
        /// The SVG here, AddToGroup.svg, has no size in its name. AddToGroup16 lists it under 201
        /// and AddToGroup24 under 134, so one vector file serves both sizes, while the PNGs stay
        /// separate.
        /// </summary>
        public static readonly ResKey AddToGroup16 = new ResKey("AddToGroup16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "AddToGroup16.png"),
            new Tuple<int, string>(144, "AddToGroup24.png"),
            new Tuple<int, string>(201, "AddToGroup.svg")
        });
        /// <summary>
        /// AddToGroup24's PNG is the same file AddToGroup16 lists under 144. Its SVG is the unsized
        /// one shared with AddToGroup16.
        /// </summary>
        public static readonly ResKey AddToGroup24 = new ResKey("AddToGroup24", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "AddToGroup24.png"),
            new Tuple<int, string>(134, "AddToGroup.svg")
        });

        /// <summary>
        /// RemoveGroup16 has the same shape as AddToGroup16: its own PNG under 96,
        /// RemoveGroup24.png under 144, and the unsized RemoveGroup.svg under 201.
        /// </summary>
        public static readonly ResKey RemoveGroup16 = new ResKey("RemoveGroup16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "RemoveGroup16.png"),
            new Tuple<int, string>(144, "RemoveGroup24.png"),
            new Tuple<int, string>(201, "RemoveGroup.svg")
        });
        /// <summary>
        /// RemoveGroup24 is the other holder of RemoveGroup24.png and RemoveGroup.svg. Both of its
        /// files also appear in RemoveGroup16's list.
        /// </summary>
        public static readonly ResKey RemoveGroup24 = new ResKey("RemoveGroup24", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "RemoveGroup24.png"),
            new Tuple<int, string>(134, "RemoveGroup.svg")
        });

        /// <summary>
        /// RemoveFromGroup16 repeats the three-pair group pattern: its own 16 PNG,
        /// RemoveFromGroup24.png under 144, and the unsized RemoveFromGroup.svg under 201.
        /// </summary>
        public static readonly ResKey RemoveFromGroup16 = new ResKey("RemoveFromGroup16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "RemoveFromGroup16.png"),
            new Tuple<int, string>(144, "RemoveFromGroup24.png"),
            new Tuple<int, string>(201, "RemoveFromGroup.svg")
        });
        /// <summary>
        /// The 24 key of this pair owns the PNG that RemoveFromGroup16 borrows and shares the
        /// unsized SVG with it.
        /// </summary>
        public static readonly ResKey RemoveFromGroup24 = new ResKey("RemoveFromGroup24", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "RemoveFromGroup24.png"),
            new Tuple<int, string>(134, "RemoveFromGroup.svg")
        });

        /// <summary>
        /// AlarmB_24 is declared at one size only. No 16 key for it is declared in this class, and
        /// its integers, 24 and 24, match its name.
        /// </summary>
        public static readonly ResKey AlarmB_24 = new ResKey("AlarmB_24", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "AlarmB_24.png"),
            new Tuple<int, string>(134, "AlarmB_24.svg")
        });

        /// <summary>
        /// The unsized AnalogueIO key passes 24 and 24, while AnalogueIO_16 below passes 16 and 16.
        /// For this pair the name without a number is the larger one, unlike Add or Delete, where
        /// the number is always written.
        /// </summary>
        public static readonly ResKey AnalogueIO = new ResKey("AnalogueIO", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "AnalogueIO.png"),
            new Tuple<int, string>(134, "AnalogueIO.svg")
        });
        /// <summary>
        /// AnalogueIO_16 keeps the _16 suffix in its id and in both file names. It shares no file
        /// with AnalogueIO.
        /// </summary>
        public static readonly ResKey AnalogueIO_16 = new ResKey("AnalogueIO_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "AnalogueIO_16.png"),
            new Tuple<int, string>(134, "AnalogueIO_16.svg")
        });

        /// <summary>
        /// Apply16 follows Add16: its own PNG, then Apply24.png under 144, then Apply16.svg under
        /// 201. Apply24.png is also the first file of Apply24.
        /// </summary>
        public static readonly ResKey Apply16 = new ResKey("Apply16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Apply16.png"),
            new Tuple<int, string>(144, "Apply24.png"),
            new Tuple<int, string>(201, "Apply16.svg")
        });
        /// <summary>
        /// Apply24 lists Apply24.png, shared with Apply16's 144 pair, and an SVG that Apply16 does
        /// not use.
        /// </summary>
        public static readonly ResKey Apply24 = new ResKey("Apply24", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Apply24.png"),
            new Tuple<int, string>(134, "Apply24.svg")
        });

        /// <summary>
        /// AutoFormat has no size in its name, but its integers are 16 and 16. Read the second and
        /// third arguments for the size instead of relying on the name.
        /// </summary>
        public static readonly ResKey AutoFormat = new ResKey("AutoFormat", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "AutoFormat.png"),
            new Tuple<int, string>(134, "AutoFormat.svg")
        });

        /// <summary>
        /// AutoHide passes 13 and 13, a size shared in this class with ExpandCollapse.
        /// </summary>
        public static readonly ResKey AutoHide = new ResKey("AutoHide", typeof(IconSet), 13, 13, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "AutoHide.png"),
            new Tuple<int, string>(134, "AutoHide.svg")
        });

        /// <summary>
        /// AxisWarning16 is a two-pair 16 key. It is separate from the Warning_ family near the end
        /// of the class and shares no files with it.
        /// </summary>
        public static readonly ResKey AxisWarning16 = new ResKey("AxisWarning16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "AxisWarning16.png"),
            new Tuple<int, string>(134, "AxisWarning16.svg")
        });

        /// <summary>
        /// Backup16, BackupAnyType16 and BackupUser16 are 16 by 16 with one PNG and one SVG each.
        /// The Backup keys that carry a 24 suffix have no 16 counterpart in this class.
        /// </summary>
        public static readonly ResKey Backup16 = new ResKey("Backup16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Backup16.png"),
            new Tuple<int, string>(134, "Backup16.svg")
        });

        /// <summary>
        /// BackupAdd24 passes 24 and 24 and lists only files with the 24 suffix.
        /// </summary>
        public static readonly ResKey BackupAdd24 = new ResKey("BackupAdd24", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "BackupAdd24.png"),
            new Tuple<int, string>(134, "BackupAdd24.svg")
        });

        /// <summary>
        /// BackupAnyType16 lists the usual PNG under 96 and SVG under 134, both named after the
        /// key.
        /// </summary>
        public static readonly ResKey BackupAnyType16 = new ResKey("BackupAnyType16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "BackupAnyType16.png"),
            new Tuple<int, string>(134, "BackupAnyType16.svg")
        });

        /// <summary>
        /// BackupRevertTo24 is a 24-only key. Like BackupAdd24, no smaller variant of it is
        /// declared here.
        /// </summary>
        public static readonly ResKey BackupRevertTo24 = new ResKey("BackupRevertTo24", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "BackupRevertTo24.png"),
            new Tuple<int, string>(134, "BackupRevertTo24.svg")
        });

        /// <summary>
        /// BackupUser16 completes the 16 Backup set, with files named after the key.
        /// </summary>
        public static readonly ResKey BackupUser16 = new ResKey("BackupUser16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "BackupUser16.png"),
            new Tuple<int, string>(134, "BackupUser16.svg")
        });

        /// <summary>
        /// BigIcons16 has no 24 key beside it in this class, yet it lists BigIcons24.png under 144
        /// and the unsized BigIcons.svg under 201. That 24 PNG is reached here only as a second
        /// pair. MidIcons16, SmallIcons16 and NoIcons16 follow the same layout.
        /// </summary>
        public static readonly ResKey BigIcons16 = new ResKey("BigIcons16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "BigIcons16.png"),
            new Tuple<int, string>(144, "BigIcons24.png"),
            new Tuple<int, string>(201, "BigIcons.svg")
        });

        /// <summary>
        /// BinaryItem has no size in its name. Its integers are 16 and 16 and it lists the common
        /// PNG and SVG pair.
        /// </summary>
        public static readonly ResKey BinaryItem = new ResKey("BinaryItem", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "BinaryItem.png"),
            new Tuple<int, string>(134, "BinaryItem.svg")
        });

        /// <summary>
        /// BindingModeReadOnly belongs with BindingModeReadWrite, BindingModeWriteOnly and
        /// BindingModeVarious, which are declared near the end of the class. Their position in the
        /// file does not change how callers reach them, since each is read by field name.
        /// </summary>
        public static readonly ResKey BindingModeReadOnly = new ResKey("BindingModeReadOnly", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "BindingModeReadOnly.png"),
            new Tuple<int, string>(134, "BindingModeReadOnly.svg")
        });

        /// <summary>
        /// BindingOff16 and BindingOn16, with their Warning variants, form four parallel 16 keys,
        /// and each has its own PNG and SVG.
        /// </summary>
        public static readonly ResKey BindingOff16 = new ResKey("BindingOff16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "BindingOff16.png"),
            new Tuple<int, string>(134, "BindingOff16.svg")
        });

        /// <summary>
        /// BindingOffWarning16 has its own files and does not layer BindingOff16 over a warning
        /// image in this class; each file pair stands alone.
        /// </summary>
        public static readonly ResKey BindingOffWarning16 = new ResKey("BindingOffWarning16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "BindingOffWarning16.png"),
            new Tuple<int, string>(134, "BindingOffWarning16.svg")
        });

        /// <summary>
        /// BindingOn16 mirrors BindingOff16 with the same integers and file layout.
        /// </summary>
        public static readonly ResKey BindingOn16 = new ResKey("BindingOn16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "BindingOn16.png"),
            new Tuple<int, string>(134, "BindingOn16.svg")
        });

        /// <summary>
        /// BindingOnWarning16 is the last of the four binding-state keys and has the same two-pair
        /// form.
        /// </summary>
        public static readonly ResKey BindingOnWarning16 = new ResKey("BindingOnWarning16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "BindingOnWarning16.png"),
            new Tuple<int, string>(134, "BindingOnWarning16.svg")
        });

        /// <summary>
        /// BrushTool is a 16 by 16 key whose files are named after the key without a size suffix.
        /// </summary>
        public static readonly ResKey BrushTool = new ResKey("BrushTool", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "BrushTool.png"),
            new Tuple<int, string>(134, "BrushTool.svg")
        });

        /// <summary>
        /// ButtonAdd and ButtonRemove have no size in their names but pass 16 and 16.
        /// ButtonAddGuided, near the end of the class, is a third key with the same prefix.
        /// </summary>
        public static readonly ResKey ButtonAdd = new ResKey("ButtonAdd", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ButtonAdd.png"),
            new Tuple<int, string>(134, "ButtonAdd.svg")
        });

        /// <summary>
        /// ButtonRemove lists only its own files and does not reuse ButtonAdd's.
        /// </summary>
        public static readonly ResKey ButtonRemove = new ResKey("ButtonRemove", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ButtonRemove.png"),
            new Tuple<int, string>(134, "ButtonRemove.svg")
        });

        /// <summary>
        /// The Cancel keys come in a B and a W variant. B is declared at 16 and 48 and W only at
        /// 24, and none of the three shares a file with another.
        /// </summary>
        public static readonly ResKey CancelB_16 = new ResKey("CancelB_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "CancelB_16.png"),
            new Tuple<int, string>(134, "CancelB_16.svg")
        });
        /// <summary>
        /// CancelB_48 passes 48 and 48, one of several 48 keys along with Info_icon, NoEnter_48,
        /// ProgramBASIC_48, QuestionMark48 and Warning_48.
        /// </summary>
        public static readonly ResKey CancelB_48 = new ResKey("CancelB_48", typeof(IconSet), 48, 48, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "CancelB_48.png"),
            new Tuple<int, string>(134, "CancelB_48.svg")
        });
        /// <summary>
        /// CancelW_24 has no 16 or 48 sibling in this class.
        /// </summary>
        public static readonly ResKey CancelW_24 = new ResKey("CancelW_24", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "CancelW_24.png"),
            new Tuple<int, string>(134, "CancelW_24.svg")
        });

        /// <summary>
        /// Collapsed and Expanded are two separate 16 keys. ExpandCollapse is a different single
        /// key of 13 by 13.
        /// </summary>
        public static readonly ResKey Collapsed = new ResKey("Collapsed", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Collapsed.png"),
            new Tuple<int, string>(134, "Collapsed.svg")
        });

        /// <summary>
        /// ColorHS and FontHS share the HS suffix in their names. Each lists its own PNG and SVG at
        /// 16 by 16.
        /// </summary>
        public static readonly ResKey ColorHS = new ResKey("ColorHS", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ColorHS.png"),
            new Tuple<int, string>(134, "ColorHS.svg")
        });
        /// <summary>
        /// CompileCheckTool and CompileError sit beside each other but share no files.
        /// </summary>
        public static readonly ResKey CompileCheckTool = new ResKey("CompileCheckTool", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "CompileCheckTool.png"),
            new Tuple<int, string>(134, "CompileCheckTool.svg")
        });
        /// <summary>
        /// CompileError is distinct from RuntimeError16 further down. Both are 16 by 16 with two
        /// pairs each.
        /// </summary>
        public static readonly ResKey CompileError = new ResKey("CompileError", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "CompileError.png"),
            new Tuple<int, string>(134, "CompileError.svg")
        });

        /// <summary>
        /// The files here use an underscore (Computer_16.png, Computer_24.png) while the field and
        /// id do not, so a search for "Computer16" will not find the images. The unsized
        /// Computer.svg under 201 is the same file Computer24 lists under 134.
        /// </summary>
        public static readonly ResKey Computer16 = new ResKey("Computer16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Computer_16.png"),
            new Tuple<int, string>(144, "Computer_24.png"),
            new Tuple<int, string>(201, "Computer.svg")
        });
        /// <summary>
        /// Computer24's PNG is the Computer_24.png that Computer16 lists under 144, and its SVG is
        /// the shared unsized one.
        /// </summary>
        public static readonly ResKey Computer24 = new ResKey("Computer24", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Computer_24.png"),
            new Tuple<int, string>(134, "Computer.svg")
        });

        /// <summary>
        /// ControllerLock and ControllerUnlock pass 91 and 108, so the two integers are not always
        /// equal. Code that reads them cannot assume a square size.
        /// </summary>
        public static readonly ResKey ControllerLock = new ResKey("ControllerLock", typeof(IconSet), 91, 108, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ControllerLock.png"),
            new Tuple<int, string>(134, "ControllerLock.svg")
        });
        /// <summary>
        /// ControllerUnlock uses the same 91 by 108 pair as ControllerLock, with its own PNG and
        /// SVG.
        /// </summary>
        public static readonly ResKey ControllerUnlock = new ResKey("ControllerUnlock", typeof(IconSet), 91, 108, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ControllerUnlock.png"),
            new Tuple<int, string>(134, "ControllerUnlock.svg")
        });
        /// <summary>
        /// Controller_16 is the 16 by 16 controller key and is unrelated in size to the Lock and
        /// Unlock pair above.
        /// </summary>
        public static readonly ResKey Controller_16 = new ResKey("Controller_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Controller_16.png"),
            new Tuple<int, string>(134, "Controller_16.svg")
        });

        /// <summary>
        /// CopyToController_16 lists the standard PNG and SVG pair, both with the _16 suffix.
        /// </summary>
        public static readonly ResKey CopyToController_16 = new ResKey("CopyToController_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "CopyToController_16.png"),
            new Tuple<int, string>(134, "CopyToController_16.svg")
        });

        /// <summary>
        /// The Dbg_ keys mix sizes. Dbg_Anchor is 16 by 16, while Dbg_Breakpoint,
        /// Dbg_BreakpointDisabled and Dbg_CurrentPos pass 28 by 28, and only the two breakpoint
        /// keys have _16 variants.
        /// </summary>
        public static readonly ResKey Dbg_Anchor = new ResKey("Dbg_Anchor", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Dbg_Anchor.png"),
            new Tuple<int, string>(134, "Dbg_Anchor.svg")
        });
        /// <summary>
        /// Dbg_Breakpoint passes 28 and 28, a size that also appears on ProhibitedIcon24.
        /// </summary>
        public static readonly ResKey Dbg_Breakpoint = new ResKey("Dbg_Breakpoint", typeof(IconSet), 28, 28, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Dbg_Breakpoint.png"),
            new Tuple<int, string>(134, "Dbg_Breakpoint.svg")
        });
        /// <summary>
        /// Dbg_BreakpointDisabled is the 28 by 28 partner of Dbg_Breakpoint, with its own files.
        /// </summary>
        public static readonly ResKey Dbg_BreakpointDisabled = new ResKey("Dbg_BreakpointDisabled", typeof(IconSet), 28, 28, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Dbg_BreakpointDisabled.png"),
            new Tuple<int, string>(134, "Dbg_BreakpointDisabled.svg")
        });
        /// <summary>
        /// This _16 key lists files with the _16 suffix and shares nothing with the 28 by 28
        /// Dbg_BreakpointDisabled.
        /// </summary>
        public static readonly ResKey Dbg_BreakpointDisabled_16 = new ResKey("Dbg_BreakpointDisabled_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Dbg_BreakpointDisabled_16.png"),
            new Tuple<int, string>(134, "Dbg_BreakpointDisabled_16.svg")
        });
        /// <summary>
        /// Dbg_Breakpoint_16 is the small partner of Dbg_Breakpoint. Its id and files all carry
        /// _16.
        /// </summary>
        public static readonly ResKey Dbg_Breakpoint_16 = new ResKey("Dbg_Breakpoint_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Dbg_Breakpoint_16.png"),
            new Tuple<int, string>(134, "Dbg_Breakpoint_16.svg")
        });
        /// <summary>
        /// Dbg_CurrentPos has no _16 variant in this class. ProgramCurrentDebugPosIcon further down
        /// is a separate 16 by 16 key.
        /// </summary>
        public static readonly ResKey Dbg_CurrentPos = new ResKey("Dbg_CurrentPos", typeof(IconSet), 28, 28, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Dbg_CurrentPos.png"),
            new Tuple<int, string>(134, "Dbg_CurrentPos.svg")
        });

        /// <summary>
        /// DebugInfo_16 follows the standard two-pair form at 16 by 16.
        /// </summary>
        public static readonly ResKey DebugInfo_16 = new ResKey("DebugInfo_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "DebugInfo_16.png"),
            new Tuple<int, string>(134, "DebugInfo_16.svg")
        });

        /// <summary>
        /// Delete16 lists three pairs: its own PNG, Delete24.png under 144, and Delete16.svg under
        /// 201. Delete24.png is also the first file of Delete24.
        /// </summary>
        public static readonly ResKey Delete16 = new ResKey("Delete16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Delete16.png"),
            new Tuple<int, string>(144, "Delete24.png"),
            new Tuple<int, string>(201, "Delete16.svg")
        });
        /// <summary>
        /// Delete24 lists Delete24.png, shared with Delete16, and its own Delete24.svg.
        /// </summary>
        public static readonly ResKey Delete24 = new ResKey("Delete24", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Delete24.png"),
            new Tuple<int, string>(134, "Delete24.svg")
        });
        /// <summary>
        /// DeleteAll24 and DeleteOlder24 exist only at 24 by 24 and share nothing with the Delete
        /// pair.
        /// </summary>
        public static readonly ResKey DeleteAll24 = new ResKey("DeleteAll24", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "DeleteAll24.png"),
            new Tuple<int, string>(134, "DeleteAll24.svg")
        });
        /// <summary>
        /// DeleteOlder24 mirrors DeleteAll24's integers and file layout.
        /// </summary>
        public static readonly ResKey DeleteOlder24 = new ResKey("DeleteOlder24", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "DeleteOlder24.png"),
            new Tuple<int, string>(134, "DeleteOlder24.svg")
        });

        /// <summary>
        /// The unsized DigitalIO key passes 24 and 24, the same as AnalogueIO. The small variant
        /// carries _16.
        /// </summary>
        public static readonly ResKey DigitalIO = new ResKey("DigitalIO", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "DigitalIO.png"),
            new Tuple<int, string>(134, "DigitalIO.svg")
        });
        /// <summary>
        /// DigitalIO_16 is separate from DigitalIO_Descriptions_16 and DigitalIO_Blocks_16, which
        /// are declared near the end of the class.
        /// </summary>
        public static readonly ResKey DigitalIO_16 = new ResKey("DigitalIO_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "DigitalIO_16.png"),
            new Tuple<int, string>(134, "DigitalIO_16.svg")
        });

        /// <summary>
        /// The DisplayAs keys are 16 by 16. The ASCII, Float and HEX keys use file names equal to
        /// the key, while DisplayAsBinary and DisplayAsOctal point at files with a _16 suffix.
        /// </summary>
        public static readonly ResKey DisplayAsASCII = new ResKey("DisplayAsASCII", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "DisplayAsASCII.png"),
            new Tuple<int, string>(134, "DisplayAsASCII.svg")
        });

        /// <summary>
        /// DisplayAsFloat uses file names that match the key exactly.
        /// </summary>
        public static readonly ResKey DisplayAsFloat = new ResKey("DisplayAsFloat", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "DisplayAsFloat.png"),
            new Tuple<int, string>(134, "DisplayAsFloat.svg")
        });

        /// <summary>
        /// DisplayAsHEX keeps the upper-case HEX in its id and in both file names.
        /// </summary>
        public static readonly ResKey DisplayAsHEX = new ResKey("DisplayAsHEX", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "DisplayAsHEX.png"),
            new Tuple<int, string>(134, "DisplayAsHEX.svg")
        });

        /// <summary>
        /// The key is named DisplayAsBinary, but both of its files end in _16. A search on the key
        /// name finds the field but not the images.
        /// </summary>
        public static readonly ResKey DisplayAsBinary = new ResKey("DisplayAsBinary", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "DisplayAsBinary_16.png"),
            new Tuple<int, string>(134, "DisplayAsBinary_16.svg")
        });

        /// <summary>
        /// DisplayAsOctal has the same naming split as DisplayAsBinary: the id has no suffix and
        /// the files carry _16.
        /// </summary>
        public static readonly ResKey DisplayAsOctal = new ResKey("DisplayAsOctal", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "DisplayAsOctal_16.png"),
            new Tuple<int, string>(134, "DisplayAsOctal_16.svg")
        });

        /// <summary>
        /// DisplayCommentSections is a 16 by 16 key with two pairs named after it.
        /// </summary>
        public static readonly ResKey DisplayCommentSections = new ResKey("DisplayCommentSections", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "DisplayCommentSections.png"),
            new Tuple<int, string>(134, "DisplayCommentSections.svg")
        });

        /// <summary>
        /// DownIcon16 has the three-pair form shared by UpIcon16, LeftIcon16 and RightIcon16: its
        /// own PNG, the 24 PNG under 144, and its own 16 SVG under 201.
        /// </summary>
        public static readonly ResKey DownIcon16 = new ResKey("DownIcon16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "DownIcon16.png"),
            new Tuple<int, string>(144, "DownIcon24.png"),
            new Tuple<int, string>(201, "DownIcon16.svg")
        });
        /// <summary>
        /// DownIcon24 holds the PNG that DownIcon16 borrows, plus a 24 SVG that DownIcon16 does not
        /// list.
        /// </summary>
        public static readonly ResKey DownIcon24 = new ResKey("DownIcon24", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "DownIcon24.png"),
            new Tuple<int, string>(134, "DownIcon24.svg")
        });

        /// <summary>
        /// DownloadAndInstallGreen16 and its WGlow variant are separate keys with separate files.
        /// </summary>
        public static readonly ResKey DownloadAndInstallGreen16 = new ResKey("DownloadAndInstallGreen16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "DownloadAndInstallGreen16.png"),
            new Tuple<int, string>(134, "DownloadAndInstallGreen16.svg")
        });

        /// <summary>
        /// The WGlow key lists its own PNG and SVG and does not reuse DownloadAndInstallGreen16's
        /// files.
        /// </summary>
        public static readonly ResKey DownloadAndInstallGreenWGlow16 = new ResKey("DownloadAndInstallGreenWGlow16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "DownloadAndInstallGreenWGlow16.png"),
            new Tuple<int, string>(134, "DownloadAndInstallGreenWGlow16.svg")
        });

        /// <summary>
        /// Drag16 is a plain two-pair 16 by 16 key.
        /// </summary>
        public static readonly ResKey Drag16 = new ResKey("Drag16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Drag16.png"),
            new Tuple<int, string>(134, "Drag16.svg")
        });

        /// <summary>
        /// DrivesDisabled and DrivesEnabled are 24 by 24 and carry no size in their names.
        /// </summary>
        public static readonly ResKey DrivesDisabled = new ResKey("DrivesDisabled", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "DrivesDisabled.png"),
            new Tuple<int, string>(134, "DrivesDisabled.svg")
        });
        /// <summary>
        /// DrivesEnabled mirrors DrivesDisabled in integers and layout.
        /// </summary>
        public static readonly ResKey DrivesEnabled = new ResKey("DrivesEnabled", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "DrivesEnabled.png"),
            new Tuple<int, string>(134, "DrivesEnabled.svg")
        });

        /// <summary>
        /// From EditBookmarkIcon through EditUndo the Edit keys are 16 by 16 with exactly two
        /// pairs, apart from EditSelectAll, which passes 19 and 18.
        /// </summary>
        public static readonly ResKey EditBookmarkIcon = new ResKey("EditBookmarkIcon", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "EditBookmarkIcon.png"),
            new Tuple<int, string>(134, "EditBookmarkIcon.svg")
        });

        /// <summary>
        /// EditBookmarksRemoveAllIcon and EditClearAllBookmarksIcon are two distinct keys with
        /// similar names and separate files.
        /// </summary>
        public static readonly ResKey EditBookmarksRemoveAllIcon = new ResKey("EditBookmarksRemoveAllIcon", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "EditBookmarksRemoveAllIcon.png"),
            new Tuple<int, string>(134, "EditBookmarksRemoveAllIcon.svg")
        });

        /// <summary>
        /// EditClearAllBookmarksIcon puts "Clear" before "All", unlike the key above, so searches
        /// must use the exact spelling.
        /// </summary>
        public static readonly ResKey EditClearAllBookmarksIcon = new ResKey("EditClearAllBookmarksIcon", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "EditClearAllBookmarksIcon.png"),
            new Tuple<int, string>(134, "EditClearAllBookmarksIcon.svg")
        });

        /// <summary>
        /// EditCopyIcon, EditCutIcon and EditPasteIcon share the Icon suffix. EditRedo and EditUndo
        /// do not.
        /// </summary>
        public static readonly ResKey EditCopyIcon = new ResKey("EditCopyIcon", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "EditCopyIcon.png"),
            new Tuple<int, string>(134, "EditCopyIcon.svg")
        });

        /// <summary>
        /// EditCutIcon lists its own PNG and SVG.
        /// </summary>
        public static readonly ResKey EditCutIcon = new ResKey("EditCutIcon", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "EditCutIcon.png"),
            new Tuple<int, string>(134, "EditCutIcon.svg")
        });

        /// <summary>
        /// EditFindIcon is separate from QuickFind and FindInProject16, each of which has its own
        /// files.
        /// </summary>
        public static readonly ResKey EditFindIcon = new ResKey("EditFindIcon", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "EditFindIcon.png"),
            new Tuple<int, string>(134, "EditFindIcon.svg")
        });

        /// <summary>
        /// EditFindReplaceIcon is a two-pair 16 by 16 key named after its files.
        /// </summary>
        public static readonly ResKey EditFindReplaceIcon = new ResKey("EditFindReplaceIcon", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "EditFindReplaceIcon.png"),
            new Tuple<int, string>(134, "EditFindReplaceIcon.svg")
        });

        /// <summary>
        /// EditGoToIcon has the standard Edit layout.
        /// </summary>
        public static readonly ResKey EditGoToIcon = new ResKey("EditGoToIcon", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "EditGoToIcon.png"),
            new Tuple<int, string>(134, "EditGoToIcon.svg")
        });

        /// <summary>
        /// EditGridMode has no Icon suffix but the same integers as the other Edit keys.
        /// </summary>
        public static readonly ResKey EditGridMode = new ResKey("EditGridMode", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "EditGridMode.png"),
            new Tuple<int, string>(134, "EditGridMode.svg")
        });

        /// <summary>
        /// EditNextBookmarkIcon and EditPrevBookmarkIcon form a navigation pair with separate
        /// files.
        /// </summary>
        public static readonly ResKey EditNextBookmarkIcon = new ResKey("EditNextBookmarkIcon", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "EditNextBookmarkIcon.png"),
            new Tuple<int, string>(134, "EditNextBookmarkIcon.svg")
        });

        /// <summary>
        /// EditPasteIcon completes the copy, cut and paste trio.
        /// </summary>
        public static readonly ResKey EditPasteIcon = new ResKey("EditPasteIcon", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "EditPasteIcon.png"),
            new Tuple<int, string>(134, "EditPasteIcon.svg")
        });

        /// <summary>
        /// EditPrevBookmarkIcon mirrors EditNextBookmarkIcon.
        /// </summary>
        public static readonly ResKey EditPrevBookmarkIcon = new ResKey("EditPrevBookmarkIcon", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "EditPrevBookmarkIcon.png"),
            new Tuple<int, string>(134, "EditPrevBookmarkIcon.svg")
        });

        /// <summary>
        /// EditRedo and EditUndo carry neither Icon nor a size in their names.
        /// </summary>
        public static readonly ResKey EditRedo = new ResKey("EditRedo", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "EditRedo.png"),
            new Tuple<int, string>(134, "EditRedo.svg")
        });

        /// <summary>
        /// EditSelectAll passes 19 and 18, the same pair ShowAllItems uses. SelectAll24 further
        /// down is a different 24 by 24 key with its own files.
        /// </summary>
        public static readonly ResKey EditSelectAll = new ResKey("EditSelectAll", typeof(IconSet), 19, 18, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "EditSelectAll.png"),
            new Tuple<int, string>(134, "EditSelectAll.svg")
        });

        /// <summary>
        /// EditUndo is the last of the Edit run.
        /// </summary>
        public static readonly ResKey EditUndo = new ResKey("EditUndo", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "EditUndo.png"),
            new Tuple<int, string>(134, "EditUndo.svg")
        });

        /// <summary>
        /// Empty_16 still lists a PNG and an SVG, so it names real files like any other key.
        /// </summary>
        public static readonly ResKey Empty_16 = new ResKey("Empty_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Empty_16.png"),
            new Tuple<int, string>(134, "Empty_16.svg")
        });

        /// <summary>
        /// Encoder_16 and Encoder_24 keep separate PNGs and SVGs and do not cross-reference each
        /// other.
        /// </summary>
        public static readonly ResKey Encoder_16 = new ResKey("Encoder_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Encoder_16.png"),
            new Tuple<int, string>(134, "Encoder_16.svg")
        });
        /// <summary>
        /// Encoder_24 has only the two-pair form, unlike Ethercat_16, which borrows from its 24
        /// sibling.
        /// </summary>
        public static readonly ResKey Encoder_24 = new ResKey("Encoder_24", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Encoder_24.png"),
            new Tuple<int, string>(134, "Encoder_24.svg")
        });

        /// <summary>
        /// Ethercat_16 lists Ethercat_24.png under 144, the file Ethercat_24 lists first, and its
        /// own 16 SVG under 201.
        /// </summary>
        public static readonly ResKey Ethercat_16 = new ResKey("Ethercat_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Ethercat_16.png"),
            new Tuple<int, string>(144, "Ethercat_24.png"),
            new Tuple<int, string>(201, "Ethercat_16.svg")
        });
        /// <summary>
        /// Ethercat_24 lists the PNG that Ethercat_16 also uses and its own SVG.
        /// </summary>
        public static readonly ResKey Ethercat_24 = new ResKey("Ethercat_24", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Ethercat_24.png"),
            new Tuple<int, string>(134, "Ethercat_24.svg")
        });

        /// <summary>
        /// EventActionOn has no Off counterpart in this class.
        /// </summary>
        public static readonly ResKey EventActionOn = new ResKey("EventActionOn", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "EventActionOn.png"),
            new Tuple<int, string>(134, "EventActionOn.svg")
        });

        /// <summary>
        /// ExpandCollapse passes 13 and 13, like AutoHide, and is distinct from the separate
        /// Collapsed and Expanded keys.
        /// </summary>
        public static readonly ResKey ExpandCollapse = new ResKey("ExpandCollapse", typeof(IconSet), 13, 13, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ExpandCollapse.png"),
            new Tuple<int, string>(134, "ExpandCollapse.svg")
        });

        /// <summary>
        /// Expanded is the 16 by 16 partner of Collapsed.
        /// </summary>
        public static readonly ResKey Expanded = new ResKey("Expanded", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Expanded.png"),
            new Tuple<int, string>(134, "Expanded.svg")
        });

        /// <summary>
        /// ExportDescriptions16 pairs with ImportDescriptions16 further down, and each has its own
        /// files.
        /// </summary>
        public static readonly ResKey ExportDescriptions16 = new ResKey("ExportDescriptions16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ExportDescriptions16.png"),
            new Tuple<int, string>(134, "ExportDescriptions16.svg")
        });

        /// <summary>
        /// ExportIcon is distinct from ProgramExport16 and ProgramExport24 and shares no file with
        /// them.
        /// </summary>
        public static readonly ResKey ExportIcon = new ResKey("ExportIcon", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ExportIcon.png"),
            new Tuple<int, string>(134, "ExportIcon.svg")
        });

        /// <summary>
        /// Expression is a two-pair 16 by 16 key.
        /// </summary>
        public static readonly ResKey Expression = new ResKey("Expression", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Expression.png"),
            new Tuple<int, string>(134, "Expression.svg")
        });

        /// <summary>
        /// The files here use an underscore (ExternalDevices_16.png, ExternalDevices_24.png) that
        /// the field and id do not. The unsized ExternalDevices.svg under 201 is shared with
        /// ExternalDevices24.
        /// </summary>
        public static readonly ResKey ExternalDevices16 = new ResKey("ExternalDevices16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ExternalDevices_16.png"),
            new Tuple<int, string>(144, "ExternalDevices_24.png"),
            new Tuple<int, string>(201, "ExternalDevices.svg")
        });
        /// <summary>
        /// ExternalDevices24 lists the underscored 24 PNG and the shared unsized SVG.
        /// </summary>
        public static readonly ResKey ExternalDevices24 = new ResKey("ExternalDevices24", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ExternalDevices_24.png"),
            new Tuple<int, string>(134, "ExternalDevices.svg")
        });

        /// <summary>
        /// The field is named File. Inside this class the simple name File binds to this field
        /// before any type, so code added here that means System.IO.File has to write the type's
        /// full name.
        /// </summary>
        public static readonly ResKey File = new ResKey("File", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "File.png"),
            new Tuple<int, string>(134, "File.svg")
        });

        /// <summary>
        /// FindInProject16 lists the standard two pairs.
        /// </summary>
        public static readonly ResKey FindInProject16 = new ResKey("FindInProject16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "FindInProject16.png"),
            new Tuple<int, string>(134, "FindInProject16.svg")
        });

        /// <summary>
        /// FolderNew_16 and the FolderOpen keys carry an underscore before the size in both id and
        /// files.
        /// </summary>
        public static readonly ResKey FolderNew_16 = new ResKey("FolderNew_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "FolderNew_16.png"),
            new Tuple<int, string>(134, "FolderNew_16.svg")
        });

        /// <summary>
        /// FolderOpen_16 and FolderOpen_24 each list their own files and share none.
        /// </summary>
        public static readonly ResKey FolderOpen_16 = new ResKey("FolderOpen_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "FolderOpen_16.png"),
            new Tuple<int, string>(134, "FolderOpen_16.svg")
        });
        /// <summary>
        /// FolderOpen_24 is the 24 by 24 variant.
        /// </summary>
        public static readonly ResKey FolderOpen_24 = new ResKey("FolderOpen_24", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "FolderOpen_24.png"),
            new Tuple<int, string>(134, "FolderOpen_24.svg")
        });

        /// <summary>
        /// FolderWithDocs_16 has the standard layout.
        /// </summary>
        public static readonly ResKey FolderWithDocs_16 = new ResKey("FolderWithDocs_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "FolderWithDocs_16.png"),
            new Tuple<int, string>(134, "FolderWithDocs_16.svg")
        });

        /// <summary>
        /// FontBold_16, FontItalic_16, FontStrikeout_16 and FontUnderline_16 form a style set.
        /// FontHS, between them, carries no size suffix.
        /// </summary>
        public static readonly ResKey FontBold_16 = new ResKey("FontBold_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "FontBold_16.png"),
            new Tuple<int, string>(134, "FontBold_16.svg")
        });

        /// <summary>
        /// FontHS passes 16 and 16 and has files named FontHS.
        /// </summary>
        public static readonly ResKey FontHS = new ResKey("FontHS", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "FontHS.png"),
            new Tuple<int, string>(134, "FontHS.svg")
        });

        /// <summary>
        /// FontItalic_16 has the same shape as FontBold_16.
        /// </summary>
        public static readonly ResKey FontItalic_16 = new ResKey("FontItalic_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "FontItalic_16.png"),
            new Tuple<int, string>(134, "FontItalic_16.svg")
        });

        /// <summary>
        /// FontStrikeout_16 is part of the font style set.
        /// </summary>
        public static readonly ResKey FontStrikeout_16 = new ResKey("FontStrikeout_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "FontStrikeout_16.png"),
            new Tuple<int, string>(134, "FontStrikeout_16.svg")
        });

        /// <summary>
        /// FontUnderline_16 is the last of the font style set.
        /// </summary>
        public static readonly ResKey FontUnderline_16 = new ResKey("FontUnderline_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "FontUnderline_16.png"),
            new Tuple<int, string>(134, "FontUnderline_16.svg")
        });

        /// <summary>
        /// Function16 is a two-pair 16 by 16 key.
        /// </summary>
        public static readonly ResKey Function16 = new ResKey("Function16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Function16.png"),
            new Tuple<int, string>(134, "Function16.svg")
        });

        /// <summary>
        /// GreenArrow passes 14 and 14, as do RedRightArrow14 and Tick_OK14.
        /// </summary>
        public static readonly ResKey GreenArrow = new ResKey("GreenArrow", typeof(IconSet), 14, 14, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "GreenArrow.png"),
            new Tuple<int, string>(134, "GreenArrow.svg")
        });

        /// <summary>
        /// Hand_16 lists its own files.
        /// </summary>
        public static readonly ResKey Hand_16 = new ResKey("Hand_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Hand_16.png"),
            new Tuple<int, string>(134, "Hand_16.svg")
        });

        /// <summary>
        /// Help passes 24 and 24 with no size in its name.
        /// </summary>
        public static readonly ResKey Help = new ResKey("Help", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Help.png"),
            new Tuple<int, string>(134, "Help.svg")
        });

        /// <summary>
        /// Hidden16 lists its own PNG, Hidden24.png under 144 and Hidden16.svg under 201.
        /// </summary>
        public static readonly ResKey Hidden16 = new ResKey("Hidden16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Hidden16.png"),
            new Tuple<int, string>(144, "Hidden24.png"),
            new Tuple<int, string>(201, "Hidden16.svg")
        });
        /// <summary>
        /// Hidden24 lists its own PNG and then names Hidden16.svg under 201, so both Hidden keys
        /// point at the same vector file.
        /// </summary>
        public static readonly ResKey Hidden24 = new ResKey("Hidden24", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Hidden24.png"),
            new Tuple<int, string>(201, "Hidden16.svg")
        });

        /// <summary>
        /// HideFilters_16 pairs with ShowFilters_16 further down.
        /// </summary>
        public static readonly ResKey HideFilters_16 = new ResKey("HideFilters_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "HideFilters_16.png"),
            new Tuple<int, string>(134, "HideFilters_16.svg")
        });

        /// <summary>
        /// HighlightExecutionLine has no size in its name and passes 16 and 16.
        /// </summary>
        public static readonly ResKey HighlightExecutionLine = new ResKey("HighlightExecutionLine", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "HighlightExecutionLine.png"),
            new Tuple<int, string>(134, "HighlightExecutionLine.svg")
        });

        /// <summary>
        /// ImportDescriptions16 is the partner of ExportDescriptions16.
        /// </summary>
        public static readonly ResKey ImportDescriptions16 = new ResKey("ImportDescriptions16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ImportDescriptions16.png"),
            new Tuple<int, string>(134, "ImportDescriptions16.svg")
        });

        /// <summary>
        /// InfoCollapseIcon16 and InfoExpandIcon16 are a matching pair with separate files.
        /// </summary>
        public static readonly ResKey InfoCollapseIcon16 = new ResKey("InfoCollapseIcon16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "InfoCollapseIcon16.png"),
            new Tuple<int, string>(134, "InfoCollapseIcon16.svg")
        });

        /// <summary>
        /// InfoExpandIcon16 mirrors InfoCollapseIcon16.
        /// </summary>
        public static readonly ResKey InfoExpandIcon16 = new ResKey("InfoExpandIcon16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "InfoExpandIcon16.png"),
            new Tuple<int, string>(134, "InfoExpandIcon16.svg")
        });

        /// <summary>
        /// Info_icon passes 48 and 48, while Info_iconSmall passes 16 and 16. Here the size is
        /// marked by "Small" instead of a number, and both names keep a lower-case "icon".
        /// </summary>
        public static readonly ResKey Info_icon = new ResKey("Info_icon", typeof(IconSet), 48, 48, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Info_icon.png"),
            new Tuple<int, string>(134, "Info_icon.svg")
        });
        /// <summary>
        /// Info_iconSmall is the 16 by 16 partner of Info_icon.
        /// </summary>
        public static readonly ResKey Info_iconSmall = new ResKey("Info_iconSmall", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Info_iconSmall.png"),
            new Tuple<int, string>(134, "Info_iconSmall.svg")
        });

        /// <summary>
        /// JogAxesArrowMinus passes 18 and 18 with no size in its name, and its 32 variant carries
        /// the suffix.
        /// </summary>
        public static readonly ResKey JogAxesArrowMinus = new ResKey("JogAxesArrowMinus", typeof(IconSet), 18, 18, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "JogAxesArrowMinus.png"),
            new Tuple<int, string>(134, "JogAxesArrowMinus.svg")
        });
        /// <summary>
        /// JogAxesArrowMinus32 passes 32 and 32 and lists files with the 32 suffix.
        /// </summary>
        public static readonly ResKey JogAxesArrowMinus32 = new ResKey("JogAxesArrowMinus32", typeof(IconSet), 32, 32, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "JogAxesArrowMinus32.png"),
            new Tuple<int, string>(134, "JogAxesArrowMinus32.svg")
        });

        /// <summary>
        /// JogAxesArrowPlus mirrors JogAxesArrowMinus at 18 by 18.
        /// </summary>
        public static readonly ResKey JogAxesArrowPlus = new ResKey("JogAxesArrowPlus", typeof(IconSet), 18, 18, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "JogAxesArrowPlus.png"),
            new Tuple<int, string>(134, "JogAxesArrowPlus.svg")
        });
        /// <summary>
        /// JogAxesArrowPlus32 is the 32 by 32 partner.
        /// </summary>
        public static readonly ResKey JogAxesArrowPlus32 = new ResKey("JogAxesArrowPlus32", typeof(IconSet), 32, 32, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "JogAxesArrowPlus32.png"),
            new Tuple<int, string>(134, "JogAxesArrowPlus32.svg")
        });

        /// <summary>
        /// JogAxes_16 is the 16 by 16 key for the jog group and is separate from the arrow keys.
        /// </summary>
        public static readonly ResKey JogAxes_16 = new ResKey("JogAxes_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "JogAxes_16.png"),
            new Tuple<int, string>(134, "JogAxes_16.svg")
        });

        /// <summary>
        /// JumpScope is distinct from Scope_24 and has its own files.
        /// </summary>
        public static readonly ResKey JumpScope = new ResKey("JumpScope", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "JumpScope.png"),
            new Tuple<int, string>(134, "JumpScope.svg")
        });

        /// <summary>
        /// KbdKey16 lists the standard two pairs.
        /// </summary>
        public static readonly ResKey KbdKey16 = new ResKey("KbdKey16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "KbdKey16.png"),
            new Tuple<int, string>(134, "KbdKey16.svg")
        });

        /// <summary>
        /// LeftIcon16 has the three-pair direction layout, borrowing LeftIcon24.png under 144.
        /// </summary>
        public static readonly ResKey LeftIcon16 = new ResKey("LeftIcon16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "LeftIcon16.png"),
            new Tuple<int, string>(144, "LeftIcon24.png"),
            new Tuple<int, string>(201, "LeftIcon16.svg")
        });
        /// <summary>
        /// LeftIcon24 holds the PNG that LeftIcon16 borrows, plus its own SVG.
        /// </summary>
        public static readonly ResKey LeftIcon24 = new ResKey("LeftIcon24", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "LeftIcon24.png"),
            new Tuple<int, string>(134, "LeftIcon24.svg")
        });

        /// <summary>
        /// Link10 passes 10 and 10, one of the 10 by 10 keys with Locked_10, MemoryCard_overlay,
        /// NoEnter_10, UnLocked_10 and Warning_10.
        /// </summary>
        public static readonly ResKey Link10 = new ResKey("Link10", typeof(IconSet), 10, 10, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Link10.png"),
            new Tuple<int, string>(134, "Link10.svg")
        });

        /// <summary>
        /// Locked has no size in its name and passes 16 and 16. Locked_10 is the smaller variant.
        /// </summary>
        public static readonly ResKey Locked = new ResKey("Locked", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Locked.png"),
            new Tuple<int, string>(134, "Locked.svg")
        });
        /// <summary>
        /// Locked_10 lists files with the _10 suffix.
        /// </summary>
        public static readonly ResKey Locked_10 = new ResKey("Locked_10", typeof(IconSet), 10, 10, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Locked_10.png"),
            new Tuple<int, string>(134, "Locked_10.svg")
        });

        /// <summary>
        /// MakeBigger_16 and MakeSmaller_16 are a pair with separate files.
        /// </summary>
        public static readonly ResKey MakeBigger_16 = new ResKey("MakeBigger_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "MakeBigger_16.png"),
            new Tuple<int, string>(134, "MakeBigger_16.svg")
        });

        /// <summary>
        /// MakeSmaller_16 mirrors MakeBigger_16.
        /// </summary>
        public static readonly ResKey MakeSmaller_16 = new ResKey("MakeSmaller_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "MakeSmaller_16.png"),
            new Tuple<int, string>(134, "MakeSmaller_16.svg")
        });

        /// <summary>
        /// MemoryCard_overlay writes "overlay" in lower case while AddGreen8_Overlay and
        /// Add8_Overlay capitalize it, and the id and file names keep that casing.
        /// </summary>
        public static readonly ResKey MemoryCard_overlay = new ResKey("MemoryCard_overlay", typeof(IconSet), 10, 10, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "MemoryCard_overlay.png"),
            new Tuple<int, string>(134, "MemoryCard_overlay.svg")
        });

        /// <summary>
        /// Menu12 passes 12 and 12, a size no other key in this class uses.
        /// </summary>
        public static readonly ResKey Menu12 = new ResKey("Menu12", typeof(IconSet), 12, 12, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Menu12.png"),
            new Tuple<int, string>(134, "Menu12.svg")
        });

        /// <summary>
        /// Merge_16 lists the standard pairs.
        /// </summary>
        public static readonly ResKey Merge_16 = new ResKey("Merge_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Merge_16.png"),
            new Tuple<int, string>(134, "Merge_16.svg")
        });

        /// <summary>
        /// MidIcons16 follows BigIcons16: it borrows MidIcons24.png under 144 and names an unsized
        /// SVG under 201, and no MidIcons24 key is declared here.
        /// </summary>
        public static readonly ResKey MidIcons16 = new ResKey("MidIcons16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "MidIcons16.png"),
            new Tuple<int, string>(144, "MidIcons24.png"),
            new Tuple<int, string>(201, "MidIcons.svg")
        });

        /// <summary>
        /// Monitor_24 exists only at 24 by 24.
        /// </summary>
        public static readonly ResKey Monitor_24 = new ResKey("Monitor_24", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Monitor_24.png"),
            new Tuple<int, string>(134, "Monitor_24.svg")
        });

        /// <summary>
        /// MotionStop24 is a 24 by 24 key with its own files.
        /// </summary>
        public static readonly ResKey MotionStop24 = new ResKey("MotionStop24", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "MotionStop24.png"),
            new Tuple<int, string>(134, "MotionStop24.svg")
        });

        /// <summary>
        /// MouseLB16, MouseMB16 and MouseRB16 are three parallel 16 by 16 keys.
        /// </summary>
        public static readonly ResKey MouseLB16 = new ResKey("MouseLB16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "MouseLB16.png"),
            new Tuple<int, string>(134, "MouseLB16.svg")
        });

        /// <summary>
        /// MouseMB16 is the middle of the three mouse keys.
        /// </summary>
        public static readonly ResKey MouseMB16 = new ResKey("MouseMB16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "MouseMB16.png"),
            new Tuple<int, string>(134, "MouseMB16.svg")
        });

        /// <summary>
        /// MouseRB16 completes the mouse set.
        /// </summary>
        public static readonly ResKey MouseRB16 = new ResKey("MouseRB16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "MouseRB16.png"),
            new Tuple<int, string>(134, "MouseRB16.svg")
        });

        public static readonly ResKey MoveDown_16 = new ResKey("MoveDown_16", typeof(IconSet), 18, 18, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "MoveDown_16.png"),
            new Tuple<int, string>(134, "MoveDown_16.svg")
        });

        /// <summary>
        /// MultipleRightIcon16 is separate from RightIcon16 and shares no file with it.
        /// </summary>
        public static readonly ResKey MultipleRightIcon16 = new ResKey("MultipleRightIcon16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "MultipleRightIcon16.png"),
            new Tuple<int, string>(134, "MultipleRightIcon16.svg")
        });

        /// <summary>
        /// NoEnter_10 has five pairs, as does ProgramStopAll_16: its own PNG under 96,
        /// NoEnter_12.png under 120, then NoEnter_16.svg under 144, 196 and 235. One vector file
        /// therefore stands behind the three highest integers.
        /// </summary>
        public static readonly ResKey NoEnter_10 = new ResKey("NoEnter_10", typeof(IconSet), 10, 10, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "NoEnter_10.png"),
            new Tuple<int, string>(120, "NoEnter_12.png"),
            new Tuple<int, string>(144, "NoEnter_16.svg"),
            new Tuple<int, string>(196, "NoEnter_16.svg"),
            new Tuple<int, string>(235, "NoEnter_16.svg")
        });
        /// <summary>
        /// NoEnter_16 lists NoEnter_16.png and the NoEnter_16.svg that NoEnter_10 also reuses.
        /// </summary>
        public static readonly ResKey NoEnter_16 = new ResKey("NoEnter_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "NoEnter_16.png"),
            new Tuple<int, string>(134, "NoEnter_16.svg")
        });
        /// <summary>
        /// NoEnter_48 has its own 48 files, shared with neither smaller key.
        /// </summary>
        public static readonly ResKey NoEnter_48 = new ResKey("NoEnter_48", typeof(IconSet), 48, 48, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "NoEnter_48.png"),
            new Tuple<int, string>(134, "NoEnter_48.svg")
        });

        /// <summary>
        /// NoIcons16 completes the BigIcons, MidIcons and SmallIcons set with the same three-pair
        /// layout.
        /// </summary>
        public static readonly ResKey NoIcons16 = new ResKey("NoIcons16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "NoIcons16.png"),
            new Tuple<int, string>(144, "NoIcons24.png"),
            new Tuple<int, string>(201, "NoIcons.svg")
        });

        /// <summary>
        /// OkSignGH_16 and OkSignG_16 differ by one letter in the id and files and are separate
        /// keys.
        /// </summary>
        public static readonly ResKey OkSignGH_16 = new ResKey("OkSignGH_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "OkSignGH_16.png"),
            new Tuple<int, string>(134, "OkSignGH_16.svg")
        });
        /// <summary>
        /// OkSignG_16 is declared after OkSignGH_16 but stands on its own.
        /// </summary>
        public static readonly ResKey OkSignG_16 = new ResKey("OkSignG_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "OkSignG_16.png"),
            new Tuple<int, string>(134, "OkSignG_16.svg")
        });

        /// <summary>
        /// Package_32 passes 32 and 32.
        /// </summary>
        public static readonly ResKey Package_32 = new ResKey("Package_32", typeof(IconSet), 32, 32, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Package_32.png"),
            new Tuple<int, string>(134, "Package_32.svg")
        });

        /// <summary>
        /// Pan, Pan16 and Pan_Dark form a group, like Rotate, Zoom, ZoomAll and ZoomRect. The
        /// unsized name is 24 by 24 and the _Dark variant is a separate key with its own files, and
        /// nothing in this class chooses between them.
        /// </summary>
        public static readonly ResKey Pan = new ResKey("Pan", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Pan.png"),
            new Tuple<int, string>(134, "Pan.svg")
        });

        /// <summary>
        /// Pan16 is the 16 by 16 variant with its own files.
        /// </summary>
        public static readonly ResKey Pan16 = new ResKey("Pan16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Pan16.png"),
            new Tuple<int, string>(134, "Pan16.svg")
        });

        /// <summary>
        /// Pan_Dark passes 24 and 24, the same as Pan.
        /// </summary>
        public static readonly ResKey Pan_Dark = new ResKey("Pan_Dark", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Pan_Dark.png"),
            new Tuple<int, string>(134, "Pan_Dark.svg")
        });

        /// <summary>
        /// Parameters_24 exists only at 24 by 24.
        /// </summary>
        public static readonly ResKey Parameters_24 = new ResKey("Parameters_24", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Parameters_24.png"),
            new Tuple<int, string>(134, "Parameters_24.svg")
        });

        /// <summary>
        /// Pin16 and Pinned16 are distinct keys with separate files, and RedPin16 is a third.
        /// </summary>
        public static readonly ResKey Pin16 = new ResKey("Pin16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Pin16.png"),
            new Tuple<int, string>(134, "Pin16.svg")
        });

        /// <summary>
        /// Pinned16 is the partner of Pin16.
        /// </summary>
        public static readonly ResKey Pinned16 = new ResKey("Pinned16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Pinned16.png"),
            new Tuple<int, string>(134, "Pinned16.svg")
        });
        
        /// <summary>
        /// PlayBtn, PauseBtn and StopBtn are 24 by 24 and separate from the 16 by 16
        /// ProgramRunIcon, ProgramPauseIcon and ProgramStopIcon.
        /// </summary>
        public static readonly ResKey PlayBtn = new ResKey("PlayBtn", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "PlayBtn.png"),
            new Tuple<int, string>(134, "PlayBtn.svg")
        });
        
        /// <summary>
        /// PauseBtn has the same shape as PlayBtn.
        /// </summary>
        public static readonly ResKey PauseBtn = new ResKey("PauseBtn", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "PauseBtn.png"),
            new Tuple<int, string>(134, "PauseBtn.svg")
        });

        /// <summary>
        /// Port_16 lists the standard pairs.
        /// </summary>
        public static readonly ResKey Port_16 = new ResKey("Port_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Port_16.png"),
            new Tuple<int, string>(134, "Port_16.svg")
        });

        /// <summary>
        /// Power_16 lists the standard pairs.
        /// </summary>
        public static readonly ResKey Power_16 = new ResKey("Power_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Power_16.png"),
            new Tuple<int, string>(134, "Power_16.svg")
        });

        /// <summary>
        /// The A group (LightAOff, LightAError, LightAWarning, BlinkA, EnableA, EnableWithWarningA)
        /// and the B group below run in parallel: the same six state names, 16 by 16, two pairs
        /// each, with only the letter changing in ids and file names.
        /// </summary>
        public static readonly ResKey LightAOff_16 = new ResKey("LightAOff_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "LightAOff_16.png"),
            new Tuple<int, string>(134, "LightAOff_16.svg")
        });
        /// <summary>
        /// LightAError_16 is the error state of the A group.
        /// </summary>
        public static readonly ResKey LightAError_16 = new ResKey("LightAError_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "LightAError_16.png"),
            new Tuple<int, string>(134, "LightAError_16.svg")
        });
        /// <summary>
        /// LightAWarning_16 is the warning state of the A group.
        /// </summary>
        public static readonly ResKey LightAWarning_16 = new ResKey("LightAWarning_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "LightAWarning_16.png"),
            new Tuple<int, string>(134, "LightAWarning_16.svg")
        });
        /// <summary>
        /// BlinkA_16 is declared with the A lights even though its name starts with Blink.
        /// </summary>
        public static readonly ResKey BlinkA_16 = new ResKey("BlinkA_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "BlinkA_16.png"),
            new Tuple<int, string>(134, "BlinkA_16.svg")
        });
        /// <summary>
        /// EnableA_16 lists its own files.
        /// </summary>
        public static readonly ResKey EnableA_16 = new ResKey("EnableA_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "EnableA_16.png"),
            new Tuple<int, string>(134, "EnableA_16.svg")
        });
        /// <summary>
        /// EnableWithWarningA_16 is the last of the A group.
        /// </summary>
        public static readonly ResKey EnableWithWarningA_16 = new ResKey("EnableWithWarningA_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "EnableWithWarningA_16.png"),
            new Tuple<int, string>(134, "EnableWithWarningA_16.svg")
        });
        
        /// <summary>
        /// LightBOff_16 starts the B group, which mirrors the A group in order and layout.
        /// </summary>
        public static readonly ResKey LightBOff_16 = new ResKey("LightBOff_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "LightBOff_16.png"),
            new Tuple<int, string>(134, "LightBOff_16.svg")
        });
        /// <summary>
        /// LightBError_16 mirrors LightAError_16.
        /// </summary>
        public static readonly ResKey LightBError_16 = new ResKey("LightBError_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "LightBError_16.png"),
            new Tuple<int, string>(134, "LightBError_16.svg")
        });
        /// <summary>
        /// LightBWarning_16 mirrors LightAWarning_16.
        /// </summary>
        public static readonly ResKey LightBWarning_16 = new ResKey("LightBWarning_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "LightBWarning_16.png"),
            new Tuple<int, string>(134, "LightBWarning_16.svg")
        });
        /// <summary>
        /// BlinkB_16 mirrors BlinkA_16.
        /// </summary>
        public static readonly ResKey BlinkB_16 = new ResKey("BlinkB_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "BlinkB_16.png"),
            new Tuple<int, string>(134, "BlinkB_16.svg")
        });
        /// <summary>
        /// EnableB_16 mirrors EnableA_16.
        /// </summary>
        public static readonly ResKey EnableB_16 = new ResKey("EnableB_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "EnableB_16.png"),
            new Tuple<int, string>(134, "EnableB_16.svg")
        });
        /// <summary>
        /// EnableWithWarningB_16 ends the B group.
        /// </summary>
        public static readonly ResKey EnableWithWarningB_16 = new ResKey("EnableWithWarningB_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "EnableWithWarningB_16.png"),
            new Tuple<int, string>(134, "EnableWithWarningB_16.svg")
        });

        /// <summary>
        /// PrintIcon and PrintPageSetupIcon are 16 by 16 with separate files.
        /// </summary>
        public static readonly ResKey PrintIcon = new ResKey("PrintIcon", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "PrintIcon.png"),
            new Tuple<int, string>(134, "PrintIcon.svg")
        });

        /// <summary>
        /// PrintPageSetupIcon is the partner of PrintIcon.
        /// </summary>
        public static readonly ResKey PrintPageSetupIcon = new ResKey("PrintPageSetupIcon", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "PrintPageSetupIcon.png"),
            new Tuple<int, string>(134, "PrintPageSetupIcon.svg")
        });

        /// <summary>
        /// Process_16 lists the standard pairs.
        /// </summary>
        public static readonly ResKey Process_16 = new ResKey("Process_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Process_16.png"),
            new Tuple<int, string>(134, "Process_16.svg")
        });

        /// <summary>
        /// ProgSync24 is spelled Prog, not Program, and is 24 by 24.
        /// </summary>
        public static readonly ResKey ProgSync24 = new ResKey("ProgSync24", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgSync24.png"),
            new Tuple<int, string>(134, "ProgSync24.svg")
        });

        /// <summary>
        /// ProgramBASIC heads the BASIC keys. There are plain, Library, _48, Encrypted and
        /// EncryptedLibrary variants here, while the FastLibrary and EncryptedFastLibrary variants
        /// are declared near the end of the class.
        /// </summary>
        public static readonly ResKey ProgramBASIC = new ResKey("ProgramBASIC", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramBASIC.png"),
            new Tuple<int, string>(134, "ProgramBASIC.svg")
        });

        /// <summary>
        /// ProgramBASICLibrary is the library variant, with its own files.
        /// </summary>
        public static readonly ResKey ProgramBASICLibrary = new ResKey("ProgramBASICLibrary", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramBASICLibrary.png"),
            new Tuple<int, string>(134, "ProgramBASICLibrary.svg")
        });

        /// <summary>
        /// ProgramBASIC_48 passes 48 and 48, the large form of ProgramBASIC.
        /// </summary>
        public static readonly ResKey ProgramBASIC_48 = new ResKey("ProgramBASIC_48", typeof(IconSet), 48, 48, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramBASIC_48.png"),
            new Tuple<int, string>(134, "ProgramBASIC_48.svg")
        });

        /// <summary>
        /// ProgramBreakpointToggleIcon and ProgramBreakpointsIcon are separate from the
        /// Dbg_Breakpoint keys.
        /// </summary>
        public static readonly ResKey ProgramBreakpointToggleIcon = new ResKey("ProgramBreakpointToggleIcon", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramBreakpointToggleIcon.png"),
            new Tuple<int, string>(134, "ProgramBreakpointToggleIcon.svg")
        });

        /// <summary>
        /// ProgramBreakpointsIcon lists its own files.
        /// </summary>
        public static readonly ResKey ProgramBreakpointsIcon = new ResKey("ProgramBreakpointsIcon", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramBreakpointsIcon.png"),
            new Tuple<int, string>(134, "ProgramBreakpointsIcon.svg")
        });

        /// <summary>
        /// ProgramCompileIcon is separate from CompileCheckTool and CompileError.
        /// </summary>
        public static readonly ResKey ProgramCompileIcon = new ResKey("ProgramCompileIcon", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramCompileIcon.png"),
            new Tuple<int, string>(134, "ProgramCompileIcon.svg")
        });

        /// <summary>
        /// ProgramCopy has no Icon suffix and passes 16 and 16.
        /// </summary>
        public static readonly ResKey ProgramCopy = new ResKey("ProgramCopy", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramCopy.png"),
            new Tuple<int, string>(134, "ProgramCopy.svg")
        });

        /// <summary>
        /// ProgramCurrentDebugPosIcon is the 16 by 16 key, separate from the 28 by 28
        /// Dbg_CurrentPos.
        /// </summary>
        public static readonly ResKey ProgramCurrentDebugPosIcon = new ResKey("ProgramCurrentDebugPosIcon", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramCurrentDebugPosIcon.png"),
            new Tuple<int, string>(134, "ProgramCurrentDebugPosIcon.svg")
        });

        /// <summary>
        /// ProgramEC_EXTEND keeps an underscore and upper case in its id and file names.
        /// </summary>
        public static readonly ResKey ProgramEC_EXTEND = new ResKey("ProgramEC_EXTEND", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramEC_EXTEND.png"),
            new Tuple<int, string>(134, "ProgramEC_EXTEND.svg")
        });

        /// <summary>
        /// ProgramEdit borrows ProgramEdit24.png under 144 and names ProgramEdit.svg under 201. The
        /// unsized key is the 16 by 16 one.
        /// </summary>
        public static readonly ResKey ProgramEdit = new ResKey("ProgramEdit", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramEdit.png"),
            new Tuple<int, string>(144, "ProgramEdit24.png"),
            new Tuple<int, string>(201, "ProgramEdit.svg")
        });
        /// <summary>
        /// ProgramEdit24 holds the PNG ProgramEdit borrows, plus its own 24 SVG.
        /// </summary>
        public static readonly ResKey ProgramEdit24 = new ResKey("ProgramEdit24", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramEdit24.png"),
            new Tuple<int, string>(134, "ProgramEdit24.svg")
        });

        /// <summary>
        /// ProgramEncryptedBASIC is the encrypted counterpart of ProgramBASIC, with separate files.
        /// </summary>
        public static readonly ResKey ProgramEncryptedBASIC = new ResKey("ProgramEncryptedBASIC", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramEncryptedBASIC.png"),
            new Tuple<int, string>(134, "ProgramEncryptedBASIC.svg")
        });

        /// <summary>
        /// ProgramEncryptedBASICLibrary is the encrypted counterpart of ProgramBASICLibrary.
        /// </summary>
        public static readonly ResKey ProgramEncryptedBASICLibrary = new ResKey("ProgramEncryptedBASICLibrary", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramEncryptedBASICLibrary.png"),
            new Tuple<int, string>(134, "ProgramEncryptedBASICLibrary.svg")
        });

        /// <summary>
        /// ProgramExport16 borrows ProgramExport24.png under 144 and lists its own SVG under 201.
        /// </summary>
        public static readonly ResKey ProgramExport16 = new ResKey("ProgramExport16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramExport16.png"),
            new Tuple<int, string>(144, "ProgramExport24.png"),
            new Tuple<int, string>(201, "ProgramExport16.svg")
        });
        /// <summary>
        /// ProgramExport24 holds the PNG ProgramExport16 borrows.
        /// </summary>
        public static readonly ResKey ProgramExport24 = new ResKey("ProgramExport24", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramExport24.png"),
            new Tuple<int, string>(134, "ProgramExport24.svg")
        });

        /// <summary>
        /// ProgramFIFO16 lists the standard pairs.
        /// </summary>
        public static readonly ResKey ProgramFIFO16 = new ResKey("ProgramFIFO16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramFIFO16.png"),
            new Tuple<int, string>(134, "ProgramFIFO16.svg")
        });

        /// <summary>
        /// ProgramFixAndEdit is separate from ProgramEdit and shares no files with it.
        /// </summary>
        public static readonly ResKey ProgramFixAndEdit = new ResKey("ProgramFixAndEdit", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramFixAndEdit.png"),
            new Tuple<int, string>(134, "ProgramFixAndEdit.svg")
        });

        /// <summary>
        /// ProgramGCODE keeps the upper-case GCODE in its id and files.
        /// </summary>
        public static readonly ResKey ProgramGCODE = new ResKey("ProgramGCODE", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramGCODE.png"),
            new Tuple<int, string>(134, "ProgramGCODE.svg")
        });

        /// <summary>
        /// The ProgramGroup keys (Delete, Normal, Package, PackageAdd, PackageCreate) are all 16 by
        /// 16 with two pairs.
        /// </summary>
        public static readonly ResKey ProgramGroupDelete16 = new ResKey("ProgramGroupDelete16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramGroupDelete16.png"),
            new Tuple<int, string>(134, "ProgramGroupDelete16.svg")
        });

        /// <summary>
        /// ProgramGroupNormal16 lists its own files.
        /// </summary>
        public static readonly ResKey ProgramGroupNormal16 = new ResKey("ProgramGroupNormal16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramGroupNormal16.png"),
            new Tuple<int, string>(134, "ProgramGroupNormal16.svg")
        });

        /// <summary>
        /// ProgramGroupPackage16 is distinct from Package_32.
        /// </summary>
        public static readonly ResKey ProgramGroupPackage16 = new ResKey("ProgramGroupPackage16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramGroupPackage16.png"),
            new Tuple<int, string>(134, "ProgramGroupPackage16.svg")
        });

        /// <summary>
        /// ProgramGroupPackageAdd16 has the same layout as its group.
        /// </summary>
        public static readonly ResKey ProgramGroupPackageAdd16 = new ResKey("ProgramGroupPackageAdd16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramGroupPackageAdd16.png"),
            new Tuple<int, string>(134, "ProgramGroupPackageAdd16.svg")
        });

        /// <summary>
        /// ProgramGroupPackageCreate16 ends the ProgramGroup run.
        /// </summary>
        public static readonly ResKey ProgramGroupPackageCreate16 = new ResKey("ProgramGroupPackageCreate16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramGroupPackageCreate16.png"),
            new Tuple<int, string>(134, "ProgramGroupPackageCreate16.svg")
        });

        /// <summary>
        /// ProgramIEC heads the IEC keys. ProgramIECLibrary follows, and ProgramEncryptedIEC is
        /// declared at the end of the class.
        /// </summary>
        public static readonly ResKey ProgramIEC = new ResKey("ProgramIEC", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramIEC.png"),
            new Tuple<int, string>(134, "ProgramIEC.svg")
        });

        /// <summary>
        /// ProgramIECLibrary lists its own files.
        /// </summary>
        public static readonly ResKey ProgramIECLibrary = new ResKey("ProgramIECLibrary", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramIECLibrary.png"),
            new Tuple<int, string>(134, "ProgramIECLibrary.svg")
        });

        /// <summary>
        /// ProgramMC_Config keeps an underscore in its id and files.
        /// </summary>
        public static readonly ResKey ProgramMC_Config = new ResKey("ProgramMC_Config", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramMC_Config.png"),
            new Tuple<int, string>(134, "ProgramMC_Config.svg")
        });

        /// <summary>
        /// ProgramMove16 lists the standard pairs.
        /// </summary>
        public static readonly ResKey ProgramMove16 = new ResKey("ProgramMove16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramMove16.png"),
            new Tuple<int, string>(134, "ProgramMove16.svg")
        });

        /// <summary>
        /// ProgramNew has no size suffix and passes 16 and 16.
        /// </summary>
        public static readonly ResKey ProgramNew = new ResKey("ProgramNew", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramNew.png"),
            new Tuple<int, string>(134, "ProgramNew.svg")
        });

        /// <summary>
        /// ProgramPauseIcon is the 16 by 16 key, and ProgramPauseIcon_small is a separate 10 by 13
        /// key.
        /// </summary>
        public static readonly ResKey ProgramPauseIcon = new ResKey("ProgramPauseIcon", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramPauseIcon.png"),
            new Tuple<int, string>(134, "ProgramPauseIcon.svg")
        });
        /// <summary>
        /// The _small run-control keys (Pause, RunAgain, Run, Step and Stop) all pass 10 and 13, as
        /// do Tick_OK and Tick_NOK. The integers are not square here.
        /// </summary>
        public static readonly ResKey ProgramPauseIcon_small = new ResKey("ProgramPauseIcon_small", typeof(IconSet), 10, 13, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramPauseIcon_small.png"),
            new Tuple<int, string>(134, "ProgramPauseIcon_small.svg")
        });

        /// <summary>
        /// ProgramROBOT and ProgramROBOT_BASIC use an upper-case ROBOT in their ids and files.
        /// </summary>
        public static readonly ResKey ProgramROBOT = new ResKey("ProgramROBOT", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramROBOT.png"),
            new Tuple<int, string>(134, "ProgramROBOT.svg")
        });

        /// <summary>
        /// ProgramROBOT_BASIC keeps the underscore between ROBOT and BASIC.
        /// </summary>
        public static readonly ResKey ProgramROBOT_BASIC = new ResKey("ProgramROBOT_BASIC", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramROBOT_BASIC.png"),
            new Tuple<int, string>(134, "ProgramROBOT_BASIC.svg")
        });

        /// <summary>
        /// ProgramRobotLibrary writes Robot in mixed case, unlike ProgramROBOT above. Its id has no
        /// size, but both files carry a 16 suffix.
        /// </summary>
        public static readonly ResKey ProgramRobotLibrary = new ResKey("ProgramRobotLibrary", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramRobotLibrary16.png"),
            new Tuple<int, string>(134, "ProgramRobotLibrary16.svg")
        });
        /// <summary>
        /// ProgramRobotBASICLibrary has the same split: the id has no size and the files end in 16.
        /// </summary>
        public static readonly ResKey ProgramRobotBASICLibrary = new ResKey("ProgramRobotBASICLibrary", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramRobotBASICLibrary16.png"),
            new Tuple<int, string>(134, "ProgramRobotBASICLibrary16.svg")
        });

        /// <summary>
        /// ProgramPACKAGING_SETUP lists no SVG. Both of its pairs are PNGs, and the second is the
        /// same file ProgramPACKAGING_SETUP24 lists as its only pair.
        /// </summary>
        public static readonly ResKey ProgramPACKAGING_SETUP = new ResKey("ProgramPACKAGING_SETUP", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramPACKAGING_SETUP.png"),
            new Tuple<int, string>(134, "ProgramPACKAGING_SETUP24.png")
        });
        /// <summary>
        /// ProgramPACKAGING_SETUP24 has a single pair, one PNG under 96 and nothing above it.
        /// </summary>
        public static readonly ResKey ProgramPACKAGING_SETUP24 = new ResKey("ProgramPACKAGING_SETUP24", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramPACKAGING_SETUP24.png")
        });

        /// <summary>
        /// ProgramROBOT_DEFINITIONS borrows ProgramROBOT_DEFINITIONS24.png under 144 and names the
        /// unsized SVG under 201.
        /// </summary>
        public static readonly ResKey ProgramROBOT_DEFINITIONS = new ResKey("ProgramROBOT_DEFINITIONS", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramROBOT_DEFINITIONS.png"),
            new Tuple<int, string>(144, "ProgramROBOT_DEFINITIONS24.png"),
            new Tuple<int, string>(201, "ProgramROBOT_DEFINITIONS.svg")
        });
        /// <summary>
        /// ProgramROBOT_DEFINITIONS24 lists its PNG and the same unsized SVG, so the two keys share
        /// one vector file.
        /// </summary>
        public static readonly ResKey ProgramROBOT_DEFINITIONS24 = new ResKey("ProgramROBOT_DEFINITIONS24", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramROBOT_DEFINITIONS24.png"),
            new Tuple<int, string>(134, "ProgramROBOT_DEFINITIONS.svg")
        });

        /// <summary>
        /// ProgramRunAgainIcon_small has no 16 by 16 counterpart in this class.
        /// </summary>
        public static readonly ResKey ProgramRunAgainIcon_small = new ResKey("ProgramRunAgainIcon_small", typeof(IconSet), 10, 13, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramRunAgainIcon_small.png"),
            new Tuple<int, string>(134, "ProgramRunAgainIcon_small.svg")
        });

        /// <summary>
        /// ProgramRunIcon is the 16 by 16 run key.
        /// </summary>
        public static readonly ResKey ProgramRunIcon = new ResKey("ProgramRunIcon", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramRunIcon.png"),
            new Tuple<int, string>(134, "ProgramRunIcon.svg")
        });
        /// <summary>
        /// ProgramRunIcon_small passes 10 and 13, like the other _small keys.
        /// </summary>
        public static readonly ResKey ProgramRunIcon_small = new ResKey("ProgramRunIcon_small", typeof(IconSet), 10, 13, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramRunIcon_small.png"),
            new Tuple<int, string>(134, "ProgramRunIcon_small.svg")
        });

        /// <summary>
        /// ProgramStepIcon is distinct from the StepIn, StepOut and StepOver keys below.
        /// </summary>
        public static readonly ResKey ProgramStepIcon = new ResKey("ProgramStepIcon", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramStepIcon.png"),
            new Tuple<int, string>(134, "ProgramStepIcon.svg")
        });
        /// <summary>
        /// ProgramStepIcon_small is the 10 by 13 variant of ProgramStepIcon.
        /// </summary>
        public static readonly ResKey ProgramStepIcon_small = new ResKey("ProgramStepIcon_small", typeof(IconSet), 10, 13, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramStepIcon_small.png"),
            new Tuple<int, string>(134, "ProgramStepIcon_small.svg")
        });

        /// <summary>
        /// ProgramStepInIcon, ProgramStepOutIcon and ProgramStepOverIcon are three 16 by 16 keys
        /// with separate files.
        /// </summary>
        public static readonly ResKey ProgramStepInIcon = new ResKey("ProgramStepInIcon", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramStepInIcon.png"),
            new Tuple<int, string>(134, "ProgramStepInIcon.svg")
        });

        /// <summary>
        /// ProgramStepOutIcon lists its own files.
        /// </summary>
        public static readonly ResKey ProgramStepOutIcon = new ResKey("ProgramStepOutIcon", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramStepOutIcon.png"),
            new Tuple<int, string>(134, "ProgramStepOutIcon.svg")
        });

        /// <summary>
        /// ProgramStepOverIcon ends the step trio.
        /// </summary>
        public static readonly ResKey ProgramStepOverIcon = new ResKey("ProgramStepOverIcon", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramStepOverIcon.png"),
            new Tuple<int, string>(134, "ProgramStepOverIcon.svg")
        });

        /// <summary>
        /// ProgramStopIcon is separate from ProgramStopAll_16 and ProgramStopAll_24, declared near
        /// the end.
        /// </summary>
        public static readonly ResKey ProgramStopIcon = new ResKey("ProgramStopIcon", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramStopIcon.png"),
            new Tuple<int, string>(134, "ProgramStopIcon.svg")
        });
        /// <summary>
        /// ProgramStopIcon_small is the 10 by 13 stop key.
        /// </summary>
        public static readonly ResKey ProgramStopIcon_small = new ResKey("ProgramStopIcon_small", typeof(IconSet), 10, 13, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramStopIcon_small.png"),
            new Tuple<int, string>(134, "ProgramStopIcon_small.svg")
        });

        /// <summary>
        /// ProgramSystem_16 lists the standard pairs.
        /// </summary>
        public static readonly ResKey ProgramSystem_16 = new ResKey("ProgramSystem_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramSystem_16.png"),
            new Tuple<int, string>(134, "ProgramSystem_16.svg")
        });

        /// <summary>
        /// ProgramTEXT keeps the upper-case TEXT and differs from ProgramTempText below.
        /// </summary>
        public static readonly ResKey ProgramTEXT = new ResKey("ProgramTEXT", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramTEXT.png"),
            new Tuple<int, string>(134, "ProgramTEXT.svg")
        });

        /// <summary>
        /// ProgramTemp16 carries the 16 suffix in id and files.
        /// </summary>
        public static readonly ResKey ProgramTemp16 = new ResKey("ProgramTemp16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramTemp16.png"),
            new Tuple<int, string>(134, "ProgramTemp16.svg")
        });

        /// <summary>
        /// ProgramTempVolatile has no size in its id. Its PNG carries 16 and its SVG does not.
        /// </summary>
        public static readonly ResKey ProgramTempVolatile = new ResKey("ProgramTempVolatile", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramTempVolatile16.png"),
            new Tuple<int, string>(134, "ProgramTempVolatile.svg")
        });

        /// <summary>
        /// ProgramTempText has no size in its id, while both files carry the 16 suffix.
        /// </summary>
        public static readonly ResKey ProgramTempText = new ResKey("ProgramTempText", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramTempText16.png"),
            new Tuple<int, string>(134, "ProgramTempText16.svg")
        });

        /// <summary>
        /// ProgramXML keeps the upper-case XML.
        /// </summary>
        public static readonly ResKey ProgramXML = new ResKey("ProgramXML", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramXML.png"),
            new Tuple<int, string>(134, "ProgramXML.svg")
        });

        /// <summary>
        /// Programs, in the plural, is distinct from RobotPrograms and from every singular Program
        /// key.
        /// </summary>
        public static readonly ResKey Programs = new ResKey("Programs", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Programs.png"),
            new Tuple<int, string>(134, "Programs.svg")
        });

        public static readonly ResKey ProhibitedIcon24 = new ResKey("ProhibitedIcon", typeof(IconSet), 28, 28, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProhibitedIcon.png"),
            new Tuple<int, string>(134, "ProhibitedIcon.svg")
        });

        /// <summary>
        /// PropertiesIcon is separate from the four PropertyGrid keys that follow.
        /// </summary>
        public static readonly ResKey PropertiesIcon = new ResKey("PropertiesIcon", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "PropertiesIcon.png"),
            new Tuple<int, string>(134, "PropertiesIcon.svg")
        });

        /// <summary>
        /// PropertyGridAlphabetical and PropertyGridCategorized are a pair of 16 by 16 keys.
        /// </summary>
        public static readonly ResKey PropertyGridAlphabetical = new ResKey("PropertyGridAlphabetical", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "PropertyGridAlphabetical.png"),
            new Tuple<int, string>(134, "PropertyGridAlphabetical.svg")
        });

        /// <summary>
        /// PropertyGridCategorized lists its own files.
        /// </summary>
        public static readonly ResKey PropertyGridCategorized = new ResKey("PropertyGridCategorized", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "PropertyGridCategorized.png"),
            new Tuple<int, string>(134, "PropertyGridCategorized.svg")
        });

        /// <summary>
        /// PropertyGridEvents and PropertyGridProperties complete the PropertyGrid set.
        /// </summary>
        public static readonly ResKey PropertyGridEvents = new ResKey("PropertyGridEvents", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "PropertyGridEvents.png"),
            new Tuple<int, string>(134, "PropertyGridEvents.svg")
        });

        /// <summary>
        /// PropertyGridProperties ends that set.
        /// </summary>
        public static readonly ResKey PropertyGridProperties = new ResKey("PropertyGridProperties", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "PropertyGridProperties.png"),
            new Tuple<int, string>(134, "PropertyGridProperties.svg")
        });

        /// <summary>
        /// QuestionMark48 passes 48 and 48.
        /// </summary>
        public static readonly ResKey QuestionMark48 = new ResKey("QuestionMark48", typeof(IconSet), 48, 48, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "QuestionMark48.png"),
            new Tuple<int, string>(134, "QuestionMark48.svg")
        });

        /// <summary>
        /// QuickFind and QuickFindClear are a pair with separate files.
        /// </summary>
        public static readonly ResKey QuickFind = new ResKey("QuickFind", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "QuickFind.png"),
            new Tuple<int, string>(134, "QuickFind.svg")
        });

        /// <summary>
        /// QuickFindClear is the partner of QuickFind.
        /// </summary>
        public static readonly ResKey QuickFindClear = new ResKey("QuickFindClear", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "QuickFindClear.png"),
            new Tuple<int, string>(134, "QuickFindClear.svg")
        });

        /// <summary>
        /// RTEX_16 keeps the upper-case RTEX.
        /// </summary>
        public static readonly ResKey RTEX_16 = new ResKey("RTEX_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "RTEX_16.png"),
            new Tuple<int, string>(134, "RTEX_16.svg")
        });
        /// <summary>
        /// Record_16 pairs with StopRecord_16 further down.
        /// </summary>
        public static readonly ResKey Record_16 = new ResKey("Record_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Record_16.png"),
            new Tuple<int, string>(134, "Record_16.svg")
        });
        
        /// <summary>
        /// RedPin16 is separate from Pin16 and Pinned16.
        /// </summary>
        public static readonly ResKey RedPin16 = new ResKey("RedPin16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "RedPin16.png"),
            new Tuple<int, string>(134, "RedPin16.svg")
        });

        /// <summary>
        /// RedRightArrow14 passes 14 and 14, like GreenArrow.
        /// </summary>
        public static readonly ResKey RedRightArrow14 = new ResKey("RedRightArrow14", typeof(IconSet), 14, 14, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "RedRightArrow14.png"),
            new Tuple<int, string>(134, "RedRightArrow14.svg")
        });

        /// <summary>
        /// Refresh, RefreshAuto and RefreshAutoOff pass 18 and 18, the same size as the
        /// JogAxesArrow keys.
        /// </summary>
        public static readonly ResKey Refresh = new ResKey("Refresh", typeof(IconSet), 18, 18, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Refresh.png"),
            new Tuple<int, string>(134, "Refresh.svg")
        });

        /// <summary>
        /// RefreshAuto lists its own files.
        /// </summary>
        public static readonly ResKey RefreshAuto = new ResKey("RefreshAuto", typeof(IconSet), 18, 18, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "RefreshAuto.png"),
            new Tuple<int, string>(134, "RefreshAuto.svg")
        });

        /// <summary>
        /// RefreshAutoOff ends the refresh trio.
        /// </summary>
        public static readonly ResKey RefreshAutoOff = new ResKey("RefreshAutoOff", typeof(IconSet), 18, 18, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "RefreshAutoOff.png"),
            new Tuple<int, string>(134, "RefreshAutoOff.svg")
        });

        /// <summary>
        /// Reset_16 lists the standard pairs.
        /// </summary>
        public static readonly ResKey Reset_16 = new ResKey("Reset_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Reset_16.png"),
            new Tuple<int, string>(134, "Reset_16.svg")
        });

        /// <summary>
        /// RightIcon16 has the three-pair direction layout and borrows RightIcon24.png.
        /// </summary>
        public static readonly ResKey RightIcon16 = new ResKey("RightIcon16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "RightIcon16.png"),
            new Tuple<int, string>(144, "RightIcon24.png"),
            new Tuple<int, string>(201, "RightIcon16.svg")
        });
        /// <summary>
        /// RightIcon24 holds the PNG that RightIcon16 borrows.
        /// </summary>
        public static readonly ResKey RightIcon24 = new ResKey("RightIcon24", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "RightIcon24.png"),
            new Tuple<int, string>(134, "RightIcon24.svg")
        });

        /// <summary>
        /// RobotPrograms is separate from Programs.
        /// </summary>
        public static readonly ResKey RobotPrograms = new ResKey("RobotPrograms", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "RobotPrograms.png"),
            new Tuple<int, string>(134, "RobotPrograms.svg")
        });

        /// <summary>
        /// Robot_Icon24 passes 24 and 24.
        /// </summary>
        public static readonly ResKey Robot_Icon24 = new ResKey("Robot_Icon24", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Robot_Icon24.png"),
            new Tuple<int, string>(134, "Robot_Icon24.svg")
        });

        /// <summary>
        /// Rotate passes 24 and 24, and Rotate16 is the small variant. No Rotate_Dark key is
        /// declared, unlike Pan, Zoom, ZoomAll and ZoomRect.
        /// </summary>
        public static readonly ResKey Rotate = new ResKey("Rotate", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Rotate.png"),
            new Tuple<int, string>(134, "Rotate.svg")
        });
        /// <summary>
        /// Rotate16 lists its own files.
        /// </summary>
        public static readonly ResKey Rotate16 = new ResKey("Rotate16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Rotate16.png"),
            new Tuple<int, string>(134, "Rotate16.svg")
        });
        /// <summary>
        /// RuntimeError16 lists the standard pairs.
        /// </summary>
        public static readonly ResKey RuntimeError16 = new ResKey("RuntimeError16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "RuntimeError16.png"),
            new Tuple<int, string>(134, "RuntimeError16.svg")
        });

        /// <summary>
        /// The unsized SaveIcon is the 16 by 16 key. It borrows SaveIcon_24.png under 144 and names
        /// SaveIcon.svg under 201.
        /// </summary>
        public static readonly ResKey SaveIcon = new ResKey("SaveIcon", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "SaveIcon.png"),
            new Tuple<int, string>(144, "SaveIcon_24.png"),
            new Tuple<int, string>(201, "SaveIcon.svg")
        });
        /// <summary>
        /// SaveIcon_24 holds the PNG that SaveIcon borrows, plus its own SVG.
        /// </summary>
        public static readonly ResKey SaveIcon_24 = new ResKey("SaveIcon_24", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "SaveIcon_24.png"),
            new Tuple<int, string>(134, "SaveIcon_24.svg")
        });

        /// <summary>
        /// Scope_24 is separate from JumpScope.
        /// </summary>
        public static readonly ResKey Scope_24 = new ResKey("Scope_24", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Scope_24.png"),
            new Tuple<int, string>(134, "Scope_24.svg")
        });

        /// <summary>
        /// SelectAll24 is 24 by 24, separate from the 19 by 18 EditSelectAll.
        /// </summary>
        public static readonly ResKey SelectAll24 = new ResKey("SelectAll24", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "SelectAll24.png"),
            new Tuple<int, string>(134, "SelectAll24.svg")
        });

        /// <summary>
        /// SelectionComment and SelectionUncomment are a pair with separate files.
        /// </summary>
        public static readonly ResKey SelectionComment = new ResKey("SelectionComment", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "SelectionComment.png"),
            new Tuple<int, string>(134, "SelectionComment.svg")
        });

        /// <summary>
        /// SelectionUncomment is the partner of SelectionComment.
        /// </summary>
        public static readonly ResKey SelectionUncomment = new ResKey("SelectionUncomment", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "SelectionUncomment.png"),
            new Tuple<int, string>(134, "SelectionUncomment.svg")
        });

        /// <summary>
        /// ServoDrive_16 borrows ServoDrive_24.png under 144 and lists its own SVG under 201.
        /// </summary>
        public static readonly ResKey ServoDrive_16 = new ResKey("ServoDrive_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ServoDrive_16.png"),
            new Tuple<int, string>(144, "ServoDrive_24.png"),
            new Tuple<int, string>(201, "ServoDrive_16.svg")
        });
        /// <summary>
        /// ServoDrive_24 holds the PNG ServoDrive_16 borrows.
        /// </summary>
        public static readonly ResKey ServoDrive_24 = new ResKey("ServoDrive_24", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ServoDrive_24.png"),
            new Tuple<int, string>(134, "ServoDrive_24.svg")
        });

        /// <summary>
        /// ServoMotor16 has no underscore, but its 144 pair names ServoMotor_24.png, the file the
        /// ServoMotor_24 key lists first.
        /// </summary>
        public static readonly ResKey ServoMotor16 = new ResKey("ServoMotor16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ServoMotor16.png"),
            new Tuple<int, string>(144, "ServoMotor_24.png"),
            new Tuple<int, string>(201, "ServoMotor16.svg")
        });
        /// <summary>
        /// ServoMotor_24 uses an underscore, unlike ServoMotor16.
        /// </summary>
        public static readonly ResKey ServoMotor_24 = new ResKey("ServoMotor_24", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ServoMotor_24.png"),
            new Tuple<int, string>(134, "ServoMotor_24.svg")
        });

        /// <summary>
        /// The unsized Settings key passes 24 and 24 and lists Settings.png with Settings_24.svg,
        /// so it shares its SVG with Settings_24 but not its PNG.
        /// </summary>
        public static readonly ResKey Settings = new ResKey("Settings", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Settings.png"),
            new Tuple<int, string>(134, "Settings_24.svg")
        });
        /// <summary>
        /// Settings_16 borrows Settings_24.png under 144 and lists its own 16 SVG under 201.
        /// </summary>
        public static readonly ResKey Settings_16 = new ResKey("Settings_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Settings_16.png"),
            new Tuple<int, string>(144, "Settings_24.png"),
            new Tuple<int, string>(201, "Settings_16.svg")
        });
        /// <summary>
        /// Settings_24 lists the PNG borrowed by Settings_16 and the SVG shared with Settings.
        /// </summary>
        public static readonly ResKey Settings_24 = new ResKey("Settings_24", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Settings_24.png"),
            new Tuple<int, string>(134, "Settings_24.svg")
        });
        /// <summary>
        /// Settings_Dark has its own files and is separate from Settings.
        /// </summary>
        public static readonly ResKey Settings_Dark = new ResKey("Settings_Dark", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Settings_Dark.png"),
            new Tuple<int, string>(134, "Settings_Dark.svg")
        });

        /// <summary>
        /// ShareB_16 lists the standard pairs.
        /// </summary>
        public static readonly ResKey ShareB_16 = new ResKey("ShareB_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ShareB_16.png"),
            new Tuple<int, string>(134, "ShareB_16.svg")
        });

        /// <summary>
        /// ShowAllItems passes 19 and 18, like EditSelectAll.
        /// </summary>
        public static readonly ResKey ShowAllItems = new ResKey("ShowAllItems", typeof(IconSet), 19, 18, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ShowAllItems.png"),
            new Tuple<int, string>(134, "ShowAllItems.svg")
        });

        /// <summary>
        /// ShowFilters_16 is the partner of HideFilters_16.
        /// </summary>
        public static readonly ResKey ShowFilters_16 = new ResKey("ShowFilters_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ShowFilters_16.png"),
            new Tuple<int, string>(134, "ShowFilters_16.svg")
        });

        /// <summary>
        /// ShowValuesInText lists its own files.
        /// </summary>
        public static readonly ResKey ShowValuesInText = new ResKey("ShowValuesInText", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ShowValuesInText.png"),
            new Tuple<int, string>(134, "ShowValuesInText.svg")
        });

        /// <summary>
        /// Slot_16 lists the standard pairs.
        /// </summary>
        public static readonly ResKey Slot_16 = new ResKey("Slot_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Slot_16.png"),
            new Tuple<int, string>(134, "Slot_16.svg")
        });

        /// <summary>
        /// SmallIcons16 follows BigIcons16, with a 24 PNG under 144 and an unsized SVG under 201.
        /// </summary>
        public static readonly ResKey SmallIcons16 = new ResKey("SmallIcons16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "SmallIcons16.png"),
            new Tuple<int, string>(144, "SmallIcons24.png"),
            new Tuple<int, string>(201, "SmallIcons.svg")
        });

        /// <summary>
        /// StopBtn completes PlayBtn and PauseBtn at 24 by 24.
        /// </summary>
        public static readonly ResKey StopBtn = new ResKey("StopBtn", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "StopBtn.png"),
            new Tuple<int, string>(134, "StopBtn.svg")
        });

        /// <summary>
        /// StopRecord_16 is the partner of Record_16.
        /// </summary>
        public static readonly ResKey StopRecord_16 = new ResKey("StopRecord_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "StopRecord_16.png"),
            new Tuple<int, string>(134, "StopRecord_16.svg")
        });
        /// <summary>
        /// StoreKeyToController_24 is 24 by 24 only.
        /// </summary>
        public static readonly ResKey StoreKeyToController_24 = new ResKey("StoreKeyToController_24", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "StoreKeyToController_24.png"),
            new Tuple<int, string>(134, "StoreKeyToController_24.svg")
        });

        /// <summary>
        /// SubOptions_16 lists the standard pairs.
        /// </summary>
        public static readonly ResKey SubOptions_16 = new ResKey("SubOptions_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "SubOptions_16.png"),
            new Tuple<int, string>(134, "SubOptions_16.svg")
        });

        /// <summary>
        /// Sync_16 lists its own PNG and SVG.
        /// </summary>
        public static readonly ResKey Sync_16 = new ResKey("Sync_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Sync_16.png"),
            new Tuple<int, string>(134, "Sync_16.svg")
        });
        /// <summary>
        /// Sync_8 skips 134 and 144 and uses 192 and 268 instead. Its 192 pair names Sync_16.png,
        /// the file Sync_16 lists first.
        /// </summary>
        public static readonly ResKey Sync_8 = new ResKey("Sync_8", typeof(IconSet), 8, 8, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Sync_8.png"),
            new Tuple<int, string>(192, "Sync_16.png"),
            new Tuple<int, string>(268, "Sync_8.svg")
        });

        /// <summary>
        /// TableViewer passes 24 and 24, and TableViewer_16 is the small variant.
        /// </summary>
        public static readonly ResKey TableViewer = new ResKey("TableViewer", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "TableViewer.png"),
            new Tuple<int, string>(134, "TableViewer.svg")
        });
        /// <summary>
        /// TableViewer_16 lists its own files.
        /// </summary>
        public static readonly ResKey TableViewer_16 = new ResKey("TableViewer_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "TableViewer_16.png"),
            new Tuple<int, string>(134, "TableViewer_16.svg")
        });
        /// <summary>
        /// Terminate has no size in its name and passes 16 and 16.
        /// </summary>
        public static readonly ResKey Terminate = new ResKey("Terminate", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Terminate.png"),
            new Tuple<int, string>(134, "Terminate.svg")
        });

        /// <summary>
        /// Tick_NOK and Tick_OK pass 10 and 13, like the _small program keys.
        /// </summary>
        public static readonly ResKey Tick_NOK = new ResKey("Tick_NOK", typeof(IconSet), 10, 13, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Tick_NOK.png"),
            new Tuple<int, string>(134, "Tick_NOK.svg")
        });
        /// <summary>
        /// Tick_OK lists Tick_OK.svg, which Tick_OK14 also names.
        /// </summary>
        public static readonly ResKey Tick_OK = new ResKey("Tick_OK", typeof(IconSet), 10, 13, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Tick_OK.png"),
            new Tuple<int, string>(134, "Tick_OK.svg")
        });

        /// <summary>
        /// Tick_OK14 lists its own PNG but reuses Tick_OK.svg, so the two keys share a vector file.
        /// </summary>
        public static readonly ResKey Tick_OK14 = new ResKey("Tick_OK14", typeof(IconSet), 14, 14, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Tick_OK14.png"),
            new Tuple<int, string>(134, "Tick_OK.svg")
        });
        /// <summary>
        /// Tick_OK24 lists its own PNG under 96, Tick_OK48.png under 192 and Tick_OK24.svg under
        /// 268. The 48 PNG is also the first file of Tick_OK48.
        /// </summary>
        public static readonly ResKey Tick_OK24 = new ResKey("Tick_OK24", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Tick_OK24.png"),
            new Tuple<int, string>(192, "Tick_OK48.png"),
            new Tuple<int, string>(268, "Tick_OK24.svg")
        });
        public static readonly ResKey Tick_OK48 = new ResKey("Tick_OK48", typeof(IconSet), 54, 48, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Tick_OK48.png"),
            new Tuple<int, string>(134, "Tick_OK48.svg")
        });

        /// <summary>
        /// ToArchive24 is 24 by 24 only.
        /// </summary>
        public static readonly ResKey ToArchive24 = new ResKey("ToArchive24", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ToArchive24.png"),
            new Tuple<int, string>(134, "ToArchive24.svg")
        });

        /// <summary>
        /// JalvadorLogoBig passes 1181 and 401, by far the largest integers in the class, so values
        /// are not limited to icon sizes.
        /// </summary>
        public static readonly ResKey JalvadorLogoBig = new ResKey("JalvadorLogoBig", typeof(IconSet), 1181, 401, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "JalvadorLogoBig.png"),
            new Tuple<int, string>(134, "JalvadorLogoBig.svg")
        });

        /// <summary>
        /// UnLocked writes the L in upper case in its id and files, unlike Locked.
        /// </summary>
        public static readonly ResKey UnLocked = new ResKey("UnLocked", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "UnLocked.png"),
            new Tuple<int, string>(134, "UnLocked.svg")
        });
        /// <summary>
        /// UnLocked_10 is the 10 by 10 variant, like Locked_10.
        /// </summary>
        public static readonly ResKey UnLocked_10 = new ResKey("UnLocked_10", typeof(IconSet), 10, 10, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "UnLocked_10.png"),
            new Tuple<int, string>(134, "UnLocked_10.svg")
        });

        /// <summary>
        /// Unknown_16 lists the standard pairs.
        /// </summary>
        public static readonly ResKey Unknown_16 = new ResKey("Unknown_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Unknown_16.png"),
            new Tuple<int, string>(134, "Unknown_16.svg")
        });

        /// <summary>
        /// UpIcon16 has the three-pair direction layout.
        /// </summary>
        public static readonly ResKey UpIcon16 = new ResKey("UpIcon16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "UpIcon16.png"),
            new Tuple<int, string>(144, "UpIcon24.png"),
            new Tuple<int, string>(201, "UpIcon16.svg")
        });
        /// <summary>
        /// UpIcon24 holds the PNG that UpIcon16 borrows.
        /// </summary>
        public static readonly ResKey UpIcon24 = new ResKey("UpIcon24", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "UpIcon24.png"),
            new Tuple<int, string>(134, "UpIcon24.svg")
        });

        /// <summary>
        /// UpdateFromFile_24 and UpdateOnline_24 are 24 by 24 only.
        /// </summary>
        public static readonly ResKey UpdateFromFile_24 = new ResKey("UpdateFromFile_24", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "UpdateFromFile_24.png"),
            new Tuple<int, string>(134, "UpdateFromFile_24.svg")
        });

        /// <summary>
        /// UpdateOnline_24 lists its own files.
        /// </summary>
        public static readonly ResKey UpdateOnline_24 = new ResKey("UpdateOnline_24", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "UpdateOnline_24.png"),
            new Tuple<int, string>(134, "UpdateOnline_24.svg")
        });

        /// <summary>
        /// UseAllLeftItems and UseAllRightItems pass 32 and 32 with no size in their names.
        /// </summary>
        public static readonly ResKey UseAllLeftItems = new ResKey("UseAllLeftItems", typeof(IconSet), 32, 32, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "UseAllLeftItems.png"),
            new Tuple<int, string>(134, "UseAllLeftItems.svg")
        });
        /// <summary>
        /// UseAllRightItems is the partner of UseAllLeftItems.
        /// </summary>
        public static readonly ResKey UseAllRightItems = new ResKey("UseAllRightItems", typeof(IconSet), 32, 32, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "UseAllRightItems.png"),
            new Tuple<int, string>(134, "UseAllRightItems.svg")
        });

        /// <summary>
        /// UseLeftItem and UseLeftItems16 are distinct keys, singular against plural, both 16 by
        /// 16.
        /// </summary>
        public static readonly ResKey UseLeftItem = new ResKey("UseLeftItem", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "UseLeftItem.png"),
            new Tuple<int, string>(134, "UseLeftItem.svg")
        });
        /// <summary>
        /// UseLeftItems16 lists its own files.
        /// </summary>
        public static readonly ResKey UseLeftItems16 = new ResKey("UseLeftItems16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "UseLeftItems16.png"),
            new Tuple<int, string>(134, "UseLeftItems16.svg")
        });
        /// <summary>
        /// UseRightItem mirrors UseLeftItem.
        /// </summary>
        public static readonly ResKey UseRightItem = new ResKey("UseRightItem", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "UseRightItem.png"),
            new Tuple<int, string>(134, "UseRightItem.svg")
        });
        /// <summary>
        /// UseRightItems16 mirrors UseLeftItems16.
        /// </summary>
        public static readonly ResKey UseRightItems16 = new ResKey("UseRightItems16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "UseRightItems16.png"),
            new Tuple<int, string>(134, "UseRightItems16.svg")
        });

        /// <summary>
        /// Visible16 lists two pairs, while Hidden16 lists three.
        /// </summary>
        public static readonly ResKey Visible16 = new ResKey("Visible16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Visible16.png"),
            new Tuple<int, string>(134, "Visible16.svg")
        });

        /// <summary>
        /// VR16 and VRViewer are a 16 by 16 and a 24 by 24 key with separate files.
        /// </summary>
        public static readonly ResKey VR16 = new ResKey("VR16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "VR16.png"),
            new Tuple<int, string>(134, "VR16.svg")
        });
        /// <summary>
        /// VRViewer passes 24 and 24.
        /// </summary>
        public static readonly ResKey VRViewer = new ResKey("VRViewer", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "VRViewer.png"),
            new Tuple<int, string>(134, "VRViewer.svg")
        });

        /// <summary>
        /// Warning_10 lists its own PNG and SVG.
        /// </summary>
        public static readonly ResKey Warning_10 = new ResKey("Warning_10", typeof(IconSet), 10, 10, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Warning_10.png"),
            new Tuple<int, string>(134, "Warning_10.svg")
        });
        /// <summary>
        /// Warning_11 borrows Warning_16.png under 144 and lists its own 11 SVG under 201.
        /// </summary>
        public static readonly ResKey Warning_11 = new ResKey("Warning_11", typeof(IconSet), 11, 11, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Warning_11.png"),
            new Tuple<int, string>(144, "Warning_16.png"),
            new Tuple<int, string>(201, "Warning_11.svg")
        });
        /// <summary>
        /// Warning_16 steps through larger raster files: 144 names Warning_24.png, 192 names
        /// Warning_32.png, and 268 names its SVG. Each of those PNGs is also the first pair of its
        /// own Warning key.
        /// </summary>
        public static readonly ResKey Warning_16 = new ResKey("Warning_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Warning_16.png"),
            new Tuple<int, string>(144, "Warning_24.png"),
            new Tuple<int, string>(192, "Warning_32.png"),
            new Tuple<int, string>(268, "Warning_16.svg")
        });
        /// <summary>
        /// Warning_24 jumps from 96 to 192 for Warning_48.png, then lists its SVG under 268.
        /// </summary>
        public static readonly ResKey Warning_24 = new ResKey("Warning_24", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Warning_24.png"),
            new Tuple<int, string>(192, "Warning_48.png"),
            new Tuple<int, string>(268, "Warning_24.svg")
        });
        /// <summary>
        /// Warning_32 borrows Warning_48.png under 144 and lists its own SVG under 201.
        /// </summary>
        public static readonly ResKey Warning_32 = new ResKey("Warning_32", typeof(IconSet), 32, 32, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Warning_32.png"),
            new Tuple<int, string>(144, "Warning_48.png"),
            new Tuple<int, string>(201, "Warning_32.svg")
        });
        /// <summary>
        /// Warning_48 lists its own PNG and SVG, and three smaller Warning keys reuse that PNG.
        /// </summary>
        public static readonly ResKey Warning_48 = new ResKey("Warning_48", typeof(IconSet), 48, 48, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Warning_48.png"),
            new Tuple<int, string>(134, "Warning_48.svg")
        });

        /// <summary>
        /// WatchAddNew_16 lists the standard pairs.
        /// </summary>
        public static readonly ResKey WatchAddNew_16 = new ResKey("WatchAddNew_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "WatchAddNew_16.png"),
            new Tuple<int, string>(134, "WatchAddNew_16.svg")
        });
        /// <summary>
        /// WatchVariables_16 borrows WatchVariables_24.png under 144 and lists its own SVG under
        /// 201.
        /// </summary>
        public static readonly ResKey WatchVariables_16 = new ResKey("WatchVariables_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "WatchVariables_16.png"),
            new Tuple<int, string>(144, "WatchVariables_24.png"),
            new Tuple<int, string>(201, "WatchVariables_16.svg")
        });
        /// <summary>
        /// WatchVariables_24 holds the PNG that WatchVariables_16 borrows.
        /// </summary>
        public static readonly ResKey WatchVariables_24 = new ResKey("WatchVariables_24", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "WatchVariables_24.png"),
            new Tuple<int, string>(134, "WatchVariables_24.svg")
        });

        /// <summary>
        /// WizardPageActive has no size in its name and passes 16 and 16.
        /// </summary>
        public static readonly ResKey WizardPageActive = new ResKey("WizardPageActive", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "WizardPageActive.png"),
            new Tuple<int, string>(134, "WizardPageActive.svg")
        });
        /// <summary>
        /// Zoom passes 24 and 24, and Zoom16 and Zoom_Dark are its variants.
        /// </summary>
        public static readonly ResKey Zoom = new ResKey("Zoom", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Zoom.png"),
            new Tuple<int, string>(134, "Zoom.svg")
        });
        /// <summary>
        /// Zoom16 lists its own files.
        /// </summary>
        public static readonly ResKey Zoom16 = new ResKey("Zoom16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Zoom16.png"),
            new Tuple<int, string>(134, "Zoom16.svg")
        });
        
        /// <summary>
        /// ZoomAll, ZoomAll16 and ZoomAll_Dark follow the Zoom pattern.
        /// </summary>
        public static readonly ResKey ZoomAll = new ResKey("ZoomAll", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ZoomAll.png"),
            new Tuple<int, string>(134, "ZoomAll.svg")
        });
        /// <summary>
        /// ZoomAll16 lists its own files.
        /// </summary>
        public static readonly ResKey ZoomAll16 = new ResKey("ZoomAll16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ZoomAll16.png"),
            new Tuple<int, string>(134, "ZoomAll16.svg")
        });
        /// <summary>
        /// ZoomAll_Dark passes 24 and 24.
        /// </summary>
        public static readonly ResKey ZoomAll_Dark = new ResKey("ZoomAll_Dark", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ZoomAll_Dark.png"),
            new Tuple<int, string>(134, "ZoomAll_Dark.svg")
        });

        /// <summary>
        /// ZoomRect and ZoomRect_Dark are 24 by 24. No ZoomRect16 is declared.
        /// </summary>
        public static readonly ResKey ZoomRect = new ResKey("ZoomRect", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ZoomRect.png"),
            new Tuple<int, string>(134, "ZoomRect.svg")
        });
        /// <summary>
        /// ZoomRect_Dark lists its own files.
        /// </summary>
        public static readonly ResKey ZoomRect_Dark = new ResKey("ZoomRect_Dark", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ZoomRect_Dark.png"),
            new Tuple<int, string>(134, "ZoomRect_Dark.svg")
        });

        /// <summary>
        /// Zoom_Dark is declared after the ZoomRect keys and passes 24 and 24.
        /// </summary>
        public static readonly ResKey Zoom_Dark = new ResKey("Zoom_Dark", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Zoom_Dark.png"),
            new Tuple<int, string>(134, "Zoom_Dark.svg")
        });
        /// <summary>
        /// itemHMIDesign and itemHMILibrary start with a lower-case letter, as do
        /// mcSaveToController, prg_Delete, prg_Resolve and the toolToolbox keys. Their ids and file
        /// names keep that lower-case start.
        /// </summary>
        public static readonly ResKey itemHMIDesign = new ResKey("itemHMIDesign", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "itemHMIDesign.png"),
            new Tuple<int, string>(134, "itemHMIDesign.svg")
        });
        /// <summary>
        /// itemHMILibrary lists its own files.
        /// </summary>
        public static readonly ResKey itemHMILibrary = new ResKey("itemHMILibrary", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "itemHMILibrary.png"),
            new Tuple<int, string>(134, "itemHMILibrary.svg")
        });

        /// <summary>
        /// mcSaveToController passes 24 and 24.
        /// </summary>
        public static readonly ResKey mcSaveToController = new ResKey("mcSaveToController", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "mcSaveToController.png"),
            new Tuple<int, string>(134, "mcSaveToController.svg")
        });
        /// <summary>
        /// prg_Delete is separate from Delete16 and Delete24.
        /// </summary>
        public static readonly ResKey prg_Delete = new ResKey("prg_Delete", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "prg_Delete.png"),
            new Tuple<int, string>(134, "prg_Delete.svg")
        });

        /// <summary>
        /// prg_Resolve lists the standard pairs.
        /// </summary>
        public static readonly ResKey prg_Resolve = new ResKey("prg_Resolve", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "prg_Resolve.png"),
            new Tuple<int, string>(134, "prg_Resolve.svg")
        });
        /// <summary>
        /// toolToolbox borrows toolToolbox24.png under 144 and names toolToolbox.svg under 201.
        /// </summary>
        public static readonly ResKey toolToolbox = new ResKey("toolToolbox", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "toolToolbox.png"),
            new Tuple<int, string>(144, "toolToolbox24.png"),
            new Tuple<int, string>(201, "toolToolbox.svg")
        });
        /// <summary>
        /// toolToolbox24 lists its PNG and then toolToolbox.svg under 144, so both toolbox keys
        /// name the same vector file.
        /// </summary>
        public static readonly ResKey toolToolbox24 = new ResKey("toolToolbox24", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "toolToolbox24.png"),
            new Tuple<int, string>(144, "toolToolbox.svg")
        });
        /// <summary>
        /// toolToolboxAdd has its own files.
        /// </summary>
        public static readonly ResKey toolToolboxAdd = new ResKey("toolToolboxAdd", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "toolToolboxAdd.png"),
            new Tuple<int, string>(134, "toolToolboxAdd.svg")
        });
        /// <summary>
        /// FileProject2 and FileProject3 are separate from File.
        /// </summary>
        public static readonly ResKey FileProject2 = new ResKey("FileProject2", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "FileProject2.png"),
            new Tuple<int, string>(134, "FileProject2.svg")
        });
        /// <summary>
        /// FileProject3 lists its own files.
        /// </summary>
        public static readonly ResKey FileProject3 = new ResKey("FileProject3", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "FileProject3.png"),
            new Tuple<int, string>(134, "FileProject3.svg")
        });
        /// <summary>
        /// Wait has a single pair that names a GIF, not a PNG or SVG, and lists no file for any
        /// integer above 96.
        /// </summary>
        public static readonly ResKey Wait = new ResKey("Wait", typeof(IconSet), 32, 32, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Wait.gif")
        });
        /// <summary>
        /// Wait_16 is the 16 by 16 GIF key with a single pair.
        /// </summary>
        public static readonly ResKey Wait_16 = new ResKey("Wait_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Wait_16.gif")
        });
        /// <summary>
        /// MPV2 has a single pair that names an ICO file.
        /// </summary>
        public static readonly ResKey MPV2 = new ResKey("MPV2", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "MPV2.ico")
        });
        /// <summary>
        /// UseGrid lists the standard pairs.
        /// </summary>
        public static readonly ResKey UseGrid = new ResKey("UseGrid", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "UseGrid.png"),
            new Tuple<int, string>(134, "UseGrid.svg")
        });

        /// <summary>
        /// Thermometer_20 passes 20 and 20. The trailing comma after the last tuple is allowed in
        /// C# array initializers and does not add an element, so the array still holds two pairs.
        /// </summary>
        public static readonly ResKey Thermometer_20 = new ResKey("Thermometer_20", typeof(IconSet), 20, 20, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Thermometer_20.png"),
            new Tuple<int, string>(134, "Thermometer_20.svg"),
        });

        /// <summary>
        /// SnippetBASIC_16 also ends its array with a trailing comma and still holds two pairs.
        /// </summary>
        public static readonly ResKey SnippetBASIC_16 = new ResKey("SnippetBASIC_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "SnippetBASIC_16.png"),
            new Tuple<int, string>(134, "SnippetBASIC_16.svg"),
        });

        /// <summary>
        /// FFT_Off and FFT_On are 24 by 24 and separate keys.
        /// </summary>
        public static readonly ResKey FFT_Off = new ResKey("FFT_Off", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "FFT_Off.png"),
            new Tuple<int, string>(134, "FFT_Off.svg"),
        });
        /// <summary>
        /// FFT_On mirrors FFT_Off.
        /// </summary>
        public static readonly ResKey FFT_On = new ResKey("FFT_On", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "FFT_On.png"),
            new Tuple<int, string>(134, "FFT_On.svg"),
        });

        /// <summary>
        /// UnderConstruction16 lists four PNGs and no SVG: 96, 144, 192 and 268 name the 16, 24, 32
        /// and 48 files in order.
        /// </summary>
        public static readonly ResKey UnderConstruction16 = new ResKey("UnderConstruction16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "UnderConstruction16.png"),
            new Tuple<int, string>(144, "UnderConstruction24.png"),
            new Tuple<int, string>(192, "UnderConstruction32.png"),
            new Tuple<int, string>(268, "UnderConstruction48.png")
        });
        /// <summary>
        /// UnderConstruction24 lists the 24, 32 and 48 PNGs under 96, 144 and 192.
        /// </summary>
        public static readonly ResKey UnderConstruction24 = new ResKey("UnderConstruction24", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "UnderConstruction24.png"),
            new Tuple<int, string>(144, "UnderConstruction32.png"),
            new Tuple<int, string>(192, "UnderConstruction48.png")
        });
        /// <summary>
        /// UnderConstruction32 lists the 32 PNG under 96 and the 48 PNG under 144, again with no
        /// SVG.
        /// </summary>
        public static readonly ResKey UnderConstruction32 = new ResKey("UnderConstruction32", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "UnderConstruction32.png"),
            new Tuple<int, string>(144, "UnderConstruction48.png")
        });
        /// <summary>
        /// IECTaskManagement_16 lists the standard pairs.
        /// </summary>
        public static readonly ResKey IECTaskManagement_16 = new ResKey("IECTaskManagement_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "IECTaskManagement_16.png"),
            new Tuple<int, string>(134, "IECTaskManagement_16.svg")
        });
        /// <summary>
        /// The id is ProgramAlarms, but the files are named ProgramAlarmDef. The 96 and 144 pairs
        /// both name ProgramAlarmDef16.png, and 268 names the SVG.
        /// </summary>
        public static readonly ResKey ProgramAlarms = new ResKey("ProgramAlarms", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramAlarmDef16.png"),
            new Tuple<int, string>(144, "ProgramAlarmDef16.png"),
            new Tuple<int, string>(268, "ProgramAlarmDef.svg")
        });

        /// <summary>
        /// ProgramStopAll_16 has five pairs: PNGs with the 16, 20, 24 and 32 suffixes under 96,
        /// 120, 144 and 192, then its SVG under 268.
        /// </summary>
        public static readonly ResKey ProgramStopAll_16 = new ResKey("ProgramStopAll_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramStopAll_16.png"),
            new Tuple<int, string>(120, "ProgramStopAll_20.png"),
            new Tuple<int, string>(144, "ProgramStopAll_24.png"),
            new Tuple<int, string>(192, "ProgramStopAll_32.png"),
            new Tuple<int, string>(268, "ProgramStopAll_16.svg")
        });
        /// <summary>
        /// ProgramStopAll_24 lists its own PNG, then ProgramStopAll_32.png under 120 and its SVG
        /// under 168.
        /// </summary>
        public static readonly ResKey ProgramStopAll_24 = new ResKey("ProgramStopAll_24", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramStopAll_24.png"),
            new Tuple<int, string>(120, "ProgramStopAll_32.png"),
            new Tuple<int, string>(168, "ProgramStopAll_24.svg")
        });
        /// <summary>
        /// The id ProgramRecipe has no size, while its PNGs carry 16 and 24. Its SVG is listed
        /// under 168.
        /// </summary>
        public static readonly ResKey ProgramRecipe = new ResKey("ProgramRecipe", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramRecipe16.png"),
            new Tuple<int, string>(144, "ProgramRecipe24.png"),
            new Tuple<int, string>(168, "ProgramRecipe.svg")
        });
        /// <summary>
        /// BitField_16, Enum_16, Structure and Union form a set of 16 by 16 type keys, each with a
        /// PNG and an SVG.
        /// </summary>
        public static readonly ResKey BitField_16 = new ResKey("BitField_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "BitField_16.png"),
            new Tuple<int, string>(134, "BitField_16.svg")
        });
        /// <summary>
        /// Enum_16 lists its own files.
        /// </summary>
        public static readonly ResKey Enum_16 = new ResKey("Enum_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Enum_16.png"),
            new Tuple<int, string>(134, "Enum_16.svg")
        });
        /// <summary>
        /// Structure has no size in its name and passes 16 and 16.
        /// </summary>
        public static readonly ResKey Structure = new ResKey("Structure", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Structure.png"),
            new Tuple<int, string>(134, "Structure.svg")
        });
        /// <summary>
        /// Union has the same layout as Structure.
        /// </summary>
        public static readonly ResKey Union = new ResKey("Union", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Union.png"),
            new Tuple<int, string>(134, "Union.svg")
        });

        /// <summary>
        /// Types is separate from DataTypes_16.
        /// </summary>
        public static readonly ResKey Types = new ResKey("Types", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Types.png"),
            new Tuple<int, string>(134, "Types.svg")
        });

        /// <summary>
        /// Variables is separate from WatchVariables and the variable-type keys below.
        /// </summary>
        public static readonly ResKey Variables = new ResKey("Variables", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Variables.png"),
            new Tuple<int, string>(134, "Variables.svg")
        });

        /// <summary>
        /// Megaphone_16 has four pairs: its own PNG, Megaphone_20.png under 120, Megaphone_24.png
        /// under 144 and the unsized Megaphone.svg under 168.
        /// </summary>
        public static readonly ResKey Megaphone_16 = new ResKey("Megaphone_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Megaphone_16.png"),
            new Tuple<int, string>(120, "Megaphone_20.png"),
            new Tuple<int, string>(144, "Megaphone_24.png"),
            new Tuple<int, string>(168, "Megaphone.svg")
        });
        /// <summary>
        /// Megaphone_24 lists its PNG under 96 and the same Megaphone.svg under 168.
        /// </summary>
        public static readonly ResKey Megaphone_24 = new ResKey("Megaphone_24", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Megaphone_24.png"),
            new Tuple<int, string>(168, "Megaphone.svg")
        });

        /// <summary>
        /// DataTypes_16 lists a PNG with the _16 suffix and an unsized DataTypes.svg.
        /// </summary>
        public static readonly ResKey DataTypes_16 = new ResKey("DataTypes_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "DataTypes_16.png"),
            new Tuple<int, string>(134, "DataTypes.svg")
        });
        /// <summary>
        /// SimpleTypeVariables_16 has the same split, a suffixed PNG and an unsized SVG.
        /// </summary>
        public static readonly ResKey SimpleTypeVariables_16 = new ResKey("SimpleTypeVariables_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "SimpleTypeVariables_16.png"),
            new Tuple<int, string>(134, "SimpleTypeVariables.svg")
        });
        /// <summary>
        /// AllVariableTypes_16 has the same split.
        /// </summary>
        public static readonly ResKey AllVariableTypes_16 = new ResKey("AllVariableTypes_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "AllVariableTypes_16.png"),
            new Tuple<int, string>(134, "AllVariableTypes.svg")
        });

        /// <summary>
        /// Modbus_16 and Modbus_24 both name the unsized Modbus.svg under 134 while keeping
        /// separate PNGs.
        /// </summary>
        public static readonly ResKey Modbus_16 = new ResKey("Modbus_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Modbus_16.png"),
            new Tuple<int, string>(134, "Modbus.svg")
        });
        /// <summary>
        /// Modbus_24 shares Modbus.svg with Modbus_16.
        /// </summary>
        public static readonly ResKey Modbus_24 = new ResKey("Modbus_24", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "Modbus_24.png"),
            new Tuple<int, string>(134, "Modbus.svg")
        });

        /// <summary>
        /// CopyAsBasic writes Basic in mixed case, unlike the BASIC keys, and passes 24 and 24.
        /// </summary>
        public static readonly ResKey CopyAsBasic = new ResKey("CopyAsBasic", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "CopyAsBasic.png"),
            new Tuple<int, string>(134, "CopyAsBasic.svg")
        });

        /// <summary>
        /// DigitalIO_Descriptions_16 and DigitalIO_Blocks_16 extend the DigitalIO keys with their
        /// own files.
        /// </summary>
        public static readonly ResKey DigitalIO_Descriptions_16 = new ResKey("DigitalIO_Descriptions_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "DigitalIO_Descriptions_16.png"),
            new Tuple<int, string>(134, "DigitalIO_Descriptions_16.svg")
        });
        /// <summary>
        /// DigitalIO_Blocks_16 lists its own files.
        /// </summary>
        public static readonly ResKey DigitalIO_Blocks_16 = new ResKey("DigitalIO_Blocks_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "DigitalIO_Blocks_16.png"),
            new Tuple<int, string>(134, "DigitalIO_Blocks_16.svg")
        });

        /// <summary>
        /// DisplayId_16 lists its own PNG, DisplayId_24.png under 144 and the unsized DisplayId.svg
        /// under 168.
        /// </summary>
        public static readonly ResKey DisplayId_16 = new ResKey("DisplayId_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "DisplayId_16.png"),
            new Tuple<int, string>(144, "DisplayId_24.png"),
            new Tuple<int, string>(168, "DisplayId.svg")
        });

        /// <summary>
        /// WarningHollow_16 borrows WarningHollow_24.png under 144 and names the unsized
        /// WarningHollow.svg under 168.
        /// </summary>
        public static readonly ResKey WarningHollow_16 = new ResKey("WarningHollow_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "WarningHollow_16.png"),
            new Tuple<int, string>(144, "WarningHollow_24.png"),
            new Tuple<int, string>(168, "WarningHollow.svg")
        });
        /// <summary>
        /// WarningHollow_24 lists its PNG and the same unsized SVG under 134.
        /// </summary>
        public static readonly ResKey WarningHollow_24 = new ResKey("WarningHollow_24", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "WarningHollow_24.png"),
            new Tuple<int, string>(134, "WarningHollow.svg")
        });

        /// <summary>
        /// ProgramEncryptedBASICFastLibrary ends its array with a trailing comma and holds two
        /// pairs.
        /// </summary>
        public static readonly ResKey ProgramEncryptedBASICFastLibrary = new ResKey("ProgramEncryptedBASICFastLibrary", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramEncryptedBASICFastLibrary.png"),
            new Tuple<int, string>(134, "ProgramEncryptedBASICFastLibrary.svg"),
        });
        /// <summary>
        /// ProgramBASICFastLibrary completes the BASIC library variants.
        /// </summary>
        public static readonly ResKey ProgramBASICFastLibrary = new ResKey("ProgramBASICFastLibrary", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramBASICFastLibrary.png"),
            new Tuple<int, string>(134, "ProgramBASICFastLibrary.svg"),
        });
        /// <summary>
        /// ButtonAddGuided extends ButtonAdd with separate files.
        /// </summary>
        public static readonly ResKey ButtonAddGuided = new ResKey("ButtonAddGuided", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ButtonAddGuided.png"),
            new Tuple<int, string>(134, "ButtonAddGuided.svg")
        });

        /// <summary>
        /// BindingModeReadWrite joins BindingModeReadOnly. Its array also ends with a trailing
        /// comma.
        /// </summary>
        public static readonly ResKey BindingModeReadWrite = new ResKey("BindingModeReadWrite", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "BindingModeReadWrite.png"),
            new Tuple<int, string>(134, "BindingModeReadWrite.svg"),
        });
        /// <summary>
        /// BindingModeWriteOnly completes the read, write and read-write trio.
        /// </summary>
        public static readonly ResKey BindingModeWriteOnly = new ResKey("BindingModeWriteOnly", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "BindingModeWriteOnly.png"),
            new Tuple<int, string>(134, "BindingModeWriteOnly.svg"),
        });
        /// <summary>
        /// The id BindingModeVarious has no size, but its PNGs carry 16 and 24. Its SVG is listed
        /// under 168.
        /// </summary>
        public static readonly ResKey BindingModeVarious = new ResKey("BindingModeVarious", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "BindingModeVarious16.png"),
            new Tuple<int, string>(144, "BindingModeVarious24.png"),
            new Tuple<int, string>(168, "BindingModeVarious.svg"),
        });
        /// <summary>
        /// The id UnifiedApi has no size, while its PNG carries _16 and its SVG does not.
        /// </summary>
        public static readonly ResKey UnifiedApi = new ResKey("UnifiedApi", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "UnifiedApi_16.png"),
            new Tuple<int, string>(134, "UnifiedApi.svg"),
        });

        /// <summary>
        /// MS_Bus16 has four pairs like Megaphone_16: PNGs with the 16, 20 and 24 suffixes and an
        /// unsized SVG under 168.
        /// </summary>
        public static readonly ResKey MS_Bus16 = new ResKey("MS_Bus16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "MS_Bus16.png"),
            new Tuple<int, string>(120, "MS_Bus20.png"),
            new Tuple<int, string>(144, "MS_Bus24.png"),
            new Tuple<int, string>(168, "MS_Bus.svg")
        });
        /// <summary>
        /// ProgramEncryptedIEC lists its own PNG, a _24 PNG under 144 and its SVG under 168, the
        /// encrypted counterpart of ProgramIEC.
        /// </summary>
        public static readonly ResKey ProgramEncryptedIEC = new ResKey("ProgramEncryptedIEC", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string>(96, "ProgramEncryptedIEC.png"),
            new Tuple<int, string>(144, "ProgramEncryptedIEC_24.png"),
            new Tuple<int, string>(168, "ProgramEncryptedIEC.svg"),
        });
    }

}
