using System;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Windows.Controls;
using Jalvador.BaseLib;
using Jalvador.PlugIns.RoboTool.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.RoboTool
{
	/// <summary>Specialized <see cref="ValueField_D"/> that has a name and some limit information. The name is bound to the parameter name.</summary>
	[DebuggerDisplay("Name = {Name}, Value = {value}")]
	public class ParameterField : ValueField_D
	{
		private string _parameterName;		// The name of the BASIC parameter
		private string _twinParameterName;	// In some cases the BASIC parameter holds two values (e.g. a position) that may or may not mach each other.
		/// <summary>
		/// The twin name is optional; null or empty means the parameter has no twin.
		/// </summary>
		public ParameterField(string paramName, char minLimitType, double minValue, double maxValue, char maxLimitType = default, string featureSupportName = null) : base(minLimitType, minValue, maxValue, maxLimitType)
		{
			Initialize(paramName, null, minLimitType, minValue, maxValue, maxLimitType, featureSupportName);
		}

		public ParameterField(string paramName, string twinParameterName, char minLimitType, double minValue, double maxValue, char maxLimitType = default, string featureSupportName = null) : base(minLimitType, minValue, maxValue, maxLimitType)
		{
			Initialize(paramName, twinParameterName, minLimitType, minValue, maxValue, maxLimitType, featureSupportName);
		}

		private void Initialize(string paramName, string twinParameterName, char minLimitType, double minValue, double maxValue, char maxLimitType, string featureSupportName = null)
		{
			// A name is required because the registry keys on it and the BASIC output uses it as
			// the assignment target.
			if (string.IsNullOrEmpty(paramName))
				throw new ArgumentException("paramName");

			Initialize(minLimitType, minValue, maxValue, maxLimitType, featureSupportName);
			_parameterName = paramName;
			_twinParameterName = twinParameterName;
		}

		public string Name { get { return _parameterName; } }
		public string TwinName { get { return _twinParameterName; } }
		public bool HasTwinName { get { return !string.IsNullOrEmpty(_twinParameterName); } }

		/// <summary>Copies the Value of the other ParameterField to the 'Value' of the destination object.</summary>
		/// <exception cref="ApplicationException">When the parameter names do not match.</exception> 
		public virtual void CopyValueFrom(ParameterField other)
		{
			// Values are copied only between fields that describe the same BASIC parameter.
			if (!IsSameParameter(other))
				throw new ApplicationException(Localizable.StrParameterNameMismatch);
			base.CopyValueFrom(other);
		}

		/// <summary>True when any pairing of name and twin name matches, so a pair listed in the other order still does.</summary>
		public bool IsSameParameter(ParameterField other)
		{
			return this.Name == other.Name || this.Name == other.TwinName || (this.HasTwinName && (this.TwinName == other.Name || this.TwinName == other.TwinName));
		}

		internal virtual void AddBASCommand(StringBuilder output)
		{
			// Invariant culture with "G" keeps the decimal point as '.', whatever the PC locale,
			// so the controller can parse it; 1.5 is written as 1.5, never 1,5.
			string strV = (!this.HasError)
				? Value.ToString("G", System.Globalization.CultureInfo.InvariantCulture)
				: "' Not set";
			output.AppendFormat("{0} = {1}", Name, strV);
			output.AppendLine();
			// The twin receives the same value, so both halves of the pair are written as equal.
			if (!string.IsNullOrEmpty(TwinName))
			{
				output.AppendFormat("{0} = {1}", TwinName, strV);
				output.AppendLine();
			}
		}
	}	// class ParameterField
}	// namespace
