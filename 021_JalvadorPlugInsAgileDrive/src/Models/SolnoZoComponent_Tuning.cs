/*
 * Tracks and changes a module's tuning mode through the tuning function selection parameter. The
 * constructor finds that parameter and subscribes to changes in its value and in the module state.
 * A new display value copies the first child's text into TuningMode, and a connection change
 * clears it. ReadTuningMode and SwitchTuningMode read and write the parameter through the
 * parameter component. Dispose removes both subscriptions.
 */
using System.ComponentModel;
using System.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.Functions;
using Jalvador.DrivesLib.Models.Functions.SwitchTuningMode;
using Jalvador.PlugIns.AgileDrive.Models.Functions.LoadInertia;


namespace Jalvador.PlugIns.AgileDrive.Models
{
   public class SolnoZoComponent_Tuning : Component_Tuning
   {
      Parameter _tuningModeParameter;
      Component_Parameters _parameterEditor;

      public override string HelpKeyword
      {
         get
         {
            // Modes "1", "3" and "5" get their own help topics; anything else, including null and
            // "UnknownMode", gets the general tuning topic.
            return TuningMode == "1"
                   ? "MotionPerfect/EtherCAT_Drive_TuningLess"
                   : TuningMode == "3"
                     ? "MotionPerfect/EtherCAT_Drive_One_Parameter_Auto_Tuning"
                     : TuningMode == "5"
                       ? "MotionPerfect/EtherCAT_Drive_Manual_Tuning"
                       : "MotionPerfect/EtherCAT_Drive_Tuning";
         }
      }

      public override bool IsOnlineVibrationSuppressionSupported
      {
         get
         {
            return false;
         }
      }

      public override bool IsOneParameterAutoTuningResponseTypeSupported
      {
         get
         {
            return true;
         }
      }

      public override bool IsManualTuningSupported
      {
         get
         {
            return true;
         }
      }

      public override bool NeedsResetToChangeMode
      {
         get
         {
            // SwitchTuningMode returns this value, so callers learn whether a reset is needed for
            // the new mode to take effect.
            return _tuningModeParameter.RequiresReset;
         }
      }


      public SolnoZoComponent_Tuning( Module module )
         : base( module )
      {
         _parameterEditor = Module.GetComponent<Component_Parameters>( );
         // The next line dereferences the result, so the parameter component must contain this
         // parameter.
         _tuningModeParameter = _parameterEditor.Parameters.FirstOrDefault( x => x.Index == (int)Jalvador.DrivesLib.Models.Known.Parameters.Instance.Tuning_Function_Selection );
         _tuningModeParameter.Value.PropertyChanged += Value_PropertyChanged;
         Module.State.PropertyChanged += DriveState_PropertyChanged;
      }


      void Value_PropertyChanged( object sender, PropertyChangedEventArgs e )
      {
         // Only display value changes are handled; the mode text comes from the first child, not
         // from the parent value.
         if ( e.PropertyName == "DisplayValue" )
         {
            var x = _tuningModeParameter.Children.First( ).Value;  // Children of _tuningModeParameter should be parsed by the parameter editor dynamically.
            var state = x.State;
            // Values that are neither Valid nor Modified become "UnknownMode", which matches none
            // of the modes HelpKeyword recognises.
            TuningMode = state == ValueState.Valid || state == ValueState.Modified
                         ? x.DisplayValue
                         : "UnknownMode";  // anything
         }
      }


      void DriveState_PropertyChanged( object sender, PropertyChangedEventArgs e )
      {
         if ( e.PropertyName == "IsConnected" )
         {
            // IsConnected changes on both connect and disconnect; either clears TuningMode until
            // the next display value change.
            TuningMode = null;
         }
      }


      public virtual Function CreateLoadIertia( )
      {
         return new LoadInertiaDX5( Module );
      }


      public Function CreateTuningModeSetup( )
      {
         return new SwitchTuningMode( Module );
      }


      public override string ReadTuningMode( )
      {
         // The value is read from the drive first, then judged by the same Valid-or-Modified rule
         // as the change handler.
         _parameterEditor.ReadParameters( new Parameter[] { _tuningModeParameter }, true );
         var x = _tuningModeParameter.Children.First( ).Value;  // Children of _tuningModeParameter should be parsed by the parameter editor dynamically.
         var state = x.State;
         return state == ValueState.Valid || state == ValueState.Modified
                ? x.DisplayValue
                : "UnknownMode";  // anything
      }


      public override bool SwitchTuningMode( string newMode )
      {
         // The new mode goes into the first child's display value, and the whole parameter is then
         // written to the drive.
         _tuningModeParameter.Children.First( ).Value.DisplayValue = newMode;
         _parameterEditor.WriteParameters( new Parameter[] { _tuningModeParameter }, true, true );
         return NeedsResetToChangeMode;
      }


      public override void Dispose( )
      {
         // Both guards let Dispose run even when construction stopped early or the module is gone.
         if ( _tuningModeParameter != null )
         {
            _tuningModeParameter.Value.PropertyChanged -= Value_PropertyChanged;
         }

         var module = Module;
         if ( module != null && module.State != null )
         {
            module.State.PropertyChanged -= DriveState_PropertyChanged;
         }

         base.Dispose( );
      }
   }
}
