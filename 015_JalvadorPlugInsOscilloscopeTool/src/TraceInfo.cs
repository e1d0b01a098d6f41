/*
 * Binds one ScopeTrace to a parameter chosen by name from the shared ParamsInfos, along with an
 * optional context index. Changing the parameter resets the trace's range, offset and values.
 * Settings are saved in two forms. ToXML and FromXML store a subset of settings as attributes.
 * SaveTrace and LoadTrace write and read a standalone file of child elements that also holds the
 * sampling settings and the captured values. Index changes on the trace and NumTraces or Mode
 * changes on its view are re-raised as notifications for the derived position and description
 * properties. Dispose removes these subscriptions.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using System.Xml.Linq;
using static Jalvador.PlugIns.OscilloscopeTool.ScopeView;
using Jalvador.PlugIns.OscilloscopeTool.Properties;

namespace Jalvador.PlugIns.OscilloscopeTool {
	/// <summary>Holds settings and parameter information for a single trace.</summary>
	public class TraceInfo : NotifyPropertyChangedBase, IDisposable {
		#region Serialization key names
		#region Legacy
		/// <summary>
		/// Read by FromXML and LoadTrace to convert older saved states, but never written by ToXML
		/// or SaveTrace.
		/// </summary>
		const string _keyState = "State";
		#endregion Legacy
		public const string _keyTraceInfo = "TraceInfo";
		const string _keyIsVisible = "Visible";
		const string _keyAutoRange = "AutoRange";
		const string _keyIsFrozen = "Frozen";
		const string _keyParamName = "ParamName";
		const string _keyContextIndex = "ContextIndex";
		/// <summary>
		/// ToXML writes ContextIndex as -1 for null and NullableContextIndex as the nullable's
		/// text, which is empty for null. FromXML prefers the nullable form.
		/// </summary>
		const string _keyNullableContextIndex = "NullableContextIndex";
		const string _keyRange = "Range";
		const string _keyIsInDegrees = "IsInDegrees";
		const string _keyLockRanges = "LockRanges";
		const string _keyOffset = "Offset";
		const string _keyIsTimeBased = "IsTimeBased";
		const string _keyAutoCentre = "AutoCentre";
		const string _keySamplesPerBlock = "SamplesPerBlock";
		const string _keySamplesPerSecond = "SamplesPerSecond";
		const string _keyNumBuffered = "NumBuffered";
		const string _keyValues = "Values";
		const string _keyValue = "Value";
		#endregion Serialization key names

		/// <summary>
		/// The order of each enum must match the table below: TraceType picks the row and DescrType
		/// picks the column within a row.
		/// </summary>
		enum DescrType { Range, Offset, ClearOffset, ZeroOffset, Count };
		enum TraceType { Generic, Vertical, X, Y, Z, U, V, W, Thickness, Count };
		/// <summary>
		/// Nine rows of four button descriptions, one row per TraceType, built for each instance
		/// from the localized strings.
		/// </summary>
		string[][] _descriptions = new string[][]{
			new string[] {Localizable.StrAdjustRangeForTheChannel, Localizable.StrAdjustOffsetForTheChannel, Localizable.ttClearOffset, Localizable.ttAutoCentreOnOff},
			new string[] {Localizable.ttAdjustVerticalScaling, Localizable.StrAdjustVerticalOffset, Localizable.ttClearOffset, Localizable.ttAutoCentreOnOff},
			new string[] {string.Format(Localizable.StrAdjustRangeIn_0_Direction, "X"), string.Format(Localizable.StrAdjustOffsetIn_0_Direction, "X"), string.Format(Localizable.StrClearOffsetIn_0_Direction, "X"), string.Format(Localizable.StrAutoCentreIn_0_Direction, "X")},
			new string[] {string.Format(Localizable.StrAdjustRangeIn_0_Direction, "Y"), string.Format(Localizable.StrAdjustOffsetIn_0_Direction, "Y"), string.Format(Localizable.StrClearOffsetIn_0_Direction, "Y"), string.Format(Localizable.StrAutoCentreIn_0_Direction, "Y")},
			new string[] {string.Format(Localizable.StrAdjustRangeIn_0_Direction, "Z"), string.Format(Localizable.StrAdjustOffsetIn_0_Direction, "Z"), string.Format(Localizable.StrClearOffsetIn_0_Direction, "Z"), string.Format(Localizable.StrAutoCentreIn_0_Direction, "Z")},
			new string[] {string.Format(Localizable.StrSelectAngularUnitsOf_0_Component, "U"), string.Format(Localizable.StrAdjustOffsetOf_0_Component, "U"), string.Format(Localizable.StrClearOffsetOf_0_Component, "U"), string.Format(Localizable.StrAutoCentreOf_0_Component, "U")},
			new string[] {string.Format(Localizable.StrSelectAngularUnitsOf_0_Component, "V"), string.Format(Localizable.StrAdjustOffsetOf_0_Component, "V"), string.Format(Localizable.StrClearOffsetOf_0_Component, "V"), string.Format(Localizable.StrAutoCentreOf_0_Component, "V")},
			new string[] {string.Format(Localizable.StrSelectAngularUnitsOf_0_Component, "W"), string.Format(Localizable.StrAdjustOffsetOf_0_Component, "W"), string.Format(Localizable.StrClearOffsetOf_0_Component, "W"), string.Format(Localizable.StrAutoCentreOf_0_Component, "W")},
			new string[] {Localizable.StrAdjustRangeOfThicknessComponent, Localizable.StrAdjustOffsetOfThicknessComponent, Localizable.StrClearOffsetOfThicknessComponent, Localizable.StrAutoCentreOfThicknessComponent},
		};

		ParamInfoBase _paramInfo;
		int? _contextIndex;

		//--------------------------------------------------------------------
		public ParamsInfos ParamsInfos { get; } // This is static data so will be shared between all instances
		public ScopeTrace Trace { get; } // All settings of the Trace are owned by ScopeTrace

		//--------------------------------------------------------------------
		public ParamInfoBase ParamInfo {
			get { return _paramInfo; }
			set {
				if (_paramInfo != value) {
					var oldParamInfo = _paramInfo;
					_paramInfo = value;
					// Only the range, offset, auto-centre and values are reset here. Visibility
					// and the parameter choice are kept.
					ResetTrace(false);
					// The context index is kept only when both the old and new parameters exist
					// and have the same Type. Any other change clears it.
					if ((value == null) || (oldParamInfo == null) || (oldParamInfo.Type != value.Type)) {
						ContextIndex = null;
					}
					Trace.IsTimeBasedTrace = IsCaptureTrace;

					NotifyPropertyChanged(nameof(ParamInfo));
					// _keyParamName is "ParamName", so this notifies the ParamName property as
					// well.
					NotifyPropertyChanged(_keyParamName);
				}
			}
		}

		//................................................................
		public string ParamName {
			get { return (_paramInfo == null) ? string.Empty : (_paramInfo.Name ?? string.Empty); }
			set {
				// The name is matched case-insensitively. No match, or no ParamsInfos, sets
				// ParamInfo to null, and ParamName then reads as an empty string.
				ParamInfo = (ParamsInfos == null) ? null : ParamsInfos.FlatList.FirstOrDefault(pi => string.Equals(pi.Name, value, StringComparison.InvariantCultureIgnoreCase));
			}
		}

		//----------------------------------------------------------------------
		public int? ContextIndex {
			get { return _contextIndex; }
			set {
				if (_contextIndex != value) {
					_contextIndex = value;
					// IsConfigured depends on the context index, so it is notified too.
					NotifyPropertyChanged(_keyContextIndex);
					NotifyPropertyChanged(nameof(IsConfigured));
				}
			}
		}

		//========================================================================
		void ConvertLegacyState(string state, ref bool visible, ref bool autoRange, ref bool frozen) {
			// An unrecognised or empty state leaves all three flags unchanged. "Freeze" sets
			// visible and frozen but leaves autoRange as it was.
			switch (state) {
			case "Off":
				visible = false;
				break;
			case "Freeze":
				visible = frozen = true;
				break;
			case "AutoRange":
				autoRange = true;
				visible = true;
				frozen = false;
				break;
			case "Manual":
				autoRange = false;
				visible = true;
				frozen = false;
				break;
			}
		}

		//================================================================
		// Retrieve a description for the trace buttons.
		// The text differs according to trace type
		string GetDescription(DescrType descrType) {
			// The position within the trace's group picks the row. For example, with 4 traces per
			// group, trace index 7 gives groupIndex 3, which in XYZD mode selects the Thickness
			// row.
			int groupIndex = Trace.Index % Trace.View.NumTracesPerGroup;
			var mode = Trace.View.Mode;
			if ((mode == ViewMode.XYZD) && (groupIndex == 3)) // Seconds-vs-position with thickness trace
				return _descriptions[(int)TraceType.Thickness][(int)descrType];

			// In XYZUVW, group positions 3 to 5 map to the U, V and W orientation rows. Positions
			// 0 to 2 fall through to X, Y and Z below.
			if (mode == ViewMode.XYZUVW) {
				switch (groupIndex) { // position-vs-position with orientation traces
				case 3: return _descriptions[(int)TraceType.U][(int)descrType];
				case 4: return _descriptions[(int)TraceType.V][(int)descrType];
				case 5: return _descriptions[(int)TraceType.W][(int)descrType];
				}
			}

			switch (mode) {
			case ViewMode.XY:
			case ViewMode.XY11:
			case ViewMode.XYZ:
			case ViewMode.XYZUVW:
			case ViewMode.XYZD: // position-vs-position
				switch (groupIndex) {
				case 0: return _descriptions[(int)TraceType.X][(int)descrType];
				case 1: return _descriptions[(int)TraceType.Y][(int)descrType];
				case 2: return _descriptions[(int)TraceType.Z][(int)descrType];
				}
				// A position with no X, Y or Z row in these modes uses the Generic row.
				break; // Extras not defined - use default settings below

			case ViewMode.Yt:
				return _descriptions[(int)TraceType.Vertical][(int)descrType];
			}
			// Modes other than the position modes and Yt also land here.
			return _descriptions[(int) TraceType.Generic][(int) descrType];
		}

		/// <summary>Gets description of the Range button for this component.</summary>
		public string DescriptionRange { get { return GetDescription(DescrType.Range); } }
		/// <summary>Gets description of the Offset button for this component.</summary>
		public string DescriptionOffset { get { return GetDescription(DescrType.Offset); } }
		/// <summary>Gets description of the Clear Offset button for this component.</summary>
		public string DescriptionClearOffset { get { return GetDescription(DescrType.ClearOffset); } }
		/// <summary>Gets description of the Auto Center button for this component.</summary>
		public string DescriptionAutoCenter { get { return GetDescription(DescrType.ZeroOffset); } }

		/// <summary>Check if the selected trace is configured properly and ready to receive data </summary>
		public bool IsConfigured {
			get {
				// A parameter must be chosen. A context index is needed only when the parameter
				// has Indices.
				return (ParamInfo != null) && (ContextIndex.HasValue || (ParamInfo.Indices == null));
			}
		}

		/// <summary>Check if the selected trace is not the table trace.</summary>
		public bool IsCaptureTrace {
			// Traces bound to the parameter named TABLE (case-insensitive) are not capture traces.
			// ParamInfo setter copies this into Trace.IsTimeBasedTrace.
			get { return (ParamInfo != null) && !string.Equals(ParamInfo.Name, "TABLE", StringComparison.InvariantCultureIgnoreCase); }
		}

		/// <summary>Returns whether all traces have been created.
		/// Seems this can happen at start up.</summary>
		public bool HasAllTraces {
			// The view returns no trace at LastTraceIndex until every trace exists.
			get { return (Trace.View.GetTrace(Trace.LastTraceIndex) != null); }
		}

		/// <summary>Check if the selected Trace is the top one in the group of traces.</summary>
		public bool IsTopTrace {
			get { return (Trace.Index % Trace.View.NumTracesPerGroup == 0); }
		}

		/// <summary>Check if the selected Trace is the bottom one in the group of traces.</summary>
		public bool IsBottomTrace {
			// For example, with 3 traces per group, index 2 gives (2+1) % 3 = 0, so it is the
			// bottom trace.
			get { return (((Trace.Index + 1) % Trace.View.NumTracesPerGroup) == 0); }
		}

		/// <summary>Returns the reverse index, which is the default Z ordering for the traces.</summary>
		public int ReverseIndex { get { return Trace.View.NumTraces - Trace.Index; } }

		//============================================================================
		/// <summary>Constructor, associates an arbitrary ScopeTrace with this object.</summary>
		public TraceInfo(ScopeTrace scopeTrace, ParamsInfos paramsInfos) {
			// Both properties must be set before ResetTrace(true). Its ParamName assignment looks
			// up ParamsInfos, and both resets write to Trace.
			ParamsInfos = paramsInfos;
			Trace = scopeTrace;

			ResetTrace(true);
			// Both handlers are removed in Dispose.
			scopeTrace.PropertyChanged += Trace_PropertyChanged;
			scopeTrace.View.PropertyChanged += View_PropertyChanged;
		}

		//--------------------------------------------------------------------
		void Trace_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			// The group position, the reverse index and the descriptions all derive from Index.
			if (e.PropertyName == "Index") {
				NotifyPropertyChanged(nameof(ReverseIndex));
				NotifyPropertyChanged(nameof(HasAllTraces));
				NotifyPropertyChanged(nameof(IsTopTrace));
				NotifyPropertyChanged(nameof(IsBottomTrace));
				NotifyPropertyChanged(nameof(DescriptionRange));
				NotifyPropertyChanged(nameof(DescriptionOffset));
				NotifyPropertyChanged(nameof(DescriptionClearOffset));
				NotifyPropertyChanged(nameof(DescriptionAutoCenter));
			}
		}

		void View_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			// The reverse index and the last trace index depend on the number of traces.
			if (e.PropertyName == "NumTraces") {
				NotifyPropertyChanged(nameof(ReverseIndex));
				NotifyPropertyChanged(nameof(HasAllTraces));
			}
			// The mode changes the group size used by the top and bottom checks and by the
			// description lookup.
			if (e.PropertyName == "Mode") {
				NotifyPropertyChanged(nameof(HasAllTraces));
				NotifyPropertyChanged(nameof(IsTopTrace));
				NotifyPropertyChanged(nameof(IsBottomTrace));
				NotifyPropertyChanged(nameof(DescriptionRange));
				NotifyPropertyChanged(nameof(DescriptionOffset));
				NotifyPropertyChanged(nameof(DescriptionClearOffset));
				NotifyPropertyChanged(nameof(DescriptionAutoCenter));
			}
		}

		//========================================================================
		/// <summary>Resets settings of this object and associated ScopeTrace.
		/// Can reset all values or just those that are related to the parameter selection.</summary>
		///
		public void ResetTrace(bool full) {
			if (full) {
				// Setting the name goes through the ParamInfo setter. This resets the trace if the
				// parameter changes, or leaves ParamInfo null if "DPOS" isn't in ParamsInfos.
				ParamName = "DPOS";
				ContextIndex = null;
				Trace.IsVisible = false;
			}

			// These steps run for both full and partial resets.
			Trace.Range = 1;
			Trace.ManualOffset = 0;
			Trace.AutoCentre = false;
			Trace.Values.Clear();
		}

		//========================================================================
		/// <summary>Returns a serialized version of some of the trace settings.</summary>
		public XElement ToXML() {
			// Only display settings are stored here. Sampling settings and captured values are
			// written only by SaveTrace.
			return new XElement(_keyTraceInfo,
				new XAttribute(_keyAutoRange, Trace.AutoRange),
				new XAttribute(_keyIsFrozen, Trace.IsFrozen),
				new XAttribute(_keyIsVisible, Trace.IsVisible),
				new XAttribute(_keyParamName, ParamName),
				new XAttribute(_keyContextIndex, ContextIndex.GetValueOrDefault(-1)),
				new XAttribute(_keyNullableContextIndex, ContextIndex.ToString()),
				new XAttribute(_keyRange, Trace.Range),
				new XAttribute(_keyLockRanges, Trace.LockRanges),
				new XAttribute(_keyIsInDegrees, Trace.IsInDegrees),
				new XAttribute(_keyOffset, Trace.ManualOffset),
				new XAttribute(_keyAutoCentre, Trace.AutoCentre)
			);
		}

		//========================================================================
		/// <summary>Reconfigures object from a serialized version.</summary>
		public void FromXML(XElement element) {
			// An element with any other name is ignored, and nothing changes.
			if (element.Name == _keyTraceInfo) { // Should always be true, but check anyway
				ParamName = element.GetAttributeValueOrDefault(_keyParamName, string.Empty);
				// An empty name means either no attribute was present or no parameter matched. The
				// trace is then fully reset to the default parameter.
				if (string.IsNullOrEmpty(ParamName)) {
					ResetTrace(true);
					return;
				}

				var t = Trace;
				var stateString = element.GetAttributeValueOrDefault(_keyState, string.Empty);
				// Used when neither a legacy State nor the newer attributes are present: hidden,
				// not frozen, auto-ranged.
				bool visible = false, frozen = false, autoRange = true;

				ConvertLegacyState(stateString, ref visible, ref autoRange, ref frozen);

				// The nullable form is preferred. Its empty text for null fails to parse and gives
				// null. In the older form, the -1 written for null is turned back into null by the
				// negative check.
				var xeNullableContext = element.Attribute(_keyNullableContextIndex);
				if (xeNullableContext != null) {
					int i;
					ContextIndex = (!int.TryParse(xeNullableContext.Value, out i)) ? null : (int?)  i;
				} else {
					var xeContext = element.Attribute(_keyContextIndex);
					if (xeContext != null) {
						int i;
						ContextIndex = ((!int.TryParse(xeContext.Value, out i)) || (i < 0)) ? null : (int?)  i;
					} else {
						ContextIndex = null;
					}
				}

				// Attributes written by ToXML override any values taken from the legacy State.
				t.IsVisible = element.GetAttributeValueOrDefault(_keyIsVisible, visible);
				t.AutoRange = element.GetAttributeValueOrDefault(_keyAutoRange, autoRange);
				t.IsFrozen = element.GetAttributeValueOrDefault(_keyIsFrozen, frozen);

				// Missing attributes keep the current values. When the ParamName assignment above
				// changed the parameter, these are the reset values: Range 1, ManualOffset 0 and
				// AutoCentre off.
				t.Range = element.GetAttributeValueOrDefault(_keyRange, t.Range);
				t.LockRanges = element.GetAttributeValueOrDefault(_keyLockRanges, t.LockRanges);
				t.IsInDegrees = element.GetAttributeValueOrDefault(_keyIsInDegrees, t.IsInDegrees);

				t.ManualOffset = element.GetAttributeValueOrDefault(_keyOffset, t.ManualOffset);
				t.AutoCentre = element.GetAttributeValueOrDefault(_keyAutoCentre, t.AutoCentre);
			}
		}

		//========================================================================
		/// <summary>Outputs trace settings to an XML file with the specified name.</summary>
		public void SaveTrace(string fileName) {
			// Unlike ToXML, each setting is a child element. A null ContextIndex gives an empty
			// element, which LoadTrace reads back as null.
			var xeTrace = new XElement(_keyTraceInfo,
				new XElement(_keyAutoRange, Trace.AutoRange),
				new XElement(_keyIsFrozen, Trace.IsFrozen),
				new XElement(_keyIsVisible, Trace.IsVisible),
				new XElement(_keyParamName, ParamName),
				new XElement(_keyContextIndex, ContextIndex),
				new XElement(_keyRange, Trace.Range),
				new XElement(_keyLockRanges, Trace.LockRanges),
				new XElement(_keyOffset, Trace.ManualOffset),
				new XElement(_keyAutoCentre, Trace.AutoCentre),
				new XElement(_keyIsTimeBased, Trace.IsTimeBasedTrace),
				new XElement(_keySamplesPerBlock, Trace.SamplesPerBlock),
				new XElement(_keySamplesPerSecond, Trace.SamplesPerSecond),
				new XElement(_keyNumBuffered, Trace.NumBuffered)
			);

			var arrayOfDataValues = Trace.Values.ToArray();
			// Each sample becomes a Value element, and a null sample becomes an empty one.
			// LoadTrace turns blank content back into null.
			xeTrace.Add(new XElement(_keyValues, arrayOfDataValues.Select(value => new XElement(_keyValue, value))));

			xeTrace.Save(fileName);
		}

		//========================================================================
		public void LoadTrace(string fileName) {
			var xeTrace = XElement.Load(fileName);

			// The root name and the Values element are checked before parsing, each with its own
			// error message.
			if (xeTrace.Name != _keyTraceInfo) {
				throw new ApplicationException(Localizable.StrUnknownContentsOfTraceInfoFile);
			}

			var xeValues = xeTrace.Element(_keyValues);
			if (xeValues == null) {
				throw new ApplicationException(Localizable.StrNoValuesFoundInTraceInfoFile);
			}

			// A required element that is missing makes its explicit bool, double or int cast
			// throw. This, like any other parse failure, is rethrown as a general invalid-content
			// error.
			try {
				bool autoRange = (bool) xeTrace.Element(_keyAutoRange);
				bool isFrozen = (bool) xeTrace.Element(_keyIsFrozen);
				bool isVisible = (bool)xeTrace.Element(_keyIsVisible);
				// A recognised State value overrides the three flags just read. This is the
				// reverse of FromXML, where the newer attributes win.
				ConvertLegacyState((string) xeTrace.Element(_keyState).GetValueOrNull(typeof(string)), ref isVisible, ref autoRange, ref isFrozen);

				string paramName = (string) xeTrace.Element(_keyParamName);
				string contextIndex = (string) xeTrace.Element(_keyContextIndex);
				double range = (double) xeTrace.Element(_keyRange);
				double offset = (double) xeTrace.Element(_keyOffset);
				bool autoCentre = (bool) xeTrace.Element(_keyAutoCentre);
				int samplesPerBlock = (int) xeTrace.Element(_keySamplesPerBlock);
				double samplesPerSecond = (double) xeTrace.Element(_keySamplesPerSecond);
				// NumBuffered and LockRanges are optional and default to the trace's current
				// values.
				int numBuffered = xeTrace.GetValueOrDefault(_keyNumBuffered, Trace.NumBuffered);
				bool lockRanges = xeTrace.GetValueOrDefault(_keyLockRanges, Trace.LockRanges);

				// All values are parsed before any property is assigned, so a malformed file
				// throws before the trace is changed.
				double?[] arrayOfDataValues = xeValues.Elements(_keyValue).Select(xeValue => string.IsNullOrWhiteSpace(xeValue.Value) ? (double?) null : (double) xeValue).ToArray();

				ParamName = paramName;
				// An unmatched or empty parameter name gives a full reset, and the loaded settings
				// and values are discarded.
				if (string.IsNullOrEmpty(ParamName)) {
					ResetTrace(true);
				} else {
					Trace.IsVisible = isVisible;
					Trace.IsFrozen = isFrozen;
					Trace.AutoRange = autoRange;
					int i;
					// An empty ContextIndex element does not parse, so it gives null.
					ContextIndex = (!int.TryParse(contextIndex, out i)) ? null : (int?)  i;
					Trace.Range = range;
					Trace.LockRanges = lockRanges;
					// As in FromXML, this sets ManualOffset.
					Trace.ManualOffset = offset;
					Trace.AutoCentre = autoCentre;
					Trace.SamplesPerBlock = samplesPerBlock;
					Trace.SamplesPerSecond = samplesPerSecond;
					Trace.NumBuffered = numBuffered;
					Trace.Values.FromArray(arrayOfDataValues);
				}
			} catch (Exception) {
				throw new ApplicationException(Localizable.StrInvalidOrMissingContentFoundInTraceInfoFile);
			}
		}

		//========================================================================
		// Process and scale collected data samples and attach to the trace.
		// You should really have already checked that IsConfigured==true before
		// calling this!
		internal void ProcessData(double?[] data, int offset, int size) {
			// With no parameter chosen, nothing happens. A null ContextIndex is passed on as it
			// is.
			if (ParamInfo != null) {
				ParamInfo.ProcessValues(data, offset, size, ContextIndex);
			}
		}

		//========================================================================
		/// <summary>Deactivate event handlers as part of the dispose operation.</summary>
		public void Dispose() {
			// Only the event subscriptions are removed. The trace itself is not disposed.
			if (Trace != null) {
				Trace.PropertyChanged -= Trace_PropertyChanged;
				Trace.View.PropertyChanged -= View_PropertyChanged;
			}
		}
	}
}
