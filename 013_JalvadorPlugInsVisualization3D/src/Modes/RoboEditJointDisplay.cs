/*
 * Keeps joint labels on the edit canvas in step with the edit session's joints. SyncTree diffs the
 * current joints against existing segments by reference, disposing segments whose joint is gone
 * and adding labels for new joints. A property change on a joint restacks label z-order when that
 * joint becomes selected. When a joint's parent changes, its segment is relinked to the parent
 * joint's segment.
 */
using System.ComponentModel;
using System.Linq;

namespace Jalvador.PlugIns.Visualization3D.Modes
{
    class RoboEditJointDisplay : JointDisplayT<RoboEditJointLabel>
    {
        RoboEdit _owner;

        public RoboEditJointDisplay(RoboEdit owner) :
            base(owner.Navigator, owner.Owner.__canvas)
        {
            _owner = owner;
        }
                
        protected override void OnJointPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(JointModifier.IsSelected))
            {
                if (sender is JointModifier j && j.IsSelected)
                {
                    //The bad thing is the default z-order in a canvas is depending on the order they're added 
                    //It the order and z-order can be customized through the properties of the z-indexes

                    int z = _segments.Count * 2 + 1;
                    int offset = 1;
                    foreach (var label in _segments)
                    {
                        System.Windows.Controls.Panel.SetZIndex(label.Label, label.Label.Joint.IsSelected ? z : z - offset++);
                    }
                }
            }
            else if (e.PropertyName == nameof(JointModifier.Parent))
            {
                var asSource = sender as JointModifier;

                var segment = _segments.FirstOrDefault(x => x.Label.DataSource == asSource);                
                // A parent that is null or the root robot visual leaves the segment without a
                // parent segment.
                if (asSource.Parent == null || asSource.Parent == _owner.CadRoboVisual)
                {
                    segment.Parent = null;
                }
                else
                {
                    // The parent segment is the one whose label shows the new parent joint; no
                    // match gives null.
                    segment.Parent = _segments.FirstOrDefault(x => asSource.Parent == x.Label.DataSource);
                }            
                // Visibility is recomputed after relinking, since it may depend on the parent
                // segment.
                segment.UpdateVisibility();
            }
        }
        
        public override void SyncTree()
        {
            var newList = _owner.AllJoints.ToArray();
                        
            var oldList = _segments.ToArray();

            foreach(var segment in oldList)
            {
                // A joint that already has a segment is blanked in newList, so only joints without
                // segments stay non-null.
                int index = System.Array.IndexOf(newList, segment.Label.DataSource);
                if (index >= 0)
                    newList[index] = null; //an identity hit
                else
                    RemoveAndDisposeSegment(segment);
            }

            var root = _owner.CadRoboVisual;
            // Same length as newList, so indexes line up and blanked joints leave null slots.
            var newSegments = new Segment[newList.Length];
            for (int i = 0; i < newList.Length; ++i)
            {
                if (newList[i] != null)
                {
                    newSegments[i] = AddNewSegment(new RoboEditJointLabel(newList[i]));
                }
            }

            // New segments join _segments only after all are created; while the display is
            // activated each also gets the label holder.
            for (int i = 0; i < newSegments.Length; ++i)
            {
                if (newSegments[i] != null)
                {
                    _segments.Add(newSegments[i]);
                    if (_activated)
                        newSegments[i].Holder = _labelHolder;
                }
            }
        }
    }
}
