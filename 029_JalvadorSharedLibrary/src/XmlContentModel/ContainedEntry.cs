namespace Jalvador.SharedLibrary.XmlContentModel
{
	public abstract partial class XmlContentModel<TContentModel>
	{
		public abstract partial class ContainedEntry<TContainerEntry, TMyEntry>
		{
			/// <summary>
			/// An entry lives in its container's model. A single child (the one element named EntryKey
			/// in the container) follows its container: whenever the container's XML is set, the child
			/// looks up its own element there. Entries of a list (not single) get their XML from the
			/// list that creates them.
			/// </summary>
			public ContainedEntry(TContainerEntry container, EntryBase prev, string entryKey, bool isSingleChild)
				: base(container.Model, container, prev, entryKey)
			{
				Container = container;
				if (isSingleChild)
					container.RawXMLChanged += OnContainer_RawXMLChanged;
			}
		}
	}
}
