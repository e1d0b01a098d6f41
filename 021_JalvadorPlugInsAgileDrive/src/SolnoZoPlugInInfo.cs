/*
 * Describes the plug-in to the host: the name and description are looked up by key in the
 * plug-in's resource manager, a factory yields the shared plug-in instance, and an object array
 * lists settings page types alongside the settings objects they edit.
 */
using System;
using System.Collections.Generic;
using System.Windows.Documents;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.AgileDrive
{
    /// <summary>
    /// Information about the plug-in.
    /// </summary>
    public class SolnoZoPlugInInfo : PlugInInfoBase
    {
        public SolnoZoPlugInInfo()
            : base(
                     Properties.Localizable.ResourceManager,
                     "PlugInFriendlyName",
                     "PlugInDescription",
                     new Func<IPlugIn>(() => Singleton<SolnoZoPlugIn>.Instance),
                     new object[]
                     {
                        typeof(DrivesLib.Views.PageSettings_DriveGeneral), 
                        typeof(DrivesLib.Views.Scope.PageSettings_DriveScope),
                        typeof(PageSettings_DX5), 
                        DrivesLib.DriveLib_SettingsProxy.ElbeNor_ScopeSettingsInstance,
                        Properties.DriveSettings.Default,
                     }
                  )
        { }

        /// <summary>
        /// Returns null rather than an empty sequence.
        /// </summary>
        public override IEnumerable<Block> Acknowledgements { get { return null; } }
    }
}
