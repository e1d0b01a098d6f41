/*
 * True for a non-null descriptor whose capabilities include the ProjectItemType flag or whose Type
 * reports itself as a project item type.
 */
using System;

namespace Jalvador.SharedLibrary {
	public static class ProjectItemDescriptorExtensions {
		public static bool IsProjectItemType(this IProjectItemDescriptor descriptor) {
			return (descriptor != null && (descriptor.Capabilities.IsSet(ProjectItemTypeCapabilities.ProjectItemType) || descriptor.Type.IsProjectItemType()));
		}
	}
}
