using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using System.IO.Pipes;
using System.IO;

namespace Jalvador.MotionPerfect.Simulator
{
	/// <summary>
	/// Wraps one simulator process and the parameters it reports over a named pipe built from its
	/// process id. For process 4120, the pipe name is Format_PipeName with 4120.
	/// </summary>
	public class SimulatorProxy: IDisposable
	{
		public const string Format_PipeName = "Jalvador_MC400Simulator_{0}";

		SimulatorParameters _params;
		/// <summary>
		/// Proxy for controlling software MC400 simulator instance.
		/// Once instantiated, the proxy will close the simulator
		/// application on dispose, or the MC4000/MC500 class instance is
		/// destroyed
		/// </summary>
		Process _process;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="process"></param>
		/// <param name="logMessage"></param>
		public SimulatorProxy(Process process, bool logMessage)
		{
			if(process == null)
			{
				throw new ArgumentNullException("process");
			}

			_process = process;

			//Open the pipe and get the simulator parameters
			Refresh(logMessage);
		}

		/// <summary>
		/// Blocks until the parameters are read, the process exits, or the operation is cancelled.
		/// _params stays null on cancel, or when the reply's root is not "simulator".
		/// </summary>
		public void Refresh(bool logMessage)
		{
			_params = null;

			//Don't try to update the process info in the xml file if the
			//process parameter is not valid
			if(_process != null)
			{
				//Start a cancelable operation to get the process info
				CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>
					((oc) =>
					{
						//Cancellable operation body
						if(logMessage)
						{
							CancelableOperation.Progress.LogMessage(StringTable.StrUpdatingSimulatorInfo);
						}
						//Get the information (waiting for the simulator to start up)
						bool connected = false;
						// Connect waits up to 1 s when the pipe is absent, so the loop polls about
						// once a second.
						while(!connected && !oc.Cancel)
						{
							//Check if the simulator is still running. It might exit if e.g. MPE is not running
							if(_process != null && _process.HasExited)
							{
								//The simulator process terminate prematurely, exit
								throw new ApplicationException(StringTable.StrSimulatorExitedUnexpectedly);
							}
							try
							{
								string pipeName = string.Format(Format_PipeName, _process.Id);
								using(NamedPipeClientStream client = new NamedPipeClientStream(".", 
									pipeName,
									PipeDirection.In,
									PipeOptions.Asynchronous))
								{
									client.Connect(1000);

									// Unicode here means UTF-16 little-endian, so the simulator
									// must write that encoding.
									using(StreamReader reader = new StreamReader(client, Encoding.Unicode))
									{
										Task<string> task = reader.ReadToEndAsync();
										// ReadToEndAsync finishes only when the simulator closes
										// its end of the pipe.
										task.Wait(3000);
										if(!task.IsCompleted)
										{
											//Operation timeout or the reply is incomplete due to
											//premature exit of the simulator application
											//Prevent the reader from disposing to invalidate the stream
											client.Close();
											task.Wait();
										}
										else
										{
											string xml = task.Result;
											XmlDocument doc = new XmlDocument();
											doc.LoadXml(xml);
											_params = SimulatorParameters.FromXml(doc);
											connected = true;
										}
									}
								}
							}
							catch (Exception)
							{
								//try again
								continue;
							}
						}
					}, new SimpleCommunicationsContext(), 1000);
			}
		}

		public SimulatorParameters SimulatorParameters
		{
			get
			{
				return _params;
			}
		}

		public string ShortDescription
		{
			get
			{
				// Throws when no parameters were read.
				return string.Format(StringTable.StrSimulatorOnIP, SimulatorParameters[SimulatorParameters.KeyHostName]);
			}
		}

		/// <summary>
		/// Stops the associated simulator process
		/// </summary>
		public void StopSimulator()
		{
			if (_process != null)
			{
				// This only asks the main window to close and does not wait. A simulator without a
				// main window is not stopped.
				_process.CloseMainWindow();
			}
		}

		/// <summary>
		/// Reference to the simulator process instance. The reference
		/// could be null if the simulator process is stopped
		/// </summary>
		public Process SimulatorProcess
		{
			get
			{
				return _process;
			}
		}

		#region IDisposable
		public void Dispose()
		{
			// Releases only the Process object, and the simulator keeps running. SimulatorProcess
			// is null afterwards, so reading its Id throws.
			if (_process != null)
			{
				_process.Dispose();
				_process = null;
			}
		}
		#endregion
	}
}
