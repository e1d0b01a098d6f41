/*
 * Instances of subclasses get no lease, because returning null from InitializeLifetimeService
 * means a remoted object is never dropped when a lease expires.
 */
namespace Jalvador.SharedLibrary {
	public class MarshalByRefObjectWithInfiniteLeasing : System.MarshalByRefObject {
		public override object InitializeLifetimeService() {
			return null;
		}
	}
}
