/*
 * Builds the list of UI components for a module by appending them in call order, so the list order
 * follows this method. A module that is a Drive gets an info component, advanced and state
 * components. Any other module gets motor info, a basic setup chosen by parsed firmware version,
 * tuning and encoder components. Some components depend on whether the module has descriptors.
 * Every component is created through TryAddModule, so one that throws is logged and skipped while
 * the rest are still added.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Jalvador.BaseLib;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.BasicSetup;
using Jalvador.DrivesLib.Models.Parameters.Export.Basic;
using Jalvador.PlugIns.ComboDrive.Models.Tuning;
using Jalvador.DrivesLib.Views.BasicSetup;
using Jalvador.PlugIns.ComboDrive.Views.Converters;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.UIBuilder.Configuration;
using Jalvador.SharedLibrary.XSD;
using static Jalvador.DrivesLib.Models.RalvaToInfoConstants;

namespace Jalvador.PlugIns.ComboDrive.Models
{
   
   /// <summary>
   /// Each CreateComponentsFor call only appends to the caller's list and keeps no state between
   /// calls apart from the configuration file names.
   /// </summary>
   public class RalvaToComponentsFactory  : IComponentFactory
    {
        //Basic Setup configuration files 
        readonly string[] BasicSetupConfigurationFilePathNames = { @"Jalvador.PlugIns.ComboDrive.XMLData.DriveData.Combo.JalvadorDX4BasicSetup.xml", @"Jalvador.PlugIns.ComboDrive.XMLData.DriveData.Combo.JalvadorDX4BasicSetup_v105.4.xml" };

        /// <summary>
        /// Runs creator and adds its result. Any exception from the constructor or from Add is
        /// logged with its message, and nothing is added for that component, so one failing
        /// component does not stop the ones after it.
        /// </summary>
        private static void TryAddModule<T, TModule>( IList<DriveComponent> result , TModule drive, ModuleState state, Func<TModule, ModuleState, T> creator ) 
            where T : DriveComponent
            where TModule : Jalvador.DrivesLib.Models.Module
        {
            DriveComponent component = null;

            try
            {
                component = creator( drive, state );
                result.Add( component );
            }
            catch ( Exception ex )
            {
                Logger.LogMessage( LogMessageType.Error , ex.Message , ex ); 
            }
        }

        public void CreateComponentsFor(Jalvador.DrivesLib.Models.Module module, ModuleState state, IList<DriveComponent> components
                                        , int ioTimeout , int pollMonitorsTimeoutMs , AsyncActionHelper asyncHelper)
        {
            // The result is null for any module that is not a Drive, and the rest of the method
            // branches on that null.
            var drive = module as Jalvador.DrivesLib.Models.Drive;

            if ( drive != null )
            {
                // This is true only if an ActiveGain descriptor exists and its type is TEXT. If
                // the descriptor is missing, the ?. gives null, which is not TEXT, so the value is
                // false.
                bool useStringActiveGain = drive.ModuleData.InfoDescriptors.FirstOrDefault(d => d.number == (uint)RalvaToInfoConstants.ActiveGain)?.dataType == paramDataType_t.TEXT;

                // The query takes mandatory descriptors minus the five fields added explicitly
                // below and minus numbers 6 through 15 inclusive. It is lazy, so it is evaluated
                // only when enumerated in the AddRange step.
                IEnumerable<deviceParameter_t> params_to_show = drive.ModuleData.InfoDescriptors.Where(d => d.mandatory && d.number !=
                    (uint)RalvaToInfoConstants.DSP_VER &&
                    d.number != (uint)SerialNumber &&
                    d.number != (uint)MotorSerialNumber &&
                    d.number != (uint)StatusCode &&
                    !( d.number >= 6 && d.number <= 15 ) );

                List<IInfoField> infoFields = new List<IInfoField>();

                // Each field has its own try with an empty catch. A field whose constructor throws
                // is silently left out, and the other fields are still added.
                try
                {
                    infoFields.Add( new Jalvador.DrivesLib.Models.InfoField( drive , RalvaToInfoConstants.DSP_VER ,
                                                                         Singleton<FirmwareVersionConverter>.Instance ) );
                }
                catch
                {
                }
                try
                {
                    infoFields.Add( new Jalvador.DrivesLib.Models.InfoField( drive , SerialNumber ,
                                                                         Singleton<FirmwareVersionConverter>.Instance ) );
                }
                catch
                {
                }
                try
                {
                    infoFields.Add( new Jalvador.DrivesLib.Models.InfoField( drive , MotorSerialNumber ,
                                                                         Singleton<FirmwareVersionConverter>.Instance ) );
                }
                catch
                {
                }
                try
                {
                    infoFields.Add( new Jalvador.DrivesLib.Models.InfoField( drive , StatusCode ,
                                                                         Singleton<FirmwareVersionConverter>.Instance ) );
                }
                catch
                {
                }

                // A TEXT descriptor is shown as a plain InfoField; any other data type goes
                // through RalvaToInfoStringField with its description.
                try
                {
                    infoFields.Add( useStringActiveGain
                                    ?(IInfoField)new Jalvador.DrivesLib.Models.InfoField( drive , RalvaToInfoConstants.ActiveGain )
                                    :(IInfoField)new RalvaToInfoStringField( drive , 
                                                                                   RalvaToInfoConstants.ActiveGain , 
                                                                                   RalvaToInfoConstants.ActiveGain_Description ) );
                }
                catch
                {
                }

                try
                {
                    // One InfoField is built per remaining descriptor, each reading its value
                    // directly. An exception from any of them ends this step without being logged.
                    infoFields.AddRange( params_to_show.Select(ii=>new Jalvador.DrivesLib.Models.InfoField(drive,
                                                                                                           new DriveValue( ii , 
                                                                                                                            new ParameterValue_Direct( ii , null ), 
                                                                                                                            null ))) );
                }
                catch
                {
                }
                // infoFields.ToArray() runs when TryAddModule invokes the lambda, so the component
                // receives the fields collected up to this point.
                TryAddModule( components, drive, state 
                            , ( d , s )=>new Jalvador.DrivesLib.Models.Component_Info( d, asyncHelper , infoFields.ToArray() ) );
            }
            else // not a DX4 drive
            {
                // The result is null when the module has no descriptor for MOTOR_MODEL_FIRST_CHAR,
                // and useStringMotorInfo is then false.
                deviceParameter_t motorInfo = module.ModuleData.InfoDescriptors.FirstOrDefault( d => d.number == (uint)RalvaToInfoConstants.MOTOR_MODEL_FIRST_CHAR );

                // When this is false, including when the descriptor is missing, the motor info is
                // a RalvaToInfoStringField covering MOTOR_MODEL_FIRST_CHAR through
                // MOTOR_MODEL_LAST_CHAR. When it is true, a plain InfoField is used.
                bool useStringMotorInfo = motorInfo != null && motorInfo.dataType == paramDataType_t.TEXT;
                TryAddModule( components , module , state ,
                              ( d , s ) => new Jalvador.DrivesLib.Models.Component_MotorInfo( d, asyncHelper ,
                                                                                          useStringMotorInfo
                                                                                          ?(IInfoField)new InfoField( module , RalvaToInfoConstants.MOTOR_MODEL_FIRST_CHAR )
                                                                                          :(IInfoField)new RalvaToInfoStringField( module ,
                                                                                                                                         RalvaToInfoConstants.MOTOR_MODEL_FIRST_CHAR ,
                                                                                                                                         RalvaToInfoConstants.MOTOR_MODEL_LAST_CHAR ) ) );
                //Basci setup needs to be created manually
                if ( module.ModuleData.ParameterDescriptors != null && module.ModuleData.ParameterDescriptors.Any() )
                {
                    // The firmware string is made numeric by replacing 'A' and 'B' with '.' and
                    // 'a' and 'b' with '0', then parsed with the invariant culture. For example
                    // "1A05" becomes "1.05" and parses to 1.05. If parsing fails, the setup is
                    // loaded from only the first configuration file, with no version.
                    // GetType().Assembly is this factory's assembly, where those resources are
                    // stored.
                    double firmware_version = 0;

                    //the firmware version in the drive use letters!!!! So well have to replace them by something tha can be converted to double
                    if ( double.TryParse( module.FirmwareVersion.Replace('A', '.').Replace('B','.').Replace('a','0').Replace('b','0') ,
                                          NumberStyles.Float ,
                                          CultureInfo.InvariantCulture ,
                                          out firmware_version ) )
                    {
                        //we need this try because the basic setup dowsn't exists for all the moudles
                        TryAddModule( components , module , state ,
                                      ( d , s ) => new Jalvador.DrivesLib.Models.Component_Setup( d ,
                                                                                      UISetupConfigurationLoader.GetUISetupConfiguration<BasicSetupConfiguration>( GetType().Assembly , BasicSetupConfigurationFilePathNames , firmware_version ,
                                                                                                                                                                   new BasicSetupConfigurationLocalizer( new[] { Jalvador.PlugIns.ComboDrive.Properties.BasicSetup.ResourceManager, Jalvador.DrivesLib.Properties.DXBasicSetup.ResourceManager} ) ) ,
                                                                                      new BasicProgramExportDrive() ));
                    }
                    else
                    {
                        //we need this try because the basic setup dowsn't exists for all the moudles
                        TryAddModule( components , module , state ,
                                      ( d , s ) => new Jalvador.DrivesLib.Models.Component_Setup( d ,
                                                                                      UISetupConfigurationLoader.GetUISetupConfiguration<BasicSetupConfiguration>( GetType().Assembly , BasicSetupConfigurationFilePathNames.First() ,
                                                                                                                                                                   new BasicSetupConfigurationLocalizer( new[] { Jalvador.PlugIns.ComboDrive.Properties.BasicSetup.ResourceManager, Jalvador.DrivesLib.Properties.DXBasicSetup.ResourceManager } ) ) ,
                                                                                      new BasicProgramExportDrive() ) );
                    }
                }
            }
            // Drives get the advanced component, which uses ioTimeout.
            if ( drive != null )
            {
                TryAddModule( components , drive , state ,
                              ( d , s ) => new Jalvador.DrivesLib.Models.Component_Advanced( d , s , ioTimeout ) );
            }

            // The State component also exists only for Drive modules.
            if ( drive != null ) // only for DXs
            {
                TryAddModule( components , drive , state ,
                              ( d , s ) => new RalvaToComponent_State( d , s , pollMonitorsTimeoutMs ) );
            }

            // Every module gets cable break protection. The lambda ignores its arguments and
            // passes module directly.
            TryAddModule( components , module , state ,
                          ( d , s ) => new RalvaToComponent_CableBreakProtection( module, pollMonitorsTimeoutMs ) );

            // Tuning is added only for modules that are not drives and have at least one parameter
            // descriptor.
            if ( drive == null && module.ModuleData.ParameterDescriptors != null && module.ModuleData.ParameterDescriptors.Any() )
            {
                TryAddModule( components , module , state , ( d , s ) => new RalvaToComponent_Tuning( d , pollMonitorsTimeoutMs ) );
            }

            // Every module gets a scope component.
            TryAddModule( components , module , state ,
                          ( d , s ) => new RalvaToComponent_Scope( module , 40u, pollMonitorsTimeoutMs ) );

            // Alarms are added only when at least one alarm descriptor exists. The outer state is
            // passed, which is the same value TryAddModule hands to the lambda as s.
            if ( module.ModuleData.AlarmDescriptors != null && module.ModuleData.AlarmDescriptors.Any() )
            {
                TryAddModule( components , module , state , ( d , s ) => new Jalvador.DrivesLib.Models.Component_Alarms( d ,
                                                                                                                      state , 
                                                                          new AlarmResources( true , new[] {Jalvador.DrivesLib.Properties.DXAlarms.ResourceManager} ), 
                                                                          pollMonitorsTimeoutMs ,
                                                                          asyncHelper) );
            }

            // Monitors are added only when at least one monitor descriptor is marked showable.
            if ( module.ModuleData.MonitorDescritors != null )
            {
                if ( module.ModuleData.MonitorDescritors?.Any( d => d.showable ) == true )
                {
                    TryAddModule( components , module , state 
                                  ,( d , s ) => new Jalvador.DrivesLib.Models.Component_Monitor( d , 
                                                                                            pollMonitorsTimeoutMs ,
                                                                                            new MonitorResources( new[] { Jalvador.PlugIns.ComboDrive.Properties.Monitors.ResourceManager } )
                                                                                        , asyncHelper : asyncHelper) );
                }
            }
            // Parameters are added only when at least one parameter descriptor exists.
            if ( module.ModuleData.ParameterDescriptors != null && module.ModuleData.ParameterDescriptors.Any() )
            {
                TryAddModule( components , module , state 
                              , (d, s)=> new Jalvador.DrivesLib.Models.Component_Parameters( d , state , 
                                                                                        new ParameterResources( false , new[] {Jalvador.PlugIns.ComboDrive.Properties.Parameters.ResourceManager} ), 
                                                                                        true,
                                                                                        asyncHelper : asyncHelper ) );
            }
            // Only modules that are not drives get the encoder component.
            if ( drive == null )
            {
                //Add Encoder
                TryAddModule( components , module , state , ( d , s ) => new RalvaToComponent_Encoder( d , state ) );
            }

            //Jog & PJog
            TryAddModule( components , module , state , ( d , s ) => new RalvaToComponent_Jog( d , ioTimeout,100.6, asyncHelper) );
            // Every module gets both Jog and PJog, and these two are always the last entries
            // appended.
            TryAddModule( components , module , state , ( d , s ) => new RalvaToComponent_PJog( d , ioTimeout) );
        }
    }
}
