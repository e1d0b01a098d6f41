using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using Jalvador.BaseLib;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.SharedLibrary.XmlContentModel;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
	/// <summary>
	/// Content model of an EXTEND file.
	/// </summary>
	public partial class EC_EXTENDContentModel
	{
		/// <summary>
		/// Represents a single configuration of an ECAT slave device.
		/// Embedded into an EXTEND file a s a section starting with "Slave" like this:
		/// <code>
		/// &lt;Slave>
		///		&lt;Index value = "1" />
		///		&lt;SlaveType value = "ESM" />
		///		&lt;Axes value = "1" />
		/// 	&lt;Din value = "4" />
		/// 	&lt;Dout value = "0" />
		/// 	&lt;Ain value = "0" />
		/// 	&lt;Aout value = "0" />
		/// </code>
		/// </summary>
		// ReSharper disable once InconsistentNaming
		public partial class SlaveConfig : EntryWithUsers<SlaveConfigCollection, SlaveConfig, Profile>, ISimilar<SlaveConfig>, IEntryWithIndex
		{
			/// <summary>
			/// Checks the direct children of the slave section for duplicates and unknown elements,
			/// and adds info entries for the index and sub-sections. Nothing is checked when RawXML
			/// is null.
			/// </summary>
			private void ValidateContent_Implementation(List<ICompileCheckEntry> validationProblems)
			{
				var hasIndex = false;
				var hasSlaveType = false;
				var hasAxes = false;
				var hasDin = false;
				var hasDout = false;
				var hasAin = false;
				var hasAout = false;
				var hasVr = false;
				var hasCycData = false;
				var hasDc = false;
				var hasControlWord = false;
				var hasMbxStartupProtocol = false;
				var hasMbxProtocols = false;
				var hasMbxRate = false;
				var hasEscCfgIndex = false;
				var hasSdoInitCmdIndex = false;
				var hasRxPdoIndex = false;
				var hasTxPdoIndex = false;
				var hasIdentificationReg134 = false;
				var hasSlotPdoIncrement = false;
				var hasSlotIndexIncrement = false;

				// Without raw XML there are no children to inspect, so no problems are added.
				if (RawXML != null)
				{
					// This is a local function, so the switch can pass the has* flags by ref to
					// CheckDuplicated for the whole enumeration.
					void processSlaveConfigChild(XNode xnChild)
					{
						if (xnChild is XElement element)
						{
							var xName = element.Name.LocalName;

							switch (xName)
							{
								case "Index":
									// The callback adds an info entry naming this slave's index,
									// or "?" when Index has no value.
									CheckDuplicated(validationProblems, ref hasIndex, element, () => AddProblem(validationProblems, CompileCheckEntryType.Info,
										element, Localizable.StrSlaveDefinitionWithIndex, Index.Value ?? "?"));
									return;
								case _keySlaveType:
									CheckDuplicated(validationProblems, ref hasSlaveType, element);
									return;
								case _keyAxes:
									CheckDuplicated(validationProblems, ref hasAxes, element);
									return;
								case _keyDin:
									CheckDuplicated(validationProblems, ref hasDin, element);
									return;
								case _keyDout:
									CheckDuplicated(validationProblems, ref hasDout, element);
									return;
								case _keyAin:
									CheckDuplicated(validationProblems, ref hasAin, element);
									return;
								case _keyAout:
									CheckDuplicated(validationProblems, ref hasAout, element);
									return;
								case _keyVr:
									// The info callback reports the VR section for this slave
									// index, with "?" standing in for a missing index.
									CheckDuplicated(validationProblems,
										ref hasVr, element, () => AddProblem(validationProblems, CompileCheckEntryType.Info,
											element, Localizable.STRSlaveVrDefinition,
											Index.Value ?? "?"));
									return;
								case _keyCycData:
									// The info entry includes the description of the current State
									// value, taken from CyclicData's StateOptions.
									CheckDuplicated(validationProblems,
										ref hasCycData, element, () => AddProblem(validationProblems, CompileCheckEntryType.Info,
											element, Localizable.StrSlaveCycDataDefinition, Index.Value ?? "?",
											CyclicData.StateOptions.GetDescription(CyclicData.State.Value)));
									return;
								case _keyDc:
									// The info entry shows the current DC mode, or "?" when it has
									// no value.
									CheckDuplicated(validationProblems,
										ref hasDc, element, () => AddProblem(validationProblems, CompileCheckEntryType.Info,
											element, Localizable.STRSlaveDcDefinition, Index.Value ?? "?",
											Dc.Mode.Value ?? "?"));
									return;
								// The info entry shows the current enabled value of the control
								// word, or "?" when it has no value.
								case _keyControlword:
									CheckDuplicated(validationProblems,
										ref hasControlWord, element, () => AddProblem(validationProblems, CompileCheckEntryType.Info,
											element, Localizable.STRSlaveControlWordDefinition,
											Index.Value ?? "?",
											ControlWord.Enabled.Value ?? "?"));
									return;
								case _keyMbxStartupProtocol:
									CheckDuplicated(validationProblems, ref hasMbxStartupProtocol, element);
									return;
								case _keyMbxProtocols:
									// MbxProtocols may appear more than once, so it only sets the
									// flag and skips the duplicate check.
									hasMbxProtocols = true; // not a single entry.
									return;
								case _keyMbxRate:
									CheckDuplicated(validationProblems, ref hasMbxRate, element);
									return;
								case _keyEscCfgIndex:
									CheckDuplicated(validationProblems, ref hasEscCfgIndex, element);
									return;
								case _keySdoInitCmdIndex:
									CheckDuplicated(validationProblems, ref hasSdoInitCmdIndex, element);
									return;
								case _keyRxPdoIndex:
									CheckDuplicated(validationProblems, ref hasRxPdoIndex, element);
									return;
								case _keyTxPdoIndex:
									CheckDuplicated(validationProblems, ref hasTxPdoIndex, element);
									return;
								case _keyIdentificationReg134:
									CheckDuplicated(validationProblems, ref hasIdentificationReg134, element);
									return;
								case _keySlotPdoIncrement:
									CheckDuplicated(validationProblems, ref hasSlotPdoIncrement, element);
									return;
								case _keySlotIndexIncrement:
									CheckDuplicated(validationProblems, ref hasSlotIndexIncrement, element);
									return;
								// Any element name not listed above is reported as unexpected
								// instead of being ignored.
								default:
									AddValidationProblem_UnexpectedChildElement(
										validationProblems, element);
									return;
							}
						}
						else if (xnChild.NodeType != XmlNodeType.Comment)
							AddValidationProblem_UnexpectedChildNode(validationProblems, xnChild);
					}

					// Every direct child node is passed to processSlaveConfigChild. Comments are
					// skipped, and other non-element nodes are reported as unexpected.
					RawXML.EnumChildren(processSlaveConfigChild);
				}
			}
		}

		/// <summary>
		/// Represents the settings of the antrieb control world.
		/// Embedded into as a section starting with "Controlword" like this:
		/// <code>
		/// &lt;controlword>
		/// 	&lt;enabled value="1"/>
		/// &lt;/controlword>
		/// </code>
		/// </summary>
		public class ControlWord : ContainedEntry<SlaveConfig, ControlWord>
		{
			/// <summary>
			/// Value entry in the collection:
			/// <code>
			/// &lt;Controlword>
			///		&lt;Enabled value = "1" />
			/// </code>
			/// </summary>
			public ValueEntry<ControlWord> Enabled { get; }

			/// <summary>
			/// Setup an instance of the class
			/// </summary>
			/// <param name="container">the container</param>
			/// <param name="prev">the entry before this entry</param>
			public ControlWord(SlaveConfig container, EntryBase prev)
				: base(container, prev, "Controlword", true)
			{
				// Enabled is the only entry, so it has no predecessor.
				Enabled = new ValueEntry<ControlWord>(
					this, null, _keyEnabled);
			}

			/// <summary>
			/// Validates the content of the control word settings
			/// </summary>
			/// <param name="validationProblems">The validation problem list to store found problems to</param>
			///
			public override void ValidateContent(List<ICompileCheckEntry> validationProblems)
			{
				// When there is no raw XML the section is not validated, and the missing Enabled
				// warning is not raised either.
				if (RawXML != null)
				{
					var hasEnabled = false;

					void checkChild(XNode xnChild)
					{
						if (xnChild is XElement element)
						{
							// Enabled is the only accepted child. Every other element is reported
							// as unexpected.
							if (element.Name.LocalName == _keyEnabled)
								CheckDuplicated(validationProblems, ref hasEnabled, element);
							else
								AddValidationProblem_UnexpectedChildElement(
									validationProblems, element);
						}
						else if (xnChild.NodeType != XmlNodeType.Comment)
							AddValidationProblem_UnexpectedChildNode(validationProblems, xnChild);
					}

					RawXML.EnumChildren(checkChild);

					// A missing Enabled element is a warning, not an error.
					if (!hasEnabled)
						AddProblem(validationProblems, CompileCheckEntryType.Warning, RawXML,
							Localizable.StrControlwordMissingEnabled);
				}
			}

			/// <summary>
			/// Do not use this method. Currently not supported.
			/// </summary>
			/// <exception cref="NotImplementedException"></exception>
			public override void Remove()
			{
				throw new NotImplementedException("Remove cyclic data not implemented yet");
			}

			/// <summary>
			/// A method to determine whether the given name is a valid child element for
			/// the XML representation of <see cref="ControlWord"/>
			/// instances.
			/// </summary>
			/// <param name="name">the name to check</param>
			/// <returns>true if the name is valid, else false.</returns>
			public override bool IsKnownElement(string name)
			{
				// Must match the single child name accepted in ValidateContent.
				return name == _keyEnabled;
			}


			/// <summary>
			/// Compares this element value by value to another element and checks if
			/// all values are equal.
			/// </summary>
			/// <param name="other">the other element to compare this element to</param>
			/// <returns>true if all values are equal, else false.</returns>
			public override bool IsSimilar(ControlWord other)
			{
				// The base comparison runs first, then Enabled is compared.
				return base.IsSimilar(other)
				       && Enabled.IsSimilar(other.Enabled);
			}
		}

		/// <summary>
		/// Represents the settings of the antrieb control data (atype etc.).
		/// Embedded into as a section starting with "CycData" like this:
		/// <code>
		/// &lt;CycData>
		/// 	&lt;Atype value="32"/>
		/// 	&lt;CtrlMode value="4"/>
		/// 	&lt;UseLrdLwr value = "1" />
		/// 	&lt;DataLength value="7"/>
		/// 	&lt;Cmd>231&lt;/Cmd>
		/// 	&lt;State value = "0x003C" />
		/// &lt;/CycData>
		/// </code>
		/// </summary>
		public class CyclicData : ContainedEntry<SlaveConfig, CyclicData>
		{
			/// <summary>
			/// These are the predefined choices offered for State. The example above shows State
			/// also holding a numeric value such as "0x003C".
			/// </summary>
			public static string[] PredefinedStateOptions { get; } =
			{
				"DEVICE_STATE_PREOP",
				"DEVICE_STATE_SAFEOP",
				"DEVICE_STATE_OP"
			};

			/// <summary>
			/// Atype entry in the content model:
			/// <code>
			/// &lt;Atype value = "32" />
			/// </code>
			/// </summary>
			public ValueEntry<CyclicData> Atype { get; }

			/// <summary>
			/// CtrlMode entry in the content model:
			/// <code>
			/// &lt;CtrlMode value = "4" />
			/// </code>
			/// </summary>
			public ValueEntry<CyclicData> CtrlMode { get; }

			/// <summary>
			/// UseLrdLwr entry in the content model:
			/// <code>
			/// &lt;UseLrdLwr value = "1" />
			/// </code>
			/// </summary>
			public ValueEntry<CyclicData> UseLrdLwr { get; }

			/// <summary>
			/// Cmd entry in the content model:
			/// <code>
			/// &lt;Cmd>231&lt;/Cmd>
			/// </code>
			/// </summary>
			public ValueEntry<CyclicData> Cmd { get; }

			/// <summary>
			/// Lenght entry in the content model:
			/// <code>
			/// &lt;DataLength value = "8" />
			/// </code>
			/// </summary>
			public ValueEntry<CyclicData> Length { get; }

			/// <summary>
			/// The state value
			/// </summary>
			public ValueEntry<CyclicData> State { get; }

			/// <summary>
			/// The options for the state value
			/// </summary>
			public StringOptionsHelper StateOptions { get; }

			/// <summary>
			/// Setup an instance of the class
			/// </summary>
			/// <param name="container">the container</param>
			/// <param name="prev">the entry before this entry</param>
			public CyclicData(SlaveConfig container, EntryBase prev)
				: base(container, prev, "CycData", true)
			{
				// Each entry gets the one before it as its predecessor, starting with Atype, which
				// has none. The chain follows the element order in the example above, so keep it
				// in that order when adding entries.
				Atype = new ValueEntry<CyclicData>(
					this, null, _keyAtype);
				CtrlMode = new ValueEntry<CyclicData>(
					this, Atype, _keyCtrlMode);
				UseLrdLwr = new ValueEntry<CyclicData>(
					this, CtrlMode, _keyUseLrdLwr);
				Cmd = new ValueEntry<CyclicData>(
					this, UseLrdLwr, _keyCmd);
				Length = new ValueEntry<CyclicData>(
					this, Cmd, _keyLength);
				// State is the only entry here with a change callback, so StateOptions tracks
				// edits made through State and through the options helper alike.
				State = new ValueEntry<CyclicData>(
					this, Length, _keyState, OnStateChanged);
				// Picking an option writes State.Value, which fires OnStateChanged and refreshes
				// StateOptions from the new value.
				StateOptions = new StringOptionsHelper(
					PredefinedStateOptions, sv => State.Value = sv);
			}

			private void OnStateChanged(string oldValue, string newValue)
			{
				StateOptions.UpdateOptions(State.Value);
			}

			/// <summary>
			/// Validates the content of the cyclic data settings
			/// </summary>
			/// <param name="validationProblems">The validation problem list to store found problems to</param>
			///
			public override void ValidateContent(List<ICompileCheckEntry> validationProblems)
			{
				// Validation runs only for a section that has raw XML. Otherwise no warnings are
				// produced.
				if (RawXML != null)
				{
					var hasAtype = false;
					var hasCtrlMode = false;
					var hasUseLrdLwr = false;
					var hasCmd = false;
					var hasLength = false;
					var hasState = false;

					void checkChild(XNode xnChild)
					{
						if (xnChild is XElement element)
						{
							switch (element.Name.LocalName)
							{
								case _keyAtype:
									CheckDuplicated(validationProblems, ref hasAtype, element);
									return;
								case _keyCtrlMode:
									CheckDuplicated(validationProblems, ref hasCtrlMode, element);
									return;
								case _keyUseLrdLwr:
									CheckDuplicated(validationProblems, ref hasUseLrdLwr, element);
									return;
								case _keyCmd:
									CheckDuplicated(validationProblems, ref hasCmd, element);
									return;
								case _keyLength:
									CheckDuplicated(validationProblems, ref hasLength, element);
									return;
								case _keyState:
									CheckDuplicated(validationProblems, ref hasState, element);
									return;
								default:
									AddValidationProblem_UnexpectedChildElement(validationProblems,
										element);
									return;
							}
						}
						else if (xnChild.NodeType != XmlNodeType.Comment)
							AddValidationProblem_UnexpectedChildNode(validationProblems, xnChild);
					}

					// The flags must be fully set by the enumeration before the missing-element
					// checks below read them.
					RawXML.EnumChildren(checkChild);

					// Missing elements yield warnings only. Atype, CtrlMode, UseLrdLwr, Cmd and
					// State are checked, while a missing DataLength produces no warning.
					if (!hasAtype)
						AddProblem(validationProblems, CompileCheckEntryType.Warning, RawXML,
							Localizable.StrCyclicDataMissingAtype);
					if (!hasCtrlMode)
						AddProblem(validationProblems, CompileCheckEntryType.Warning, RawXML,
							Localizable.StrCyclicDataMissingCtrlMode);
					if (!hasUseLrdLwr)
						AddProblem(validationProblems, CompileCheckEntryType.Warning, RawXML,
							Localizable.StrCyclicDataMissingUseLrdLwr);
					if (!hasCmd)
						AddProblem(validationProblems, CompileCheckEntryType.Warning, RawXML,
							Localizable.StrCyclicDataMissingCmd);
					if (!hasState)
						AddProblem(validationProblems, CompileCheckEntryType.Warning, RawXML,
							Localizable.StrCyclicDataMissingState);
				}
			}

			/// <summary>
			/// Do not use this method. Currently not supported.
			/// </summary>
			/// <exception cref="NotImplementedException"></exception>
			public override void Remove()
			{
				throw new NotImplementedException("Remove cyclic data not implemented yet");
			}


			/// <summary>
			/// A method to determine whether the given name is a valid child element for
			/// the XML representation of <see cref="CyclicData"/>
			/// instances.
			/// </summary>
			/// <param name="name">the name to check</param>
			/// <returns>true if the name is valid, else false.</returns>
			public override bool IsKnownElement(string name)
			{
				// Must list the same names as the switch in ValidateContent, so that both agree on
				// which children are known.
				return name == _keyAtype ||
				       name == _keyCtrlMode ||
				       name == _keyUseLrdLwr ||
				       name == _keyCmd ||
				       name == _keyLength ||
				       name == _keyState;
			}

			/// <summary>
			/// Compares this element value by value to another element and checks if
			/// all values are equal.
			/// </summary>
			/// <param name="other">the other element to compare this element to</param>
			/// <returns>true if all values are equal, else false.</returns>
			public override bool IsSimilar(CyclicData other)
			{
				// The base comparison runs first, and the && chain stops at the first entry that
				// differs.
				return base.IsSimilar(other)
				       && Atype.IsSimilar(other.Atype)
				       && CtrlMode.IsSimilar(other.CtrlMode)
				       && UseLrdLwr.IsSimilar(other.UseLrdLwr)
				       && Cmd.IsSimilar(other.Cmd)
				       && Length.IsSimilar(other.Length)
				       && State.IsSimilar(other.State);
			}
		}

		/// <summary>
		/// Defines the Distributed Clock configuration applied to a specific axis or slave.
		/// <code>
		///&lt;Dc>
		///     &lt;Mode value="56"/>
		///&lt;/Dc>
		/// </code>
		/// </summary>
		public class Dc : ContainedEntry<SlaveConfig, Dc>
		{
			/// <summary>
			/// Matches one or more zero digits with an optional "0x" prefix, ignoring case. For
			/// example "0", "0x0", "0X00" and "0000" match, but "0x" alone, "" and "0x10" do not.
			/// </summary>
			private static readonly Regex _regZeroMatch = new Regex(@"^(0x)?0+$",
				RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnoreCase);

			/// <summary>
			/// Defines the DC mode (Distributed Clock Mode Configuration Parameter) for the axis or slave.
			/// </summary>
			public ValueEntry<Dc> Mode { get; }

			private bool _isDisabled;

			/// <summary>
			/// Returns whether the DC mode is a 0 string e.g. formatted like
			/// "0", "0x0" or multiple 0-digits like "0000". This can be used
			/// for XAML triggers that disable the dc mode setting from the edit panel.
			/// </summary>
			public bool IsDisabled
			{
				get => _isDisabled;
				set
				{
					// Returns early when the value is unchanged, so no change notification is
					// raised for repeated updates with the same value.
					if (_isDisabled == value)
						return;

					_isDisabled = value;
					NotifyPropertyChanged(nameof(IsDisabled));
				}
			}

			/// <summary>
			/// Setup an instance of the class
			/// </summary>
			/// <param name="slaveConfig">the container</param>
			/// <param name="prev">the entry before this entry</param>
			public Dc(SlaveConfig slaveConfig, EntryBase prev)
				: base(slaveConfig, prev, "Dc", true)
			{
				// The change callback keeps IsDisabled in step with every assignment to Mode, so
				// bindings on IsDisabled follow the current value.
				Mode = new ValueEntry<Dc>(
					this, null, _keyMode, (ov, nv) => UpdateIsDisabled(nv));
			}

			private void UpdateIsDisabled(string newValue)
			{
				// A null mode counts as enabled, so IsDisabled is false until Mode holds a zero
				// string.
				IsDisabled = newValue != null && _regZeroMatch.IsMatch(newValue);
			}

			/// <summary>
			/// Validates the content of the distributed clock settings
			/// </summary>
			/// <param name="validationProblems">The validation problem list to store found problems to</param>
			///
			public override void ValidateContent(List<ICompileCheckEntry> validationProblems)
			{
				// A Dc section without raw XML is not validated.
				if (RawXML != null)
				{
					var hasMode = false;

					void checkChild(XNode xnChild)
					{
						if (xnChild is XElement element)
						{
							if (element.Name.LocalName == _keyMode)
								CheckDuplicated(validationProblems, ref hasMode, element);
							else
								AddValidationProblem_UnexpectedChildElement(
									validationProblems, element);
						}
						else if (xnChild.NodeType != XmlNodeType.Comment)
							AddValidationProblem_UnexpectedChildNode(validationProblems, xnChild);
					}

					RawXML.EnumChildren(checkChild);

					// A missing Mode element produces a warning only. IsDisabled then stays false.
					if (!hasMode)
						AddProblem(validationProblems, CompileCheckEntryType.Warning, RawXML,
							Localizable.StrDistributedClockDataMissingMode);
				}
			}

			/// <summary>
			/// Do not use this method. Currently not supported.
			/// </summary>
			/// <exception cref="NotImplementedException"></exception>
			public override void Remove()
			{
				throw new NotImplementedException("Remove Distributed clock not implemented yet");
			}

			/// <summary>
			/// A method to determine whether the given name is a valid child element for
			/// the XML representation of <see cref="Dc"/>
			/// instances.
			/// </summary>
			/// <param name="name">the name to check</param>
			/// <returns>true if the name is valid, else false.</returns>
			public override bool IsKnownElement(string name)
			{
				// Mode is the only known child, matching the check in ValidateContent.
				return name == _keyMode;
			}

			/// <summary>
			/// Compares this element value by value to another element and checks if
			/// all values are equal.
			/// </summary>
			/// <param name="other">the other element to compare this element to</param>
			/// <returns>true if all values are equal, else false.</returns>
			public override bool IsSimilar(Dc other)
			{
				// The base comparison runs first, then Mode is compared.
				return base.IsSimilar(other)
				       && Mode.IsSimilar(other.Mode);
			}
		}

		/// <summary>
		/// <para>Defines the VR settings. Used by <see cref="EC_EXTENDContentModel.SlaveConfig"/>.</para>
		/// <para>Example:</para>
		/// <code>
		///&lt;Vr>
		///     &lt;Input size="8" signed="0" status="5" status_size="1"/>
		///     &lt;Output size="8" signed="0" control="6" control_size="1"/>
		///&lt;/Vr>
		/// </code>
		/// </summary>
		public partial class Vr : ContainedEntry<SlaveConfig, Vr>, ISimilar<Vr>
		{
			/// <summary>
			/// The Vr Input node instance (first subnode).
			/// </summary>
			public InputOutput Input { get; }

			/// <summary>
			/// The Vr Output node instance (second subnode).
			/// </summary>
			public InputOutput Output { get; }

			/// <summary>
			/// Setup an instance of the class
			/// </summary>
			/// <param name="slaveConfig">the container</param>
			/// <param name="prev">the entry before this entry</param>
			public Vr(SlaveConfig slaveConfig, EntryBase prev)
				: base(slaveConfig, prev, "Vr", true)
			{
				// The third argument marks Input as true and Output as false. Output takes Input
				// as its predecessor, so Input comes first.
				Input = new InputOutput(
					this, null, true);
				Output = new InputOutput(
					this, Input, false);
			}

			/// <summary>
			/// Validates the content of the Vr structure.
			/// </summary>
			/// <param name="validationProblems">The validation problem list to store found problems to</param>
			public override void ValidateContent(List<ICompileCheckEntry> validationProblems)
			{
				if (RawXML != null)
				{
					var hasInput = false;
					var hasOutput = false;

					void checkChild(XNode xnChild)
					{
						if (xnChild is XElement element)
						{
							switch (element.Name.LocalName)
							{
								// This switch uses break rather than return. Both leave the local
								// function, since nothing follows the switch.
								case _keyInput:
									CheckDuplicated(validationProblems, ref hasInput, element);
									break;
								case _keyOutput:
									CheckDuplicated(validationProblems, ref hasOutput, element);
									break;
								default:
									AddValidationProblem_UnexpectedChildElement(validationProblems,
										element);
									break;
							}
						}
						else if (xnChild.NodeType != XmlNodeType.Comment)
							AddValidationProblem_UnexpectedChildNode(validationProblems, xnChild);
					}

					RawXML.EnumChildren(checkChild);

					// The warning is raised only when both Input and Output are absent. A section
					// with just one of them passes this check.
					if (!hasInput && !hasOutput)
						AddProblem(validationProblems, CompileCheckEntryType.Warning, RawXML,
							Localizable.StrVrMissingInputAndOutputData);
				}
			}

			/// <summary>
			/// Do not use this method. Currently not supported.
			/// </summary>
			/// <exception cref="NotImplementedException"></exception>
			public override void Remove()
			{
				throw new NotImplementedException("Remove VR settings not implemented yet");
			}

			/// <summary>
			/// A method to determine whether the given name is a valid child element for
			/// the XML representation of <see cref="Vr"/>
			/// instances.
			/// </summary>
			/// <param name="name">the name to check</param>
			/// <returns>true if the name is valid, else false.</returns>
			public override bool IsKnownElement(string name)
			{
				// Must list the same names as the switch in ValidateContent.
				return name == _keyInput || name == _keyOutput;
			}
		}
	}
}
