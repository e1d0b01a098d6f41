using System.Collections.Generic;
using System.Linq;
using Jalvador.PlugIns.IEC61131_3.Models;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    /// <summary>
    /// The editor of a project's bit field types: their bits, one a line as "bit=name".
    /// </summary>
    public class BitFieldEditor : TypeListEditorBase<IECObjectBitField>
    {
        public BitFieldEditor(IECContainer project)
            : base(project)
        {
        }

        protected override IEnumerable<string> GetValues(IECObjectBitField type)
        {
            return type.Bits.Select(b => b.BitIndex + "=" + b.Name);
        }

        /// <summary>
        /// A line without "bit=" gives the next bit after the one before it.
        /// </summary>
        protected override void SetValues(IECObjectBitField type, IList<string> values)
        {
            Dictionary<uint, string> bits = new Dictionary<uint, string>();
            uint next = 0;
            foreach (string value in values)
            {
                int eq = value.IndexOf('=');
                uint bit;
                if (eq > 0 && uint.TryParse(value.Substring(0, eq).Trim(), out bit))
                    bits[bit] = value.Substring(eq + 1).Trim();
                else
                    bits[bit = next] = value;
                next = bit + 1;
            }
            type.SetBits(bits);
        }
    }
}
