/*
 * Extension helpers for a controller: feature and package checks against its firmware version and
 * product ID, identity strings, project item lookup and one-time module initialization.
 * GetStaticData returns the cached StaticData when present. Otherwise it reads two system
 * variables from the controller inside a cancelable operation and loads the matching parameter set
 * from the repository. It reports read and load failures through an out string rather than
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.SharedLibrary
{
    public static class ControllerExtensions
    {
        public static bool SupportsFeature(this IController controller, string featureName)
        {
            return FeaturesHelper.IsFeatureSupported(featureName,controller.FirmwareVersion , controller.ProductId);
        }
		
		/// <summary>
		/// Gets all the IO lines owned by the device
		/// </summary>
		/// <param name="device">This device</param>
		/// <param name="lines">IO lines to be searched</param>
		/// <returns>All the IO lines owned by device</returns>
		public static IEnumerable<IIOLine> GetDeviceIO(this IIntelligentIODevice device, System.Collections.Generic.IEnumerable<IIOLine> lines)
		{
			// Both null cases return null rather than an empty sequence, so callers must check the
			// result.
			if(device == null || lines == null)
				return null;

			return device.OwnedIOLines(lines);
		}

		public static controllerStaticData_t GetStaticData(this IController controller, out string error)
		{
			if (controller == null)
				throw new ArgumentNullException("controller");
			// Per-command timeout; the whole operation is given five times this value.
			int controllerTimeoutMS = controller.ConnectionSettings.TimeoutCommand;

			if (controller.StaticData != null)
			{
				error = null;
				return controller.StaticData;
			}

			controllerStaticData_t staticData = null;
			string operationError = null;

			try
			{
				// Each failure path sets operationError and returns from the delegate with
				// staticData still null; the captured locals carry the outcome back to the caller.
				CancelableOperation.ExecuteInThread<TimeoutCommunicationsContext>((oc)
				=>
				{
					//read information from controller
					var ctrlInfoCtrl = new SystemVariable.Info_t("CONTROL");
					// The timeout is re-armed before each read so each get gets its own full time
					// budget.
					oc.InitTimeout(controllerTimeoutMS);
					if (!SystemVariable.ExecuteGet(controller.CommandQueue, ctrlInfoCtrl, null, 0, oc))
					{
						operationError = oc.Error.ErrorString;
						return; //<=== early out

					}
					if (!int.TryParse(ctrlInfoCtrl.value, out int nControllerId))
					{
						operationError = Localizable.ErrParseData;
						return; //<=== early out
					}
					// Only the last three digits of the id are kept; e.g. 12345 becomes 345.
					nControllerId = nControllerId % 1000;
					
					var ctrlInfoVer = new SystemVariable.Info_t("VERSION");
                    oc.InitTimeout(controllerTimeoutMS);
					if (!SystemVariable.ExecuteGet(controller.CommandQueue, ctrlInfoVer, null, oc))
					{
						operationError = oc.Error.ErrorString;
						return; //<=== early out

					}
					// Invariant culture makes '.' the decimal point whatever the machine locale;
					// e.g. ' 2.15 ' parses to 2.15, while '2,15' fails.
					if (!double.TryParse(ctrlInfoVer.value,
										System.Globalization.NumberStyles.AllowLeadingWhite
										| System.Globalization.NumberStyles.AllowTrailingWhite
										| System.Globalization.NumberStyles.AllowLeadingSign
										| System.Globalization.NumberStyles.AllowDecimalPoint,
										System.Globalization.CultureInfo.InvariantCulture, out double controllerFirmwareVersion))
					{
						operationError = Localizable.ErrParseData;
						return; //<=== early out
					}

					ParameterRepository.LoadControllerParameters(nControllerId, controllerFirmwareVersion, out staticData);
					// A missing parameter set becomes error text naming the id and version, not an
					// exception.
					if (staticData == null)
						operationError = string.Format(Localizable.ErrNoDataForControllerXVersionYAvailable, nControllerId, controllerFirmwareVersion);

					return; //<=== normal return
				}, new Jalvador.CommunicationsLibrary.TimeoutCommunicationsContext(),
				controllerTimeoutMS * 5);
			}
			catch (Exception ex)
			{
				// Any exception raised while running the operation is turned into the error text
				// as well.
				operationError = ex.Message;
			}

			error = operationError;
			return staticData;
		}

		public static string GetUniqueID(this IController c)
		{
			// Joins connection settings, product id, serial number and firmware version with '-';
			// null settings appear as '<null>'.
			return string.Format("{0}-{1}-{2}-{3}",
				c.ConnectionSettings == null ? "<null>" : c.ConnectionSettings.ToString(),
				c.ProductId,
				c.SerialNumber,
				c.FirmwareVersion
			);
		}
		
		public static string GetControllerTypeAndVersion(this IController c)
		{
			return string.Format("{0}-{1}", c.ProductName, c.FirmwareVersion);
		}

		public static bool SupportsPackage(this IController c, IPackage package)
		{
			if(package == null)
				return false;

			if(package.MinFwVersion != null)
			{
				// Rejects the package when its minimum version compares greater than the
				// controller's firmware version.
				if(FeaturesHelper.CompareFirmwareVersions(package.MinFwVersion.Value, c.FirmwareVersion) > 0)
					return false;
			}

			// A null or empty product list accepts any product.
			if(package.SupportedProductIDs != null && package.SupportedProductIDs.Any() && !package.SupportedProductIDs.Contains(c.ProductId))
				return false;

			return true;
		}

		/// <summary>
		/// Search Controller for item of type T with name itemName.
		/// If found, return reference to item. If not found return null.
		/// </summary>
		/// <param name="controller">Controller to search for item</param>
		/// <param name="itemName">Name of item to find</param>
		/// <returns>Reference to item of type T or null of item not found.</returns>
		public static T FindItemByName<T>(this IController controller, string itemName) where T : class, SharedLibrary.IProjectItem
		{
			if(controller == null)
				return null;

			//	Not synchronized controllers don't have programs.
			if(!controller.IsSynchronized)
				return null;

			// The lookup goes through the project of the controller's main window.
			T item = controller.MainWindow.Project.FindItemByName<T>(itemName);
			if(item != null)
				return item;

			return null;
		}

		public static void InitializeModulesOnce(this IController controller)
		{
			var modules = controller.Modules;
			if (modules != null)
			{
				// No operation is started when every module is already initialized or has no
				// Control; the same test is repeated per module inside.
				if (modules.Any(x => x.Control?.IsInitialized == false))
				{
					CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>((oc) =>
					{
            			foreach (var m in modules)
						{
							if (m.Control?.IsInitialized == false)
							{
								m.Control.Initialize(false, false, oc);
							}
						}
					}, new SimpleCommunicationsContext(), 500);
				}
			}
		}
	}
}
