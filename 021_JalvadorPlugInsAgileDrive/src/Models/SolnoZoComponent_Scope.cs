/*
 * Runs an eight-channel scope on the drive through drive parameters. The constructor resolves the
 * enable, status, count, samples, resolution, trigger and eight channel-slot parameters from the
 * module's parameter component, and fails if any is missing. StartCapture hands this object to a
 * ScopeRun, which uses the IScopeControl members. ApplyConfiguration writes the settings while the
 * scope is idle. Enable restarts the scope and waits for its status to change. The state checks
 * and progress read cached Pn_Status and Pn_Count values, which the poller from
 * CreateScopeStatePoller is given to refresh. Captured data leaves through the injected transfer
 * handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.Functions;
using Jalvador.DrivesLib.Models.Functions.Scope;
using Jalvador.DrivesLib.Models.Known;
using Jalvador.PlugIns.AgileDrive.Models.Functions.Scope;
using Jalvador.PlugIns.AgileDrive.Models.Known;
using Jalvador.PlugIns.AgileDrive.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;


namespace Jalvador.PlugIns.AgileDrive.Models
{
   internal class SolnoZoComponent_Scope : Component_Scope, IScopeControl
   {
      public const uint NUM_AGILE_SCOPE_CHANNELS = 8;
      /// <summary>
      /// One drive resolution step is 125 µs; ApplyConfiguration converts between microseconds and
      /// steps with it.
      /// </summary>
      public const uint SCOPE_RESOLUTION_PER_STEP_MICROSEC = 125u;
      /// <summary>
      /// Channel size in bytes, passed with the channel count and resolution to the capture file
      /// load and save routines.
      /// </summary>
      public const int AGILE_SCOPE_CHANNEL_SIZE = 4;
      public const int TOTAL_NUMBER_OF_SAMPLES = 8000;

      /// <summary>
      /// Numeric values compared with the drive's status parameter (0 to 3); the order matters,
      /// because IsWaitingForTriggerOrLess and IsCapturingOrLess compare with &lt;=.
      /// </summary>
      private enum ScopeState
      {
         None,
         WaitForTrigger,
         Capture,
         Complete,
      }

      public delegate void TransferCapturedDataHandler( SolnoZoComponent_Scope component, IScopeFeedback feedback, ICommunicationsContext oc );


      private Parameter Pn_Enable;
      private Parameter Pn_Status;
      private Parameter Pn_Count;
      private Parameter Pn_Samples;
      private Parameter Pn_Resolution;
      private Parameter Pn_TriggerChannel;
      private Parameter Pn_TriggerValue;
      private Parameter Pn_TriggerDirection;
      private Parameter Pn_TriggerPre;
      private Parameter[] PnChannels;


      private int _pollMonitorTimeoutMS;
      /// <summary>
      /// May be null; TransferCapturedData then throws NotSupportedException.
      /// </summary>
      private TransferCapturedDataHandler _transferHandler;


      public SolnoZoComponent_Scope( Module module, TransferCapturedDataHandler transferHandler, int pollMonitorTimeoutMS )
         :  base( module, CreateAgileScopeConfig() )
      {
         _transferHandler = transferHandler;
         _pollMonitorTimeoutMS = pollMonitorTimeoutMS;
         var parameters = module.Drive.GetComponent<Component_Parameters>();
         // Without a parameter component no scope parameter can be resolved, so construction fails
         // here.
         if (parameters == null)
         {
            throw new ArgumentNullException(Localizable.StrScopeConfigurationNotSupported);
         }

         TryAddParameter((int)DX5Parameters.Instance.Scope_Enable, parameters, ref Pn_Enable);
         TryAddParameter((int)DX5Parameters.Instance.Scope_Status, parameters, ref Pn_Status);
         TryAddParameter((int)DX5Parameters.Instance.Scope_Count, parameters, ref Pn_Count);
         TryAddParameter((int)DX5Parameters.Instance.Scope_Samples, parameters, ref Pn_Samples);
         TryAddParameter((int)DX5Parameters.Instance.Scope_Resolution, parameters, ref Pn_Resolution);
         TryAddParameter((int)DX5Parameters.Instance.Scope_Trigger_Channel, parameters, ref Pn_TriggerChannel);
         TryAddParameter((int)DX5Parameters.Instance.Scope_Trigger_Value, parameters, ref Pn_TriggerValue);
         TryAddParameter((int)DX5Parameters.Instance.Scope_Trigger_Direction, parameters, ref Pn_TriggerDirection);
         TryAddParameter((int)DX5Parameters.Instance.Scope_Trigger_PreCount, parameters, ref Pn_TriggerPre);

         // Slot n of PnChannels holds the parameter for drive channel n; ApplyConfiguration fills
         // slots from index 0 upward.
         PnChannels = new Parameter[NUM_AGILE_SCOPE_CHANNELS];
         Parameter scopeChannelParam = null;
         uint channel = 0;
         TryAddParameter((int)DX5Parameters.Instance.Scope_Ch0, parameters, ref scopeChannelParam);
         PnChannels[channel++] = scopeChannelParam;
         scopeChannelParam = null;
         TryAddParameter((int)DX5Parameters.Instance.Scope_Ch1, parameters, ref scopeChannelParam);
         PnChannels[channel++] = scopeChannelParam;
         scopeChannelParam = null;
         TryAddParameter((int)DX5Parameters.Instance.Scope_Ch2, parameters, ref scopeChannelParam);
         PnChannels[channel++] = scopeChannelParam;
         scopeChannelParam = null;
         TryAddParameter((int)DX5Parameters.Instance.Scope_Ch3, parameters, ref scopeChannelParam);
         PnChannels[channel++] = scopeChannelParam;
         scopeChannelParam = null;
         TryAddParameter((int)DX5Parameters.Instance.Scope_Ch4, parameters, ref scopeChannelParam);
         PnChannels[channel++] = scopeChannelParam;
         scopeChannelParam = null;
         TryAddParameter((int)DX5Parameters.Instance.Scope_Ch5, parameters, ref scopeChannelParam);
         PnChannels[channel++] = scopeChannelParam;
         scopeChannelParam = null;
         TryAddParameter((int)DX5Parameters.Instance.Scope_Ch6, parameters, ref scopeChannelParam);
         PnChannels[channel++] = scopeChannelParam;
         scopeChannelParam = null;
         TryAddParameter((int)DX5Parameters.Instance.Scope_Ch7, parameters, ref scopeChannelParam);
         PnChannels[channel++] = scopeChannelParam;
         scopeChannelParam = null;
      }


      /// <summary>
      /// Takes the first parameter whose Index equals number and throws ApplicationException naming
      /// the number if none exists, so a partly resolved scope is never built.
      /// </summary>
      private void TryAddParameter(int number, Component_Parameters parameters, ref Parameter parameter)
      {
         parameter = parameters.Parameters.FirstOrDefault(p => p.Index == number);

         if (parameter == null)
         {
            throw new ApplicationException(string.Format(Localizable.StrScopeConfigurationMissingForPn_0_, number));
         }
      }


      /// <summary>
      /// The capabilities enable the enable button and captured-data transfer; the load calculator
      /// counts configured channels against a maximum of eight.
      /// </summary>
      private static Component_Scope.ScopeConfig CreateAgileScopeConfig()
      {
         return new Component_Scope.ScopeConfig(
            CreateAgileScopeChannels(),
            CreateAgileTriggerModes(),
            CreateAgileTriggerChannels(),
            -1,
            0,
            1000,
            "0",
            Component_Scope.TriggerMode.RisingEdge,
            TOTAL_NUMBER_OF_SAMPLES,
            Component_Scope.ScopeCapability.EnableButton | Component_Scope.ScopeCapability.TransferCapturedData,
            false,
            new AgileScopeLoadCalculator());
      }


      private static IEnumerable<Component_Scope.TriggerMode> CreateAgileTriggerModes()
      {
         return new Component_Scope.TriggerMode[] { Component_Scope.TriggerMode.RisingEdge, Component_Scope.TriggerMode.FallingEdge };
      }


      /// <summary>
      /// Any of the eight channels, 0 to 7, may be chosen as the trigger source.
      /// </summary>
      private static IEnumerable<int> CreateAgileTriggerChannels()
      {
         var triggerChannels = new int[NUM_AGILE_SCOPE_CHANNELS];
         for (int c = 0; c < NUM_AGILE_SCOPE_CHANNELS; ++c)
         {
            triggerChannels[c] = c;
         }
         return triggerChannels;
      }


      /// <summary>
      /// Channels are named CH_0 to CH_7 and carry their index.
      /// </summary>
      private static IEnumerable<Component_Scope.ScopeChannel> CreateAgileScopeChannels()
      {
         var scopeChannels = new Component_Scope.ScopeChannel[NUM_AGILE_SCOPE_CHANNELS];
         for (uint c = 0; c < NUM_AGILE_SCOPE_CHANNELS; ++c)
         {
            scopeChannels[c] = new Component_Scope.ScopeChannel(string.Format("CH_{0}", c), c);
         }
         return scopeChannels;
      }


      public override void OfflineCapture( string fileName )
      {
         // The file is loaded on a worker thread through CancelableOperation, and its result
         // replaces LastCapture.
         LastCapture = CancelableOperation.ExecuteWithResultInThread<SimpleCommunicationsContext, Component_Scope.ScopeCapture>(
            oc => DoLoadFile( fileName, oc, NUM_AGILE_SCOPE_CHANNELS, SCOPE_RESOLUTION_PER_STEP_MICROSEC, AGILE_SCOPE_CHANNEL_SIZE ),
            new SimpleCommunicationsContext( ),
            500 );
      }


      public override void SaveCapture( string fileName )
      {
         DoSaveFile( fileName, NUM_AGILE_SCOPE_CHANNELS, SCOPE_RESOLUTION_PER_STEP_MICROSEC, AGILE_SCOPE_CHANNEL_SIZE );
      }


      public override IFunction StartCapture( bool downloadLastCaptureOnly )
      {
         // downloadLastCaptureOnly only reaches the builder; this component does not read it.
         return new ScopeRun( Module, this, new AgileScopeBuilder(downloadLastCaptureOnly) );
      }


      void IScopeControl.ApplyConfiguration( ICommunicationsContext oc )
      {
         const uint RESOLUTION = SolnoZoComponent_Scope.SCOPE_RESOLUTION_PER_STEP_MICROSEC;
         // Integer division rounds down to a multiple of 125 µs; for example, 300 gives 250 and
         // 100 gives 0, which is rejected.
         var res = (Configuration.ResolutionMicroSeconds / RESOLUTION) * RESOLUTION;
         if (res == 0)
         {
            throw new ArgumentException( Jalvador.DrivesLib.Properties.Localizable.StrSpecifyResolutionAsMultipleOf125ms );
         }

         // Status is read fresh from the drive. Only None (0) and Complete (3) allow
         // reconfiguring; any other value, known or not, reaches the default branch and throws.
         Module.DataLink.ReadObjectValue( Pn_Status, oc );
         var status = uint.Parse( Pn_Status.Value.Formatter.ParseValue( Pn_Status.Value.DisplayValue ) );

         switch ((SolnoZoComponent_Scope.ScopeState)status)
         {
            case SolnoZoComponent_Scope.ScopeState.None:
            case SolnoZoComponent_Scope.ScopeState.Complete:
            int channel = 0;
            int filled = 0;
            int triggerChannel = -1;
            int unfilled = -1;
            // Configured channels must form an unbroken run from the first channel. An
            // unconfigured channel followed by a configured one throws and names the gap; for
            // example, [on, off, on] reports index 1. As a result, filled always equals the
            // current channel index.
            foreach( Component_Scope.ScopeChannel ch in Configuration.Channels )
            {
               if (ch.IsConfigured)
               {
                  if (unfilled >= 0)
                  {
                     throw new ApplicationException( String.Format( Jalvador.DrivesLib.Properties.Localizable.StrNotAllowedToHaveEmptyChannels_0_, unfilled ) );
                  }
                  PnChannels[filled].Value.DisplayValue = ch.ScopeTarget.Address.ToString();

                  // triggerChannel stays -1 unless the trigger index falls on a configured
                  // channel.
                  if (Configuration.TriggerChannel == filled)
                  {
                     triggerChannel = filled;
                  }
                  ++filled;
                  unfilled = -1;
               }
               else
               {
                  unfilled = channel;
               }
               ++channel;
            }
            if (filled == 0)
            {
               throw new ApplicationException(Jalvador.DrivesLib.Properties.Localizable.StrNoChannelsConfigured);
            }

            // These checks run after channel display values were set but before anything is
            // written to the drive, so a failure writes nothing.
            if (Configuration.TriggerChannel >= 0)
            {
               if (Configuration.TriggerChannel >= Configuration.Channels.Count())
               {
                  throw new ApplicationException("Trigger channel must be set to an existing channel index.");
               }

               if (!Configuration.Channels.ElementAt(Configuration.TriggerChannel).IsConfigured)
               {
                  throw new ApplicationException("Trigger channel is not configured.");
               }
            }

            // Unused slots are cleared to 0; for example, with filled = 3, slots 3 to 7 get "0".
            for (channel = filled; channel < PnChannels.Length; ++channel)
            {
               PnChannels[channel].Value.DisplayValue = "0";
            }

            Pn_Samples.Value.DisplayValue = Configuration.NumSamples.ToString( );

            // The rounded resolution is stored back, so the configuration matches what the drive
            // runs. The drive receives steps; for example, 250 µs becomes "2".
            Configuration.ResolutionMicroSeconds = res;
            Pn_Resolution.Value.DisplayValue = (res / RESOLUTION).ToString( );

            Pn_TriggerValue.Value.DisplayValue = Configuration.TriggerThreshold.ToString( );
            Pn_TriggerDirection.Value.DisplayValue = (Configuration.TriggerMode == Component_Scope.TriggerMode.RisingEdge ? "0" : "1");
            Pn_TriggerPre.Value.DisplayValue = Configuration.PreTriggerCount.ToString( );
            // With no trigger channel, triggerChannel is -1 and "0" is written.
            Pn_TriggerChannel.Value.DisplayValue = ( triggerChannel + 1 ).ToString( ); // [0..7] to [1..8]

            // Settings are written first, then all eight channel slots in a second write.
            Module.DataLink.WriteMultipleValues( new DriveValue[] { Pn_Samples, Pn_Resolution, Pn_TriggerValue, Pn_TriggerDirection, Pn_TriggerPre, Pn_TriggerChannel }, oc );
            Module.DataLink.WriteMultipleValues( PnChannels, oc );
            break;

            default:
            throw new InvalidOperationException( Jalvador.DrivesLib.Properties.Localizable.StrScopeIsRunningPleaseStop );
         }
      }


      void IScopeControl.Enable( ICommunicationsContext oc )
      {
         // Get initial status.
         Module.DataLink.ReadObjectValue( Pn_Status, oc );
         // Captured before restarting, so HasNotStarted can detect when the drive's status moves
         // away from this value.
         var initialStatus = uint.Parse( Pn_Status.Value.Formatter.ParseValue( Pn_Status.Value.DisplayValue ) );

         // Stop scope, allowing some time for the drive to update its internal state.
         Pn_Enable.Value.DisplayValue = "0";
         Module.DataLink.WriteObjectValue( Pn_Enable, oc );
         System.Threading.Thread.Sleep( 100 );

         // Start scope.
         Pn_Enable.Value.DisplayValue = "1";
         Module.DataLink.WriteObjectValue( Pn_Enable, oc );

         // HasNotStarted reads the cached Pn_Status without querying the drive. The loop ends only
         // once that cached value changes or cancellation throws; it checks every 100 ms.
         while ( ( (IScopeControl)this ).HasNotStarted( initialStatus, oc ) )
         {
            System.Threading.Thread.Sleep( 100 );

            oc.CheckForCancelAndThrow( );
         }
      }


      void IScopeControl.Disable( bool force, ICommunicationsContext oc )
      {
         Pn_Enable.Value.DisplayValue = "0";
         Module.DataLink.WriteObjectValue( Pn_Enable, oc );
      }


      bool IScopeControl.HasNotStarted( uint initialStatus, ICommunicationsContext oc )
      {
         return  uint.Parse( Pn_Status.Value.Formatter.ParseValue( Pn_Status.Value.DisplayValue ) )
                 == initialStatus;
      }


      /// <summary>
      /// True for status 0 (None) or 1 (WaitForTrigger).
      /// </summary>
      bool IScopeControl.IsWaitingForTriggerOrLess( ICommunicationsContext oc )
      {
         return  uint.Parse( Pn_Status.Value.Formatter.ParseValue( Pn_Status.Value.DisplayValue ) )
                 <= (uint)SolnoZoComponent_Scope.ScopeState.WaitForTrigger;
      }


      /// <summary>
      /// True for status 0, 1 or 2, meaning Complete has not been reached.
      /// </summary>
      bool IScopeControl.IsCapturingOrLess( ICommunicationsContext oc )
      {
         return  uint.Parse( Pn_Status.Value.Formatter.ParseValue( Pn_Status.Value.DisplayValue ) )
                 <= (uint)SolnoZoComponent_Scope.ScopeState.Capture;
      }


      uint IScopeControl.UpdateProgressPercentage( ICommunicationsContext oc )
      {
         // The cached sample count is scaled to a percentage and truncated; for example, 3999 of
         // 8000 gives 49.
         return (uint)((double)uint.Parse( Pn_Count.Value.Formatter.ParseValue( Pn_Count.Value.DisplayValue ) )
                       / Configuration.NumSamples * 100);
      }


      void IScopeControl.TransferCapturedData( IScopeFeedback feedback, ICommunicationsContext oc )
      {
         if (_transferHandler == null)
         {
            throw new NotSupportedException( "Scope data transfer not supported." );
         }

         _transferHandler( this, feedback, oc );
      }


      IDisposable IScopeControl.CreateScopeStatePoller( )
      {
         // Polls the status and count parameters that the state checks and progress read;
         // disposing the result ends the polling.
         return new DriveObjectPoller( new DriveValue[] { Pn_Status, Pn_Count }, Module.DataLink, Module.State, RalvaToObjectPollerPriority.Normal, _pollMonitorTimeoutMS );
      }


      private class AgileScopeLoadCalculator : Component_Scope.IScopeLoadCalculator
      {
         /// <summary>
         /// Load is the number of configured channels, or 0 for a null config; for example, three
         /// configured channels give 3 of the maximum 8.
         /// </summary>
         public uint CalculateLoad( Component_Scope.ScopeConfig config )
         {
            return config == null
                   ? 0U
                   : (uint)config.Channels.Count( ch => ch.IsConfigured );
         }
         public uint GetMaxLoad( Component_Scope.ScopeConfig config )
         {
            return NUM_AGILE_SCOPE_CHANNELS;
         }
      }
   }
}
