using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Win32;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect.Simulator
{
	/// <summary>
	/// A class to manage MC400/MC500 simulator processes
	/// </summary>
	public class SimulatorManager : IDisposable
	{
		/// <summary>
		/// Stays null until RunningSimulators is first read, which also starts the process watcher.
		/// Dispose and the event handlers see it only after that.
		/// </summary>
		ObservableCollection<SimulatorProxy> _runningSimulators;
		public ObservableCollection<SimulatorProxy> RunningSimulators
		{
			get
			{
				if(_runningSimulators == null)
				{
					//Create the collection and start watching for MC400 simulator processes
					_runningSimulators = new ObservableCollection<SimulatorProxy>();
					_watcher = new ProcessWatcher(_dispatcher,
						new ProcessWatcher.ProcessFilter(IsTargetFilter));
					_watcher.ProcessStarted += ProcessStarted;
					_watcher.ProcessEnded += ProcessEnded;

					//Add the proxies for all currently running simulator processes
					int i = 0;
					foreach(Process p in _watcher.Processes)
					{
						try
						{
							// The flag goes to the proxy's logMessage parameter, so only the first
							// process logs progress. The counter advances even if that proxy
							// throws, so then no proxy logs.
							bool bMakeCurrent = (i++ == 0);	//The first process is the "current" one
							_runningSimulators.Add(new SimulatorProxy(p, bMakeCurrent));
						}
						catch (Exception)
						{
							// A process that exits or cannot be queried while its proxy is built
							// is skipped.
							continue;
						}
					}
				}
				return _runningSimulators;
			}
		}

		/// <summary>
		/// Indicates whether the machine has one or more valid simulator installed
		/// </summary>
		public bool HasSimulatorInstalled
		{
			get
			{
				return (InstalledSimulators.Count > 0);
			}
		}

		/// <summary>
		/// Returns installed simulators as a collection of string and version pairs
		/// Name of the simulator image path is the key string and the version
		/// is the value string
		/// </summary>
		public List<SimulatorInstallation> InstalledSimulators
		{
			// Re-reads the registry on every access. Each value name is an executable path and its
			// data is the version. Entries with empty or non-string data, or with a missing file,
			// are skipped.
			get
			{
				List<SimulatorInstallation> installedSimulators = new List<SimulatorInstallation>();

				using(RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\BellaDex\MC400\Versions"))
				{
					if(key != null)
					{
						foreach(string s in key.GetValueNames())
						{
							string version = key.GetValue(s) as string;
							if(!string.IsNullOrEmpty(version))
							{
								if(File.Exists(s))
								{
									installedSimulators.Add(new SimulatorInstallation(s, version));
								}
							}
						}
					}
				}
                return installedSimulators;
			}
		}

        /// <summary>
        /// Returns the latest simulator installation
        /// </summary>
        public SimulatorInstallation LatestSimulatorInstallation
        {
            get
            {
                // Returns null when nothing is installed. IsNewerThan is strict, so ties keep the
                // earlier entry. An unparsable version makes IsNewerThan throw.
                if(InstalledSimulators.Count == 0)
                {
                    return null;
                }

                SimulatorInstallation latestInstallation = InstalledSimulators[0];
                foreach(SimulatorInstallation installation in InstalledSimulators)
                {
                    if(installation.IsNewerThan(latestInstallation))
                    {
                        latestInstallation = installation;
                    }
                }
                return latestInstallation;
            }
        }

		public const string MC400SimulatorProcessBaseName = "MC400Simulator";
		public const string MC400SimlatorProcessName = MC400SimulatorProcessBaseName + ".exe";
		private ProcessWatcher _watcher = null;
		private readonly Dispatcher _dispatcher;

        /// <summary>
        /// Constructor
        /// </summary>
        public SimulatorManager()
        {
            _dispatcher = Dispatcher.CurrentDispatcher;
        }

		/// <summary>
		/// Starts a simulator instance, returns false and sets errString if failed
		/// </summary>
		/// <param name="installation">The installation to use, must not be null</param>
		/// <param name="parameters">The parameters to start the simulator with. 
		/// If null, program will be started with default parameters</param>
		/// <param name="errMessage">receives the error description if the
		/// function returns false</param>
		/// <returns></returns>
		public bool RunSimulator(SimulatorInstallation installation, SimulatorParameters parameters, ref string errMessage)
		{
			//First set the out string to empty, but save the error message
			//to a private variable (actually to a local variable in the lamda body)
			errMessage = string.Empty;
			// A ref parameter cannot be captured by a lambda, so the lambda writes to this local
			// and it is copied out at the end.
			string errorMessage = string.Empty;
			bool success = false;
			
			if(installation != null)
			{
				try
				{
					CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>((oc) =>
					{
						//Cancelable operation body
						CancelableOperation.Progress.LogMessage(StringTable.StrStartingSimulator);
						string sParams = string.Empty;

						if(parameters != null)
						{
							StringBuilder sb = new StringBuilder();
							// Each key becomes "/key=value ", in dictionary enumeration order. For
							// example, hostname sim1 and mpe_port 23 give "/hostname=sim1
							// /mpe_port=23 ". Values use ToString, so IPAddress and Rect appear in
							// their default text forms.
							foreach(string key in parameters)
							{
								string sValue = parameters[key].ToString();
								if (IncludeParameter(key, sValue))
								{
									sb.Append("/");
									sb.Append(key);
									sb.Append("=");
									sb.Append(sValue);
									sb.Append(" ");
								}
							}
							sParams = sb.ToString();
							sParams.Trim();
						}
						Process newProcess = Process.Start(installation.PathToImage, sParams);
						if(newProcess != null)
						{
							_dispatcher.ExecuteInUIContext(() =>
							{
								try
								{
									// success is set only after the proxy is added, so a failed
									// proxy read returns false with the exception text.
									ProcessStartedInternal(newProcess.Id);
									success = true;
								}
								catch(Exception e)
								{
									errorMessage = e.Message;
								}
							});
						}
						else
						{
							success = false;
							errorMessage = StringTable.ErrFailedToLaunchSimulatorProcess;
						}

					}, new SimpleCommunicationsContext(), 100);
				}
				catch(Exception ex)
				{
					errorMessage = ex.Message;
				}
			}

			errMessage = errorMessage;
			//Cancelable operation completed (or failed), return the value
			return success;
		}

		/// <summary>
		/// Only naggle is ever dropped, and only when its value parses as true. An empty value
		/// counts as true.
		/// </summary>
		private bool IncludeParameter(string parameterName, string parameterValue)
		{
			//Naggle is managed by protocol; the simulator value must be removed
			//to avoid double setting
			if (string.Equals(parameterName, SimulatorParameters.KeyNaggle, StringComparison.OrdinalIgnoreCase) &&
				SimulatorParameters.ParseBoolean(parameterValue, true))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Start a simulator with the given parameters. Does not add
		/// a new simulator if there already exists one with the given
		/// properties
		/// </summary>
		/// <param name="conn">The parameters for the simulator</param>
		/// <returns>Returns true if the simulator was either already running,
		/// or if it could be started successfully, false otherwise</returns>
		public bool RunSimulator(ConnectionSettingsSimulator conn, ref string errMessage)
		{
			//See if we have any simulator installed
			errMessage = string.Empty;
			if(InstalledSimulators.Count == 0)
			{
				errMessage = StringTable.StrNoSimulatorIsInstalled;
				return false;
			}

			//Simulator might be specified by version or by the name of
			//its image path
			SimulatorInstallation installation = null;
			// Version takes precedence; when a path is also given, it must match too. Comparisons
			// are case-sensitive. With no match, installation stays null and RunSimulator returns
			// false with an empty message.
			if (!string.IsNullOrEmpty(conn.Version) || !string.IsNullOrEmpty(conn.PathToImage))
			{
				//One of the either parameters are specified, use that, by version first
				foreach(SimulatorInstallation simInstallation in InstalledSimulators)
				{
					if(string.IsNullOrEmpty(conn.Version))
					{
						//By image path only
						if(string.Compare(conn.PathToImage, simInstallation.PathToImage) == 0)
						{
							//This one matches
							installation = simInstallation;
							break;
						}	
					}
					else
					{
						//Specified by version, and
						if (string.Compare(conn.Version, simInstallation.Version) == 0)
						{
							//The version matches, have we specified the path too?
							if (string.IsNullOrEmpty(conn.PathToImage) ||
								string.Compare(conn.PathToImage, simInstallation.PathToImage) == 0)
							{
								//This one matches
								installation = simInstallation;
								break;
							}
						}
					}
				}
			}
			else
			{
				//No preferred version was given in the parameters
				installation = LatestSimulatorInstallation;
			}

			return RunSimulator(installation, conn.CreateParameters(), ref errMessage);
		}

		/// <summary>
		/// Check for the same simulator instance, and starts
		/// a new one if it was not found
		/// </summary>
		/// <param name="conn"></param>
		public void CheckOrRunSimulator(ConnectionSettingsSimulator conn)
		{
			//Check if a simulator with the same connection settings 
			//is already running
			bool found = false;
			// Reading RunningSimulators here starts the watcher if it is not already running.
			foreach (SimulatorProxy sim in this.RunningSimulators)
			{
				try
				{
					// Proxies whose parameters could not be read throw here and are skipped.
					if (conn.Match(ConnectionSettingsSimulator.CreateFromSimulator(sim, true, true)))
					{
						found = true;
						break;
					}
				}
				catch(Exception)
				{
					continue;
				}
			}

			//In no match was found, we need to start a new simulator instance
			if (!found)
			{
				//Simulator with the specified connection info was not found, create one
				string message = string.Empty;
				found = RunSimulator(conn, ref message);
				if (!found)
				{
					// The message can be empty when no installation matched.
					throw new ApplicationException(message);
				}
			}
		}

		#region IDisposable

		public void Dispose()
		{
			if(_watcher != null)
			{
				// Handlers are detached before the watcher is disposed, so no event reaches the
				// collection being cleared.
				_watcher.ProcessStarted -= ProcessStarted;
				_watcher.ProcessEnded -= ProcessEnded;
				_watcher.Dispose();
				_watcher = null;
			}

			//Collection items are no longer needed after the manager
			//is destroyed; Dispose the items running simualtors
			if(_runningSimulators != null)
			{
				// Disposing a proxy releases only its Process object. The simulators themselves
				// keep running.
				foreach(SimulatorProxy proxy in _runningSimulators)
				{
					proxy.Dispose();
				}
				_runningSimulators.Clear();
				_runningSimulators = null;
			}
		}

		#endregion

		/// <summary>
		/// Returns true if the given process is a MC400 simulator
		/// </summary>
		/// <param name="p"></param>
		/// <returns></returns>
		bool IsTargetFilter(Process p)
		{
			// The name check comes first so MainModule is read only for candidate processes.
			// MainModule can throw for processes of other bitness or without access rights.
			if(p.ProcessName.Contains(MC400SimulatorProcessBaseName))
			{
				//Check if the path file name matches the images of the installed simulators
				foreach(SimulatorInstallation installation in InstalledSimulators)
				{
					try
					{
						// Exact, case-sensitive path match against the registry entries, which are
						// re-read for every candidate.
						if(string.Compare(installation.PathToImage, p.MainModule.FileName) == 0)
						{
							//This simulator image is accepted
							return true;
						}
					}
					catch (Exception)
					{
						continue;
					}
				}
				//The module is not found in installed simulators
				return false;
			}
			return false;
		}

		/// <summary>
		/// Reading RunningSimulators first guarantees the collection exists before Add. The id
		/// check prevents a duplicate proxy when both RunSimulator and the watcher report the same
		/// process. The new proxy reads its parameters before returning.
		/// </summary>
		void ProcessStartedInternal(int processId)
		{
			//Check if a simulator for the process has already been created
			bool found = false;
			foreach (SimulatorProxy proxy in RunningSimulators)
			{
				if (proxy.SimulatorProcess.Id == processId)
				{
					found = true;
					break;
				}
			}

			if (!found)
			{
				_runningSimulators.Add(new SimulatorProxy(Process.GetProcessById(processId), true));
			}
		}

		/// <summary>
		/// The process may have exited or be inaccessible by the time the event arrives, so
		/// failures are ignored.
		/// </summary>
		void ProcessStarted(object sender, ProcessWatcher.ProcessEventArgs e)
		{
			int processID = e.ProcessID;
			try
			{
				ProcessStartedInternal(processID);
			}
			catch (Exception)
			{
				//Unable to get the process information
			}
		}

		/// <summary>
		/// A proxy whose Process was already disposed throws here, and the exception is ignored.
		/// </summary>
		void ProcessEnded(object sender, ProcessWatcher.ProcessEventArgs e)
		{
			int processID = e.ProcessID;

			try
			{
				//Find the proxy from the process ID
				SimulatorProxy proxy = null;
				foreach (SimulatorProxy px in RunningSimulators)
				{
					if (px.SimulatorProcess.Id == processID)
					{
						proxy = px;
						break;
					}
				}

				
				if (proxy != null)
				{
					proxy.Dispose();
					_runningSimulators.Remove(proxy);
				}
			}
			catch (Exception)
			{
				//Unable to get the process information
			}
		}
	}
}
