/*
 * Holds a group-selection request and its result: whether a group may be chosen, the chosen group,
 * and a new group name that starts as null.
 */
namespace Jalvador.SharedLibrary {
	public class SelectItemGroupInfo {
		public IItemGroup ItemGroup;
		public bool CanSelectGroup;
		public string NewGroupName;

		public SelectItemGroupInfo(bool canSelectGroup, IItemGroup group = null) {
			CanSelectGroup = canSelectGroup;
			ItemGroup = group;
			NewGroupName = null;
		}
	}
}
