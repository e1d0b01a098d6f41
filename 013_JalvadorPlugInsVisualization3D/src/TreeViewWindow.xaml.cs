/*
 * Shows the engine's render tree as a WPF tree of proxy nodes, shows the first data object under
 * the render root as a second tree, and lists the materials that meshes use. LoadData marks render
 * targets that appear more than once, builds the proxy tree and refreshes the material list. It
 * runs once in the constructor and again on each robot-loaded event, and the pre-unload event
 * clears it all. Each proxy mirrors two custom state bits of its render target: CustomState2 for
 * selection and CustomState1 for hidden. The button handlers walk the proxy tree or the realized
 * tree items, and several first ask what to do with selected items that are hidden.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SharpDX;
using System.Windows.Documents;

using Jalvador.BaseLib;
using Jalvador.Lib3D;
using Jalvador.Lib3D.Render;
using Jalvador.MathLib;
using Jalvador.Themes;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.Visualization3D.Modes;

namespace Jalvador.PlugIns.Visualization3D
{
    /// <summary>
    /// Interaction logic for TreeViewWindow.xaml
    /// </summary>
    public partial class TreeViewWindow : TWindow, IHelp
    {
        /// <summary>
        /// flag to mark duplicated nodes
        /// </summary>
        static long s_flagDuplicate;

        /// <summary>
        /// Value converter for custom property <see cref="s_flagDuplicate"/>
        /// </summary>
        public static IValueConverter DuplicatedNodeToBrushConverter;

        /// <summary>
        /// Root node in the RenderTarget tree
        /// </summary>
        private RenderTargetProxy _treeViewRoot;

        /// <summary>
        /// Root node of the object data tree
        /// </summary>
        private ISpatialObject _treeDataRoot;

        /// <summary>
        /// Dependency property of the active pick mode
        /// </summary>
        public static readonly DependencyProperty PickModeProperty;

        /// <summary>
        /// The static constructor runs once per process, before any window exists, so the
        /// dependency property and the duplicate flag are ready before the first window is built or
        /// bound.
        /// </summary>
        static TreeViewWindow()
        {
            // The default value is null, so PickMode stays null until the pick button is first
            // used.
            PickModeProperty = DependencyProperty.Register("PickMode", typeof(EditPickPart), typeof(TreeViewWindow), 
                new PropertyMetadata(null, OnPickMode_Changed));
            
            // AllocFlag hands out one bit of CustomState, and that bit is shared by
            // CheckDuplicatedNodes, which sets and clears it, and by the converter below, which
            // reads it.
            s_flagDuplicate = EntityFlags.AllocFlag();
            // A node carrying the duplicate bit is drawn with a crimson brush and any other node
            // with a black one.
            DuplicatedNodeToBrushConverter = new RenderTargetCustomStateConverter()
            { State = s_flagDuplicate, MapMatchTo = new SolidColorBrush(Colors.Crimson), MapNoMatchTo = new SolidColorBrush(Colors.Black) };
        }

        /// <summary>
        /// wrapper of a material object, for data binding purpose
        /// </summary>
        public class MaterialMV
        {
            /// <summary>
            /// material
            /// </summary>
            public ObjectMaterial Material { get; private set; }

            /// <summary>
            /// material name
            /// </summary>
            public string Name { get { return Material.Name; } }

            /// <summary>
            /// diffuse
            /// </summary>
            public Vector3 Diffuse { get { return (Vector3)Material.Material.Value.Diffuse; } }

            /// <summary>
            /// alpha
            /// </summary>
            public float Alpha { get { return Material.Material.Value.Alpha; } }

            /// <summary>
            /// specular
            /// </summary>
            public Vector3 Specular { get { return (Vector3)Material.Material.Value.Specular; } }

            /// <summary>
            /// spec power
            /// </summary>
            public float Power { get { return Material.Material.Value.Power; } }

            /// <summary>
            /// ambient
            /// </summary>
            public Vector3 Ambient { get { return (Vector3)Material.Material.Value.Ambient; } }

            /// <summary>
            /// emissive
            /// </summary>
            public Vector3 Emissive { get { return (Vector3)Material.Material.Value.Emissive; } }

            /// <summary>
            /// misc. material properties
            /// </summary>
            public string Textures { get; private set; }

            /// <summary>
            /// temp data storage
            /// </summary>
            public int Tag;

            /// <summary>
            /// count of usage
            /// </summary>
            public int Used { get; private set; }

            /// <summary>
            /// Adds "header + value + newline" only for a non-null value and creates the builder on
            /// first use, so sb stays null if nothing is added. For example, header
            /// "DiffuseTexture: " with value "a.png" adds the line "DiffuseTexture: a.png".
            /// </summary>
            static StringBuilder Append(string header, string value, ref StringBuilder sb)
            {
                if (value != null)
                {
                    // The initial capacity of 128 is only a starting size, and the builder grows
                    // past it when needed.
                    if (sb == null)
                        sb = new StringBuilder(128);
                    sb.Append(header);
                    sb.Append(value);
                    sb.Append(Environment.NewLine);
                }
                // The builder is returned and is also written back through ref, and the callers
                // rely only on the ref.
                return sb;
            }
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="m">material</param>
            public MaterialMV(ObjectMaterial m)
            {
                Material = m;
                // Starting from null lets Textures end up null when no line was added.
                StringBuilder sb = null;
                Append("IlluminationModel: ", m.IlluminationModel.ToString(), ref sb);
                Append("DiffuseTexture: ", m.DiffuseTexture, ref sb);
                Append("AmbientTexture: ", m.AmbientTexture, ref sb);
                Append("EmissiveTexture: ", m.EmissiveTexture, ref sb);
                Append("SpecularTextureMap: ", m.SpecularTextureMap, ref sb);
                Append("SpecularHighlightTextureMap: ", m.SpecularHighlightTextureMap, ref sb);
                Append("AlphaTextureMap: ", m.AlphaTextureMap, ref sb);
                Append("BumpTextureMap: ", m.BumpTextureMap, ref sb);
                Append("DisplacemenTextureMap: ", m.DisplacemenTextureMap, ref sb);
                Append("StencilDecalTextureMap: ", m.StencilDecalTextureMap, ref sb);
                Append("IndexOfRefraction: ", m.IndexOfRefraction.ToString(), ref sb);
                Append("BumpTextureMap: ", m.BumpTextureMap, ref sb);
                // Textures holds one "name: value" line per non-null property, in the order of the
                // calls above.
                Textures = sb != null ? sb.ToString() : null;
            }

            /// <summary>
            /// Update material list. WPF will be notified of changes.
            /// </summary>
            /// <param name="list">material list</param>
            /// <param name="root">the root node of the render tree</param>
            public static void UpdateMaterialList(ObservableCollection<MaterialMV> list, RenderTargetProxy root)
            {
                // Keying the existing wrappers by their material lets a material that was already
                // listed keep its wrapper, so bound list items stay in place instead of being
                // replaced.
                Dictionary<ObjectMaterial, MaterialMV> map = new Dictionary<ObjectMaterial, MaterialMV>();
                foreach(var v in list)
                {
                    map[v.Material] = v;
                }

                // The tick count acts as a stamp for this pass: every wrapper reached now gets Tag
                // = mark, and any wrapper left with another Tag was not reached. For example, a
                // wrapper stamped 5000 in an earlier pass, met in a pass with mark 9000, gets Used
                // reset to 0, its Tag set to 9000 and Used set to 1. A second mesh sharing that
                // material then raises Used to 2.
                int mark = Environment.TickCount;
                // Passing false leaves out the root proxy, so only its descendants are counted.
                root.EnumChildren((RenderTargetProxy c) =>
                    {
                        // Nodes without a mesh, or with a mesh that has no material, add nothing
                        // to the counts.
                        if (c.Target.DataOrigin is Mesh mesh)
                        {
                            ObjectMaterial mat = mesh.Material;
                            if (mat != null)
                            {
                                MaterialMV mmv;
                                if (!map.TryGetValue(mat, out mmv))
                                {
                                    mmv = new MaterialMV(mat);
                                    map[mat] = mmv;
                                    list.Add(mmv);
                                }
                                // Used is reset only on the first hit in this pass, so it counts
                                // how many meshes share the material in this pass alone.
                                if (mmv.Tag != mark)
                                    mmv.Used = 0;
                                mmv.Tag = mark;
                                mmv.Used++;
                            }
                        }
                        return true;
                    }, false);

                //remove unused
                for (int i = 0; i < list.Count;)
                {
                    // The index moves on only when an item is kept, because RemoveAt shifts the
                    // next item into slot i. Each removal raises a collection change for the bound
                    // list.
                    if (list[i].Tag != mark)
                        list.RemoveAt(i);
                    else
                        i++;
                }
            }
        }

        /// <summary>
        /// view data structure for the treenode
        /// </summary>
        public class RenderTargetProxy : NotifyPropertyChangedBase
        {
            /// <summary>
            /// delegate to call on each child
            /// </summary>
            /// <param name="c"></param>
            /// <returns></returns>
            public delegate bool EnumChildDelegate(RenderTargetProxy c);

            /// <summary>
            /// node of "component" in the render tree
            /// </summary>
            public IRenderTarget Target { get; private set; }

            /// <summary>
            /// parent node
            /// </summary>
            public RenderTargetProxy Parent { get; private set; }

            /// <summary>
            /// child node
            /// </summary>
            public ObservableCollection<RenderTargetProxy> Children { get; private set; }

            /// <summary>
            /// This backs the tree view's own selection state, which is separate from the selection
            /// stored in the render target.
            /// </summary>
            private bool _isSelected;
            /// <summary>
            /// WPF data binding - is item selected by the user in the treeview
            /// </summary>
            public bool IsSelected
            {
                get { return _isSelected; }
                set
                {
                    // The guard stops repeated change notifications when the bound control writes
                    // back the same value.
                    if (_isSelected != value)
                    {
                        _isSelected = value;
                        NotifyPropertyChanged("IsSelected");
                    }
                }
            }

            /// <summary>
            /// This mirrors bit CustomState2 of the render target, and the rest of the window
            /// treats that bit as "selected".
            /// </summary>
            private bool _isDataObjectSelected;
            /// <summary>
            /// WPF data binding - is the data object selected by "custom state"
            /// </summary>
            public bool IsDataObjectSelected
            {
                get { return _isDataObjectSelected; }
                set
                {
                    if (_isDataObjectSelected != value)
                    {
                        _isDataObjectSelected = value;
                        NotifyPropertyChanged("IsDataObjectSelected");
                        // The bit is written through to the render target, so the render side sees
                        // the same selection that the tree shows.
                        if (!_isDataObjectSelected)
                            Target.CustomState &= ~(long)EntityFlags.Reserved.CustomState2;
                        else
                            Target.CustomState |= (long)EntityFlags.Reserved.CustomState2;
                    }
                }
            }

            /// <summary>
            /// This mirrors bit CustomState1 of the render target, and the rest of the window
            /// treats that bit as "hidden".
            /// </summary>
            private bool _isDataObjectHidden;
            /// <summary>
            /// WPF data binding - is the data object visible
            /// </summary>
            public bool IsDataObjectHidden
            {
                get { return _isDataObjectHidden; }
                set
                {
                    if (_isDataObjectHidden != value)
                    {
                        _isDataObjectHidden = value;
                        NotifyPropertyChanged("IsDataObjectHidden");

                        // Hiding sets CustomState1 on the render target and showing clears it,
                        // while the other bits are left untouched.
                        if (!_isDataObjectHidden)
                            Target.CustomState &= ~(long)EntityFlags.Reserved.CustomState1;
                        else
                            Target.CustomState |= (long)EntityFlags.Reserved.CustomState1;
                    }
                }
            }

            /// <summary>
            /// WPF data binding - data object name
            /// </summary>
            public string Name
            {
                // The getter returns null when the node has no data object. The setter does
                // nothing in that case or when the name is unchanged, so no notification is raised
                // for those writes.
                get { return Target.DataOrigin?.Name; }
                set {  if (Target.DataOrigin != null && Target.DataOrigin.Name != value) { Target.DataOrigin.Name = value; NotifyPropertyChanged("Name"); }; } 
            }

            /// <summary>
            /// constructor
            /// </summary>
            /// <param name="target">render target</param>
            /// <param name="parent">parent node</param>
            public RenderTargetProxy(IRenderTarget target, RenderTargetProxy parent)
            {
                // A target is required because every property and search on a proxy dereferences
                // Target.
                if (target == null)
                    throw new ArgumentNullException("target");
                Target = target;
                Parent = parent;
                // The backing fields are set directly, not through the properties, so building a
                // proxy neither raises notifications nor writes back to CustomState.
                _isDataObjectSelected = (Target.CustomState & (long)EntityFlags.Reserved.CustomState2) != 0;
                _isDataObjectHidden = (Target.CustomState & (long)EntityFlags.Reserved.CustomState1) != 0;
            }

            /// <summary>
            /// build a tree
            /// </summary>
            /// <param name="target">the render target, might be the "root" of the render tree </param>
            /// <param name="parent">parent proxy node</param>
            /// <returns>the proxy node built</returns>
            public static RenderTargetProxy BuildTree(IRenderTarget target, RenderTargetProxy parent)
            {
                // Builds the proxies depth-first with each parent link set. A target whose
                // Children is null gets a null Children collection, while an empty collection
                // gives an empty one, so every walk checks for null. The result is a snapshot:
                // later changes to the render tree show up only through Delete or a full reload.
                RenderTargetProxy me = new RenderTargetProxy(target, parent);
                if (target.Children != null)
                {
                    me.Children = new ObservableCollection<RenderTargetProxy>();
                    foreach (var child in target.Children)
                    {
                        me.Children.Add(BuildTree(child, me));
                    }
                }
                return me;
            }

            /// <summary>
            /// search tree, find item by ISpatialObject
            /// </summary>
            /// <param name="root">where to start</param>
            /// <param name="data">the ISpatialObject instance to search</param>
            /// <returns>the RenderTargetProxy node found</returns>
            public static RenderTargetProxy FindChildByData(RenderTargetProxy root, ISpatialObject data)
            {
                // Depth-first, parent before children, and the first node whose data object is the
                // same reference wins. A match in one branch ends the search of its siblings.
                RenderTargetProxy ret = null;
                if (root.Target.DataOrigin == data)
                    ret = root;
                else if (root.Children != null)
                {
                    foreach (RenderTargetProxy child in root.Children)
                    {
                        ret = FindChildByData(child, data);
                        if (ret != null)
                            break;
                    }
                }
                return ret;
            }

            /// <summary>
            /// search tree, find proxy item by render target instance
            /// </summary>
            /// <param name="root">where to start</param>
            /// <param name="rt">the render target to search</param>
            /// <returns>the RenderTargetProxy node found</returns>
            public static RenderTargetProxy FindChildByRenderTarget(RenderTargetProxy root, IRenderTarget rt)
            {
                // Uses the same preorder search as FindChildByData, but compares the render target
                // reference.
                RenderTargetProxy ret = null;
                if (root.Target == rt)
                    ret = root;
                else if (root.Children != null)
                {
                    foreach(RenderTargetProxy child in root.Children)
                    {
                        ret = FindChildByRenderTarget(child, rt);
                        if (ret != null)
                            break;
                    }
                }
                return ret;
            }

            /// <summary>
            /// delete the associated view object and data object
            /// </summary>
            internal void Delete()
            {
                // Nothing happens for a data object without a parent. Parent and Parent.Children
                // are used without checks, so this method relies on a proxy with such data having
                // a parent proxy that has children.
                if (Target.DataOrigin.Parent != null)
                {
                    // Both links are cut first: the render child from its render parent, then the
                    // data child from its data parent. After that the proxy leaves the bound
                    // collection so the tree view updates, and disposal comes last.
                    Parent.Target.RemoveChild(Target);
                    Target.DataOrigin.Parent.RemoveChild(Target.DataOrigin);

                    Parent.Children.Remove(this);
                    Target.DataOrigin.Dispose();
                    Target.Dispose();
                }
            }

            /// <summary>
            /// apply an operation (enumeration) on all child nodes
            /// </summary>
            /// <param name="handler">enumeration delegate</param>
            /// <param name="includeSelf">true to apply the delegate on this node too</param>
            /// <returns>true if all nodes have been enumerated; false if enumeration has been cut</returns>
            public bool EnumChildren(EnumChildDelegate handler, bool includeSelf)
            {
                // Walks parent before children. A handler returning false stops the whole walk,
                // because each level returns false at once. includeSelf affects only the starting
                // node, since descendants are always visited with true.
                if (includeSelf && !handler(this))
                    return false;
                if (Children != null)
                {
                    foreach (RenderTargetProxy child in Children)
                    {
                        if (!child.EnumChildren(handler, true))
                            return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// help keyword based on xml
        /// </summary>
        public string HelpKeyword
        {
            get
            {
                return "Vizualization3D";
            }
        }

        /// <summary>
        /// list of materials
        /// </summary>
        public IEnumerable<MaterialMV> Materials { get { return _allMaterials; } }

        /// <summary>
        /// The material list is refilled in place by UpdateMaterialList, so its bindings stay
        /// attached across reloads.
        /// </summary>
        private ObservableCollection<MaterialMV> _allMaterials = new ObservableCollection<MaterialMV>();

        /// <summary>
        /// The tool control owning this window
        /// </summary>
        private Visualization3DToolControl _owner;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="owner">the tool control owning this window</param>
        public TreeViewWindow(Visualization3DToolControl owner)
        {
            // InitializeComponent has to run before LoadData, because LoadData sets ItemsSource on
            // the named tree controls.
            _owner = owner;
            this.InitializeComponent();

            LoadData();
            // Removing each handler before adding it keeps this instance subscribed once per
            // event, and the Closed handler removes both so the tool no longer calls into a closed
            // window.
            _owner.ToolInstance.RobotLoaded -= OnRobotLoaded;
            _owner.ToolInstance.RobotLoaded += OnRobotLoaded;
            _owner.ToolInstance.PreUnloadRobot -= OnPreUnloadLoaded;
            _owner.ToolInstance.PreUnloadRobot += OnPreUnloadLoaded;
            this.Closed += delegate
            {
                _owner.ToolInstance.RobotLoaded -= OnRobotLoaded;
                _owner.ToolInstance.PreUnloadRobot -= OnPreUnloadLoaded;
            };
        }

        private void LoadData()
        {
            // Duplicates are marked before the proxies are built, so the brush converter already
            // sees the flag when the nodes are first bound.
            var rt = _owner.ToolInstance.Engine.RenderRoot;
            CheckDuplicatedNodes(rt);

            // The root is wrapped in a one-element array because ItemsSource needs a collection,
            // which makes the root the single top item.
            _treeViewRoot = RenderTargetProxy.BuildTree(rt, null);
            __treeView.ItemsSource = new RenderTargetProxy[] { _treeViewRoot };

            // The data tree is filled only when the render root has no data object of its own, and
            // then it shows the first child that has one. Otherwise the data tree keeps whatever
            // it had before.
            if (rt.DataOrigin == null && rt.HasChildren)
            {
                IRenderTarget child = rt.Children.FirstOrDefault(x => x.DataOrigin != null);
                if (child != null)
                {
                    _treeDataRoot = child.DataOrigin;
                    __treeData.ItemsSource = new ISpatialObject[] { child.DataOrigin };
                }
            }
            // The material list is refreshed last, because it walks the proxy tree built just
            // above.
            MaterialMV.UpdateMaterialList(_allMaterials, _treeViewRoot);
        }

        private void UnloadData()
        {
            // Dropping the references and the item sources keeps the views from holding on to
            // objects of the robot that is about to be unloaded.
            _allMaterials.Clear();
            _treeDataRoot = null;
            __treeData.ItemsSource = null;

            _treeViewRoot = null;
            __treeView.ItemsSource = null;
        }

        /// <summary>
        /// This runs before the robot is unloaded, so the views let go of its objects first.
        /// </summary>
        private void OnPreUnloadLoaded(object sender, EventArgs e)
        {
            UnloadData();
        }

        /// <summary>
        /// A newly loaded robot gets a complete rebuild of both trees and of the material list.
        /// </summary>
        private void OnRobotLoaded(object sender, EventArgs e)
        {
            LoadData();
        }

        /// <summary>
        /// mark the nodes that occur more than once in the render tree
        /// </summary>
        /// <param name="root">the root node</param>
        /// <returns>true if duplicated nodes were found</returns>
        public static bool CheckDuplicatedNodes(IRenderTarget root)
        {
            // Visits the (parent, child) pairs given by TraverseNode. The first visit of a target
            // clears the duplicate bit and records the target, and any later visit sets the bit.
            // Because the bit lives on the shared instance, every place where that target appears
            // shows the crimson brush. For example, a target under two parents is cleared on the
            // first visit and flagged on the second, and the method returns true.
            bool hasDuplicates = false;
            HashSet<IRenderTarget> InUse = new HashSet<IRenderTarget>();
            EngineBase.TraverseNode(root, (IRenderTarget p, IRenderTarget c) =>
            {
                if (InUse.Contains(c))
                {
                    c.CustomState = c.CustomState | s_flagDuplicate;
                    hasDuplicates = true;
                }
                else
                {
                    c.CustomState = c.CustomState & ~s_flagDuplicate;
                    InUse.Add(c);
                }
                return true;
            });
            return hasDuplicates;
        }
        internal void ToggleItemCustomState(IRenderTarget data, EntityFlags.Reserved state)
        {
            // Flips the selected bit or the hidden bit of the matching proxy and then selects that
            // proxy in the tree view. A state other than these two only selects it, and a target
            // with no proxy is ignored.
            var me = RenderTargetFrom(data);
            if (me != null)
            {
                if (state == EntityFlags.Reserved.CustomState2)
                    me.IsDataObjectSelected = !me.IsDataObjectSelected;
                if (state == EntityFlags.Reserved.CustomState1)
                    me.IsDataObjectHidden = !me.IsDataObjectHidden;

                me.IsSelected = true;
            }
        }
        /// <summary>
        /// Walks only containers that already exist: ContainerFromIndex gives null for items whose
        /// container was never generated, so those items and their subtrees are skipped. An item is
        /// chosen by IsDataObjectSelected, not by tree view selection, and all levels add to the
        /// one shared list.
        /// </summary>
        static List<TreeViewItem> GetSelectedTreeViewItems(ItemsControl parentItem, bool includeCollapsedItems, 
        List<TreeViewItem> itemList = null)
        {
            if (itemList == null) itemList = new List<TreeViewItem>();
            for (int i = 0; i < parentItem.Items.Count; i++)
            {
                if (parentItem.ItemContainerGenerator.ContainerFromIndex(i) is TreeViewItem tvi)
                {
                    if (tvi.DataContext is RenderTargetProxy rtp && rtp.IsDataObjectSelected)
                    { itemList.Add(tvi); }
                    if (includeCollapsedItems || tvi.IsExpanded)
                        GetSelectedTreeViewItems(tvi, includeCollapsedItems, itemList);
                }
            }
            return itemList;            
        }
        /// <summary>
        /// Turns the chosen items into their meshes and skips any item without one, so the result
        /// can be shorter than the input.
        /// </summary>
        private List<ISpatialObject> GetSelectedMeshes(TreeView tv, List<TreeViewItem> selected)
        {
            List<ISpatialObject> meshes = new List<ISpatialObject>();
            if (selected != null)
            {
                foreach (TreeViewItem treeViewItem in selected)
                {
                    Mesh mesh = MeshFromItem(treeViewItem);
                    if (mesh != null)
                        meshes.Add(mesh);
                }
            }
            return meshes;
        }
        /// <summary>
        /// An item from the data tree carries the mesh itself, while an item from the render tree
        /// carries a proxy whose data object may be a mesh. Any other item gives null.
        /// </summary>
        private static Mesh MeshFromItem(TreeViewItem item)
        {
            Mesh me = null;
            if (item.DataContext is Mesh mesh)
                me = mesh;
            else
            {
                if (item.DataContext is RenderTargetProxy rtp && rtp.Target.DataOrigin is Mesh mesh2)
                    me = mesh2;
            }
            return me;
        }

        /// <summary>
        /// get this tree node for the item
        /// </summary>
        /// <param name="item">item in the treeview, whose DataContext is either RenderTargetProxy or an ISpatialObject instance</param>
        /// <returns>the RenderTargetProxy instance</returns>
        private RenderTargetProxy RenderTargetFromItem(TreeViewItem item)
        {
            // For an item from the data tree, the proxy is found by searching the whole proxy tree
            // for the same data object. Null means no proxy wraps it.
            RenderTargetProxy me = null;
            if (item.DataContext is RenderTargetProxy rtp)
                me = rtp;
            else
            {
                if (item.DataContext is ISpatialObject so)
                    me = RenderTargetProxy.FindChildByData(_treeViewRoot, so);
            }
            return me;
        }

        /// <summary>
        /// get this tree node for the data item
        /// </summary>
        /// <param name="data">data to search for</param>
        /// <returns>the RenderTargetProxy instance</returns>
        public RenderTargetProxy RenderTargetFromDataItem(ISpatialObject data)
        {
            // Returns null when no proxy in the tree wraps the given data object.
            return RenderTargetProxy.FindChildByData(_treeViewRoot, data);
        }

        /// <summary>
        /// Find the tree node by render target instance
        /// </summary>
        /// <param name="rt">render target to search for</param>
        /// <returns>the RenderTargetProxy instance</returns>
        public RenderTargetProxy RenderTargetFrom(IRenderTarget rt)
        {
            // Returns null when the render target is not part of the proxy tree, and
            // ToggleItemCustomState then does nothing.
            return RenderTargetProxy.FindChildByRenderTarget(_treeViewRoot, rt);
        }

        /// <summary>
        /// Ask the user how to treat selected items that are hidden
        /// </summary>
        /// <param name="title"></param>
        /// <param name="sender"></param>
        /// <returns>true to include hidden items; false to skip hidden items; null if the user cancels</returns>
        private bool? AskOnSelectedHidden(string title, object sender)
        {
            // Counts nodes that are both selected and hidden, leaving out the root. With none, it
            // returns true, because including hidden items then changes nothing. The first button
            // is the default and means skip (false), the second means include (true), and any
            // other result, such as Cancel, gives null.
            int countHidden = 0;
            this._treeViewRoot.EnumChildren((RenderTargetProxy c) =>
            {
                if (c.IsDataObjectSelected && c.IsDataObjectHidden)
                    countHidden++;
                return true;
            }, false);
            if (countHidden > 0)
            {
                var result = MPMessageBox.Show(MPMessageBox.Outlook.Default, sender, title, 
                    $"{countHidden} items are selected and hidden. How to proceed?",
                             new string[] { "Skip hidden", "Include hidden", "Cancel" }, Pelrorix.Windows.Controls.TaskDialogResult.CommandButton1, true);
                if (result == Pelrorix.Windows.Controls.TaskDialogResult.CommandButton1)
                    return false;
                else if (result == Pelrorix.Windows.Controls.TaskDialogResult.CommandButton2)
                    return true;
                return null;
            }
            return true;
        }

        /// <summary>
        /// event handler: delete mesh item and the tree node
        /// </summary>
        /// <param name="sender">data source</param>
        /// <param name="e">arguments</param>
        private void OnDeleteMeshes_Clicked(object sender, RoutedEventArgs e)
        {
            // The null-pattern test goes ahead only when the user did not cancel, and "including"
            // holds the choice.
            if (AskOnSelectedHidden("Delete selected", sender) is bool including)
            {
                TreeView tv = __treeView;
                if ((sender is DependencyObject))
                {
                    // Collapsed branches are included, but only items whose containers exist are
                    // seen, and a mesh is deleted only if it has a data parent. This is the same
                    // condition Delete checks before it does anything.
                    var selected = GetSelectedTreeViewItems(tv, true);
                    for (int i = 0; i < selected.Count; i++)
                    {
                        var treeViewItem = selected[i];
                        if (MeshFromItem(treeViewItem)?.Parent != null)
                        {
                            var rtProxy = RenderTargetFromItem(treeViewItem);
                            if (rtProxy != null)
                            {
                                if (including || !rtProxy.IsDataObjectHidden)
                                    rtProxy.Delete();
                            }
                        }
                    }
                }
            }
        }

        private void OnHideSelected_Clicked(object sender, RoutedEventArgs e)
        {
            // Hides every selected node except the root, without asking, because hiding a node
            // that is already hidden changes nothing.
            _treeViewRoot.EnumChildren(c =>
            {
                if (c.IsDataObjectSelected)
                    c.IsDataObjectHidden = true;
                return true;
            }, false);
        }
        private void OnJoinMeshes_Clicked(object sender, RoutedEventArgs e)
        {
            var tv = __treeView;
            if (sender is DependencyObject)
            {
                // Only mesh nodes count, and fewer than two leaves everything unchanged. The first
                // one in tree order receives the others. Each mesh that joins successfully stays
                // in l so it is deleted afterwards, while a failed one is logged and dropped from
                // l so it survives. For example, with A, B and C selected and B failing, A absorbs
                // C, C is deleted, B remains and B's message is shown.
                if (AskOnSelectedHidden("Union selected", sender) is bool includeHidden)
                {
                    var selected = GetSelectedTreeViewItems(tv, true);

                    List<RenderTargetProxy> l = new List<RenderTargetProxy>(selected.Count);
                    foreach (TreeViewItem tvi in selected)
                    {
                        if (RenderTargetFromItem(tvi) is RenderTargetProxy mesh && mesh.Target.DataOrigin is Mesh)
                        {
                            if (includeHidden || !mesh.IsDataObjectHidden)
                                l.Add(mesh);
                        }
                    }
                    if (l.Count < 2)
                        return;

                    RenderTargetProxy first = l[0];
                    l.RemoveAt(0);

                    List<Tuple<Mesh,string>> failures = new List<Tuple<Mesh,string>>();
                    for (int i = 0; i < l.Count;)
                    {
                        Mesh second = (Mesh)l[i].Target.DataOrigin;
                        string msg = null;
                        // Join receives the second mesh and the message by ref. A false result
                        // means the second mesh was not merged, and msg holds the reason.
                        if (((Mesh)first.Target.DataOrigin).Join(ref second, ref msg))
                        {
                            i++;
                            continue;
                        }
                        failures.Add(new Tuple<Mesh,string>(second, msg));
                        l.RemoveAt(i);
                    }
                    foreach(RenderTargetProxy rtp in l)
                    {
                        rtp.Delete();
                    }

                    // The merged geometry lives only in the data object until its render objects
                    // are destroyed and rebuilt.
                    first.Target.DestroyRenderObjects();
                    first.Target.BuildRenderObjects();

                    if (failures.Count > 0)
                    {
                        // Each failure becomes one line in the error text, with the mesh name in
                        // bold followed by its message.
                        TextBlock tb = new TextBlock()
                        {
                            VerticalAlignment = VerticalAlignment.Stretch,
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                        };

                        foreach(var ver in failures)
                        {
                            tb.Inlines.Add(new Run(ver.Item1.Name) { FontWeight = FontWeights.Bold });
                            tb.Inlines.Add(new Run(String.Format(" : {0}", ver.Item2)));
                            tb.Inlines.Add(new LineBreak());
                        }

                        MPMessageBox.Show(MPMessageBox.Outlook.Default, sender, "Join errors",  tb, true);
                    }
                    // The refresh comes after the deletions, so a material whose last meshes were
                    // merged away drops out of the list.
                    MaterialMV.UpdateMaterialList(_allMaterials, _treeViewRoot);
                }
            }
        }

        internal EditPickPart PickMode
        {
            // This is backed by PickModeProperty, so setting it runs OnPickMode_Changed.
            get { return (EditPickPart)GetValue(PickModeProperty); }
            set { SetValue(PickModeProperty, value); }
        }

        private static void OnPickMode_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var me = (TreeViewWindow)d;
        }

        void OnPickSelect_Click(object sender, RoutedEventArgs e)
        {
            // Acts as a toggle: with no pick mode on the mode stack, one is started for the left
            // button with this window as its target. If one is already running, it is ended. In
            // both cases PickMode receives that mode.
            EditPickPart mode = (EditPickPart)(_owner.Navigator.ModeManager.FindFromTop(x => x is EditPickPart));

            if (mode == null)
            {
                mode = new EditPickPart(_owner.Navigator, System.Windows.Input.MouseButton.Left, this, false);
                mode.ScreenTip = "Click + SHIFT = Select, Click + CTRL = Hide";
                _owner.Navigator.ModeManager.StartMode(mode);
            }
            else
            {
                mode.End(false);   //do not allow tool bubbles
            }
            PickMode = mode;
        }

        private void OnBatchRename_Clicked(object sender, RoutedEventArgs e)
        {
            if (AskOnSelectedHidden("Rename selected", sender) is bool includingHidden)
            {
                NameDialog nd = new NameDialog("Name template", (object s, string n) =>
                    {
                        // A name made of nothing or only spaces is rejected with this message, so
                        // the dialog cannot confirm an empty template.
                        if (string.IsNullOrWhiteSpace(n))
                            return "Name cannot be empty or space";
                        return null;
                    })
                {
                    Title = "Batch rename",
                    CharacterCasing = CharacterCasing.Normal,
                    ItemTitle = string.Empty,
                    Footer = "An idex will be added after the name template",
                };
                if (MPSingletons.MainWindow.ShowChildDialog(sender as FrameworkElement, nd) != true)
                    return;

                // Groups every node with a data object by its current name (null counts as empty),
                // leaving out the root, and collects the selected nodes in tree order.
                Dictionary<string, List<RenderTargetProxy>>  nameMap = new Dictionary<string, List<RenderTargetProxy>>();
                List<RenderTargetProxy> sel = new List<RenderTargetProxy>();
                _treeViewRoot.EnumChildren((RenderTargetProxy c) =>
                {
                    if (c.Target.DataOrigin != null)
                    {
                        List<RenderTargetProxy> s;
                        string name = c.Target.DataOrigin.Name ?? string.Empty;
                        if (!nameMap.TryGetValue(name, out s))
                        {
                            s = new List<RenderTargetProxy>();
                            nameMap[name] = s;
                        }
                        s.Add(c);
                        if (c.IsDataObjectSelected)
                            sel.Add(c);
                    }
                    return true;
                }, 
                false);

                // One counter runs across all items. A candidate "template + n" is used when no
                // node has that name yet, or when every node with that name is selected in the
                // tree view. For example, with template "Part" and an unselected node already
                // named "Part1", the first item is named "Part2" and the next one tries "Part3".
                int startingIndex = 1;
                foreach(RenderTargetProxy v in sel)
                {
                    // A skipped hidden item does not use up an index.
                    if (!includingHidden && v.IsDataObjectHidden)
                        continue;
                    string newName;
                    while (true)
                    {
                        newName = nd.ItemName + (startingIndex).ToString();
                        List<RenderTargetProxy> chk;
                        if (!nameMap.TryGetValue(newName, out chk))
                            break;
                        if (!chk.Any(x => !x.IsSelected))
                            break;
                        startingIndex++;
                    }
                    v.Name = newName;
                    startingIndex++;
                }
            }
        }

        private void OnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            Hyperlink hl = sender as Hyperlink;
            if (hl != null)
            {
                bool select = false;
                // Matching is case-insensitive, and any parameter other than "all" leaves select
                // false, so it deselects.
                switch (hl.CommandParameter.ToString().ToLower())
                {
                    case "all":
                        select = true;
                        break;
                    case "none":
                        select = false;
                        break;
                }

                _treeViewRoot.EnumChildren((RenderTargetProxy c) =>
                {
                    // Only nodes with a data object are changed, and the root is left out because
                    // includeSelf is false.
                    if (c.Target.DataOrigin != null)
                        c.IsDataObjectSelected = select;
                    return true;
                }, false);
            }
        }
        private void OnShowAll_Click(object sender, RoutedEventArgs e)
        {
            Hyperlink hl = sender as Hyperlink;
            if (hl != null)
            {
                bool show = false;
                // "all" shows every node, while "none" or any other parameter hides them, since
                // each node is set to hidden = !show.
                switch (hl.CommandParameter.ToString().ToLower())
                {
                    case "all":
                        show = true;
                        break;
                    case "none":
                        show = false;
                        break;
                }

                _treeViewRoot.EnumChildren((RenderTargetProxy c) =>
                {
                    // Nodes without a data object and the root keep their hidden state.
                    if (c.Target.DataOrigin != null)
                        c.IsDataObjectHidden = !show;
                    return true;
                }, false);
            }
        }

        private void OnSelectByMaterial_Click(object sender, RoutedEventArgs e)
        {
            // Takes the material wrapper from the data context of the clicked element. Nothing
            // happens if there is none.
            MaterialMV mmv = sender.GetDataContext<MaterialMV>();
            if (mmv != null)
            {
                // This replaces the whole selection: meshes with this exact material are selected,
                // and every other node, meshes included, is deselected.
                _treeViewRoot.EnumChildren((RenderTargetProxy c)=>
                {
                    if (c.Target.DataOrigin is Mesh mesh)
                    {
                        c.IsDataObjectSelected = (mesh.Material == mmv.Material);
                    }
                    else
                        c.IsDataObjectSelected = false;
                    return true;
                },
                false);
            }
        }

        private void OnTransform_Clicked(object sender, RoutedEventArgs e)
        {
            var dlg = new TransformWindow();
            if (MPSingletons.MainWindow.ShowChildDialog(sender as FrameworkElement, dlg) == true)
            {
                // Yaw turns about Y, pitch about X and roll about Z, so the Y, X and Z angles
                // are passed in that order; degrees are turned into radians first.
                var rotation = DQuaternion.RotationYawPitchRoll(
                    DMathUtil.DegreesToRadians(dlg.RotationY),
                    DMathUtil.DegreesToRadians(dlg.RotationX),
                    DMathUtil.DegreesToRadians(dlg.RotationZ));

                // Scale 1, the rotation and the translation are combined into one affine matrix,
                // which is applied to every chosen object.
                var transform = DMatrix.AffineTransformation(1, rotation,
                        new DVector3(dlg.TranslationX, dlg.TranslationY, dlg.TranslationZ));

                List<TreeViewItem> selected = GetSelectedTreeViewItems(__treeView, true);
                if (selected.Count == 0)
                    return;

                // includeHidden stays false here, so selected hidden items are never transformed,
                // and the user is not asked about them.
                bool includeHidden = false;
                List<RenderTargetProxy> l = new List<RenderTargetProxy>(selected.Count);
                foreach (TreeViewItem tvi in selected)
                {
                    // Only nodes whose data object can be edited are collected, so other selected
                    // nodes are skipped.
                    if (RenderTargetFromItem(tvi) is RenderTargetProxy rtp && rtp.Target.DataOrigin is IEditableSpatialObject eso)
                    {
                        if (includeHidden || !rtp.IsDataObjectHidden)
                            l.Add(rtp);
                    }
                }
                foreach(var v in l)
                {
                    if (v.Target.DataOrigin is IEditableSpatialObject ieso)
                    {
                        // The geometry is changed in place, then the render objects are destroyed
                        // and rebuilt so the view shows the new shape.
                        ieso.TransformGeometry(transform);
                        v.Target.DestroyRenderObjects();
                        v.Target.BuildRenderObjects();
                    }
                }
            }
        }
    }
}
