using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using Jalvador.Lib3D.Model;
using Jalvador.Lib3D.Render;
using Jalvador.PlugIns.Visualization3D.Modes;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.Visualization3D
{
    /// <summary>
    /// The screen label of one joint of the loaded robot in the 3D tool window. It follows the
    /// joint's projected position unless pinned, shows the joint's name and its axis, and stores its
    /// pin state and position (relative to the canvas) in the window's layout.
    /// </summary>
    internal class StandardJointLabel : UserControl, INotifyPropertyChanged, IScreenLabel
    {
        const string _keyLabel = "JointLabel";
        const string _keyJointID = "JointID";
        const string _keyIsPinned = "IsPinned";
        const string _keyLeft = "Left";
        const string _keyTop = "Top";

        private readonly Visualization3DToolControl _owner;
        private readonly RenderJoint _jointVisual;
        private readonly IRenderTarget _cadRoboVisualRoot;
        private readonly TextBlock _text = new TextBlock();
        private JointToAxisMap _axisMap;
        private bool _isPinned;
        private SharpDX.Vector3 _lastScreenPos = SharpDX.Vector3.Zero;
        private SharpDX.Vector3 _lastCachedPos = SharpDX.Vector3.Zero;
        private Point _posOffset = new Point(8, 8);

        public StandardJointLabel(Visualization3DToolControl owner, RenderJoint jointVisual, IRenderTarget cadRoboVisualRoot)
        {
            _owner = owner ?? throw new ArgumentNullException(nameof(owner));
            _jointVisual = jointVisual ?? throw new ArgumentNullException(nameof(jointVisual));
            _cadRoboVisualRoot = cadRoboVisualRoot;
            Content = new Border { Child = _text, Padding = new Thickness(2) };
            UpdateText();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// The render node of the joint this label is for.
        /// </summary>
        public RenderJoint JointVisual => _jointVisual;

        /// <summary>
        /// The mapping of this label's joint to a controller axis.
        /// </summary>
        public JointToAxisMap AxisMap
        {
            get { return _axisMap; }
            set
            {
                if (_axisMap != value)
                {
                    _axisMap = value;
                    UpdateText();
                    NotifyPropertyChanged(nameof(AxisMap));
                }
            }
        }

        private void UpdateText()
        {
            var joint = _jointVisual.DataOrigin as Joint;
            _text.Text = joint?.Name ?? _axisMap?.JointID ?? string.Empty;
        }

        public SharpDX.Vector3 LastScreenPos => _lastScreenPos;

        public event EventHandler RequestUpdatePos;

        public object DataSource => _jointVisual;

        /// <summary>
        /// True when the joint of the given label's source is the direct parent of this label's joint.
        /// </summary>
        public bool IsChildOf(IScreenLabel parent)
        {
            return parent?.DataSource is RenderJoint parentJoint && parentJoint.HasChild(_jointVisual);
        }

        /// <summary>
        /// Moves an unpinned label to the joint's projected position; true when that position changed.
        /// </summary>
        public bool UpdateScreenPos(ViewNavigator3D nav)
        {
            var screenPos = nav.Camera.WorldToScreen(_jointVisual.LastRenderPos);
            if (screenPos.X != _lastCachedPos.X || screenPos.Y != _lastCachedPos.Y)
            {
                var screenPixelPos = nav.PixelTransform.PixelsToVisual(screenPos.X, screenPos.Y);
                _lastCachedPos = screenPos;
                _lastScreenPos.X = (float)screenPixelPos.X;
                _lastScreenPos.Y = (float)screenPixelPos.Y;
                if (!_isPinned)
                {
                    Canvas.SetLeft(this, screenPixelPos.X + _posOffset.X);
                    Canvas.SetTop(this, screenPixelPos.Y + _posOffset.Y);
                }
                return true;
            }
            return false;
        }

        public bool IsPinned
        {
            get { return _isPinned; }
            set
            {
                if (_isPinned != value)
                {
                    _isPinned = value;
                    if (!_isPinned)
                    {
                        Canvas.SetLeft(this, LastScreenPos.X + _posOffset.X);
                        Canvas.SetTop(this, LastScreenPos.Y + _posOffset.Y);
                        RequestUpdatePos?.Invoke(this, EventArgs.Empty);
                    }
                    NotifyPropertyChanged(nameof(IsPinned));
                }
            }
        }

        /// <summary>
        /// The label's layout: its joint id, pin state and, when pinned, its position as a fraction
        /// of the canvas inside the padding.
        /// </summary>
        public XElement StoreUIState(Thickness containerPadding, Size canvasSize)
        {
            var element = new XElement(_keyLabel,
                new XAttribute(_keyJointID, _axisMap?.JointID ?? string.Empty),
                new XAttribute(_keyIsPinned, _isPinned));
            double width = canvasSize.Width - containerPadding.Left - containerPadding.Right;
            double height = canvasSize.Height - containerPadding.Top - containerPadding.Bottom;
            if (_isPinned && width > 0 && height > 0)
            {
                element.Add(new XAttribute(_keyLeft, (Canvas.GetLeft(this) - containerPadding.Left) / width));
                element.Add(new XAttribute(_keyTop, (Canvas.GetTop(this) - containerPadding.Top) / height));
            }
            return element;
        }

        public void LoadUIState(XElement element, Thickness containerPadding, Size canvasSize)
        {
            bool isPinned = element.GetAttributeValueOrDefault(_keyIsPinned, false);
            double width = canvasSize.Width - containerPadding.Left - containerPadding.Right;
            double height = canvasSize.Height - containerPadding.Top - containerPadding.Bottom;
            if (isPinned && element.Attribute(_keyLeft) != null && element.Attribute(_keyTop) != null)
            {
                Canvas.SetLeft(this, containerPadding.Left + element.GetAttributeValueOrDefault(_keyLeft, 0.0) * width);
                Canvas.SetTop(this, containerPadding.Top + element.GetAttributeValueOrDefault(_keyTop, 0.0) * height);
            }
            _isPinned = isPinned;
            NotifyPropertyChanged(nameof(IsPinned));
        }
    }
}
