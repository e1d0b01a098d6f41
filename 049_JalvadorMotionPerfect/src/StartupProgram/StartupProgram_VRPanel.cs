/*
 * Lets the user enter VR index ranges as text, then writes the controller's current values for
 * those variables into the startup program's "Variables" section. Each change to RangeList is
 * parsed into the VRDump _variables. A parse failure stores a message that IDataErrorInfo reports
 * for the RangeList binding. CanGenerateCode parses the text again to gate generation.
 * GenerateCode reads every listed VR from the controller on a worker thread and writes a comment
 * line per range and a line per variable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.StartupProgram.Generators;

namespace Jalvador.MotionPerfect.StartupProgram
{
	/// <summary>
	//    Interaction logic for StartupProgram_VRPanel.xaml
	/// </summary>
	public partial class StartupProgram_VRPanel : UserControl, IStartupProgramModifier, System.ComponentModel.IDataErrorInfo
	{
		#region Startup program variable ranges implementation

		private Controller _controller;
		/// <summary>
		/// Holds the parsed ranges; SetRangesFromString refills it and GenerateCode goes through it
		/// in order.
		/// </summary>
		private readonly VRDump _variables;
		private const string SectionName = "Variables";
		private readonly StartupProgramStandardSectionProxy _proxy;

		internal StartupProgram_VRPanel(Controller c, StartupProgramStandardSectionProxy proxy)
		{
			_controller = c;
			DataContext = this;
			_proxy = proxy;
			_variables = new VRDump(_proxy.GetSectionContent(SectionName), null);

			// Any entry in the parsed section counts as existing code.
			HasExistingCode = _variables.Any();

			// Only IntRange entries are turned into text. Setting a non-empty value fires
			// OnRangeListChanged, which parses it back into _variables.
			RangeList = IntRange.RangesToString(_variables.OfType<IntRange>());

			InitializeComponent();
		}
		#region RangeList Property

		public static readonly DependencyProperty RangeListProperty = DependencyProperty.Register("RangeList", typeof(string), typeof(StartupProgram_VRPanel), new PropertyMetadata(String.Empty, OnRangeListChanged));

		internal bool SetRangesFromString(string str)
		{
			return IntRange.StringToRanges(str, _variables);
		}

		private static void OnRangeListChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if ((d as StartupProgram_VRPanel) is StartupProgram_VRPanel PvrP)
			{
				if (e.NewValue is string str)
				{
					// A blank or whitespace-only string skips parsing and clears the error.
					// Invalid text sets the error and returns, so the clear below never runs.
					if (!string.IsNullOrWhiteSpace(str) && !PvrP.SetRangesFromString(str))
					{
						PvrP._error = StringTable.StrTheStringDoesNotRepresentAValidDataPleaseCheckTheFormat;
						return;
					}
				}
				PvrP._error = String.Empty;
			}
		}

		public string RangeList
		{
			get { return (string)GetValue(RangeListProperty); }
			set { SetValue(RangeListProperty, value); }
		}

		#endregion RangeList Property

		#endregion

		#region IStartupProgramModifier_VariableRanges implementation

		public bool HasExistingCode
		{
			get;
			private set;
		}

		/// <summary>
		/// Returns false until the template's text box exists. A parse failure moves focus to the
		/// box so the user can fix the text.
		/// </summary>
		public bool CanGenerateCode
		{
			get
			{
				if (__TextBoxRangeList != null)
				{
					bool bOk = SetRangesFromString(RangeList);
					if (!bOk)
					{
						__TextBoxRangeList.Focus();
					}
					return bOk;
				}
				return false;
			}
		}

		public void GenerateCode()
		{
			_proxy.GetSectionContent(SectionName);

			if (!SetRangesFromString(RangeList))
			{
				// should not get here (gated with CanGenerateCode)
				throw new OperationCanceledException();
			}

			double[] valuesVR = null;

			// valuesVR is a single flat array in range order, filled by the worker before the
			// lines are built.
			CancelableOperation.ExecuteInThread(oc =>
				{
					CancelableOperation.Progress.LogMessage(StringTable.StrReadingValues);
					ParamBlockReader reader = new ParamBlockReader(_controller);
					reader.ReadVR(_variables, out valuesVR, oc);
				}, new SimpleCommunicationsContext()
			);

			bool alreadyWarned = false;

			List<string> lines = new List<string>();

			// i goes through the flat array across all ranges. For ranges Start 10 Count 3 and
			// Start 20 Count 1, indices 0-2 are VR 10-12 and index 3 is VR 20.
			int i = 0;
			foreach (IntRange range in _variables)
			{
				DumpHelper.DumpRangeComment(range.Start, range.Count, lines.Add);
				for (int k = 0; k < range.Count; ++k)
				{
					// The user is warned at most once about unread (NaN) values. Declining throws
					// OperationCanceledException before the section is written.
					if (!alreadyWarned && Double.IsNaN(valuesVR[i]))
					{
						if (!DumpHelper.WarnAboutMissingValues(Window.GetWindow(this)))
							throw new OperationCanceledException();
						alreadyWarned = true;
					}

					VRDump.DumpVariable(lines.Add, k + range.Start, valuesVR[i]);
					++i;
				}
			}
			_proxy.SetSectionContent(SectionName, lines);
		}

		public void RemoveCode()
		{
			// A null content passed to the proxy stands for removing the section's code.
			_proxy.SetSectionContent(SectionName, null);
		}

		public Control UIPanel => this;

		public string UITitle => Localizable.StrVR;

		#endregion

		private string _error = String.Empty;
		string System.ComponentModel.IDataErrorInfo.Error
		{
			get { return _error; }
		}

		/// <summary>
		/// Only RangeList reports the parse error; every other property name gets an empty string,
		/// meaning no error.
		/// </summary>
		string System.ComponentModel.IDataErrorInfo.this[string sType]
		{
			get
			{
				switch (sType)
				{
					case nameof(RangeList): return _error;
					default: return String.Empty;
				}
			}
		}
	}
}
