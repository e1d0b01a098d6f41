/*
 * Models a variable bound to a controller I/O point by mode and index, and stores that binding in
 * the variable's embedded profile string. The nested IOMode class keeps one shared instance per
 * mode. Each instance holds a display name and a minimum index. GetIOModes filters these by the
 * factories the controller supports, and GetMode picks one by ID. ValidateIndex checks the
 * binding's index against the controller's digital or analogue I/O lines. LoadFrom reads the index
 * from the profile, and ApplyTo writes it back.
 */
using System;
using System.Collections.Generic;

using Jalvador.CommunicationsLibrary;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;
using Jalvador.PlugIns.IECProjectProvider.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Collections;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.PlugIns.IECProjectProvider
{
	public class VariableBindingIO : VariableBinding
	{
		#region nested types
		/// <summary>
		/// The numeric values are what ApplyTo writes as MODE; Default is an alias of DigitalInput,
		/// so a check against Default also matches digital input.
		/// </summary>
		public enum IOModeID
		{
			Unknown					=-1,
			DigitalInput			= 0,
			DigitalOutput			= 1,
			AnalogInput				= 2,
			AnalogOutput			= 3,

			DigitalOutputReadout	= 4,

			Default					= DigitalInput,
		}

		public class IOMode
		{
			public static IOMode UnknownMode = new IOMode(Localizable.TitleUnknown, 0, IOModeID.Unknown);

			/// <summary>
			/// The second argument becomes MinimumIndex, which GetMaxIndex adds to the controller's
			/// channel total.
			/// </summary>
			private static IOMode IOMode_DigitalInput		 = new IOMode(Localizable.DigitalInput, 0, IOModeID.DigitalInput);
			private static IOMode IOMode_DigitalOutput		 = new IOMode(Localizable.DigitalOutput, 8, IOModeID.DigitalOutput);
			private static IOMode IOMode_DigitalOutputReadout= new IOMode(Localizable.DigitalOutputReadout, 8, IOModeID.DigitalOutputReadout);
			private static IOMode IOMode_AnalogInput		 = new IOMode(Localizable.AnalogInput, 32, IOModeID.AnalogInput);
			private static IOMode IOMode_AnalogOutput		 = new IOMode(Localizable.AnalogOutput, 32, IOModeID.AnalogOutput);

			private string _modeName = null;
			private int _minimumIndex = 0;
			private IOModeID _mode;

			public string ModeName
			{
				get { return _modeName; }
			}
			public int MinimumIndex
			{
				get { return _minimumIndex; }
			}

			public IOModeID Mode
			{
				get { return _mode; }
			}

			private IOMode() {;} 
			private IOMode(string modeName, int minimumIndex, IOModeID mode) 
			{
				_modeName	= modeName;
				_minimumIndex = minimumIndex;
				_mode = mode;
			}

			/// <summary>
			/// Modes are returned in a fixed order: digital input, digital output, readout, analog
			/// input, analog output. Each mode is included only if its factory reports the
			/// controller as supported.
			/// </summary>
			public static IEnumerable<IOMode> GetIOModes(IController controller)
			{
				List<IOMode> res = new List<IOMode>();
				if (VariableBindingFactory.FactoryDigitalInput.IsSupportedBy(controller))  
					res.Add(IOMode_DigitalInput);
				if (VariableBindingFactory.FactoryDigitalOutput.IsSupportedBy(controller)) 
					res.Add(IOMode_DigitalOutput);

				if (VariableBindingFactory.FactoryDigitalOutputReadout.IsSupportedBy(controller)) 
					res.Add(IOMode_DigitalOutputReadout);

				if (VariableBindingFactory.FactoryAnalogInput.IsSupportedBy(controller))	res.Add(IOMode_AnalogInput);
				if (VariableBindingFactory.FactoryAnalogOutput.IsSupportedBy(controller))	res.Add(IOMode_AnalogOutput);
				return res;
			}

			/// <summary>
			/// Returns the first supported mode with a matching ID, so an unsupported ID yields
			/// UnknownMode rather than null.
			/// </summary>
			public static IOMode GetMode(IOModeID modeID, IController controller)
			{
                foreach (IOMode mode in GetIOModes(controller))
				{
					if (mode.Mode == modeID) return mode;
				}
				return UnknownMode;
			}

			/// <summary>
			/// Returns null when there is no controller, when the mode is Unknown, or when a line
			/// with the binding's index sits on a bank whose direction suits the mode; otherwise
			/// returns an issue object.
			/// </summary>
			public CompatibilityIssue ValidateIndex(ProjectItemVar var, VariableBindingIO io, IController controller)
			{
				int index = io.Index;

				if (controller != null)
				{
					#region Check that Index is in allowed range.
					if (Mode == IOModeID.Default || 
						Mode == IOModeID.DigitalOutput ||
						Mode == IOModeID.DigitalOutputReadout)
					{
						
						IEnumerable<IIOLine> ioLines = controller.DigitalIOLines;
						IIOLine foundPoint = null; // IOPoint with that index that matches the variable's mode
						if (ioLines != null)
						{
							foreach (IIOLine point in ioLines)
							{
								if (point.Index == index)
								{
									// A line fits unless its bank faces the opposite way: inputs
									// reject OUT banks, while outputs and readouts reject IN
									// banks. If a same-index line does not fit, the search
									// continues.
									bool canDock = false;
									switch (Mode)
									{
											case IOModeID.DigitalInput:
												canDock = (point.Bank.direction != CommunicationsLibrary.IOSPACE.Direction.OUT);
												break;
											case IOModeID.DigitalOutput:
												canDock = (point.Bank.direction != CommunicationsLibrary.IOSPACE.Direction.IN);
                                                break;
											case IOModeID.DigitalOutputReadout:
												canDock = (point.Bank.direction != CommunicationsLibrary.IOSPACE.Direction.IN);
                                                break;
									}
									if (canDock)
									{
										foundPoint = point;
										break;
									}
								}
							}
						}
						// No usable line was found. An index outside the helper's inclusive range
						// (for example 40 against 8..23) is reported as out of range; an index
						// inside the range is reported as a missing point.
						if (foundPoint == null)
						{
							Tuple<int, int> range = BindingIndexRangeHelper.GetIndexRange(io, controller);

							if (index < range.Item1 || index > range.Item2)
							{
								return new CI_BindingIndexOutOfRange(var, io);
							}
							return new CI_IOPointNotFound(var, io);
						}
					}

					if (Mode == IOModeID.AnalogInput ||
						Mode == IOModeID.AnalogOutput)
					{
						IEnumerable<IIOLine> ioLines = controller.AnalogueIOLines;
						IIOLine foundPoint = null; // IOLine with that index that matches the variable's mode
						if (ioLines != null)
						{
							foreach (IIOLine point in ioLines)
							{
								if (point.Index == index)
								{
									bool canDock = false;
									switch (Mode)
									{
										case IOModeID.AnalogInput:
											canDock = (point.Bank.direction != CommunicationsLibrary.IOSPACE.Direction.OUT);
											break;
										case IOModeID.AnalogOutput:
											canDock = (point.Bank.direction != CommunicationsLibrary.IOSPACE.Direction.IN);
											break;
									}
									if (canDock)
									{
										foundPoint = point;
										break;
									}
								}
							}
						}
						if (foundPoint == null)
						{
							Tuple<int, int> range = BindingIndexRangeHelper.GetIndexRange(io, controller);
							if (index < range.Item1 || index > range.Item2)
							{
								return new CI_BindingIndexOutOfRange(var, io);
							}
							return new CI_IOPointNotFound(var, io);
						}
					}
					#endregion
				}

				return null;
			}

			/// <summary>
			/// Returns MinimumIndex plus the digital or analogue channel total; for example,
			/// DigitalOutput with 16 digital channels gives 8 + 16 = 24. The controller must be
			/// non-null, and its StaticData must be a baseController_t for the cast to succeed.
			/// </summary>
			public int GetMaxIndex(IController controller)
			{
				if (Mode == IOModeID.Default || 
					Mode == IOModeID.DigitalOutput ||
					Mode == IOModeID.DigitalOutputReadout) return MinimumIndex +  ((baseController_t) controller.StaticData).IO.Digital.TotalChannels;
				if (Mode == IOModeID.AnalogInput ||
					Mode == IOModeID.AnalogOutput) return MinimumIndex + ((baseController_t) controller.StaticData).IO.Analogue.TotalChannels;
				return MinimumIndex; // Unknown...
			}
		}
		#endregion

		private readonly IOMode _mode;
		/// <summary>
		/// Holds the mode ID as a decimal string, for example "3" for AnalogOutput, or "-1" if the
		/// mode resolved to Unknown.
		/// </summary>
		private readonly string _modeValue  = string.Empty;

		public VariableBindingIO(VariableBindingFactoryIO factory, IOModeID modeID) : base(factory)
		{
			IOMode io = IOMode.GetMode(modeID, null);
			_modeValue = ((int) io.Mode).ToString();
			_mode = io;
		}

		public IOMode Mode
		{
			get { return _mode; }
		}

		public string ModeValue
		{
			get { return _modeValue; }
		}

		/// <summary>
		/// A null variable or an empty profile sets Index to -1. Otherwise Index is taken from
		/// POINT, and any exception while reading it also leaves Index at -1.
		/// </summary>
		public override void LoadFrom(ProjectItemVar var)
		{
			string profile = var != null ?  var.EmbeddedProfile : string.Empty;
			if (string.IsNullOrEmpty(profile))
			{
				Index = -1;
			}
			else
			{
				// Read mode parameter
				try
				{
					int mode = ParseProfileValue(profile, "MODE");
				}
				catch (Exception) {}

				// Read table index parameter
				try
				{
					Index = ParseProfileValue(profile, "POINT");
				}
				catch (Exception)
				{
					Index = -1;
				}
			}
		}

		public override VariableBinding ApplyTo(ProjectItemVar var)
		{
			string profile = string.Empty;
			// A complete DigitalOutput binding on point 12 writes "VERS=1 MODE=1 POINT=12"; an
			// incomplete binding writes only "VERS=1 MODE=1".
			if (IsComplete)
			{
				profile = string.Format("VERS=1 MODE={0} POINT={1}", ((int) Mode.Mode).ToString(), Index);
			}
			else
			{
				profile = string.Format("VERS=1 MODE={0}", ((int) Mode.Mode).ToString());
			}
			
			return var.ApplyBinding(this, ProfileName, profile );
		}

		public override void Accept(IVariableBindingVisitor visitor)
		{
			visitor.VisitIO(this);
		}

		public override string ToString()
		{
			return string.Format("{0}({1})", (Mode != null ? Mode.ModeName : IOMode.UnknownMode.ModeName), IsComplete ? Index.ToString() : Localizable.StrNotSet);
		}
	}
}
