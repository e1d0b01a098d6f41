/*
 * Keeps the module's need-restart flag in the shared ModuleState up to date from a polled field.
 * The base receives a power-supply status field only when the module describes monitor 27, plus a
 * second field built from the Stop constant. Drive-state updates are deliberately ignored.
 */
using System.Collections.Generic;
using System.Linq;
using Jalvador.DrivesLib.Models;


namespace Jalvador.PlugIns.AgileDrive.Models
{
   internal class SolnoZoComponent_DriveState : Component_State
   {
      const int PSU_Status_Monitor = 27;

      private ModuleState _state;


      /// <summary>
      /// Returns a one-element array when any of the module's monitor descriptors has number 27,
      /// otherwise null, so modules without that monitor pass no drive-state fields to the base.
      /// </summary>
      private static IEnumerable<IInfoField> CreatePSUState( Module module )
      {
         var psu = module.ModuleData.MonitorDescritors.FirstOrDefault( m => m.number == PSU_Status_Monitor );
         if ( psu != null )
         {
            return new IInfoField[] { new InfoField( module, (RalvaToMonitorConstants)PSU_Status_Monitor ) };
         }

         return null;
      }


      public SolnoZoComponent_DriveState( Module module, ModuleState state, int pollMonitorTimeoutMS )
         : base( module, CreatePSUState( module ), new InfoField( module, RalvaToMonitorConstants.Stop ), pollMonitorTimeoutMS, module.AsyncHelper )
      {
         _state = state;
      }


      protected override void UpdateDriveStateCore( IEnumerable<IInfoField> driveStates )
      {
      }


      protected override void UpdateNeedRestartState( IInfoField needRestartState )
      {
         if ( needRestartState != null )
         {
            // Only a parsed value of 1 sets need-restart; any other number clears it, and text
            // that is not a ushort makes ushort.Parse throw.
            var restart = ushort.Parse( needRestartState.Formatter.ParseValue( needRestartState.Value ) );
            _state.UpdateNeedRestart( restart == 1 );
         }
      }
   }
}
