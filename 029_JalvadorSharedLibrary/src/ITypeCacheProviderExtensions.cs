/*
 * Wraps a type cache provider's item descriptors in a new ObservableCollection, optionally merged
 * with descriptors supplied by the user.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Jalvador.SharedLibrary
{
	public static class ITypeCacheProviderExtensions
	{
		public static ObservableCollection<IPropertyItemDescriptor> ToObservableCollection<T>(this T @this)
			where T : ITypeCacheProvider
		{
			return new ObservableCollection<IPropertyItemDescriptor>(@this.ItemDescriptors);
		}

		public static ObservableCollection<IPropertyItemDescriptor> ToObservableCollection<T>(this T @this, IEnumerable<IPropertyItemDescriptor> user)
			where T : ITypeCacheProvider
		{
			// Union drops duplicates by default equality and keeps first-seen order, so a user
			// descriptor equal to a provider one appears only once, in the provider's position.
			return new ObservableCollection<IPropertyItemDescriptor>(@this.ItemDescriptors.Union(user));
		}
	}
}
