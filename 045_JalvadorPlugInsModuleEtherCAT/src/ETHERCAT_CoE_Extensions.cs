/*
 * Converts CoE object dictionary descriptions into other forms and back. ObjectInfo and EntryInfo
 * become a deviceParameter_t, and DataType is mapped to and from paramDataType_t. The two
 * ConvertType overloads map data types in each direction. The XML pairs write and read elements
 * and attributes named by the key constants. On writing, ValidFields decides which optional
 * attributes appear; on reading it is rebuilt from the attributes found, with the required fields
 * always flagged.
 */
using System;
using System.Xml.Linq;
using static Jalvador.CommunicationsLibrary.CO;
using static Jalvador.CommunicationsLibrary.ETHERCAT.CoE;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    internal static class EtherCAT_CoE_Extensions
    {
        /// <summary>
        /// Element and attribute names shared by the writers and readers; renaming one changes the
        /// XML format in both directions.
        /// </summary>
        public const string _keyObjectInfo = "ObjectInfo";
        public const string _keyEntryInfo = "EntryInfo";
        public const string _keyIndex = "Index";
        public const string _keySubIndex = "SubIndex";
        public const string _keyMaxSubIndex = "MaxSubIndex";
        public const string _keyObjType = "ObjType";
        public const string _keyDataType = "DataType";
        public const string _keyName = "Name";
        public const string _keyData = "Data";
        public const string _keyAccess = "Access";
        public const string _keyBitLength = "BitLength";
        public const string _keyValueInfo = "ValueInfo";

        /// <summary>
        /// The entry's index and subindex become number and index. The object name is used only
        /// when the object has MaxSubIndex 0; otherwise, or when objectInfo or its name is null,
        /// the entry's Data text becomes the name.
        /// </summary>
        public static deviceParameter_t ConvertToParam(ObjectInfo objectInfo, EntryInfo entryInfo)
        {

            var param = new deviceParameter_t
            {
                number = entryInfo.Index,
                index = entryInfo.SubIndex,
                name = (objectInfo?.MaxSubIndex == 0 ? objectInfo.Name : null) ?? entryInfo.Data,
                dataType = ConvertType(entryInfo.DataType)
            };
            return param;
        }
        /// <summary>
        /// Maps each listed CoE type to one paramDataType_t member; any other type becomes the
        /// value -1 cast to paramDataType_t.
        /// </summary>
        public static paramDataType_t ConvertType(this DataType dataType)
        {
            switch (dataType)
            {
                case DataType.BOOLEAN: return paramDataType_t._0;
                case DataType.INTEGER8: return paramDataType_t._2;
                case DataType.UNSIGNED8: return paramDataType_t._1;
                case DataType.INTEGER16: return paramDataType_t._3;
                case DataType.UNSIGNED16: return paramDataType_t._4;
                case DataType.INTEGER32: return paramDataType_t._5;
                case DataType.UNSIGNED32: return paramDataType_t._6;
                case DataType.INTEGER64: return paramDataType_t._7;
                case DataType.UNSIGNED64: return paramDataType_t._8;
                case DataType.REAL32: return paramDataType_t._10;
                case DataType.REAL64: return paramDataType_t._11;
                case DataType.VISIBLE_STRING: return paramDataType_t._9;
                default: return (paramDataType_t)(-1);
            }
        }
        /// <summary>
        /// Reverse mapping where _12 and _14 also give INTEGER32 and _13 gives VISIBLE_STRING, so a
        /// round trip from those members returns _5 or _9; unlisted members give (DataType)(-1).
        /// </summary>
        public static DataType ConvertType(this paramDataType_t dataType)
        {
            switch (dataType)
            {
                case paramDataType_t._0: return DataType.BOOLEAN;
                case paramDataType_t._2: return DataType.INTEGER8;
                case paramDataType_t._1: return DataType.UNSIGNED8;
                case paramDataType_t._3: return DataType.INTEGER16;
                case paramDataType_t._4: return DataType.UNSIGNED16;
                case paramDataType_t._5:
                case paramDataType_t._12:
                case paramDataType_t._14: return DataType.INTEGER32;
                case paramDataType_t._6: return DataType.UNSIGNED32;
                case paramDataType_t._7: return DataType.INTEGER64;
                case paramDataType_t._8: return DataType.UNSIGNED64;
                case paramDataType_t._10: return DataType.REAL32;
                case paramDataType_t._11: return DataType.REAL64;
                case paramDataType_t._9:
                case paramDataType_t._13: return DataType.VISIBLE_STRING;
                default: return (DataType)(-1);
            }
        }

        /// <summary>
        /// Index, ObjType and DataType are always written, the last two as integers; Name and
        /// MaxSubIndex are written only when flagged in ValidFields. Null input gives null.
        /// </summary>
        public static XElement ObjectInfoToXml(this ObjectInfo objectInfo)
        {
            if (objectInfo == null)
                return null;
            var xeObjectInfo = new XElement(_keyObjectInfo,
                new XAttribute(_keyIndex, objectInfo.Index),
                new XAttribute(_keyObjType, (int)objectInfo.ObjType),
                new XAttribute(_keyDataType, (int)objectInfo.DataType));
            if (objectInfo.ValidFields.HasFlag(InfoFields.Name))
                xeObjectInfo.Add(new XAttribute(_keyName, objectInfo.Name));
            if (objectInfo.ValidFields.HasFlag(InfoFields.MaxSubIndex))
                xeObjectInfo.Add(new XAttribute(_keyMaxSubIndex, objectInfo.MaxSubIndex));
            return xeObjectInfo;
        }

        /// <summary>
        /// Returns null for null input, a different element name, or a missing Index, ObjType or
        /// DataType attribute. The explicit XAttribute conversions throw when an attribute's text
        /// is not a number.
        /// </summary>
        public static ObjectInfo ObjectInfoFromXml(this XElement xeObjectInfo)
        {
            if (xeObjectInfo == null)
                return null;
            if (xeObjectInfo.Name != _keyObjectInfo)
                return null;
            var attr = xeObjectInfo.Attribute(_keyIndex);
            if (attr == null)
                return null;
            var attrObjType = xeObjectInfo.Attribute(_keyObjType);
            if (attrObjType == null)
                return null;
            var attrDataType = xeObjectInfo.Attribute(_keyDataType);
            if (attrDataType == null)
                return null;
            var objectInfo = new ObjectInfo
            {
                Index = (uint)attr,
                ObjType = (ObjType)(int)attrObjType,
                DataType = (DataType)(int)attrDataType,
                ValidFields = InfoFields.Index | InfoFields.ObjType | InfoFields.DataType
            };
            // Each optional attribute adds its flag only when present, so ValidFields tells
            // exactly which optional fields were read.
            var attrName = xeObjectInfo.Attribute(_keyName);
            if (attrName != null)
            {
                objectInfo.Name = attrName.Value;
                objectInfo.ValidFields |= InfoFields.Name;
            }
            var attrMaxSubIndex = xeObjectInfo.Attribute(_keyMaxSubIndex);
            if (attrMaxSubIndex != null)
            {
                objectInfo.MaxSubIndex = (uint)attrMaxSubIndex;
                objectInfo.ValidFields |= InfoFields.MaxSubIndex;
            }
            return objectInfo;
        }
        /// <summary>
        /// Index, SubIndex and DataType are always written; Data, Access, BitLength and ValueInfo
        /// are written only when flagged, with the enums stored as unsigned integers.
        /// </summary>
        public static XElement EntryInfoToXml(this EntryInfo entryInfo)
        {
            if (entryInfo == null)
                return null;
            var xeEntryInfo = new XElement(_keyEntryInfo,
                new XAttribute(_keyIndex, entryInfo.Index),
                new XAttribute(_keySubIndex, entryInfo.SubIndex),
                new XAttribute(_keyDataType, (int)entryInfo.DataType));
            if (entryInfo.ValidFields.HasFlag(InfoFields.Data))
                xeEntryInfo.Add(new XAttribute(_keyData, entryInfo.Data));
            if (entryInfo.ValidFields.HasFlag(InfoFields.Access))
                xeEntryInfo.Add(new XAttribute(_keyAccess, (uint)entryInfo.Access));
            if (entryInfo.ValidFields.HasFlag(InfoFields.BitLength))
                xeEntryInfo.Add(new XAttribute(_keyBitLength, entryInfo.BitLength));
            if (entryInfo.ValidFields.HasFlag(InfoFields.ValueInfo))
                xeEntryInfo.Add(new XAttribute(_keyValueInfo, (uint)entryInfo.ValueInfo));
            return xeEntryInfo;
        }

        /// <summary>
        /// Follows the same rules as ObjectInfoFromXml: null for a wrong or incomplete element,
        /// required fields always flagged, and each optional attribute read and flagged only when
        /// present.
        /// </summary>
        public static EntryInfo EntryInfoFromXml(this XElement xeEntryInfo)
        {
            if (xeEntryInfo == null)
                return null;
            if (xeEntryInfo.Name != _keyEntryInfo)
                return null;
            var attr = xeEntryInfo.Attribute(_keyIndex);
            if (attr == null)
                return null;
            var attrSubIndex = xeEntryInfo.Attribute(_keySubIndex);
            if (attrSubIndex == null)
                return null;
            var attrDataType = xeEntryInfo.Attribute(_keyDataType);
            if (attrDataType == null)
                return null;
            var entryInfo = new EntryInfo
            {
                Index = (uint)attr,
                SubIndex = (uint)attrSubIndex,
                DataType = (DataType)(int)attrDataType,
                ValidFields = InfoFields.Index | InfoFields.SubIndex | InfoFields.DataType,
            };
            var attrData = xeEntryInfo.Attribute(_keyData);
            if (attrData != null)
            {
                entryInfo.Data = attrData.Value;
                entryInfo.ValidFields |= InfoFields.Data;
            }
            var attrAccess = xeEntryInfo.Attribute(_keyAccess);
            if (attrAccess != null)
            {
                // Access and ValueInfo are read as unsigned integers and cast back to their enums,
                // matching how EntryInfoToXml stores them.
                entryInfo.Access = (Access)(uint)attrAccess;
                entryInfo.ValidFields |= InfoFields.Access;
            }
            var attrBitLength = xeEntryInfo.Attribute(_keyBitLength);
            if (attrBitLength != null)
            {
                entryInfo.BitLength = (uint)attrBitLength;
                entryInfo.ValidFields |= InfoFields.BitLength;
            }
            var attrValueInfo = xeEntryInfo.Attribute(_keyValueInfo);
            if (attrValueInfo != null)
            {
                entryInfo.ValueInfo = (ValueInfo)(uint)attrValueInfo;
                entryInfo.ValidFields |= InfoFields.ValueInfo;
            }
            return entryInfo;
        }
    }
}
