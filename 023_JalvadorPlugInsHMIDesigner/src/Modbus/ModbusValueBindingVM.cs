using System.Runtime.CompilerServices;
using Jalvador.PlugIns.HMIDesigner.Properties;

namespace Jalvador.PlugIns.HMIDesigner.Modbus
{
    /// <summary>
    /// View model class for ModbusValueBinding
    /// </summary>
    public class ModbusValueBindingVM : ModbusValueRangeBaseVM
    {
        /// <summary>
        /// Parent ModbusServerVM reference
        /// </summary>
        public ModbusServerVM Server { get; set; }

        /// <summary>
        /// Construct view model object that is associated with specific Modbus server instance
        /// that is defined via ModbusServerDevice object.
        /// </summary>
        public ModbusValueBindingVM()
        {
            // Server is still null here, so only the base checks run. The range checks against the
            // server run once Server is set and Validate is called again.
            Validate(null);
        }

        /// <summary>
        /// Initialize object from its non-GUI associated data model.
        /// </summary>
        /// <param name="binding">Modbus value binding object from ModbusServerDevice.</param>
        public void FromDataModel(ModbusValueBinding binding) => base.FromDataModel(binding);

        /// <summary>
        /// Instantiate and copy data from GUI associated view model instance to non-GUI
        /// associated data model.
        /// </summary>
        public ModbusValueBinding ToDataModel()
        {
            //Create new instance of data model object
            var instance = new ModbusValueBinding();
            CopyToDataModel(instance);
            
            //Return instance
            return instance;
        }

        /// <summary>
        /// Request validation of view model object based on locally cached data structures.
        /// </summary>
        /// <param name="propName">Optional property name to limit validation to.</param>
        public override void Validate([CallerMemberName] string propName = "")
        {
            //Handoff to base then also validate against Server settings
            base.Validate(propName);
            // An empty or null propName means validate everything.
            var any = string.IsNullOrEmpty(propName);
            // Without a parent server or its ranges there is nothing to check against, and any
            // earlier range errors are left as they were.
            if(Server?.RegRanges != null)
            {
                // Start index 10 with count 4 checks 10 as the first index and 13 (10 + 4 - 1) as
                // the last. A count of 0 or less skips the check on the last index.
                if(any || propName == nameof(RegisterStartIndex))
                    AddOrRemoveError(!Server.RegRanges.CheckRegisterIndexInRange(RegisterStartIndex, RegisterType),
                        Localizable.StrObjectIndexIsOutsideObjectRange, nameof(StrRegisterStartIndex));
                if(any || propName == nameof(Count))
                    AddOrRemoveError(RegisterCount > 0 && !Server.RegRanges.CheckRegisterIndexInRange(RegisterStartIndex + RegisterCount - 1, RegisterType),
                        Localizable.StrObjectCountIsOutsideDefinedRange, nameof(Count));
            }
        }

        /// <summary>
        /// Requests that error state is re-evaluated, also on the parent server.
        /// </summary>
        public override void RaiseHasErrorsChanged()
        {
            // Propagates to the server, which in turn propagates to the configuration.
            base.RaiseHasErrorsChanged();
            Server?.RaiseHasErrorsChanged();
        }
    }
}
