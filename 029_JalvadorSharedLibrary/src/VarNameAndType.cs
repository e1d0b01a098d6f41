namespace Jalvador.SharedLibrary
{
	/// <summary>
	/// A global variable that a startup program section declares: its name and BASIC type.
	/// </summary>
	public class VarNameAndType
	{
		public VarNameAndType(string name, string type)
		{
			Name = name;
			Type = type;
		}

		public string Name { get; private set; }
		public string Type { get; private set; }
	}
}
