namespace Jalvador.PlugIns.RoboTool
{
	/// <summary>
	/// A model that checks its own fields: HasError tells whether it (or a child) holds an error,
	/// CheckValidity validates every field again and returns true when none is in error.
	/// </summary>
	public interface IDataValidation
	{
		string Error { get; }

		bool HasError { get; }

		bool CheckValidity();
	}
}
