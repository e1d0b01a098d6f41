/*
 * Lets a user toggle a drive's LED through a parameter and keeps that parameter polled while the
 * module is connected. The constructor finds the parameter by index in the module's parameter
 * component and subscribes to the module state. Connecting then starts a low-priority
 * DriveObjectPoller, and disconnecting disposes it. Dispose unsubscribes and releases the poller.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Jalvador.DrivesLib.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Models
{
	public class Component_LED : DriveComponent
	{
		private DriveObjectPoller _ledPoller;
		/// <summary>
		/// Poll monitor timeout in milliseconds
		/// </summary>
		private int _pollMonitorTimeoutMS;
		public Parameter LEDParameter { get; }
		private Component_Parameters _parameterEditor;

		public Component_LED(Module module, int ledParameter, int pollMonitorTimeoutMS) : base(Localizable.StrLED, module)
		{
			_parameterEditor = this.Module.GetComponent<Component_Parameters>();
			// Null when the module has no parameter component or no parameter has this index;
			// every public operation then returns without doing anything.
			LEDParameter = _parameterEditor?.Parameters?.FirstOrDefault(p => p.Index == ledParameter);

			_module.State.PropertyChanged += OnDriveStateChanged;

			_pollMonitorTimeoutMS = pollMonitorTimeoutMS;
		}

		/// <summary>
		/// Turn the LED off or on
		/// </summary>
		public void TurnOnOffLEDLight()
		{
			if (LEDParameter == null)
				return;

			// The value is read from the drive first so the toggle starts from its real state: "1"
			// becomes "0", and any other value, including empty, becomes "1".
			_parameterEditor.ReadParameters(new[] { LEDParameter });
            if (LEDParameter.Value.DisplayValue == "1")
            {
                LEDParameter.Value.DisplayValue = "0";
            }
            else
            {
                LEDParameter.Value.DisplayValue = "1";
            }
            _parameterEditor.WriteParameters(new Parameter[] { LEDParameter });
		}

		private void OnDriveStateChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Runs inside a property-changed handler, so start and stop failures are logged at
			// debug level instead of propagating to whoever raised the event.
			if (e.PropertyName == "IsConnected" && _module.State.IsConnected)
			{
				try
				{
					StartMonitorLEDState();
				}
				catch (Exception ex)
				{
					Logger.LogMessage(LogMessageType.Debug, ex.Message, ex);
				}
			}

			if (e.PropertyName == "IsConnected" && !_module.State.IsConnected)
			{
				try
				{
					StopMonitorLEDState();
				}
				catch (Exception ex)
				{
					Logger.LogMessage(LogMessageType.Debug, ex.Message, ex);
				}
			}
		}

		/// <summary>
		/// Starts the monitor of drive/LED state polling.
		/// </summary>
		public void StartMonitorLEDState()
		{
			if (LEDParameter == null)
				return;

			_parameterEditor.ReadParameters(new[] { LEDParameter }, false, false);

			// The null check sits inside the lock so concurrent starts create at most one poller.
			lock (_module.State)
			{
                if (_ledPoller == null)
                {
                    var ledPollerValue = new InfoField(_module, LEDParameter);

                    var monitors = new List<DriveValue>();
                    ledPollerValue.AddToMonitorList(monitors);

                    // The poller watches only the InfoField built from the LED parameter, at low
                    // priority, using the configured timeout in milliseconds.
                    _ledPoller = new DriveObjectPoller(monitors, _module.DataLink, _module.State, RalvaToObjectPollerPriority.Low, _pollMonitorTimeoutMS);
                }
			}
		}

		/// <summary>
		/// Stops the monitoring of drive/LED state.
		/// </summary>
		public void StopMonitorLEDState()
		{
			if (LEDParameter == null)
				return;

			if (_ledPoller != null)
			{
				_ledPoller.Dispose();
				_ledPoller = null;
			}
		}

		public override string HelpKeyword
			=> "MotionPerfect/EtherCAT_Drive_LED_Light";

		public override T AcceptModuleVisitor<T>(IComponentVisitor<T> visitor)
		{
			return visitor.Visit(this);
		}

		public override void Dispose()
		{
			if (_module != null)
			{
				_module.State.PropertyChanged -= OnDriveStateChanged;
				_module = null;
			}

			if (_ledPoller != null)
			{
				_ledPoller.Dispose();
				_ledPoller = null;
			}
		}
	}
}
