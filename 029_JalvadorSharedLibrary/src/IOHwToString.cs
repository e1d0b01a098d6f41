/*
 * Turns an IO bank into display text, either the product name of the attached device or a
 * localized label for its hardware kind and, if asked, its direction. DeviceName handles only RTEX
 * and EtherCAT banks. It calls InitializeModulesOnce and then searches the controller's Modules
 * tree. ToString picks a localized text for each hardware kind and fills in the bank's numbers.
 * When direction is wanted, that text is then used as a format string, with the direction text as
 * its argument.
 */
using Pelrorix.Windows.Controls;
using System.Linq;
using static Jalvador.CommunicationsLibrary.IOSPACE;
using Bank = Jalvador.CommunicationsLibrary.IOSPACE.Bank;

namespace Jalvador.SharedLibrary
{
  public static class IOHwToString
  {
    /// <summary>
    /// Gets the device name of the device that is read from an IO bank.
    /// For EtherCAT and RTEX buses, this method makes use of cached modules data fetched from the controller,
    /// rather than querying the controller for each bank.
    /// </summary>
    /// <param name="bank">The bank being analysed.</param>
    /// <param name="controller">The controller that bank is part of.</param>
    /// <returns>The device name of the device that is read from the bank</returns>
    public static string DeviceName(Bank bank, IController controller)
    {
      // A null bank or an object whose exact type is the base Bank has no hardware-specific
      // fields, so it yields an empty name; only derived bank types go further.
      if (bank == null || bank.GetType() == typeof(Jalvador.CommunicationsLibrary.IOSPACE.Bank))
        return string.Empty;
      switch (bank.hardware)
      {
        case CommunicationsLibrary.IOSPACE.Hardware.RTEX:
          var rtex_bank = bank as CommunicationsLibrary.IOSPACE.RTEXBank;
          if (rtex_bank == null)
            return string.Empty;

          // Called in both bus branches before Modules is read, so the lookup walks the
          // controller's module collection instead of querying per bank.
          controller.InitializeModulesOnce();

          // Holds the first match found in module, then slot, then child order. It stays null when
          // no child matches.
          IIntelligentAxis rtexAxis = null;

          // Search for RTEX intelligent axis modules
          var rtexModules = controller.Modules.Where(m => m.Id == 37 && m.Control?.Children != null);

          // Go through children to find the axis with the given index
          foreach (var rtexModule in rtexModules)
          {
            foreach (var slotModule in rtexModule.Control.Children)
            {
              if (slotModule.Children != null)
              {
                foreach (var child in slotModule.Children)
                {
                  // A child matches when it is an intelligent axis whose Axis.Index equals the
                  // bank's axis number; a null Axis gives a null index and never matches. Example:
                  // bank axis 3 matches the child whose Axis.Index is 3.
                  if (child is IIntelligentAxis intelligentAxis &&
                      intelligentAxis.Axis?.Index == rtex_bank.axis)
                  {
                    rtexAxis = intelligentAxis;
                    break;
                  }
                }
              }
              // The inner break leaves only the child loop, so this check and the next one carry
              // the match out of the slot and module loops.
              if (rtexAxis != null)
                break;
            }
            if (rtexAxis != null)
              break;
          }

          if (rtexAxis != null)
            return rtexAxis.Drive.ProductName;

          return string.Empty;

        case CommunicationsLibrary.IOSPACE.Hardware.ETHERCAT:
          // The hardware field says EtherCAT, but the object may not be an EtherCATBank; in that
          // case the name is empty.
          var ecatBank = bank as CommunicationsLibrary.IOSPACE.EtherCATBank;
          if (ecatBank == null)
            return string.Empty;

          controller.InitializeModulesOnce();

          // Find the module in the cached collection by slot number
          var module = controller.Modules.FirstOrDefault(m => m.Slot == ecatBank.slot);

          // Only the first module whose Slot equals the bank's slot is searched, even if more
          // share that slot.
          if (module == null)
            return string.Empty;

          // Browse children of the module control using the Children property
          if (module.Control == null || module.Control.Children == null)
            return string.Empty;

          // Device Position is cast to long to compare with the bank's auto-increment address; the
          // first direct child that matches is taken.
          var ecatDevice = module.Control.Children
            .FirstOrDefault(d => d is IIntelligentDevice intelligentDevice &&
            (long)intelligentDevice.Position == ecatBank.auto_inc_address);

          if (ecatDevice == null)
            return string.Empty;

          return (ecatDevice as IIntelligentDevice).ProductName;

        // Builtin, virtual, module, CAN and any other kind have no device-name lookup.
        default:
          return string.Empty;
      }
    }

    public static string ToString(this Bank bank, bool includeDirection)
    {
      // Unlike DeviceName, this returns null rather than an empty string for a null or base-typed
      // bank.
      if (bank == null || bank.GetType() == typeof(Jalvador.CommunicationsLibrary.IOSPACE.Bank))
        return default(string);

      var directionTxt = string.Empty;
      if (includeDirection)
      {
        // InputOutput, Unknown and any unlisted direction all share the generic IOs label.
        switch (bank.direction)
        {
          case Direction.Input:
            directionTxt = Properties.Localizable.StrInputs;
            break;
          case Direction.Output:
            directionTxt = Properties.Localizable.StrOutputs;
            break;
          case Direction.InputOutput:
          case Direction.Unknown:
          default:
            directionTxt = Properties.Localizable.StrIOs;
            break;
        }
      }
      var hardwareTxt = string.Empty;
      switch (bank.hardware)
      {
        case Hardware.BUILTIN:
          // Each hardware kind has one text for use with direction and another for use without it.
          // The with-direction text is formatted later with the direction text as its argument.
          hardwareTxt = includeDirection ? Properties.Localizable.StrBuiltIn_0_ : Properties.Localizable.StrBuiltIn;
          break;
        case Hardware.VIRTUAL:
          hardwareTxt = includeDirection ? Properties.Localizable.StrVirtual_0_ : Properties.Localizable.StrVirtual;
          break;
        case Hardware.RESERVED:
          hardwareTxt = includeDirection ? Properties.Localizable.StrReserved_0_ : Properties.Localizable.StrReserved;
          break;
        case Hardware.MODULE:
          var module_bank = bank as ModuleBank;
          // With a ModuleBank the slot number is formatted in now, and with direction that result
          // is formatted again at the end.
          hardwareTxt = (module_bank == null) ? (includeDirection ? Properties.Localizable.StrModule_0_ : Properties.Localizable.StrModule) : (includeDirection ? string.Format(Properties.Localizable.StrModule_0_Slot_0_, module_bank.slot) : string.Format(Properties.Localizable.StrModuleAt, module_bank.slot));
          break;
        case Hardware.CANIO:
          var canio_bank = bank as CANIOBank;
          // CAN banks supply p_number, firmware_version and address as arguments 0, 1 and 2.
          hardwareTxt = (canio_bank == null) ? (includeDirection ? Properties.Localizable.StrCAN_0_ : Properties.Localizable.StrCAN) : (includeDirection ? string.Format(Properties.Localizable.StrCAN_0_P_0_ModuleFwV_1_Address_2_, canio_bank.p_number, canio_bank.firmware_version, canio_bank.address) : string.Format(Properties.Localizable.StrCANIOAt, canio_bank.p_number, canio_bank.firmware_version, canio_bank.address));
          break;
        case Hardware.CANOPEN:
          hardwareTxt = includeDirection ? Properties.Localizable.StrCANopen_0_ : Properties.Localizable.StrCANopen;
          break;
        case Hardware.RTEX:
          var rtex_bank = bank as RTEXBank;
          hardwareTxt = (rtex_bank == null) ? (includeDirection ? Properties.Localizable.StrRTEX_0_ : Properties.Localizable.StrRTEX) : (includeDirection ? string.Format(Properties.Localizable.StrRTEX_0_Axis_0_, rtex_bank.axis) : string.Format(Properties.Localizable.StrRTEXAt, rtex_bank.axis));
          break;
        case Hardware.ETHERCAT:
          var ecat_bank = bank as EtherCATBank;
          // A plain Bank object marked as EtherCAT gets only the generic EtherCAT label.
          if (ecat_bank == null)
            hardwareTxt = includeDirection ? Properties.Localizable.StrEtherCAT_0_ : Properties.Localizable.StrEtherCat;
          else
          {
            var ecattype = string.Empty;
            // IOB, BFLD and AIO all map to the same module label; any other type maps to the
            // unknown label.
            switch (ecat_bank.module_type)
            {
              case EtherCAT_Module_Type.BC:
                ecattype = includeDirection ? Properties.Localizable.StrBusCoupler_0_ : Properties.Localizable.StrBusCoupler;
                break;
              case EtherCAT_Module_Type.SRVO:
                ecattype = includeDirection ? Properties.Localizable.StrServo_0_ : Properties.Localizable.StrServo;
                break;
              case EtherCAT_Module_Type.INV:
                ecattype = includeDirection ? Properties.Localizable.StrInverter_0_ : Properties.Localizable.StrInverter;
                break;
              case EtherCAT_Module_Type.IOB:
              case EtherCAT_Module_Type.BFLD:
              case EtherCAT_Module_Type.AIO:
                ecattype = includeDirection ? Properties.Localizable.Str_0_Module : Properties.Localizable.StrModule;
                break;
              case EtherCAT_Module_Type.SLICE:
                ecattype = includeDirection ? Properties.Localizable.StrSlice_0_ : Properties.Localizable.StrSlice;
                break;
              case EtherCAT_Module_Type.Unknown:
              default:
                ecattype = includeDirection ? Properties.Localizable.StrUnknown_0_ : Properties.Localizable.StrUnknown;
                break;
            }
            // The type label, slot and auto-increment address fill arguments 0, 1 and 2 of the
            // EtherCAT template.
            hardwareTxt = string.Format(Properties.Localizable.StrEtherCAT_0_1_2_, ecattype, ecat_bank.slot, ecat_bank.auto_inc_address);
          }
          break;
        case Hardware.MSBUS:
          var bus_bank = bank as MSBusBank;
          if (bus_bank == null)
            hardwareTxt = includeDirection ? Properties.Localizable.StrMS_Bus_0_ : Properties.Localizable.StrMS_Bus;
          else
          {
            var msb_type = bus_bank.module_type;
            // Contains is case-sensitive; a null module_type fails both checks through the
            // null-conditional and falls to the unknown label. With direction, a matching type
            // becomes a literal "{0}" so the final format puts the direction text there. Example:
            // "Digital Input" becomes "{0}", and that is later replaced by the inputs label.
            if (msb_type?.Contains("Input") == true || msb_type?.Contains("Output") == true)
              msb_type = includeDirection ? "{0}" : Properties.Localizable.StrModule;
            else
              msb_type = (includeDirection ? Properties.Localizable.StrUnknown_0_ : Properties.Localizable.StrUnknown);
            hardwareTxt = string.Format(Properties.Localizable.StrMS_Bus_0_1_2_, msb_type, bus_bank.slot, bus_bank.address);
          }
          break;
        case Hardware.Unknown:
        default:
          hardwareTxt = (includeDirection ? Properties.Localizable.StrUnknown_0_ : Properties.Localizable.StrUnknown);
          break;
      }

      // Without direction no format pass runs, so hardwareTxt is returned exactly as built.
      if (includeDirection == false)
        return hardwareTxt;

      return string.Format(hardwareTxt, directionTxt);
    }
  }
}
