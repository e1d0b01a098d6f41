/*
 * Base class for WPF user controls that draw a switch graphic from a data object and animate its
 * elements when the switch position changes. When the DataContext becomes a T, the control
 * subscribes to that object's PropertyChanged and re-runs Init. Init derives the scale factors and
 * padded origins that CalculateX and CalculateY use to turn data values into pixel coordinates.
 * Derived classes register elements against a data property name. A later SwitchPosition change
 * looks up those registrations and runs one storyboard that animates each registered element
 * property between values computed for the new position.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Jalvador.BaseLib;
using Jalvador.DrivesLib.Models.BasicSetup;

namespace Jalvador.DrivesLib.Views.BasicSetup
{
    public abstract class SwitchGraphicBase<T> : UserControl, INotifyPropertyChanged where T : SwitchGraphicDataBase
    {
        /// <summary>
        /// Fraction of each dimension left as margin, split evenly on both sides: 0.1 of a 200-wide
        /// control leaves 180 for the graphic and 10 on each side.
        /// </summary>
        private const double GraphicPadding = 0.1;
        /// <summary>
        /// Length of every switch animation in milliseconds.
        /// </summary>
        private const int AnimationDuration = 500;

        private T _context;
        private double _width;
        private double _height;
        private double _graphicWidth;
        private double _graphicHeight;
        private double _widthFactor;
        private double _heightFactor;
        private double _coordinateCenterX;
        private double _coordinateCenterY;
        private double _valueShiftX;

        /// <summary>
        /// Maps a data property name to every element animation registered for it; one name may
        /// hold several entries, and registering the same element twice yields two animations.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<LinearInterpolationRegistration>> _linearInterpolationRegistry = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<LinearInterpolationRegistration>>();

        protected SwitchGraphicBase()
        {
            DataContextChanged += SwitchGraphicBase_DataContextChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void NotifyPropertyChanged([CallerMemberName] string propertyName = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public T Context
        {
            get { return _context; }
            // Swapping the context moves the PropertyChanged subscription from the old object to
            // the new one, so only the current context triggers animations; assigning the same
            // instance again does nothing and raises no notification.
            private set
            {
                if (_context != value)
                {
                    if (_context != null)
                    {
                        _context.PropertyChanged -= Context_PropertyChanged;
                    }
                    _context = value;
                    if (_context != null)
                    {
                        _context.PropertyChanged += Context_PropertyChanged;
                    }
                    NotifyPropertyChanged();
                }
            }
        }

        private void Context_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only SwitchPosition changes are animated; other properties of the context are
            // ignored here.
            if (e.PropertyName == nameof(Context.SwitchPosition))
            {
                void action()
                {
                    StartAnimationFor(nameof(Context.SwitchPosition), Context.SwitchPosition);
                }

                // The context may raise its event from another thread, while storyboards and
                // elements must be used on the control's dispatcher thread, so the call is
                // marshalled there and the caller waits until it finishes.
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.Invoke(action);
                }
                else
                {
                    action();
                }
            }
        }

        private void SwitchGraphicBase_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Context = this.DataContext as T;
            // Init runs with the last stored size, which is zero until a derived class calls Init
            // with real dimensions; it also dereferences Context, so a DataContext that is not a T
            // skips Init.
            if (Context != null)
            {
                Init(_width, _height);
            }
        }

        /// <summary>
        /// Stores the size so a later DataContext change can reuse it, then derives scale and
        /// origin from the context's ranges. Example: width 200 with GraphicStart 0 and GraphicEnd
        /// 90 gives _graphicWidth 180, _widthFactor 2 and _coordinateCenterX 10. Equal bounds make
        /// the divisor zero, so the factor becomes infinite.
        /// </summary>
        protected virtual void Init(double width, double height)
        {
            _width = width;
            _height = height;

            // The range is shifted so GraphicStart, negative or positive, maps to the left padding
            // edge, e.g. start -5 gives a shift of 5 and CalculateX(-5) equals _coordinateCenterX.
            _valueShiftX = -Context.GraphicStart;

            _graphicWidth = _width - _width * GraphicPadding;
            _graphicHeight = _height - _height * GraphicPadding;
            _widthFactor = _graphicWidth / Math.Abs(Context.GraphicEnd - Context.GraphicStart);
            _heightFactor = _graphicHeight / Math.Abs(Context.EndLevel - Context.InitialLevel);
            _coordinateCenterX = (_width - _graphicWidth) / 2;
            _coordinateCenterY = (_height - _graphicHeight) / 2;
        }

        /// <summary>
        /// With the values above, CalculateX(45) = 10 + (45 + 0) * 2 = 100, the middle of the
        /// 200-wide control.
        /// </summary>
        protected double CalculateX(double value) => _coordinateCenterX + (value + _valueShiftX) * _widthFactor;

        /// <summary>
        /// Unlike CalculateX, no shift is applied: a value of 0 lands on the top padding edge, and
        /// each unit adds _heightFactor pixels.
        /// </summary>
        protected double CalculateY(double value) => _coordinateCenterY + value * _heightFactor;

        /// <summary>
        /// getPath receives the new data value and returns From and To for the element property;
        /// elementProperty is used as a PropertyPath string and is animated by a DoubleAnimation,
        /// so it must name a double-valued property of element.
        /// </summary>
        protected void RegisterForLinearInterpolation(UIElement element, string elementProperty, string dataProperty, Func<double, LinearInterpolation> getPath)
        {
            if (!_linearInterpolationRegistry.TryGetValue(dataProperty, out System.Collections.Generic.List<LinearInterpolationRegistration> items))
            {
                items = new System.Collections.Generic.List<LinearInterpolationRegistration>();
                _linearInterpolationRegistry.Add(dataProperty, items);
            }
            items.Add(new LinearInterpolationRegistration(element, elementProperty, getPath));
        }

        private void StartAnimationFor(string property, double value)
        {
            // A property with no registrations starts no storyboard.
            if (_linearInterpolationRegistry.TryGetValue(property, out System.Collections.Generic.List<LinearInterpolationRegistration> items))
            {
                // All registered animations share one storyboard, so they start together and run
                // for the same duration.
                Storyboard storyboard = new Storyboard();

                foreach (LinearInterpolationRegistration item in items)
                {
                    LinearInterpolation val = item.GetPath(value);

                    DoubleAnimation animation = new DoubleAnimation()
                    {
                        From = val.From,
                        To = val.To,
                        Duration = TimeSpan.FromMilliseconds(AnimationDuration)
                    };

                    Storyboard.SetTarget(animation, item.Element);
                    Storyboard.SetTargetProperty(animation, new PropertyPath(item.ElementProperty));

                    storyboard.Children.Add(animation);
                }
                storyboard.Begin();
            }
        }

        /// <summary>
        /// Pairs a target element and property path with the function that computes the animation
        /// range for a data value.
        /// </summary>
        protected struct LinearInterpolationRegistration
        {
            internal LinearInterpolationRegistration(UIElement element, string elemntProperty, Func<double, LinearInterpolation> getPath)
            {
                Element = element;
                ElementProperty = elemntProperty;
                GetPath = getPath;
            }

            internal UIElement Element { get; private set; }

            internal string ElementProperty { get; private set; }

            internal Func<double, LinearInterpolation> GetPath { get; private set; }
        }

        /// <summary>
        /// Start and end values of one animation, as returned by a registration's path function.
        /// </summary>
        protected struct LinearInterpolation
        {
            internal double From;
            internal double To;
        }
    }
}
