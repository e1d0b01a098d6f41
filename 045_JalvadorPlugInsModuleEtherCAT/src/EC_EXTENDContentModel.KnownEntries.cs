using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Jalvador.SharedLibrary.XmlContentModel;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    public partial class EC_EXTENDContentModel : XmlContentModel<EC_EXTENDContentModel>
    {
        /// <summary>
        /// The known entries document, EC_EXTEND_Enums.xml beside the plug-in:
        /// &lt;EC_EXTEND_Enums&gt; with KnownSlaveTypes, KnownAtypes, KnownCoeCtrlModes, KnownCyclicDataCommands,
        /// KnownMbxProtocols, KnownSlotPDOIncrements, KnownSlotIndexIncrements, KnownSmFunctions (KnownEntry: Id, Name,
        /// Description), KnownRxPdoObjects/KnownTxPdoObjects (KnownPdoEntry: Index, Name, Length), KnownPdoDataTypes
        /// (KnownPdoDataTypeEntry: Name, BitLen) and KnownPDOs (KnownPDO: Name, IsRxPDO, Entry: Index, Name, Length, Flags).
        /// Each value is an attribute or a child element of that name. Without the document all lists are empty.
        /// </summary>
        static void ReadKnownEntries()
        {
            XElement xeEnums = null;
            try
            {
                string path = Path.Combine(Path.GetDirectoryName(typeof(EC_EXTENDContentModel).Assembly.Location) ?? string.Empty, _keyEC_EXTEND_Enums + ".xml");
                if (File.Exists(path))
                    xeEnums = XDocument.Load(path).Root;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is System.Xml.XmlException)
            {
                xeEnums = null;
            }
            ReadKnownEntries(xeEnums);
        }

        /// <summary>
        /// Takes the known entries from an EC_EXTEND_Enums element (null: none).
        /// </summary>
        public static void ReadKnownEntries(XElement xeEnums)
        {
            if (xeEnums != null && xeEnums.Name.LocalName != _keyEC_EXTEND_Enums)
                xeEnums = xeEnums.Element(_keyEC_EXTEND_Enums);

            KnownSlaveTypes = ReadKnownEntryList(xeEnums, _keyKnownSlaveTypes);
            KnownATypes = ReadKnownEntryList(xeEnums, _keyKnownAtypes);
            KnownCtrlModes = ReadKnownEntryList(xeEnums, _keyKnownCoeCtrlModes);
            KnownCyclicDataCommands = ReadKnownEntryList(xeEnums, _keyKnownCyclicDataCommands);
            KnownMbxProtocols = ReadKnownEntryList(xeEnums, _keyKnownMbxProtocols);
            KnownSlotPDOIncrements = ReadKnownEntryList(xeEnums, _keyKnownSlotPDOIncrements);
            KnownSlotIndexIncrements = ReadKnownEntryList(xeEnums, _keyKnownSlotIndexIncrements);
            KnownSmFunctions = ReadKnownEntryList(xeEnums, _keyKnownSmFunctions);
            KnownRxPdoObjects = ReadKnownPdoEntries(xeEnums?.Element(_keyKnownRxPdoObjects), _keyKnownPdoEntry);
            KnownTxPdoObjects = ReadKnownPdoEntries(xeEnums?.Element(_keyKnownTxPdoObjects), _keyKnownPdoEntry);
            KnownPDODataTypes = (xeEnums?.Element(_keyKnownPdoDataTypes)?.Elements(_keyKnownPdoDataTypeEntry) ?? Enumerable.Empty<XElement>())
                .Select(xe => new KnownPdoDataTypeEntry(GetKnownValue(xe, _keyName), ParseKnownInt(GetKnownValue(xe, _keyBitLen))))
                .ToArray();
            KnownPDOs = (xeEnums?.Element(_keyKnownPDOs)?.Elements(_keyKnownPDO) ?? Enumerable.Empty<XElement>())
                .Select(xe => new KnownPDO(GetKnownValue(xe, _keyName),
                                           string.Equals(GetKnownValue(xe, _keyIsRxPDO), "true", StringComparison.OrdinalIgnoreCase) || GetKnownValue(xe, _keyIsRxPDO) == "1",
                                           ReadKnownPdoEntries(xe, _keyEntry)))
                .ToArray();
        }

        static KnownEntry[] ReadKnownEntryList(XElement xeEnums, string listKey)
        {
            return (xeEnums?.Element(listKey)?.Elements(_keyKnownEntry) ?? Enumerable.Empty<XElement>())
                .Select(xe => new KnownEntry(GetKnownValue(xe, _keyId), GetKnownValue(xe, _keyName), GetKnownValue(xe, _keyDescription)))
                .ToArray();
        }

        static KnownPdoEntry[] ReadKnownPdoEntries(XElement xeList, string entryKey)
        {
            return (xeList?.Elements(entryKey) ?? Enumerable.Empty<XElement>())
                .Select(xe => new KnownPdoEntry(GetKnownValue(xe, _keyIndex), GetKnownValue(xe, _keyName), ParseKnownInt(GetKnownValue(xe, _keyLength)) ?? 0, GetKnownValue(xe, _keyFlags)))
                .ToArray();
        }

        static string GetKnownValue(XElement xe, string key)
        {
            return (xe.Attribute(key)?.Value ?? xe.Element(key)?.Value)?.Trim();
        }

        /// <summary>decimal, or hex with a 0x prefix</summary>
        static int? ParseKnownInt(string text)
        {
            return TryParseHexId(text, out int value) ? value : (int?)null;
        }
    }
}
