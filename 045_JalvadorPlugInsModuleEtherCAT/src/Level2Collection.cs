using System;
using System.Collections.Generic;
using System.Text;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.SharedLibrary.XmlContentModel;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    public partial class EC_EXTENDContentModel : XmlContentModel<EC_EXTENDContentModel>
    {
        /// <summary>
        /// A list element directly under the root element (Vendors, Profiles, SlvCfgs ...): one element named
        /// entryKey whose children named subEntryKey are the entries. The entries are observable, so the root
        /// can follow additions and removals (CollectionChanging/CollectionChanged).
        /// </summary>
        public abstract class Level2Collection<TMyCollection, TSubEntry> : EntryWithSubEntries<RootEntry, TMyCollection, TSubEntry, EntryBase>
            where TMyCollection : Level2Collection<TMyCollection, TSubEntry>
            where TSubEntry : ContainedEntry<TMyCollection, TSubEntry>
        {
            public new ObservableCollectionEx<TSubEntry> Entries => _entries;

            protected Level2Collection(RootEntry container, EntryBase prev, string entryKey, string subEntryKey)
                : base(container, prev, entryKey, subEntryKey, true)
            {
            }

            /// <summary>
            /// The root checks the list element itself; each entry checks its own content.
            /// </summary>
            public override void ValidateContent(List<ICompileCheckEntry> validationProblems)
            {
                foreach (TSubEntry entry in Entries)
                    entry.ValidateContent(validationProblems);
            }

            /// <summary>
            /// A list under the root is part of the file's layout, like the root itself: only its entries are removed.
            /// </summary>
            public override void Remove()
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// The tooltip lists the entries by their titles, one a line.
            /// </summary>
            protected override void AddSubEntryInfoForToolTip(StringBuilder sb, TSubEntry subEntry)
            {
                sb.Append(subEntry.Title);
            }
        }
    }
}
