namespace Jalvador.HMIComponents.Editor
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;

    /// <summary>
    /// The members of one control group handled as a single block by the alignment and spacing
    /// commands: its bounds are the union of the members' bounds, and moving it moves every member
    /// by the same offset. Its size cannot be set; a group keeps its members' sizes.
    /// </summary>
    internal class GroupSpatial : ISpatialObject
    {
        private readonly List<ControlHost> _members;

        public GroupSpatial(IEnumerable<ControlHost> members)
        {
            _members = members.ToList();
            foreach (var m in _members)
                m.ContentBoundsChanged += (o, e) => ContentBoundsChanged?.Invoke(this, EventArgs.Empty);
        }

        public IEnumerable<ControlHost> Members { get { return _members; } }

        /// <summary>
        /// The union of the bounds of the given objects; an empty rectangle for none.
        /// </summary>
        public static Rectangle GetBounds(IEnumerable<ISpatialObject> objects)
        {
            Rectangle? result = null;
            foreach (var o in objects)
                result = result.HasValue ? Rectangle.Union(result.Value, o.ContentBounds) : o.ContentBounds;
            return result ?? Rectangle.Empty;
        }

        public Rectangle ContentBounds
        {
            get { return GetBounds(_members); }
            set { ContentLocation = value.Location; }
        }

        public Point ContentLocation
        {
            get { return ContentBounds.Location; }
            set
            {
                var old = ContentLocation;
                foreach (var m in _members)
                    m.MoveTo1(m.ContentLocation.X + value.X - old.X, m.ContentLocation.Y + value.Y - old.Y);
            }
        }

        public Point ContentGlobalLocation
        {
            get
            {
                return new Point(_members.Min(m => m.ContentGlobalLocation.X), _members.Min(m => m.ContentGlobalLocation.Y));
            }
            set { MoveToGlobal(value.X, value.Y); }
        }

        public double Left { get { return ContentBounds.Left; } }

        public double Top { get { return ContentBounds.Top; } }

        public double Width { get { return ContentBounds.Width; } }

        public double Height { get { return ContentBounds.Height; } }

        public event EventHandler ContentBoundsChanged;

        public void MoveTo1(int x, int y)
        {
            ContentLocation = new Point(x, y);
        }

        public void MoveToGlobal(int x, int y)
        {
            var old = ContentGlobalLocation;
            foreach (var m in _members)
            {
                var loc = m.ContentGlobalLocation;
                m.MoveToGlobal(loc.X + x - old.X, loc.Y + y - old.Y);
            }
        }
    }
}
