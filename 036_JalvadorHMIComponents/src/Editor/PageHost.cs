/*
 * Wraps the page control, created by reflection, in a container ControlHost so that nested hosts
 * can live inside it. BackColor and BindingRefreshPeriod are read and written through PropertyInfo
 * objects cached from the control's runtime type. The page size is stored in ContentBounds.
 * Initialize loads a TGDData in a fixed order: member hosts, template defaults, page values,
 * styles, variables, child hosts, and finally descriptor values. ResolveGroups gives a set of
 * hosts fresh group IDs wherever they share a group with hosts outside that set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Jalvador.BaseLib;
using Jalvador.TGDLib;
using System.Drawing;
using System.Reflection;
using System.Xml.Schema;
using Jalvador.HMIComponents.Editor;

namespace Jalvador.HMIComponents.Editor
{
    /// <summary>
    /// Invisible ControlHost that hosts the Page control's content.
    /// Wrapping the content inside a host allows recursive containers (group, canvas, tabs...).
    /// In the HMIEditor, host is named "Page"
    /// </summary>
    public class PageHost : ControlHost, INamed
    {
        /// <summary>
        /// Group collection belonging to this page, created with the host and never replaced.
        /// </summary>
        public GroupCollection Groups { get; } = new GroupCollection();

        /// <summary>
        /// Looked up by name on the page control's runtime type in the constructor and reused by
        /// the accessors below.
        /// </summary>
        PropertyInfo _piBackColor;
        PropertyInfo _piBindingRefreshPeriod;
        Version _designerVersion;

        /// <summary>
        /// Fixed name that the constructor passes to the base host.
        /// </summary>
        public const string HostName = "Page_host{3FA02AE3-65F9-4E17-9023-2375AEA47AF8}";

        #region Constructor and properties
        /// <summary>
        /// Private constructor; code outside the class gets instances through Create. The type's
        /// full name is passed to the base along with the control.
        /// </summary>
        PageHost(HMIEditor editor, object pageControl)
            : base(editor, pageControl, HostName, null, pageControl.GetType().FullName)
        {
            this.PageSize = TGDData.DefaultSize;
            this.AllowedVisualEffects &= ~(VisualEffect.Color | VisualEffect.Content | VisualEffect.Font);
            _piBackColor = pageControl.GetType().GetProperty("BackColor");
            _piBindingRefreshPeriod = pageControl.GetType().GetProperty("BindingRefreshPeriod");            
            // Both cached PropertyInfo objects are looked up once, here, and every later get or
            // set of the page properties reflects through them.
            _piBindingRefreshPeriod = pageControl.GetType().GetProperty ("BindingRefreshPeriod");
        }

        public static PageHost Create(HMIEditor editor)
        {
            // Returns null in design mode, so callers of Create must handle a null host.
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(editor))
                return null;
            // The page control type is resolved by name and instantiated through its parameterless
            // constructor.
            object pageControl = Activator.CreateInstance(LoadedAssembly.ResolveType(null, "Jalvador.HMIComponents.Editor.HMIEditorControl"));
            return new PageHost(editor, pageControl);
        }

        /// <summary>
        /// Converts property changes on the content into change notices for this wrapper's own
        /// property names. For example, a change to "Size" or "Bounds" raises PageSize, and a
        /// change to "BackColor" raises ContentBackColor.
        /// </summary>
        protected override void PropertyChangedDispatcher(object sender, PropertyDescriptor propertyInfo, object oldValue, object newValue)
        {
            base.PropertyChangedDispatcher(sender, propertyInfo, oldValue, newValue);
            if (propertyInfo.Name == "Size" || propertyInfo.Name == "Bounds")
                NotifyPropertyChanged("PageSize");
            else if (propertyInfo.Name == "BackColor")
                NotifyPropertyChanged("ContentBackColor");
        }
        /// <summary>
        /// The name is always "Page", and the setter ignores any assigned value.
        /// </summary>
        public override string ContentName { get {return "Page"; } set{} }

        public Color ContentBackColor { get { return (System.Drawing.Color)_piBackColor.GetValue(Content); } set { _piBackColor.SetValue(Content, value); } }
        
        public Int32 BindingRefreshPeriod { get { return (Int32)_piBindingRefreshPeriod.GetValue(Content); } set { _piBindingRefreshPeriod.SetValue(Content, value); } }

        public Size PageSize
        {
            get
            {
                return ContentBounds.Size;
            }
            set
            {
                // Only the size changes; the location already in ContentBounds is kept. Assigning
                // the current size does nothing.
                Rectangle r = ContentBounds;
                if (r.Size != value)
                {
                    r.Size = value;
                    ContentBounds = r;
                }
            }
        }
        
        public override bool IsContainer { get { return true; } }

        public Version DesignerVersion
        {
            get { return _designerVersion; }
            set
            {
                // Notifies only when the version actually differs.
                if(_designerVersion != value)
                {
                    _designerVersion = value;
                    NotifyPropertyChanged(nameof(DesignerVersion));
                }
            }
        }

        #endregion

        public override ComponentDescriptor CreateDescriptor()
        {
            return CreateDescriptor<TGDData>();
        }

        internal void Initialize(PrivateTGT tgt, TGDData tgd)
        {
            InitMemberHosts(tgt);
            // Template defaults are applied before the TGD values below, so the page's stored
            // values replace any defaults they overlap.
            _editor.ApplyTGTDefaults(this);

            this.ContentBackColor = tgd.BackColor;
            this.BindingRefreshPeriod = tgd.BindingRefreshPeriod;
            this.PageSize = tgd.Size;
            this.DesignerVersion = tgd.DesignerVersion;

            Styles = tgd.Styles;
            // Variables are created before the child hosts are added.
            foreach (var varTgd in tgd.Variables)
            {
                this.CreateVariable(varTgd, _editor.Environment);
            }

            //Add hosts
            _editor.CreateAndAddControlHosts(tgd.Components, false, false);

            //Apply descriptor value after hosts have been created (since some might required containers to be created)
            HMIEditor.ApplyDescriptorValues(tgd, this, new HostsControlContext(_editor.Hosts.Select(h => h), _editor.Environment), true);
        }

        public override void Clear()
        {
            base.Clear();
            // After the base clear, the page goes back to the default size, as in the constructor.
            this.PageSize = TGDData.DefaultSize;
        }

        public string GenerateGroupId()
        {
            // Every call returns a new GUID string, so group IDs from separate calls don't
            // collide.
            return Guid.NewGuid().ToString();
        }
        /// <summary>
        /// Gives the hosts in forHosts new group IDs wherever a group is also used by a host
        /// outside the set. Groups used only inside the set keep their IDs. Each old ID maps to one
        /// new ID for the whole set, so hosts that shared a group still share one.
        /// </summary>
        public void ResolveGroups(IEnumerable<ControlHost> forHosts)
        {
            Dictionary<string, string> groupReplace = new Dictionary<string, string>();
            HashSet<ControlHost> hosts = new HashSet<ControlHost>();
            foreach (ControlHost item in forHosts)
            {
                // The set holds every host that HMIEditor.EnumHosts yields for each item, so
                // membership is checked against that expanded set.
                foreach (ControlHost h in HMIEditor.EnumHosts(item))
                {
                    hosts.Add(h);
                }
            }
            HMIEditor.WalkHosts(_editor.PageHost, h =>
            {
                // Hosts inside the set are skipped for marking, but the walk still continues into
                // their children.
                if (hosts.Contains(h))
                    return TraverseResult.Continue;
                for (int i = 0; i < h.GroupMembership.Count; ++i)
                    groupReplace[h.GroupMembership[i]] = null;
                return TraverseResult.Continue;
            });
            foreach (ControlHost h in hosts)
            {
                for (int i = 0; i < h.GroupMembership.Count; ++i)
                {
                    var groupid = h.GroupMembership[i];
                    string newGroupId;
                    // Example: A and B are in the set and belong to "g1", and C is outside it and
                    // also belongs to "g1". A then gets a new ID X, which is stored, and B reuses
                    // X. A group "g2" found only on A and B has no entry and stays "g2".
                    if (groupReplace.TryGetValue(groupid, out newGroupId))
                    {
                        if (newGroupId == null)
                        {
                            newGroupId = _editor.PageHost.GenerateGroupId();
                            groupReplace [groupid] = newGroupId;
                        }
                        h.GroupMembership[i] = newGroupId;
                    }
                }
            }
        }

        string INamed.Name
        {
            get
            {
                // The page's name with a colon appended.
                return _editor.Page.Name + ":";
            }
        }
    }
}
