/*
 * Keeps one labelled segment for each non-slave joint found in the owner's 3D robot visual, and
 * saves or restores the label layout as XML. SyncTree walks the render tree, removes segments
 * whose joint is gone and adds segments for new joints. It then rebuilds the parent links,
 * attaches axis maps from the tool's joint map and refreshes visibility. StoreLayout writes three
 * display flags plus each label's state, and LoadLayout reads them back, matching elements by
 * joint id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using Jalvador.Lib3D;
using Jalvador.Lib3D.Model;
using Jalvador.Lib3D.Render;
using Jalvador.PlugIns.Visualization3D.Modes;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.Visualization3D
{
    internal class StandardJointDisplay : JointDisplayT<StandardJointLabel>
    {
        Visualization3DToolControl _owner;

        /// <summary>
        /// Root element name; LoadLayout ignores any element with a different name.
        /// </summary>
        public const string _keyStandardJointDisplay = "StandardJointDisplay";

        const string _keyShowLabels = "ShowLabels";
        const string _keyShowHierarchy = "ShowHierarchy";
        const string _keyShowPointers = "ShowPointers";

        public StandardJointDisplay(Visualization3DToolControl owner) : base(owner.Navigator, owner.__canvas)
        {
            _owner = owner;
        }

        protected override void OnJointPropertyChanged(object sender, PropertyChangedEventArgs e)
        {

        }
        public override void SyncTree()
        {
            var rjs = new List<RenderJoint>(16);

            var cadRoboVisualRoot = _owner.GetCadRoboVisual();
            if (cadRoboVisualRoot != null)
            {
                // Collects render joints whose data origin is a Joint that is not a slave, in
                // traversal order.
                EngineBase.TraverseNode<RenderJoint>(cadRoboVisualRoot, (parent, rj) =>
                {
                    if (rj.DataOrigin is Joint joint)
                    {
                        if (!joint.SlaveJoint)
                        {
                            rjs.Add(rj);
                        }
                    }
                    return true;
                });

                var labels = rjs.ToArray();

                // A kept segment nulls its entry in labels, so only new joints get segments below;
                // segments for vanished joints are disposed. Example: labels [A,B,C] and segments
                // A,D give D removed and labels [null,B,C].
                foreach (var seg in _segments.ToArray())
                {
                    var index = Array.IndexOf(labels, seg.Label.DataSource);
                    if (index >= 0)
                    {
                        labels[index] = null;
                    }
                    else
                    {
                        RemoveAndDisposeSegment(seg);
                    }
                }

                var segs = new Segment[labels.Length];

                for (var i = 0; i < labels.Length; i++)
                {
                    if (labels[i] != null)
                    {
                        segs[i] = AddNewSegment(new StandardJointLabel(_owner, labels[i], cadRoboVisualRoot));
                    }
                }

                for (int i = 0; i < segs.Length; i++)
                {
                    if (segs[i] != null)
                    {
                        AddToHierarchy(segs[i]);
                    }
                }
            }
            else
            {
                // With no robot visual every segment is cleared, and rjs stays empty for the steps
                // below.
                Clear();
            }

            // Parents are reset and rebuilt from the current tree. A segment whose joint has no
            // collected parent keeps a null parent.
            _segments.ForEach(item => item.Parent = null);

            var joints = new List<Joint>(rjs.Select((RenderJoint x) => x.DataOrigin as Joint));

            foreach (var segment in _segments)
            {
                var joint = (Joint)segment.Label.JointVisual.DataOrigin;

                // Each label gets its joint's axis map, mapped against all collected joints.
                var axisMap = _owner.ToolInstance.JointMap.GetOrCreateAxisMap(joint);
                axisMap.MapJoint(joints);
                segment.Label.AxisMap = axisMap;

                // The parent is the collected render joint that has this joint visual as a child.
                // Its segment becomes the parent, or null if it has none.
                var parentJoint = rjs.FirstOrDefault(x => x.HasChild(segment.Label.JointVisual));
                if (parentJoint != null)
                {
                    var parentLabel = _segments.FirstOrDefault(x => x.Label.DataSource == parentJoint);
                    if (segment.Parent != parentLabel)
                    {
                        segment.Parent = parentLabel;
                    }
                }
            }

            UpdateSegmentVisibility();
        }

        public XElement StoreLayout()
        {
            // Label state is stored relative to the canvas's current size with zero padding.
            var canvasSize = new Size(_owner.__canvas.ActualWidth, _owner.__canvas.ActualHeight);
            var containerPadding = new Thickness(0.0);

            var xml = new XElement(_keyStandardJointDisplay,
                new XAttribute(_keyShowLabels, DisplayLabels),
                new XAttribute(_keyShowHierarchy, DisplayHierarchy),
                new XAttribute(_keyShowPointers, DisplayPointers));

            foreach (var seg in _segments)
            {
                xml.Add(seg.Label.StoreUIState(containerPadding, canvasSize));
            }

            return xml;
        }

        public void LoadLayout(XElement xml)
        {
            if (xml.Name == _keyStandardJointDisplay)
            {
                // Missing attributes default to labels shown, and hierarchy and pointers hidden.
                bool showLabels = xml.GetAttributeValueOrDefault(_keyShowLabels, true);
                bool showHierarchy = xml.GetAttributeValueOrDefault(_keyShowHierarchy, false);
                bool showPointers = xml.GetAttributeValueOrDefault(_keyShowPointers, false);

                var canvasSize = new Size(_owner.__canvas.ActualWidth, _owner.__canvas.ActualHeight);
                var containerPadding = new Thickness(0.0);

                // Every child element is scanned for each segment, and state is loaded from any
                // element whose JointID equals the axis map's joint id. A missing JointID reads as
                // an empty string.
                foreach (var seg in _segments)
                {
                    for (var node = xml.FirstNode; node != null; node = node.NextNode)
                    {
                        var element = node as XElement;
                        if (element != null && string.CompareOrdinal(element.GetAttributeValueOrDefault("JointID", string.Empty), seg.Label.AxisMap.JointID) == 0)
                        {
                            seg.Label.LoadUIState(element, containerPadding, canvasSize);
                        }
                    }
                }

                DisplayLabels = showLabels;
                DisplayHierarchy = showHierarchy;
                DisplayPointers = showPointers;
            }
        }
    }
}
