using System.Collections.Generic;
using System.Linq;
using Jalvador.LadderEditorCore.Interfaces;
using System.Windows;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// A function or function block that code may call, as the toolbox and the editors' completion
    /// list show it: a block of the system registry, a UDFB of the project or a library, or a
    /// structure or union type. The comments are read on first use, from the registry for system
    /// blocks and from the project for the others.
    /// </summary>
    public class FunctionBlockInfo : NotifyPropertyChangedBase, IDragDropSource
    {
        private string _comment;
        private string _detailedInfo;

        /// <param name="displayName">Name of the block</param>
        /// <param name="shortcut">Symbol of the library (system blocks) or category it comes from</param>
        /// <param name="libName">Title of the library or category it is shown under</param>
        /// <param name="typeID">ID of the block's type in the registry or project</param>
        /// <param name="id">ID of the block</param>
        /// <param name="nbInputs">Number of inputs</param>
        /// <param name="nbOutputs">Number of outputs</param>
        /// <param name="isInstanciable">True for a block that needs an instance (a function block), false for a function</param>
        /// <param name="isStruct">True for a structure or union type</param>
        /// <param name="dbClient">Client of the project database the block belongs to (0 for a system block)</param>
        /// <param name="projectID">Project the block belongs to (0 for a system block)</param>
        /// <param name="isUnion">True for a union type</param>
        /// <param name="isUDFB">True for a function block written in the project or a library</param>
        public FunctionBlockInfo(string displayName, string shortcut, string libName, uint typeID, uint id, int nbInputs, int nbOutputs,
                                 bool isInstanciable, bool isStruct, uint dbClient, uint projectID, bool isUnion, bool isUDFB)
        {
            DisplayName = displayName;
            Shortcut = shortcut;
            LibName = libName;
            TypeID = typeID;
            ID = id;
            NbInputs = nbInputs;
            NbOutputs = nbOutputs;
            IsInstanciable = isInstanciable;
            IsStruct = isStruct;
            DbClient = dbClient;
            ProjectID = projectID;
            IsUnion = isUnion;
            IsUDFB = isUDFB;
        }

        public string DisplayName { get; private set; }

        public string Shortcut { get; private set; }

        public string LibName { get; private set; }

        public uint TypeID { get; private set; }

        public uint ID { get; private set; }

        public int NbInputs { get; private set; }

        public int NbOutputs { get; private set; }

        public bool IsInstanciable { get; private set; }

        public bool IsStruct { get; private set; }

        public bool IsUnion { get; private set; }

        public bool IsUDFB { get; private set; }

        public uint DbClient { get; private set; }

        public uint ProjectID { get; private set; }

        /// <summary>
        /// True for a block of the system registry.
        /// </summary>
        public bool IsSystem
        {
            get { return ProjectID == 0; }
        }

        public ResourceKey IconKey
        {
            get { return IsUDFB ? Themes.IconSet.UDFB : (IsStruct ? Jalvador.SharedLibrary.Themes.IconSet.Structure : Themes.IconSet.DefaultFBIcon16); }
        }

        /// <summary>
        /// The short comment of the block.
        /// </summary>
        public string Comment
        {
            get
            {
                if (_comment == null)
                    _comment = DetailedTypeInfo.GetTypeComment(DbClient, ProjectID, DisplayName) ?? string.Empty;
                return _comment;
            }
        }

        /// <summary>
        /// The block with its comments, inputs and outputs, as a tooltip shows it.
        /// </summary>
        public string DetailedInfo
        {
            get
            {
                if (_detailedInfo == null)
                {
                    DetailedTypeInfo info = DetailedTypeInfo.GetTypeDetailedInfo(DbClient, ProjectID, DisplayName);
                    _detailedInfo = info != null ? DetailedTypeInfo.FormatDetailedTypeInfo(DisplayName, info) : DisplayName;
                }
                return _detailedInfo;
            }
        }

        /// <summary>
        /// The comments and pins are read again on next use.
        /// </summary>
        public void Refresh()
        {
            _comment = null;
            _detailedInfo = null;
            NotifyPropertyChanged("Comment");
            NotifyPropertyChanged("DetailedInfo");
        }

        public override string ToString()
        {
            return DisplayName;
        }

        #region Calls, completion and ladder pins

        /// <summary>
        /// The pins of the block as the ladder editor draws them: the inputs (IN_OUT pins both
        /// ways), then the outputs; EN and ENO when the block's type is not known.
        /// </summary>
        public IEnumerable<BlockIOInfo> BlockIOInfo
        {
            get
            {
                List<BlockIOInfo> pins = new List<BlockIOInfo>();
                DetailedTypeInfo info = DetailedTypeInfo.GetTypeDetailedInfo(DbClient, ProjectID, DisplayName);
                if (info?.ChildrenNames != null)
                {
                    for (int i = 0; i < info.ChildrenNames.Length; i++)
                    {
                        DetailedTypeInfoChild kind = info.ChildrenElementTypes[i];
                        if (kind == DetailedTypeInfoChild.Input || kind == DetailedTypeInfoChild.INOUT)
                            pins.Add(new BlockIOInfo { Kind = kind == DetailedTypeInfoChild.INOUT ? BlockIOKind.IO : BlockIOKind.Input, Name = info.ChildrenNames[i], Type = info.ChildrenTypes[i] });
                    }
                    for (int i = 0; i < info.ChildrenNames.Length; i++)
                    {
                        if (info.ChildrenElementTypes[i] == DetailedTypeInfoChild.Output)
                            pins.Add(new BlockIOInfo { Kind = BlockIOKind.Output, Name = info.ChildrenNames[i], Type = info.ChildrenTypes[i] });
                    }
                }
                if (pins.Count == 0)
                {
                    pins.Add(new BlockIOInfo { Kind = BlockIOKind.Input, Name = "EN", Type = "BOOL" });
                    pins.Add(new BlockIOInfo { Kind = BlockIOKind.Output, Name = "ENO", Type = "BOOL" });
                }
                return pins;
            }
        }

        /// <summary>
        /// The names and types of the inputs (IN_OUT pins too) in declared order.
        /// </summary>
        private List<KeyValuePair<string, string>> GetInputs(out string firstOutput)
        {
            firstOutput = null;
            List<KeyValuePair<string, string>> inputs = new List<KeyValuePair<string, string>>();
            DetailedTypeInfo info = DetailedTypeInfo.GetTypeDetailedInfo(DbClient, ProjectID, DisplayName);
            if (info?.ChildrenNames != null)
            {
                for (int i = 0; i < info.ChildrenNames.Length; i++)
                {
                    DetailedTypeInfoChild kind = info.ChildrenElementTypes[i];
                    if (kind == DetailedTypeInfoChild.Input || kind == DetailedTypeInfoChild.INOUT)
                        inputs.Add(new KeyValuePair<string, string>(info.ChildrenNames[i], info.ChildrenTypes[i]));
                    else if (kind == DetailedTypeInfoChild.Output && firstOutput == null)
                        firstOutput = info.ChildrenNames[i];
                }
            }
            return inputs;
        }

        /// <summary>
        /// The ST text of a call of the block. A function block (or its instance
        /// <paramref name="symbol"/>) is called with its inputs named:
        /// "symbol(IN1 := , IN2 := )", with a closing ';' as a statement. A function is called
        /// with its inputs in order, "symbol(IN1, IN2)"; as a statement its result goes to a
        /// placeholder named after its first output (Q when none is known): "Q := symbol(IN1, IN2);".
        /// </summary>
        public string GenerateCall(string symbol, bool asStatement)
        {
            if (string.IsNullOrEmpty(symbol))
                symbol = DisplayName;
            string firstOutput;
            List<KeyValuePair<string, string>> inputs = GetInputs(out firstOutput);
            if (IsInstanciable)
            {
                string call = symbol + "(" + string.Join(", ", inputs.Select(p => p.Key + " := ")) + ")";
                return asStatement ? call + ";" : call;
            }
            string functionCall = symbol + "(" + string.Join(", ", inputs.Select(p => p.Key)) + ")";
            return asStatement ? string.Format("{0} := {1};", string.IsNullOrEmpty(firstOutput) ? "Q" : firstOutput, functionCall) : functionCall;
        }

        /// <summary>
        /// The completion entry of the block: a function token whose parameter list holds the
        /// inputs and their types, the number of inputs as its minimum and maximum.
        /// </summary>
        public IntellisenseItem CreateIntellisenseItem()
        {
            string firstOutput;
            List<KeyValuePair<string, string>> inputs = GetInputs(out firstOutput);
            IntellisenseItem item = new IntellisenseItem(DisplayName, Jalvador.CommunicationsLibrary.TOKENTABLE.TokenType_t.Function, inputs.Count, inputs.Count, 0, string.Empty);
            if (inputs.Count > 0)
            {
                IntellisenseItem.ParamList param = new IntellisenseItem.ParamList(
                    "(" + string.Join(", ", inputs.Select(p => p.Key)) + ")", item, string.Join(",", inputs.Select(p => p.Value)));
                item.Variants.Add(param);
                item.UpdateParamsCountsFromVariants();
            }
            return item;
        }

        #endregion

        #region Drag and drop

        /// <summary>
        /// The format name under which the engine's editors exchange a block's name.
        /// </summary>
        public const string DataFormat = "CF_K5FUNCBLOCK";

        /// <summary>
        /// Reads the block's name from dropped data (the engine's format, as
        /// <see cref="DragDropHelper.AddDragDropText"/> gives it: ASCII bytes and a NUL in a
        /// stream, or the block itself); false when the data holds none.
        /// </summary>
        public static bool SerializedBlockFromDropData(IDataObject data, out string symbol)
        {
            symbol = string.Empty;
            if (data == null)
                return false;
            if (data.GetData(DataFormat) is System.IO.Stream stream)
            {
                stream.Seek(0, System.IO.SeekOrigin.Begin);
                symbol = new System.IO.StreamReader(stream).ReadToEnd().Trim('\0').Trim();
            }
            else if (data.GetDataPresent(typeof(FunctionBlockInfo)))
                symbol = (data.GetData(typeof(FunctionBlockInfo)) as FunctionBlockInfo)?.DisplayName ?? string.Empty;
            return !string.IsNullOrEmpty(symbol);
        }

        /// <summary>
        /// Drags the block, and its name as text for the editors that take text.
        /// </summary>
        public void DoDragDrop(DependencyObject source)
        {
            DataObject data = new DataObject();
            data.SetData(typeof(FunctionBlockInfo), this);
            DragDropHelper.AddDragDropText(data, DisplayName, DataFormat);
            data.SetData(DataFormats.UnicodeText, DisplayName);
            DragDrop.DoDragDrop(source, data, DragDropEffects.Copy);
        }

        #endregion
    }
}
