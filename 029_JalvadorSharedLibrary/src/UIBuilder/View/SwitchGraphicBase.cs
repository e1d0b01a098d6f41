/*
 * Provides the shared scaling and animation for switch graphics bound to an
 * ICurveSwitchGraphicDataContext. When the DataContext changes it becomes Context, the control
 * subscribes to its notifications and calls Init. Derived graphics override Init to pass their own
 * size and then place their shapes with CalculateX and CalculateY. They may also register element
 * animations under a data property name. When the context reports a SwitchPosition change, every
 * registration under that name is built into one storyboard and started.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Jalvador.SharedLibrary.UIBuilder.Configuration;

namespace Jalvador.SharedLibrary.UIBuilder.View
{
    public abstract class SwitchGraphicBase
        : UserControl, INotifyPropertyChanged
    {
        protected SwitchGraphicBase()
        {
            this.DataContextChanged += SwitchGraphicBase_DataContextChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public ICurveSwitchGraphicDataContext Context
        {
            get => _context;
            // Moves the change subscription from the old context to the new one, so a replaced
            // context no longer triggers animations here. Null is accepted on either side.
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
            void value() => this.StartAnimationFor("SwitchPosition", Context.SwitchPosition);
            switch (e.PropertyName)
            {
                case "SwitchPosition":
                    // Storyboards must start on the control's thread, so a notification raised on
                    // another thread is run synchronously through the Dispatcher.
                    if (!this.Dispatcher.CheckAccess())
                        this.Dispatcher.Invoke(() => value() );
                    else
                        value();
                    break;
                default:
                    break;
            }
        }

        private void SwitchGraphicBase_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A DataContext that does not implement the interface sets Context to null and skips
            // layout.
            this.Context = this.DataContext as ICurveSwitchGraphicDataContext;

            // _width and _height still hold the last Init values, which are zero the first time.
            // Derived overrides pass their own size instead.
            if (this.Context != null)
                this.Init(this._width, this._height);
        }

        protected virtual void Init(double width, double height)
        {
            this._width = width;
            this._height = height;

            // Example: GraphicStart -5 gives a shift of 5, and GraphicStart 3 gives -3.
            if (Context.GraphicStart < 0)
            {
                _valueShiftX = Math.Abs(Context.GraphicStart);
            }
            else
            {
                _valueShiftX = -Context.GraphicStart;
            }

            // A GraphicPadding of 0.1 keeps 90% of each dimension for drawing. For example, width
            // 200 gives a graphic width of 180.
            _graphicWidth = _width - (_width * GraphicPadding);
            _graphicHeight = _height - (_height * GraphicPadding);

            // Pixels per data unit: with start -5 and end 5 the factor is 180 / 10 = 18. Equal
            // start and end divide by zero and give an infinite factor.
            _widthFactor = (_graphicWidth / Math.Abs(Context.GraphicEnd - Context.GraphicStart));
            _heightFactor = _graphicHeight / Math.Abs(Context.EndLevel - Context.InitialLevel);

            // Half of the padding goes on each side: (200 - 180) / 2 = 10. So CalculateX(-5) = 10
            // and CalculateX(5) = 10 + 10 * 18 = 190.
            _coordinateCenterX = (_width - _graphicWidth) / 2d;
            _coordinateCenterY = (_height - _graphicHeight) / 2d;
        }

        protected double CalculateX(double value)
        {
            // The shift moves GraphicStart, whether negative or positive, to the left edge.
            return _coordinateCenterX + ((value + _valueShiftX) * _widthFactor);
        }

        /// <summary>
        /// Y has no shift, so level 0 maps to the top padding. Larger levels lie lower on the
        /// canvas.
        /// </summary>
        protected double CalculateY(double value)
        {
            return _coordinateCenterY + (value * _heightFactor);
        }

        /// <summary>
        /// Keeps registrations in insertion order for each data property name. Several elements or
        /// properties, and repeated entries, may share one name, and each of them is animated. The
        /// elementProperty string becomes a PropertyPath, so attached properties use the
        /// parenthesised form.
        /// </summary>
        protected void RegisterForLinearInterpolation(UIElement element, string elementProperty, string dataProperty, Func<double, LinearInterpolation> getPath)
        {
            List<LinearInterpolationRegistration> registration;

            if (!this._linearInterpolationRegistry.TryGetValue(dataProperty, out registration))
            {
                registration = new List<LinearInterpolationRegistration>();
                this._linearInterpolationRegistry.Add(dataProperty, registration);
            }

            registration.Add(new LinearInterpolationRegistration(element, elementProperty, getPath));
        }

        /// <summary>
        /// Does nothing for a name without registrations. Each registration's callback is asked for
        /// From and To at the new value, giving one DoubleAnimation per registration. All of them
        /// run together in one storyboard.
        /// </summary>
        private void StartAnimationFor(string property, double value)
        {
            List<LinearInterpolationRegistration> registration;

            if (this._linearInterpolationRegistry.TryGetValue(property, out registration))
            {
                Storyboard animation = new Storyboard();

                foreach (LinearInterpolationRegistration item in registration)
                {
                    LinearInterpolation path = item.GetPath(value);
                    DoubleAnimation da = new DoubleAnimation
                    {
                        From = path.From,
                        To = path.To,
                        Duration = TimeSpan.FromMilliseconds(AnimationDuration)
                    };

                    Storyboard.SetTarget(da, item.Element);
                    Storyboard.SetTargetProperty(da, new PropertyPath(item.ElementProperty));
                    animation.Children.Add(da);
                }
                animation.Begin();
            }
        }

        #region Fields
        /// <summary>
        /// Maps a data property name to the animations it triggers. It is filled by
        /// RegisterForLinearInterpolation and read by StartAnimationFor.
        /// </summary>
        private Dictionary<string, List<LinearInterpolationRegistration>> _linearInterpolationRegistry = new Dictionary<string, List<LinearInterpolationRegistration>>();

        private ICurveSwitchGraphicDataContext _context;

        private double _width;
        private double _height;

        private double _graphicWidth;
        private double _graphicHeight;

        private double _widthFactor;

        private double _heightFactor;

        private double _coordinateCenterX;
        private double _coordinateCenterY;

        private double _valueShiftX;
        #endregion

        #region Constants
        /// <summary>
        /// Fraction of the width and height left empty, split evenly between the two sides.
        /// </summary>
        private const double GraphicPadding = 0.1;

        /// <summary>
        /// Length of each DoubleAnimation in milliseconds.
        /// </summary>
        private const int AnimationDuration = 500;
        #endregion

        /// <summary>
        /// Binds an element property to a callback that returns the animation's start and end
        /// values for a new data value.
        /// </summary>
        protected struct LinearInterpolationRegistration
        {
            internal LinearInterpolationRegistration(UIElement element, string elementProperty, Func<double, LinearInterpolation> getPath)
            {
                this.Element = element;
                this.ElementProperty = elementProperty;
                this.GetPath = getPath;
            }

            internal UIElement Element { get; private set; }
            internal string ElementProperty { get; private set; }
            internal Func<double, LinearInterpolation> GetPath { get; private set; }
        }

        protected struct LinearInterpolation
        {
            internal double From;
            internal double To;
        }
    }
}
