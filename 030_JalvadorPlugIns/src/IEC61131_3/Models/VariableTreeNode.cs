using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// A node of the tree of a variable's sub elements: the variable itself at the root, then the
    /// members of its structure, the pins and variables of its function block, or the bits of its
    /// bit field, as deep as their types go. A node of a block (from the toolbox or completion
    /// list) has the block's pins below it. Leaf nodes of elementary types carry a runtime value
    /// while the project is debugged; each such node wraps its member as a variable (Tag).
    /// </summary>
    public class VariableTreeNode : NotifyPropertyChangedBase, IK5RuntimeObject, IInitialValueHolder, IDisposable
    {
        private static readonly string[] s_booleanConstants = { "TRUE", "FALSE" };

        private readonly IECObjectVariable _rootVariable;
        private readonly IECContainer _container;
        private readonly VariableTreeNode _parent;
        private readonly FunctionBlockInfo _block;
        private readonly bool _lazy;
        private ObservableCollection<VariableTreeNode> _subItems;
        private string _runtimeValue = string.Empty;
        private int _refCount;
        private bool _isDisposed;

        /// <summary>
        /// A plain node, whose names are set by the caller.
        /// </summary>
        public VariableTreeNode()
        {
            SubItems = new ObservableCollection<VariableTreeNode>();
        }

        /// <summary>
        /// The root node of a variable.
        /// </summary>
        /// <param name="variable">The variable</param>
        /// <param name="isRoot">True for the node of the variable itself</param>
        /// <param name="lazy">True to build the sub elements on first use instead of now</param>
        public VariableTreeNode(IECObjectVariable variable, bool isRoot, bool lazy)
        {
            _rootVariable = variable;
            _container = variable.Container;
            _lazy = lazy;
            Tag = variable;
            SymbolName = DisplayText = variable.DisplayName;
            VariableType = variable.VariableType;
            IsArray = variable.IsArray;
            IsInput = variable.IsInput;
            IsOutput = variable.IsOutput;
            IsINOUT = variable.IsINOUT;
            StringLength = variable.StringLength;
            if (!lazy)
                UpdateNodeFromContext(true, false);
        }

        /// <summary>
        /// The node of a function, function block or structure type, its pins or members below.
        /// </summary>
        public VariableTreeNode(FunctionBlockInfo block, IECContainer container, bool lazy)
        {
            _block = block;
            _container = container;
            _lazy = lazy;
            IsBlock = block.IsInstanciable && !block.IsStruct;
            SymbolName = DisplayText = block.DisplayName;
            VariableType = block.DisplayName;
            if (!lazy)
                UpdateNodeFromContext(true, false);
        }

        /// <summary>
        /// A member node below a parent.
        /// </summary>
        private VariableTreeNode(VariableTreeNode parent, string name, string type, DetailedTypeInfoChild kind, uint id)
        {
            _parent = parent;
            _rootVariable = parent._rootVariable;
            _container = parent._container;
            _lazy = true;
            SymbolName = DisplayText = name;
            VariableType = type;
            VariableTypeID = id;
            IsInput = kind == DetailedTypeInfoChild.Input;
            IsOutput = kind == DetailedTypeInfoChild.Output;
            IsINOUT = kind == DetailedTypeInfoChild.INOUT;
            IsStructureMember = kind == DetailedTypeInfoChild.Public || kind == DetailedTypeInfoChild.Private;
            IsPublic = kind == DetailedTypeInfoChild.Public;
            IsBlock = _container != null && _container.IsComplexType(type) && !_container.IsUDFBorStruct(type) && !IsStructType(type);
        }

        private bool IsStructType(string type)
        {
            return _container != null && _container.FindUserType(type) is IECObjectComplexType;
        }

        #region Names and kind

        public string SymbolName { get; set; }

        public string DisplayText { get; set; }

        /// <summary>
        /// The path of the node without array indexes: the root's name and the members' names.
        /// </summary>
        public string BaseSymbolName
        {
            get { return PathToElement(this, false); }
        }

        public string VariableType { get; private set; }

        /// <summary>
        /// The type of the node in the project database (0 when unknown).
        /// </summary>
        public uint VariableTypeID { get; private set; }

        public int StringLength { get; private set; }

        public bool IsArray { get; private set; }

        public bool IsInput { get; private set; }

        public bool IsOutput { get; private set; }

        public bool IsINOUT { get; private set; }

        /// <summary>
        /// True for a node of a function block (which holds no value of its own).
        /// </summary>
        public bool IsBlock { get; private set; }

        public bool IsStructureMember { get; private set; }

        /// <summary>
        /// True for a public member of a block or structure (code outside may name it).
        /// </summary>
        public bool IsPublic { get; private set; }

        /// <summary>
        /// True for a node that is left out of the paths of the nodes below it (the type level of
        /// a block node).
        /// </summary>
        public bool SkipInPath { get; set; }

        /// <summary>
        /// What the node stands for: the root variable, or its member wrapped as a variable.
        /// </summary>
        public object Tag { get; set; }

        public IECObjectVariable RootVariable
        {
            get { return _rootVariable; }
        }

        public VariableTreeNode Parent
        {
            get { return _parent; }
        }

        public FunctionBlockInfo Block
        {
            get { return _block; }
        }

        public ObservableCollection<VariableTreeNode> SubItems
        {
            get
            {
                if (_subItems == null && _lazy)
                    UpdateNodeFromContext(true, false);
                return _subItems;
            }
            private set { _subItems = value; }
        }

        public bool IsLeaf
        {
            get { return SubItems == null || SubItems.Count == 0; }
        }

        public TypeDefinition TypeDefinition
        {
            get { return _container?.GetTypeCompletionList().GetTypeDefinition(VariableType); }
        }

        public IECContainer Container
        {
            get { return _container; }
        }

        public IECObjectVariable Instance
        {
            get { return _rootVariable; }
        }

        /// <summary>
        /// This node, or the first node below it that is in the path.
        /// </summary>
        public VariableTreeNode SkipToNext()
        {
            VariableTreeNode node = this;
            while (node != null && node.SkipInPath)
                node = node.SubItems.FirstOrDefault();
            return node;
        }

        public bool MatchSymbolName(string name, bool ignoreCase = true)
        {
            return string.Compare(SymbolName, name, ignoreCase) == 0;
        }

        /// <summary>
        /// "root.member.member" from the root (without the root's name when withRoot is false),
        /// nodes that skip the path left out.
        /// </summary>
        public static string PathToElement(VariableTreeNode node, bool withRoot)
        {
            List<string> names = new List<string>();
            for (VariableTreeNode n = node; n != null; n = n._parent)
            {
                if (n._parent == null && !withRoot)
                    break;
                if (!n.SkipInPath || n == node)
                    names.Insert(0, n.SymbolName);
            }
            return string.Join(".", names);
        }

        public static bool IsBooleanConstant(string keyword)
        {
            return s_booleanConstants.Any(c => string.Compare(c, keyword, StringComparison.OrdinalIgnoreCase) == 0);
        }

        /// <summary>
        /// A member of a block or structure as a variable of the project (a system variable, in the
        /// owner's group when there is one).
        /// </summary>
        public static IECObjectVariable WrapSystemTypeVariable(uint dbClient, uint projectID, string ownerName, string typeName, string name,
                                                               IECContainer container, bool isInput, bool isOutput, uint id, int stringLength)
        {
            IECObjectGroup group = container.FindGroup(ownerName);
            return new IECObjectVariable(container, name, typeName, stringLength, isInput, isOutput, group);
        }

        #endregion

        #region Sub elements

        /// <summary>
        /// Builds the nodes below from the type's description (once, or again when forced).
        /// </summary>
        public void UpdateNodeFromContext(bool force, bool notify)
        {
            if (_subItems != null && !force)
                return;
            ObservableCollection<VariableTreeNode> items = new ObservableCollection<VariableTreeNode>();
            if (_container != null && !IsArray && !string.IsNullOrEmpty(VariableType) && (_block != null || _container.IsComplexType(VariableType) || _container.IsBitField(VariableType)))
            {
                DetailedTypeInfo info = _container.GetTypeDetailedInfo(VariableType);
                if (info != null && info.ChildrenNames != null)
                {
                    for (int i = 0; i < info.ChildrenNames.Length; i++)
                    {
                        DetailedTypeInfoChild kind = info.ChildrenElementTypes[i];
                        string type = kind == DetailedTypeInfoChild.Bit ? "BOOL" : info.ChildrenTypes[i];
                        VariableTreeNode child = new VariableTreeNode(this, info.ChildrenNames[i], type, kind,
                                                                      info.ChildrenIDs != null ? info.ChildrenIDs[i] : 0);
                        if (_rootVariable != null)
                            child.Tag = WrapSystemTypeVariable(_container.DbClient, _container.ProjectID, VariableType, type, info.ChildrenNames[i], _container,
                                                               child.IsInput, child.IsOutput, child.VariableTypeID, 255);
                        items.Add(child);
                    }
                }
            }
            if (_subItems != null)
            {
                foreach (VariableTreeNode old in _subItems)
                    old.Dispose();
            }
            _subItems = items;
            if (notify)
                NotifyPropertyChanged("SubItems");
        }

        #endregion

        #region Runtime value

        /// <summary>
        /// "root.member" of the node, with the root variable's own path in front.
        /// </summary>
        public string VariablePath
        {
            get
            {
                if (_rootVariable == null)
                    return PathToElement(this, true);
                string below = PathToElement(this, false);
                return string.IsNullOrEmpty(below) ? _rootVariable.VariablePath : _rootVariable.VariablePath + "." + below;
            }
        }

        public string GetVariablePath(string instanceName)
        {
            if (_rootVariable == null)
                return VariablePath;
            string root = _rootVariable.GetVariablePath(instanceName);
            string below = PathToElement(this, false);
            return string.IsNullOrEmpty(below) ? root : root + "." + below;
        }

        public Type Type
        {
            get { return _container != null && !string.IsNullOrEmpty(VariableType) ? IECObjectVariable.GetType(VariableType, _container) : typeof(string); }
        }

        /// <summary>
        /// True for a node of an elementary type, whose value the debugger can read.
        /// </summary>
        public bool HasRuntimeValue
        {
            get { return !IsBlock && !IsArray && _container != null && _container.IsSimpleType(VariableType); }
        }

        public bool IsRuntimeValueValid
        {
            get { return HasRuntimeValue && _container.DebugManager != null && _container.DebugManager.IsDebugging; }
        }

        public string RuntimeValue
        {
            get { return _runtimeValue; }
            private set
            {
                if (_runtimeValue != value)
                {
                    _runtimeValue = value;
                    NotifyRuntimeValueChanged();
                }
            }
        }

        public event EventHandler RuntimeValueChanged;

        public void NotifyRuntimeValueChanged()
        {
            NotifyPropertyChanged("RuntimeValue");
            RuntimeValueChanged?.Invoke(this, EventArgs.Empty);
        }

        public uint OnlineID { get; set; }

        private string GroupName
        {
            get { return _rootVariable == null || _rootVariable.IsTask || _rootVariable.IsGlobal ? string.Empty : _rootVariable.Group.DisplayName; }
        }

        public string SourceString(ICommunicationsContext context)
        {
            return VariablePath;
        }

        public void Subscribe(ICommunicationsContext context)
        {
            if (OnlineID == 0 && HasRuntimeValue && _container.DebugManager != null)
                OnlineID = _container.DebugManager.SubscribeFor(this, GroupName);
        }

        public void Unsubscribe()
        {
            if (OnlineID != 0 && _container.DebugManager != null)
                _container.DebugManager.UnsubscribeFor(this);
            OnlineID = 0;
        }

        public bool UpdateRuntimeValue(ICommunicationsContext context, bool force, string variableInstanceName)
        {
            if (HasRuntimeValue && _container.DebugManager != null)
                RuntimeValue = _container.DebugManager.GetStringValue(GetVariablePath(variableInstanceName), Type, GroupName);
            return true;
        }

        public bool CanForceRuntimeValue(string value, IECContainer project)
        {
            return HasRuntimeValue && project.DebugManager != null && project.DebugManager.CanSetStringValue(value, VariablePath);
        }

        public void ForceRuntimeValue(string value, IECContainer project)
        {
            project.DebugManager.SetStringValue(value, Type, VariablePath);
        }

        #endregion

        #region Initial value

        /// <summary>
        /// A member of a structure variable may have an initial value of its own.
        /// </summary>
        public bool CanHaveInitialValue
        {
            get { return _parent != null && _rootVariable != null && _rootVariable.CanHaveInitialValue && HasRuntimeValue; }
        }

        public bool IsInitialValueEditable
        {
            get { return CanHaveInitialValue && !_rootVariable.IsArray; }
        }

        /// <summary>
        /// The member's initial value, kept in the root variable's initial value as
        /// "member:=value" entries separated by commas.
        /// </summary>
        public string InitialValue
        {
            get
            {
                if (!CanHaveInitialValue)
                    return string.Empty;
                string key = PathToElement(this, false) + ":=";
                foreach (string entry in SplitInitialValues(_rootVariable.InitialValue))
                {
                    if (entry.StartsWith(key, StringComparison.OrdinalIgnoreCase))
                        return entry.Substring(key.Length).Trim();
                }
                return string.Empty;
            }
            set
            {
                if (!CanHaveInitialValue || value == InitialValue)
                    return;
                string key = PathToElement(this, false) + ":=";
                List<string> entries = SplitInitialValues(_rootVariable.InitialValue).Where(e => !e.StartsWith(key, StringComparison.OrdinalIgnoreCase)).ToList();
                if (!string.IsNullOrEmpty(value))
                    entries.Add(key + value);
                _rootVariable.InitialValue = entries.Count == 0 ? string.Empty : "(" + string.Join(",", entries) + ")";
                NotifyPropertyChanged("InitialValue");
            }
        }

        private static IEnumerable<string> SplitInitialValues(string text)
        {
            if (string.IsNullOrEmpty(text))
                return Enumerable.Empty<string>();
            return text.Trim().TrimStart('(').TrimEnd(')').Split(',').Select(e => e.Trim()).Where(e => e.Length > 0);
        }

        #endregion

        #region IRefCountedObject / IDisposable

        void IRefCountedObject.AddRef()
        {
            _refCount++;
        }

        void IRefCountedObject.RemoveRef()
        {
            if (--_refCount <= 0)
                Dispose();
        }

        public void Dispose()
        {
            if (_isDisposed)
                return;
            _isDisposed = true;
            Unsubscribe();
            if (_subItems != null)
            {
                foreach (VariableTreeNode child in _subItems)
                    child.Dispose();
            }
        }

        #endregion

        public override string ToString()
        {
            return DisplayText ?? SymbolName;
        }
    }
}
