/*
 * Declares static image resource keys for this library, one field per icon, each built once when
 * the class is first initialized. Every key gets its name, the declaring type, a pair of equal
 * size numbers and a table of alternative files for the same icon. In each table a .png file is
 * paired with 96 and a .svg file with 134.
 */
using System;
using Jalvador.Themes;

namespace Jalvador.DrivesLib.Themes
{
    /// <summary>
    /// The class reuses its base class's name. Inside this class the unqualified IconSet, including
    /// every typeof(IconSet) below, resolves to this derived class rather than
    /// Jalvador.Themes.IconSet, so each key is tied to this type.
    /// </summary>
    public class IconSet : Jalvador.Themes.IconSet
    {
        #region IconSet.ResKeys
        /// <summary>
        /// The first string repeats the field name and matches the file stems in the table, and the
        /// two numbers match the size suffix, 16 here. To add an icon, follow the same shape: a new
        /// field, its name string, the size pair, and both files with their numbers.
        /// </summary>
        public static readonly ResKey Change_ArrowDn_16 = new ResKey(
            "Change_ArrowDn_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
            new Tuple<int, string> (96, "Change_ArrowDn_16.png"),
            new Tuple<int, string> (134, "Change_ArrowDn_16.svg") });

        public static readonly ResKey Change_ArrowUp_16 = new ResKey(
            "Change_ArrowUp_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
                new Tuple<int, string> (96, "Change_ArrowUp_16.png"),
                new Tuple<int, string> (134, "Change_ArrowUp_16.svg") });
         
        public static readonly ResKey FromDevice_16 = new ResKey(
            "FromDevice_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
                new Tuple<int, string> (96, "FromDevice_16.png"),
                new Tuple<int, string> (134, "FromDevice_16.svg") });

        public static readonly ResKey ToDevice_16 = new ResKey(
            "ToDevice_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
                new Tuple<int, string> (96, "ToDevice_16.png"),
                new Tuple<int, string> (134, "ToDevice_16.svg") });

        public static readonly ResKey FromDeviceAll_16 = new ResKey(
            "FromDeviceAll_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
                new Tuple<int, string> (96, "FromDeviceAll_16.png"),
                new Tuple<int, string> (134, "FromDeviceAll_16.svg") });

        public static readonly ResKey ToDeviceAll_16 = new ResKey(
            "ToDeviceAll_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
                new Tuple<int, string> (96, "ToDeviceAll_16.png"),
                new Tuple<int, string> (134, "ToDeviceAll_16.svg") });

        /// <summary>
        /// The 24, 24 size pair follows the _24 suffix. The 48-suffixed keys below pass 48, 48 in
        /// the same way.
        /// </summary>
        public static readonly ResKey Tuning_24 = new ResKey(
            "Tuning_24", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
                    new Tuple<int, string> (96, "Tuning_24.png"),
                    new Tuple<int, string> (134, "Tuning_24.svg") });

        /// <summary>
        /// Snapshot has no size suffix in its key name or its file names, but it passes 24, 24 like
        /// Tuning_24.
        /// </summary>
        public static readonly ResKey Snapshot = new ResKey(
            "Snapshot", typeof(IconSet), 24, 24, new Tuple<int, string>[] {
            new Tuple<int, string> (96, "Snapshot.png"),
            new Tuple<int, string> (134, "Snapshot.svg") });

        public static readonly ResKey TuningLess_48 = new ResKey(
            "TuningLess_48", typeof(IconSet), 48, 48, new Tuple<int, string>[] {
                        new Tuple<int, string> (96, "TuningLess_48.png"),
                        new Tuple<int, string> (134, "TuningLess_48.svg") });

        public static readonly ResKey TuningManual_48 = new ResKey(
            "TuningManual_48", typeof(IconSet), 48, 48, new Tuple<int, string>[] {
                        new Tuple<int, string> (96, "TuningManual_48.png"),
                        new Tuple<int, string> (134, "TuningManual_48.svg") });

        public static readonly ResKey TuningManualTool_48 = new ResKey(
            "TuningManualTool_48", typeof(IconSet), 48, 48, new Tuple<int, string>[] {
                        new Tuple<int, string> (96, "TuningManualTool_48.png"),
                        new Tuple<int, string> (134, "TuningManualTool_48.svg") });

        public static readonly ResKey TuningAuto_48 = new ResKey(
            "TuningAuto_48", typeof(IconSet), 48, 48, new Tuple<int, string>[] {
                        new Tuple<int, string> (96, "TuningAuto_48.png"),
                        new Tuple<int, string> (134, "TuningAuto_48.svg") });

        public static readonly ResKey Inertia_48 = new ResKey(
            "Inertia_48", typeof(IconSet), 48, 48, new Tuple<int, string>[] {
                        new Tuple<int, string> (96, "Inertia_48.png"),
                        new Tuple<int, string> (134, "Inertia_48.svg") });

        /// <summary>
        /// InertiaSpin_32 is the only key here sized 32, 32. The others use 16, 24 or 48.
        /// </summary>
        public static readonly ResKey InertiaSpin_32 = new ResKey(
            "InertiaSpin_32", typeof(IconSet), 32, 32, new Tuple<int, string>[] {
                        new Tuple<int, string> (96, "InertiaSpin_32.png"),
                        new Tuple<int, string> (134, "InertiaSpin_32.svg") });

        public static readonly ResKey TuningAutoTool_48 = new ResKey(
            "TuningAutoTool_48", typeof(IconSet), 48, 48, new Tuple<int, string>[] {
                        new Tuple<int, string> (96, "TuningAutoTool_48.png"),
                        new Tuple<int, string> (134, "TuningAutoTool_48.svg") });

        public static readonly ResKey JogArrows_16 = new ResKey(
                "JogArrows_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
                            new Tuple<int, string> (96, "JogArrows_16.png"),
                            new Tuple<int, string> (134, "JogArrows_16.svg") });

        /// <summary>
        /// Like every key here, its table lists the .png entry before the .svg entry.
        /// </summary>
        public static readonly ResKey PJogArrows_16 = new ResKey(
                "PJogArrows_16", typeof(IconSet), 16, 16, new Tuple<int, string>[] {
                            new Tuple<int, string> (96, "PJogArrows_16.png"),
                            new Tuple<int, string> (134, "PJogArrows_16.svg") });
        #endregion // IconSet.ResKeys
    }
}
