/*
 * Returns false when either the manager or the item is null; otherwise it asks the manager about
 * the item's descriptor.
 */
namespace Jalvador.SharedLibrary {
	public static class HiberbationManangerExtensions {
		public static bool IsEditorFor(this IHibernationManager This, IItemBase item) {
			return (This != null && item != null && This.IsEditorFor(item.Descriptor));
		}
	}
}
