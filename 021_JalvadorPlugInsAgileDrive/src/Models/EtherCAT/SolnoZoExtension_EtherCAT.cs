/*
 * EtherCAT extension for a drive module. CheckCapability answers the "ExternalPSU" query by
 * reading a module-address parameter live from the drive. Properties builds a list once, caches it
 * in a field until Dispose releases each entry, and includes a restart action and a profile
 * generator. ReadParameterValue is the single read path. It resolves the parameter's CoE index and
 * finds the controller through the parent module control. It then runs a CANopen read through
 * CancelableOperation and stores the text result on the parameter. Failures are reported on both
 * the parameter and the device, and the method returns false.
 */
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.EtherCAT;
using Jalvador.DrivesLib.Views;
using Jalvador.PlugIns.AgileDrive.Models.Known;
using Jalvador.PlugIns.AgileDrive.Properties;
using Jalvador.PlugIns.AgileDrive.Views;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;
using Jalvador.Themes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvador.PlugIns.AgileDrive.Models.EtherCAT
{
   /// <summary>
   /// Extension for the drive module itself; motor sub-modules get SolnoZoMotorExtension_EtherCAT
   /// instead, chosen by the descriptor.
   /// </summary>
   internal class SolnoZoExtension_EtherCAT : DeviceExtension_EtherCAT
   {
      /// <summary>
      /// Cache for the Properties getter; null until first access and again after Dispose.
      /// </summary>
      List<IIntelligentDeviceProperty> m_properties;

      public SolnoZoExtension_EtherCAT(Drive drive, IIntelligentDeviceExtensionDescriptor descriptor, IIntelligentDevice intelligentDrive, IController controller, IControllerModuleControl moduleControl)
         : base(drive, descriptor, intelligentDrive, ConfigPagesFromString(DriveSettings.Default.ConfigPageOrderStr), ViewFactory.Instance, controller, moduleControl)
      {
      }

      /// <summary>
      /// Only the "ExternalPSU" capability is recognised; any other name yields false without
      /// communicating with the drive.
      /// </summary>
      public override bool CheckCapability(string capability)
      {
         if (capability == "ExternalPSU")
         {
            // Stays false whenever the component, the parameter, the read or the integer parse is
            // missing or fails.
            bool externalPSU = false;

            Component_Parameters compParam = _module.GetComponent<Component_Parameters>();

            if (compParam != null)
            {
               // Picks the parameter whose index equals DX5Parameters' module address; if none
               // matches, the answer stays false.
               var parameter = compParam.Parameters.FirstOrDefault(p => p.Index == DX5Parameters.Instance.Module_Address);

               if(parameter != null)
               {
                  // A failed read has already been reported inside ReadParameterValue, so only its
                  // boolean result matters here.
                  if(ReadParameterValue(compParam.Module.DataLink, parameter))
                  {
                     // The formatter turns the displayed value back into raw text so it can be
                     // parsed as an integer.
                     string raw = parameter.Value.Formatter.ParseValue(parameter.Value.DisplayValue);

                     int address = 0;

                     if (Int32.TryParse(raw, out address))
                     {
                        // Only address 1 means an external PSU: 1 gives true, 2 gives false
                        // silently, and 0 or negative gives false and is reported below.
                        externalPSU = address == 1;

                        // Display the collected information for debug purpose if not valid
                        if(address < 1)
                           _deviceRef.RaiseError(String.Format(SharedLibrary.Properties.Localizable.StrAddress_0_, _deviceRef.Address), DrivesLib.Properties.Localizable.StrCanNotDetectPSUInformation_, String.Format(DrivesLib.Properties.Localizable.StrDeviceReturnedInvalidPSUAddress_0_, address));
                     }
                  }
               }
            }

            return externalPSU;
         }

         return false;
      }

      /// <summary>
      /// Built on first access and cached, so later calls return the same list and do not rebuild
      /// it.
      /// </summary>
      public override IEnumerable<IIntelligentDeviceProperty> Properties
      {
         get
         {
            if (m_properties != null)
               return m_properties;

            List<IIntelligentDeviceProperty> properties = new List<IIntelligentDeviceProperty>();

            // Passes EnumSameDevices as a callback, so the helper gets the enumeration when it
            // calls it rather than a result computed now.
            SolnoZoPlugIn.CreateDX5DriveEcatProperties(properties, _module, _dispatcher, () => { return EnumSameDevices(); });

            // Restart property tied to the module's NeedRestart state; its editor resets the drive
            // through CancelableOperation and has a check that reports a message while the servo
            // is on.
            properties.Add(new DeviceStateProperty("NeedRestart", _module.State.NeedRestart, _module.State,
               new DevicePropertyEditor(AgileDrive.Properties.Localizable.StrRestart, DrivesLib.Properties.Localizable.StrRestartDevice_, null,
                  (d, fe) =>
                  {
                     CancelableOperation.ExecuteInThread((oc) =>
                     {
                        // The using block only ensures the object returned by CtlReset is disposed
                        // as soon as the call returns.
                        using (_module.Drive.CtlReset(oc, string.Format(DrivesLib.Properties.Localizable.StrRestartDevice_0_1_2___, _deviceRef.ProductName, _moduleControl.Module.Slot, _deviceRef.Address)))
                        {
                        }
                     },
                     new SimpleCommunicationsContext(), 500);
                  },
                  () =>
                  {
                     return _module.Drive.State.IsSON ? DrivesLib.Properties.Localizable.StrCanNotPerformAResetWhileServoIsON_ : string.Empty;
                  })));

            // Profile generator
            properties.Add(new DeviceExtensionProperty("ProfileGenerator", "Profile Generator", "ProfileInfo", new DeviceProfileGenerator_EtherCAT(_deviceRef, _module.Drive, "SERVO", true, false), false, false));

            // Stores the list in the cache and returns it in one step.
            return m_properties = properties;
         }
      }

      /// <summary>
      /// Reads one parameter over CANopen into pn.Value and returns true on success; every failure
      /// is caught, reported on pn and the device, and turned into a false return instead of an
      /// exception.
      /// </summary>
      private bool ReadParameterValue(IDataLink dataLink, Parameter pn)
      {
         uint address = 0;
         uint subAddress = 0;

         try
         {
            // Without CoE address info the parameter cannot be addressed; throwing routes this
            // case to the shared catch block.
            if (pn.Info.canOpenAddressInfo == null)
               throw new ApplicationException(String.Format(DrivesLib.Properties.Localizable.StrMissingCoEConfigurationFor_0_, pn.DisplayName));

            address = pn.Info.canOpenAddressInfo.index;
            subAddress = pn.Info.canOpenAddressInfo.subIndex;

            // Converted before the read starts so the lambda below can choose the CoE type to
            // request.
            CO.DataType coeDataType = DataLink_EtherCAT.DriveDataTypeToCoE(pn.Info.dataType);

            // Because the DX5 is smart enough, we don't want to hide the parameters
            pn.Value.State = ValueState.VS_APP_ASSIGNED;

            // Controller
            IController controller = null;
            int moduleSlot = 0;
            uint deviceAddress = 0;

            // Controller, slot and device address come only from a parent that is a module
            // control; otherwise controller stays null and the read ends in the "No controller."
            // exception.
            IControllerModuleControl mctl = _deviceRef.Parent as IControllerModuleControl;
            if (mctl != null)
            {
               controller = mctl.Module.Controller;
               moduleSlot = mctl.Module.Slot;
               deviceAddress = _deviceRef.Address;
            }

            if (controller != null)
            {
               var ret = CancelableOperation.ExecuteWithResultInThread((oc) =>
               {
                  // Boolean parameters are requested as UNSIGNED8 instead of BOOLEAN.
                  if (coeDataType == CO.DataType.BOOLEAN)
                  {
                     object value = null;

                     // A failed read throws with the operation's error or cancel reason, falling
                     // back to a generic message when that text is empty.
                     if (!CO.ExecuteCANOpenRead(controller.CommandQueue, moduleSlot, deviceAddress, address, subAddress, CO.DataType.UNSIGNED8, out value, oc))
                        throw new ApplicationException(string.IsNullOrEmpty(oc.ErrorStringOrCancelReason()) ? DrivesLib.Properties.Localizable.StrDriveFailedToExecuteCommand : oc.ErrorStringOrCancelReason());

                     return value.ToString();
                  }

                  else
                  {
                     object value = null;

                     if (!CO.ExecuteCANOpenRead(controller.CommandQueue, moduleSlot, deviceAddress, address, subAddress, coeDataType, out value, oc))
                        throw new ApplicationException(string.IsNullOrEmpty(oc.ErrorStringOrCancelReason()) ? DrivesLib.Properties.Localizable.StrDriveFailedToExecuteCommand : oc.ErrorStringOrCancelReason());

                     return value.ToString();
                  }
               },
               new SimpleCommunicationsContext(), 500);

               // A null, empty or whitespace-only result counts as a failed read.
               if (!string.IsNullOrWhiteSpace(ret))
               {
                  // Stores the raw text and marks the value as synchronised with the drive.
                  pn.Value.RawValue = ret;
                  pn.Value.State = ValueState.Sync;
                  return true;
               }
               else
               {
                  pn.RaiseError(DrivesLib.Properties.Localizable.StrFailedToReadValueFromDrive);
                  pn.Value.State = ValueState.Unknown;
                  // Throwing sends this failure through the catch block as well, so the device
                  // error is raised here too.
                  throw new ApplicationException(DrivesLib.Properties.Localizable.StrFailedToReadValueFromDrive);
               }
            }

            // Reached only when no controller was found.
            throw new Exception("No controller.");
         }
         catch (Exception ex)
         {
            // All failures end here: the parameter is marked Unknown and the device gets a
            // PSU-detection error naming its address.
            pn.RaiseError(ex.Message);
            pn.Value.State = ValueState.Unknown;
            _deviceRef.RaiseError(String.Format(SharedLibrary.Properties.Localizable.StrAddress_0_, _deviceRef.Address), DrivesLib.Properties.Localizable.StrCanNotDetectPSUInformation_, ex.Message);
         }

         return false;
      }

      /// <summary>
      /// Disposes the base first, then each cached property, and clears the cache so a later
      /// Properties access builds a new list.
      /// </summary>
      public override void Dispose()
      {
         base.Dispose();

         if(m_properties != null)
         {
            foreach (var p in m_properties)
               p.Dispose();

            m_properties.Clear();
            m_properties = null;
         }
      }
   }
}
