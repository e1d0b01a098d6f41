/*
 * Writes one XML entry for each set bit of an integer expression, lowest bit first. The input must
 * be non-blank and must evaluate to a boxed int, or an ArgumentException is thrown. For example,
 * 10 (binary 1010) yields entries with bit 1, mask 2 and bit 3, mask 8.
 */
using System;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;
using System.Xml.Serialization;
using System.Xml;

namespace Jalvador.PlugIns.ModuleEtherCAT.XML
{
    public class func_EnumBits : executable
    {
        private string _input;
        [XmlAttribute]
        public string input
        {
            get { return this._input; }
            set { this._input = value; }
        }

        internal sealed override void Execute(execution_context context)
        {
            // ensure that the number of parameters is valid.
            if (String.IsNullOrWhiteSpace(this._input) == true)
            {
                throw new ArgumentException(
                    Localizable.StrEnumBitsInvalidParameter
                    );
            }
            Object @evaluation = context.CalcValue(this._input);
            // Only int passes; other numeric types such as long are rejected.
            if (@evaluation is int == false)
            {
                throw new ArgumentException(
                    Localizable.StrEnumBitsExpectingIntegerValue
                    );
            }
            int value = (int)@evaluation;
            // Zero has no set bits, so nothing is written.
            if (value != 0)
            { 
                XmlWriter writer = context.writer;
                int bit_mask = 1;
                // For a negative value bit 31 is set; its mask is written as -2147483648, and -1
                // yields all 32 entries.
                for (int bit = 0; bit < 32; bit += 1)
                {
                    if ((value & bit_mask) == bit_mask)
                    {
                        writer.WriteStartElement("entry");
                        if (context.id != null)
                        {
                            writer.WriteAttributeString("id", context.id);
                        }
                        writer.WriteAttributeString("type", "Bit");
                        writer.WriteAttributeString("bit", bit.ToString());
                        writer.WriteAttributeString("mask", bit_mask.ToString());
                        writer.WriteEndElement();
                    }
                    // After bit 31 the shift leaves 0, which is harmless because the loop ends
                    // there.
                    bit_mask <<= 1;
                }
            }
        }
    }
}
