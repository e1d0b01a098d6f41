namespace Jalvador.SharedLibrary.UIBuilder.Configuration
{
	using System;
	using System.Collections.ObjectModel;
	using System.ComponentModel;
	using System.Xml.Serialization;

	/// <summary>
	/// Contains element dependency.
	/// </summary>
	[Serializable]
	public class UISetupCondition
	{
		#region Types

		/// <summary>
		/// Contains condition types.
		/// </summary>
		public enum ConditionType
		{
			/// <summary>
			/// The parameter or parameter value. Object ID contains item identifier, Value contains item values to which conditions are subject to.
			/// </summary>
			[XmlEnum(@"ParameterValues")]
			ParameterValues,

			/// <summary>
			/// The info encoder value. Object ID contains item identifier, Value contains item values to which conditions are subject to.
			/// </summary>
			[XmlEnum(@"InfoEncoderValues")]
			InfoEncoderValue
		}

		/// <summary>
		/// Contains conditions logical operators.
		/// </summary>
		public enum LogicalOperator
		{
			/// <summary>
			/// No logical operator.
			/// </summary>
			[XmlEnum(@"None")]
			None,

			/// <summary>
			/// AND logical operator.
			/// </summary>
			[XmlEnum(@"And")]
			And,

			/// <summary>
			/// OR logical operator.
			/// </summary>
			[XmlEnum(@"Or")]
			Or,

			/// <summary>
			/// NOT logical operator; grouping reads it as Or.
			/// </summary>
			[XmlEnum(@"Not")]
			Not     // this build's own value
		}

		#endregion Types

		#region Properties

		/// <summary>
		/// Gets the type of the condition.
		/// </summary>
		/// <value>
		/// The type.
		/// </value>
		[XmlAttribute("Type")]
		public ConditionType TypeOfCondition { get; set; }

		/// <summary>
		/// Gets the object identifier.
		/// </summary>
		[XmlAttribute("ObjectId")]
		public string ObjectId { get; set; }

		/// <summary>
		/// Gets the object index.
		/// </summary>
		[XmlAttribute("ObjectIndex")]
		[DefaultValue(-1)]
		public int ObjectIndex { get; set; } = -1;

		/// <summary>
		/// Gets the logical operator.
		/// </summary>
		[XmlAttribute("LogicalOperator")]
		[DefaultValue(LogicalOperator.None)]
		public LogicalOperator Operator { get; set; }

		/// <summary>
		/// Gets a flag indicating whether change result of the evaluation.
		/// </summary>
		[XmlAttribute("not")]
		[DefaultValue(false)]
		public bool NOT { get; set; }

		/// <summary>
		/// Gets the item values.
		/// </summary>
		[XmlArray("Values"), XmlArrayItem("Item")]
		public Collection<string> Values { get; } = new();

		#endregion Properties
	}
}
