using System;
using Jalvador.SharedLibrary.XmlContentModel;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    public partial class EC_EXTENDContentModel
    {
        public partial class PdoEntry
        {
            private partial class ValueEntryWithNA
            {
                /// <param name="container">The PDO entry the field belongs to.</param>
                /// <param name="prev">The field the element of this one follows.</param>
                /// <param name="entryKey">The element name.</param>
                /// <param name="manditory">Whether a custom entry must have the field (Index, SubIndex,
                /// BitLen, DataType); the fields of the predefined entries (Length, Flags, Channels,
                /// AxisOffset) are not. It is the kind of entry the field belongs to: an entry of the
                /// other kind shows N/A for it.</param>
                /// <param name="valueChangedAction">Called with the old and new text when the value changes.</param>
                public ValueEntryWithNA(PdoEntry container, EntryBase prev, string entryKey, bool manditory = true, Action<string, string> valueChangedAction = null)
                    : base(container, prev, entryKey, valueChangedAction)
                {
                    _isCustom = manditory;
                }
            }
        }
    }
}
