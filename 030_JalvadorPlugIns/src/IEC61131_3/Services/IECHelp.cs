using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Help;

namespace Jalvador.PlugIns.IEC61131_3.Services
{
	/// <summary>
	/// Registers IEC help file.
	/// </summary>
	public class IECHelp : FactoryBase
	{
		#region Construction

		/// <summary>
		/// Constructor.
		/// </summary>
		public IECHelp()
		{
		}

		#endregion

		#region Factory Member Overrides

		/// <summary>
		/// Override to register factory items.
		/// </summary>
		protected override void OnRegister()
		{
            // Both files are registered under the same key with orders 1 and 2, so a single
            // unregister by key removes both.
            IApplication app = MPSingletons.App;

			// add IEC help file to the HelpRegistry
            HelpRegistry.Instance.RegisterHelpFile(
                "IEC",
                1,
                DisplayHelp.LocateHelpFile(typeof(IECControllerItemPlugInAccessor), "IEC.chm"),
                new string[] { "tpl", "kwl" }
            );

            // Same extensions as the first file, ranked second for tpl and kwl lookups.
            HelpRegistry.Instance.RegisterHelpFile(
                "IEC",
                2,
                DisplayHelp.LocateHelpFile(typeof(IECControllerItemPlugInAccessor), "PLCOpen.chm"),
                new string[] { "tpl", "kwl" }
            );
        }

		/// <summary>
		/// Override to unregister factory items.
		/// </summary>
		protected override void OnUnregister()
		{
            IApplication app = MPSingletons.App;
            // Removes every help file registered under the key, including both added in
            // OnRegister.
            HelpRegistry.Instance.UnregisterHelpFile("IEC");
        }
		#endregion
	}
}
