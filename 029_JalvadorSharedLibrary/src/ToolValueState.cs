namespace Jalvador.SharedLibrary
{
	/// <summary>
	/// Indicates to the tool that the value
	/// being displayed is in the process of being
	/// fetched or it applies in general to the item
	/// in a specific state where only intialization is
	/// permitted.
	/// </summary>
	public enum ToolValueState
	{
		/// <summary>
		/// Normal is the default, with value zero.
		/// </summary>
		Normal,
		Fetching,
		Failed,
		Inactive
	}
}
