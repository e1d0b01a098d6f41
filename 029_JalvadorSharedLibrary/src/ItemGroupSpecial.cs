
namespace Jalvador.SharedLibrary
{
	/// <summary>
	/// Special enum values indicating to Groupables.cs the behavior of the call to "BuildUpGroup"
	/// </summary>
	public enum ItemGroupSpecial
	{
		/// <summary>
		/// Negative, so it can never collide with a real group index, which is zero or greater.
		/// </summary>
		Invalid = -1,     // Default value of 'groupIndex' in Groupables.cs "BuildUpGroup" function
		/// <summary>
		/// With the default numbering this is 0 and NoGroup is 1.
		/// </summary>
		CreateNewGroup,   // "Create A New Group" - i.e. Create a new group that will reside on the 'object stack' NAV panel
		NoGroup,          // Disables grouping behavior on the select items
		Error = Invalid,
		NewGroup = CreateNewGroup
	}

}
