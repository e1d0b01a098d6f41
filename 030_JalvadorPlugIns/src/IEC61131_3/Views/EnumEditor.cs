using System.Collections.Generic;
using Jalvador.PlugIns.IEC61131_3.Models;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    /// <summary>
    /// The editor of a project's enumeration types: their values, one a line.
    /// </summary>
    public class EnumEditor : TypeListEditorBase<IECObjectEnum>
    {
        public EnumEditor(IECContainer project)
            : base(project)
        {
        }

        protected override IEnumerable<string> GetValues(IECObjectEnum type)
        {
            return type.EnumValues;
        }

        protected override void SetValues(IECObjectEnum type, IList<string> values)
        {
            type.EnumValues = values;
        }
    }
}
