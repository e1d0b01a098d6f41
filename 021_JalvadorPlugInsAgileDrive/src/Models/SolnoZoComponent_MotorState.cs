/*
 * Turns polled monitor values into servo status on a shared ModuleState. The constructor asks for
 * two fields, the drive state monitor and a status-word monitor shifted by the module offset, and
 * skips either one whose creation throws. On each update, the field with Id 0 is read as the servo
 * state machine and sets ready and servo-on. The status word's fault and warning bits raise the
 * alarm level, which is always written back, even when neither field has a value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.DrivesLib.Models;


namespace Jalvador.PlugIns.AgileDrive.Models
{
   internal class SolnoZoComponent_MotorState : Component_State
   {
      private ModuleState _state;
      private ServoStateMachine _lastState;
      private uint _ds402Id;

      /// <summary>
      /// Candidate status-word monitor ids for the two drive families; the constructor receives the
      /// one to use as ds402State.
      /// </summary>
      public const uint ACTUAL_STATUS_WORD_MONITOR_ID_DX5 = 832;
      public const uint ACTUAL_STATUS_WORD_MONITOR_ID_DX1 = 67;
      private const ushort _03_Fault = 0x0008;
      private const ushort _07_Warning = 0x0080;

      public enum ServoStateMachine
      {
         NotReady = 0x1,
         CurrentOffsetInProgress = 0x2,
         PhasingInProgress = 0x3,
         Ready = 0x4,
         Enabled = 0x5,
         Alarm = 0x6,
         AlarmReaction = 0x7
      }


      private static IEnumerable<IInfoField> CreateStateObjects( Module module, uint ds402State )
      {
         var states = new List<IInfoField>();

         try
         {
            states.Add( new InfoField( module, RalvaToMonitorConstants.DRIVE_STATE ) );
         }
         catch ( Exception )
         {
         }

         try
         {
            // The id is shifted by 1000 per module offset; for example, 832 with offset 2 becomes
            // 2832, which UpdateDriveStateCore maps back with modulo 1000.
            states.Add( new InfoField( module, ds402State + 1000 * (uint)module.Offset, module.ModuleData.MonitorDescritors ) );
         }
         catch ( Exception )
         {
         }

         return states;
      }


      public SolnoZoComponent_MotorState( Module module, ModuleState state, uint ds402State, int pollMonitorTimeoutMS )
         : base( module, CreateStateObjects( module, ds402State ), null, pollMonitorTimeoutMS, module.AsyncHelper )
      {
         _state = state;
         _ds402Id = ds402State;
      }


      protected override void UpdateDriveStateCore( IEnumerable<IInfoField> driveStates )
      {
         // Alarm level: 0 none, 1 warning, 2 fault or Alarm state; the bits are OR-ed, so a
         // warning plus a fault gives 3.
         int alarm = 0;
         var stateMachine = driveStates.FirstOrDefault( s => s.Id == 0 );
         if ( stateMachine != null && !string.IsNullOrEmpty( stateMachine.Value ) )
         {
            var state = (ServoStateMachine)ushort.Parse( stateMachine.Formatter.ParseValue( stateMachine.Value ) );
            _lastState = state;
            _state.UpdateIsReady( state == ServoStateMachine.Ready );
            _state.UpdateRestoringParameters( false );
            _state.UpdateServoON( state == ServoStateMachine.Enabled );

            if ( state == ServoStateMachine.Alarm )
            {
               alarm = 2;
            }
         }

         // Adding 1000 before the modulo undoes the offset shift; for example, (2832 + 1000) %
         // 1000 = 832, which matches _ds402Id 832.
         var status = driveStates.FirstOrDefault( s => ( s.Id + 1000 ) % 1000 == _ds402Id );
         if ( status != null && !string.IsNullOrEmpty( status.Value ) )
         {
            var word = ushort.Parse( status.Formatter.ParseValue( status.Value ) );
            // 0x0008 is bit 3, treated as fault; 0x0080 is bit 7, treated as warning.
            if ( ( word & _03_Fault ) != 0 )
            {
               alarm |= 2;
            }

            if ( ( word & _07_Warning ) != 0 )
            {
               alarm |= 1;
            }
         }

         _state.UpdateAlarmStatus( alarm );
      }


      protected override void UpdateNeedRestartState( IInfoField needRestartState )
      {
         if ( needRestartState != null )
         {
            var restart = ushort.Parse( needRestartState.Formatter.ParseValue( needRestartState.Value ) );
            _state.UpdateNeedRestart( restart == 1 );
         }
      }


      /// <summary>
      /// Holds the state from the latest update that had a readable Id-0 field; before that it is
      /// 0, which is not a named member.
      /// </summary>
      public ServoStateMachine LastState
      {
         get
         {
            return _lastState;
         }
      }

   }
}
