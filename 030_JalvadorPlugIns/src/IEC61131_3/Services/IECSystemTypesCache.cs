/*
 * Builds, once per process, the list of data types held in the native DBReg registry and turns
 * them into ISystemDataType objects. TypeInfoLoader reads each type's id, name, comments and
 * library name. On a worker thread it then reads each type's text, classifies the type as an enum,
 * a structure or unknown, and fills its members. TypesCache's static constructor runs that loader
 * on first access to Types and converts the result. A structure is added only after every member
 * type resolves, either to a built-in SystemDataTypes entry or to a type already added. Structures
 * still waiting on absent types are retried after UnknowType placeholders are added for those
 * names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using Jalvador.PlugIns.IEC61131_3.Models;
using static Jalvador.PlugIns.IEC61131_3.Models.STParser;
using Jalvador.PlugIns.IEC61131_3.NativeAPI;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Global;

namespace Jalvador.PlugIns.IEC61131_3.Services
{
    internal class IECSystemTypesCache
    {   
        /// <summary>
        /// Raw registry record for one type; Kind and Members keep their defaults (Unknown, empty
        /// list) until ParceTypeText has run on Text.
        /// </summary>
        private class RegType
        {
            internal enum TypeKind
            {
                Unknown = 0,
                Enum,
                Struct
            }
            public uint ID;
            public TypeKind Kind;
            public string Name = "";
            public string ShortComment = "";
            public string LongComment = "";
            /// <summary>
            /// Raw definition text from DBReg.GetTypeText; ParceTypeText decides Kind from its
            /// leading keyword.
            /// </summary>
            public string Text = "";
            public string LibName = "";
            public List<RegTypeMember> Members = new List<RegTypeMember>();

        }

        /// <summary>
        /// One enum value or structure field; for enum values Type holds the owning enum's name and
        /// StringLength is 0.
        /// </summary>
        private class RegTypeMember
        {
            public RegTypeMember(string name, string type, int stringLen, string dimensions)
            {
                Name = name;
                // Keeps only the base name before the first '(' or '['; for example "STRING(80)"
                // becomes "STRING". An index of 0 (text starting with a bracket) or -1 keeps the
                // whole string.
                var idx = type.IndexOfAny(new[] { '(', '[' });
                if (idx > 0)
                {
                    Type = type.Substring(0, idx);
                }
                else
                {
                    Type = type;
                }
                StringLength = stringLen;
                Dimensions = dimensions;
            }

            internal string Name { get; }

            internal string Type { get; }

            internal int StringLength { get; }

            internal string Dimensions { get; }
        }

        private class TypeInfoLoader
        {
            /// <summary>
            /// Returns null when the registry reports no types, which ToSystemDataTypesCore treats
            /// as nothing to add.
            /// </summary>
            internal List<RegType> LoadTypeInfo()
            {
                uint count = DBReg.GetNbType("*");
                if (count == 0)
                {
                    return null;
                }

                // GetTypes fills this array, which is sized by the preceding count; both calls use
                // the same "*" filter.
                var ids = new uint[count];
                DBReg.GetTypes("*", ids);

                var types = ids.Select((uint tId) => new RegType() { ID = tId }).ToList();
                // Names and comments load on this thread first; the text parsing then runs on a
                // worker thread. ParceTypeText reads Name to build enum members and writes Name
                // for structures, so it starts only after LoadTypeInfoCore has set Name.
                LoadTypeInfoCore(types);
                var texts = Task.Run(() => ParceTypesText(types));
                // Blocks the calling thread until every type's text is parsed, so the returned
                // list is complete.
                texts.Wait();
                return types;
            }

            private void LoadTypeInfoCore(List<RegType> types)
            {
                foreach (var item in types)
                {
                    var ptrName = DBReg.GetTypeName(item.ID);
                    item.Name = Marshal.PtrToStringUni(ptrName);

                    // The first GetComment argument selects the comment: 1 is stored as the short
                    // one and 2 as the long one, both looked up by the name just read.
                    item.ShortComment = GetComment(1, 4, item.Name);

                    item.LongComment = GetComment(2, 4, item.Name);

                    var ptrLibName = DBReg.GetTypeLibName(item.ID);
                    item.LibName = Marshal.PtrToStringUni(ptrLibName);
                }
            }

            /// <summary>
            /// Runs on the worker thread started by LoadTypeInfo; each type's text is fetched and
            /// parsed in list order.
            /// </summary>
            private void ParceTypesText(List<RegType> types)
            {
                foreach (var item in types)
                {
                    var ptrText = DBReg.GetTypeText(item.ID);
                    item.Text = Marshal.PtrToStringUni(ptrText);
                    ParceTypeText(item);
                }
            }

            private void ParceTypeText(RegType regType)
            {
                // The prefix test ignores case. Example: "ENUM(A,B,,A)" yields "A,B,,A" after the
                // five-character prefix; splitting drops the empty entry and Distinct leaves
                // members A and B, each typed with the enum's own name. Entries are not trimmed,
                // so spaces around names stay part of them.
                if (regType.Text.StartsWith("ENUM(", StringComparison.OrdinalIgnoreCase))
                {
                    regType.Kind = RegType.TypeKind.Enum;
                    var idx = regType.Text.IndexOf(")", StringComparison.OrdinalIgnoreCase);
                    // Without a closing parenthesis Kind is still Enum but Members stays empty.
                    if (idx > 0)
                    {
                        regType.Members = regType.Text.Substring(5, idx - 5).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Distinct()
                            .Select((string item) => new RegTypeMember(item, regType.Name, 0, string.Empty)).ToList();
                    }

                    return;
                }
                if (regType.Text.StartsWith("STRUCT", StringComparison.OrdinalIgnoreCase))
                {
                    regType.Kind = RegType.TypeKind.Struct;
                    var exceptions = new List<ParserException>();

                    try
                    {
                        // Wraps the raw STRUCT text in a TYPE ... END_TYPE block with a fixed name
                        // so STParser.ParseTypes accepts it; trailing CR/LF is cut so the added
                        // ';' ends the same line.
                        StringBuilder sb = new StringBuilder();
                        sb.AppendLine("TYPE Structure:");
                        sb.Append(regType.Text.TrimEnd(new char[] { '\r', '\n' })).AppendLine(";");
                        sb.Append("END_TYPE");

                        var parsed = STParser.ParseTypes(sb.ToString(), exceptionList: exceptions);
                        // Only the first structure definition found is used; if there is none, or
                        // it has no members, Members keeps its empty list.
                        var struc = parsed.OfType<StructTypeDefinition>().FirstOrDefault();
                        if (struc?.Members?.Any() == true)
                        {
                            regType.Members = struc.Members.Select((Definition item) =>
                            {
                                var name = STParser.getProperty_Name(item.Name);
                                var type = STParser.getProperty_Type(item.Type);
                                var strLen = STParser.getProperty_StringLength(item.Type);
                                var dimensions = STParser.getProperty_Dimensions(item.Dimensions);

                                return new RegTypeMember(name, type, strLen, dimensions);
                            }).ToList();
                        }

                        // Structure names get a single "lib:" prefix here, and only when the steps
                        // above did not throw; enum names stay as read. This prefixed name is the
                        // one later matched by IsTypeExist and the missing-types lookup.
                        if (!regType.Name.StartsWith("lib:"))
                        {
                            regType.Name = "lib:" + regType.Name;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure is logged and the type keeps Kind Struct with whatever members
                        // were set before the exception.
                        Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                    }

                    return;
                }


                // Any other text leaves the type Unknown; ToSystemDataType returns null for it, so
                // it never enters the cache.
                regType.Kind = RegType.TypeKind.Unknown;
            }

            private string GetComment(uint dwCommType, uint dwObjectType, string szObjectName)
            {
                uint size = DBReg.GetCommentLength(dwCommType, dwObjectType, szObjectName);
                if (size == 0)
                {
                    return "";
                }

                // Capacity and the length passed are one more than the reported length, leaving
                // room for a terminating character.
                StringBuilder sb = new StringBuilder((int)size + 1);
                DBReg.GetComment(dwCommType, dwObjectType, szObjectName, sb, size + 1);
                return sb.ToString();
            }


        }

        /// <summary>
        /// Holds the one shared list behind every IECSystemTypesCache instance; the static
        /// constructor fills it the first time Types is read, not when the service is created.
        /// </summary>
        private static class TypesCache
        {
            internal static readonly List<ISystemDataType> Types;

            static TypesCache()
            {
                Types = new List<ISystemDataType>();
                var loader = new TypeInfoLoader();
                var types = loader.LoadTypeInfo();
                ToSystemDataTypes(types);
            }

            private static void ToSystemDataTypes(List<RegType> types)
            {
                // Maps a member type name that could not be resolved to the structures waiting on
                // it.
                var missingTypes = new Dictionary<string, List<RegType>>();
                ToSystemDataTypesCore(types, missingTypes);

                if (missingTypes.Count > 0)
                {
                    Logger.LogMessage(LogMessageType.Debug, $"Missing types: {string.Join(",", missingTypes.Keys)}");
                    // Example: structure S waits on "T" and no loaded type is named T, so T
                    // becomes an UnknowType and S is retried and added. If every missing name is
                    // itself a waiting structure (a cycle), placeholders are made for all of them,
                    // so each round adds at least one entry.
                    while (missingTypes.Count > 0)
                    {
                        var list = missingTypes.Values.SelectMany((List<RegType> item) => item).Distinct().ToList();
                        // Missing names that no waiting type carries are the ones that will never
                        // load.
                        var keys = missingTypes.Keys.Where((string k) => !list.Any((RegType t) => string.Equals(t.Name, k, StringComparison.OrdinalIgnoreCase))).ToList();
                        foreach (var key in keys.Count > 0 ? keys : missingTypes.Keys.ToList())
                        {
                            Types.Add(new UnknowType(key));
                        }

                        // Cleared before the retry because the retried types register again any
                        // member that is still unresolved.
                        missingTypes.Clear();
                        ToSystemDataTypesCore(list, missingTypes);
                    }
                }
            }

            private static void ToSystemDataTypesCore(List<RegType> types, Dictionary<string, List<RegType>> missingMemeberTypes)
            {
                if (types == null)
                {
                    return;
                }

                // Types are handled in registry order; a structure whose member type comes later
                // is parked and retried when that type is added.
                foreach (var type in types)
                {
                    if (ValidateMembers(type, missingMemeberTypes))
                    {
                        var sysType = ToSystemDataType(type);
                        if (sysType != null)
                        {
                            Types.Add(sysType);
                            // Once a type is added, structures parked under its exact name are
                            // retried recursively (the dictionary uses default case-sensitive
                            // keys), which can cascade to types waiting on them.
                            if (missingMemeberTypes.TryGetValue(type.Name, out var missings))
                            {
                                missingMemeberTypes.Remove(type.Name);
                                ToSystemDataTypesCore(missings, missingMemeberTypes);
                            }
                        }
                    }
                }
            }

            private static ISystemDataType ToSystemDataType(RegType regType)
            {
                if (regType.Kind == RegType.TypeKind.Enum)
                {
                    // Members become a name-keyed dictionary whose values carry the resolved
                    // member type, string length and dimensions, which are 0 and empty for enum
                    // values.
                    return new SystemDataTypeEnum(regType.Name,
                            regType.Members.ToDictionary(m => m.Name,
                                v => Tuple.Create(GetMemberTypeByTypeName(v.Type), 0, string.Empty)), GetDescription(regType));
                }
                if (regType.Kind == RegType.TypeKind.Struct)
                {
                    return new SystemDataTypeStruct(regType.Name, regType.Members.ToDictionary(m => m.Name,
                                v => Tuple.Create(GetMemberTypeByTypeName(v.Type), v.StringLength, v.Dimensions)),
                                GetDescription(regType));
                }

                return null;
            }

            private static ISystemDataType GetMemberTypeByTypeName(string name)
            {
                // Built-in types take precedence over cached ones; an unresolved name yields null.
                var type = SystemDataTypes.GetTypeByName(name);
                if (type == null)
                {
                    type = Types.FirstOrDefault((ISystemDataType t) => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
                }

                return type;
            }

            /// <summary>
            /// Example: short "A" and long "B" give "A\r\nB"; either one alone is returned as is,
            /// and null when both are blank.
            /// </summary>
            private static string GetDescription(RegType regType)
            {
                string desc = null; ;
                if (!string.IsNullOrWhiteSpace(regType.ShortComment))
                {
                    desc = regType.ShortComment;
                }
                if (!string.IsNullOrWhiteSpace(regType.LongComment))
                {
                    desc = desc + (desc != null ? "\r\n" : string.Empty) + regType.LongComment;
                }
                return desc;
            }

            /// <summary>
            /// Only structures with members are checked; enums and empty structures always pass.
            /// The first unresolved member parks the structure under that member's type name and
            /// ends the check, so later missing members are found on the retry.
            /// </summary>
            private static bool ValidateMembers(RegType regType, Dictionary<string, List<RegType>> missingMemeberTypes)
            {
                if (regType.Members.Any() && regType.Kind == RegType.TypeKind.Struct)
                {
                    foreach (var member in regType.Members)
                    {
                        if (!IsTypeExist(member.Type))
                        {
                            if (!missingMemeberTypes.TryGetValue(member.Type, out var list))
                            {
                                list = new List<RegType>();
                                missingMemeberTypes[member.Type] = list;
                            }

                            list.Add(regType);
                            return false;
                        }
                    }
                }

                return true;
            }

            /// <summary>
            /// Name comparison here ignores case, both against built-in types and against types
            /// already added.
            /// </summary>
            private static bool IsTypeExist(string typeName)
            {
                if (SystemDataTypes.GetTypeByName(typeName) != null)
                {
                    return true;
                }
                if (Types.FirstOrDefault((ISystemDataType t) => string.Equals(t.Name, typeName, StringComparison.OrdinalIgnoreCase)) != null)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// The first read triggers the whole registry load; all instances return the same list.
        /// </summary>
        internal IEnumerable<ISystemDataType> Types => TypesCache.Types;
    }
}
