/*
 * Flag tests for ProjectItemTypeCapabilities.
 */
namespace Jalvador.SharedLibrary {
	public static class ProjectItemTypeCapabilitiesExensions {
		/// <summary>
		/// True only when all bits of the mask are set, so an empty mask always gives true.
		/// </summary>
		public static bool IsSet(this ProjectItemTypeCapabilities flags, ProjectItemTypeCapabilities mask) {
			return ((flags & mask) == mask);
		}
		/// <summary>
		/// True when at least one bit of the mask is set, so an empty mask always gives false.
		/// </summary>
		public static bool AnyOf(this ProjectItemTypeCapabilities flags, ProjectItemTypeCapabilities mask) {
			return ((flags & mask) != 0);
		}
	}
}
