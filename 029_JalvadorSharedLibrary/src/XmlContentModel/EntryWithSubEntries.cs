namespace Jalvador.SharedLibrary.XmlContentModel
{
	public abstract partial class XmlContentModel<TContentModel>
	{
		public abstract partial class EntryWithSubEntries<TContainerEntry, TMyEntry, TSubEntry, TUserEntry>
		{
			/// <summary>
			/// The sub-entries are this entry's child elements named subEntryKey; their tooltip summary
			/// follows the list and each sub-entry's changes.
			/// </summary>
			public EntryWithSubEntries(TContainerEntry container, EntryBase prev, string entryKey, string subEntryKey, bool isSingleChild)
				: base(container, prev, entryKey, isSingleChild)
			{
				SubEntryKey = subEntryKey;
				_entries = new ObservableCollectionEx<TSubEntry>();
				_entries.CollectionChanging += OnEntries_CollectionChanging;
				_entries.CollectionChanged += OnEntries_CollectionChanged;
			}
		}
	}
}
