/*
 * Provides a lazily created resource dictionary for the interface configuration views, and maps an
 * export icon key onto a shared icon set entry.
 */
using System;
using System.Windows;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Themes;
using ResourceDictionary = System.Windows.ResourceDictionary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for InterfaceConfiguration_ResourceDictionary.xaml
    /// </summary>
    public partial class InterfaceConfiguration_ResourceDictionary : ResourceDictionary
    {
        public static InterfaceConfiguration_ResourceDictionary Instance => _instance ?? (_instance = new InterfaceConfiguration_ResourceDictionary());

        /// <summary>
        /// Being ThreadStatic, each thread that reads Instance creates and keeps its own
        /// dictionary.
        /// </summary>
        [ThreadStatic]
        private static InterfaceConfiguration_ResourceDictionary _instance;

        public static readonly ResourceKey IconExportToFile = IconSet.ProgramExport16;

        public InterfaceConfiguration_ResourceDictionary()
        { }
    }
}
