using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Jalvador.BaseLib;
using Jalvador.ProfilesLib.Logic;

namespace Jalvador.ProfilesLib.Views
{
    /// <summary>
    /// Common base of the objects drawn on a curve canvas: state flags, colours, the model it shows,
    /// its coordinate transform, the view settings its colours come from, and child objects that are
    /// drawn, hit-tested, recoloured and disposed together with it.
    /// </summary>
    public abstract class CanvasObjectBase : NotifyPropertyChangedBase, ICanvasObject
    {
        /// <summary>
        /// Visits the objects of type T in the tree under root (root first, then depth first) until the visitor
        /// answers false; returns false when the visit was ended so.
        /// </summary>
        public static bool EnumObjectsOfType<T>(ICanvasObject root, System.Func<T, bool> visit) where T : class, ICanvasObject
        {
            if (root == null)
                return true;
            if (root is T item && !visit(item))
                return false;
            if (root.Children != null)
            {
                foreach (var child in root.Children)
                {
                    if (!EnumObjectsOfType(child, visit))
                        return false;
                }
            }
            return true;
        }

        #region data
        private readonly List<ICanvasObject> _children = new List<ICanvasObject>();
        private readonly ICoordTransform _transform;
        private readonly IViewSettings _viewSettings;
        private bool _isVisible = true;
        private bool _isSelected;
        private bool _isHighlighted;
        private bool _isHitTestVisible = true;
        private Color _foregroundColor = Color.Black;
        private Color _backgroundColor = Color.Transparent;
        private Color _selectedColor = Color.Red;
        #endregion

        protected CanvasObjectBase(ICoordTransform transform, IViewSettings viewSettings)
        {
            this._transform = transform;
            this._viewSettings = viewSettings;
        }

        public uint ID { get; protected set; }

        /// <summary>
        /// The object of the model that this canvas object shows, e.g. a profile control point.
        /// </summary>
        public object Model { get; protected set; }

        /// <summary>
        /// Points the object at the model element it shows, e.g. the curve of a polyline that is
        /// rebuilt for another curve.
        /// </summary>
        public void SetModel(object model)
        {
            this.Model = model;
        }

        public ICoordTransform Transform { get { return this._transform; } }

        public IViewSettings ViewSettings { get { return this._viewSettings; } }

        public IEnumerable<ICanvasObject> Children { get { return this._children; } }

        public virtual bool IsVisible
        {
            get { return this._isVisible; }
            set
            {
                if (this._isVisible != value)
                {
                    this._isVisible = value;
                    this.NotifyPropertyChanged("IsVisible");
                }
            }
        }

        public virtual bool IsSelected
        {
            get { return this._isSelected; }
            set
            {
                if (this._isSelected != value)
                {
                    this._isSelected = value;
                    this.NotifyPropertyChanged("IsSelected");
                }
            }
        }

        public virtual bool IsHighlighted
        {
            get { return this._isHighlighted; }
            set
            {
                if (this._isHighlighted != value)
                {
                    this._isHighlighted = value;
                    this.NotifyPropertyChanged("IsHighlighted");
                }
            }
        }

        public virtual bool IsHitTestVisible
        {
            get { return this._isHitTestVisible; }
            set
            {
                if (this._isHitTestVisible != value)
                {
                    this._isHitTestVisible = value;
                    this.NotifyPropertyChanged("IsHitTestVisible");
                }
            }
        }

        public virtual Color ForegroundColor
        {
            get { return this._foregroundColor; }
            set
            {
                if (this._foregroundColor != value)
                {
                    this._foregroundColor = value;
                    this.NotifyPropertyChanged("ForegroundColor");
                }
            }
        }

        public virtual Color BackgroundColor
        {
            get { return this._backgroundColor; }
            set
            {
                if (this._backgroundColor != value)
                {
                    this._backgroundColor = value;
                    this.NotifyPropertyChanged("BackgroundColor");
                }
            }
        }

        public virtual Color SelectedColor
        {
            get { return this._selectedColor; }
            set
            {
                if (this._selectedColor != value)
                {
                    this._selectedColor = value;
                    this.NotifyPropertyChanged("SelectedColor");
                }
            }
        }

        public abstract ICanvasObjectRenderer Renderer { get; }

        public virtual void AddChild(ICanvasObject child)
        {
            if (child != null)
                this._children.Add(child);
        }

        public virtual void RemoveChild(ICanvasObject child)
        {
            if (this._children.Remove(child))
                child.Dispose();
        }

        /// <summary>
        /// Takes the colours of the current scheme; the children take theirs first.
        /// </summary>
        public virtual void ApplyColorScheme()
        {
            foreach (var child in this._children)
                child.ApplyColorScheme();
        }

        /// <summary>
        /// Hit-tests the visible children, the last added (drawn on top) first, and returns the
        /// child that was hit; null when none is.
        /// </summary>
        public virtual ICanvasObject HitTest(ICoordTransform localToScreenTransform, double screenX, double screenY, out double hitX, out double hitY)
        {
            hitX = hitY = 0.0d;
            if (!IsVisible || !IsHitTestVisible)
                return null;

            foreach (var child in Enumerable.Reverse(this._children))
            {
                if (!child.IsVisible || !child.IsHitTestVisible)
                    continue;

                var hit = child.HitTest(localToScreenTransform, screenX, screenY, out hitX, out hitY);
                if (hit != null)
                    return hit;
            }

            hitX = hitY = 0.0d;
            return null;
        }

        public virtual void Dispose()
        {
            foreach (var child in this._children)
                child.Dispose();
            this._children.Clear();
        }
    }
}
