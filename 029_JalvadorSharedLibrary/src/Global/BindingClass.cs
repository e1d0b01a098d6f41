namespace Jalvador.SharedLibrary.Global
{
	/// <summary>
	/// The broad class of a variable binding.
	/// </summary>
	public enum BindingClass
	{
		None,
		Table,
		VR,
		IO,
		Global,
		Unknown,
		// The IEC plug-in's binding classes; nothing gives their numbers (this build's own values):
		// input, output and memory bindings, command, status and user bindable bindings of a
		// library, an alias of another variable, and the communication data's value, data value,
		// profile, retained and table classes.
		Input,					// this build's own value
		Output,					// this build's own value
		Memory,					// this build's own value
		Command,				// this build's own value
		Status,					// this build's own value
		UserBindable,			// this build's own value
		Alias,					// this build's own value
		COMMS_DATA_VALUE,		// this build's own value
		COMMS_DATA_DATAVALUE,	// this build's own value
		COMMS_DATA_PROFILE,		// this build's own value
		COMMS_DATA_RETAIN,		// this build's own value
		COMMS_DATA_TABLE,		// this build's own value
		/// <summary>The IEC plug-in's names: the fieldbus shared memory is the VR class, the variable table TABLE.</summary>
		Fieldbus = VR,
		VarTable = Table,
		GlobalVars = Global
	}
}
