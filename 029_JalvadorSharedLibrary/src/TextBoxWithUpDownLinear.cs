/*
 * Provides a numeric text box whose Value steps up and down by Step while staying inside MinValue
 * and MaxValue, for int, float and double. The generic base registers the dependency properties
 * and binds the shared increase and decrease commands at class level, so every instance routes
 * both commands to the static handlers below, which clamp the new value with the Less-based Min
 * and Max helpers. Each concrete subclass supplies three things: the arithmetic through Plus and
 * Minus, the per-type defaults through metadata overrides, and the parse step of
 * IsValidValue(object) that turns typed text into a range check.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Jalvador.SharedLibrary
{
        /// <summary>
        /// The base class of TextBoxWithUpDown with some common properties and methods for linear changing of a numeric value.
        /// </summary>
        public abstract class TextBoxWithUpDownLinear<T> : TextBoxWithUpDownLinearBaseWithValidation where T : IComparable<T>
        {

            #region Static Fields and Constructor
            /// <summary>
            /// Each closed generic type, such as TextBoxWithUpDownLinear&lt;int&gt;, has its own
            /// copy of these static fields, so the properties below are registered once per T with
            /// that closed type as owner.
            /// </summary>
            private static readonly Type _myType = typeof(TextBoxWithUpDownLinear<T>);

            /// <summary>
            /// Registered with default(T); the concrete subclasses override this metadata with
            /// their own zero and two-way binding.
            /// </summary>
            public static readonly DependencyProperty ValueProperty =
                DependencyProperty.Register("Value", typeof(T), _myType,
                                            new PropertyMetadata(default(T)));

            /// <summary>
            /// When true, IsValidValue still writes an out-of-range value into Value before
            /// reporting it invalid.
            /// </summary>
            public static readonly DependencyProperty AlwaysSetValueProperty =
                DependencyProperty.Register("AlwaysSetValue", typeof(bool), _myType,
                                             new PropertyMetadata(false));

            /// <summary>
            /// Min, Max and Step get no metadata here; each subclass static constructor gives them
            /// the type's full range and a step of one.
            /// </summary>
            public static readonly DependencyProperty MinValueProperty =
               DependencyProperty.Register("MinValue", typeof(T), _myType);

            public static readonly DependencyProperty MaxValueProperty =
               DependencyProperty.Register("MaxValue", typeof(T), _myType);

            public static readonly DependencyProperty StepProperty =
               DependencyProperty.Register("Step", typeof(T), _myType);


            // Explicit static constructor to tell C# compiler not to mark type as beforefieldinit
            static TextBoxWithUpDownLinear()
            {
                // Class-level bindings apply to every instance of this type and its subclasses,
                // which is why the handlers are static and recover the instance from sender.
                CommandManager.RegisterClassCommandBinding(_myType,
                    new CommandBinding(TextBoxWithUpDown.Cmd_IncreaseValue, Cmd_IncreaseValueExecuted, Cmd_IncreaseValueCanExecute));

                CommandManager.RegisterClassCommandBinding(_myType,
                    new CommandBinding(TextBoxWithUpDown.Cmd_DecreaseValue, Cmd_DecreaseValueExecuted, Cmd_DecreaseValueCanExecute));
            }
            #endregion


            #region Properties
            /// <summary>
            ///  value of TextBox as generic type
            /// </summary>
            public T Value
            {
                get => (T)GetValue(ValueProperty);
                set => SetValue(ValueProperty, value);
            }


            /// <summary>
            ///  always set or abort setting
            /// </summary>
            public bool AlwaysSetValue
            {
                get => (bool)GetValue(AlwaysSetValueProperty);
                set => SetValue(AlwaysSetValueProperty, value);
            }


            /// <summary>
            /// Gets or sets the MinValueProperty property that defines the minimum value for this TextBox.
            /// </summary>
            public T MinValue
            {
                get => (T)GetValue(MinValueProperty);
                set => SetValue(MinValueProperty, value);
            }


            /// <summary>
            /// Gets or sets the MaxValueProperty property that defines the maximum value for this TextBox.
            /// </summary>
            public T MaxValue
            {
                get => (T)GetValue(MaxValueProperty);
                set => SetValue(MaxValueProperty, value);
            }

            /// <summary>
            /// Step-size to increment or deincrement the value.
            /// </summary>
            public T Step
            {
                get => (T)GetValue(StepProperty);
                set => SetValue(StepProperty, value);
            }
            #endregion


            #region Ctor

            public TextBoxWithUpDownLinear() : base()
            {
            }

            #endregion


            #region Event-Handling

            protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
            {
                base.OnPropertyChanged(e);
                // A changed bound asks WPF to run Value's coercion again so Value is re-evaluated
                // against the new range; other properties pass through untouched.
                switch (e.Property.Name)
                {
                    case "MinValue":
                    case "MaxValue":
                        CoerceValue(ValueProperty);
                        break;
                }
            }

            #endregion


            #region ICommand
            private static void Cmd_IncreaseValueExecuted(object sender, ExecutedRoutedEventArgs e)
            {
                var tb = (sender as TextBoxWithUpDownLinear<T>);
                // Adds Step, raises the result to at least MinValue, then caps it at MaxValue:
                // with Value 9, Step 2, MinValue 0 and MaxValue 10, Plus gives 11, Max(11, 0)
                // gives 11 and Min(10, 11) gives 10.
                tb.Value = tb.Min(tb.MaxValue, tb.Max(tb.Plus(tb.Value, tb.Step), tb.MinValue));
                e.Handled = true;
            }

            private static void Cmd_IncreaseValueCanExecute(object sender, CanExecuteRoutedEventArgs e)
            {
                var tb = sender as TextBoxWithUpDownLinear<T>;
                // Increase is only offered while Value is strictly below MaxValue, so at Value
                // equal to MaxValue the command is disabled.
                e.CanExecute = (tb != null) && tb.Less(tb.Value, tb.MaxValue);
                e.Handled = true;
            }

            private static void Cmd_DecreaseValueExecuted(object sender, ExecutedRoutedEventArgs e)
            {
                var tb = sender as TextBoxWithUpDownLinear<T>;
                // Mirror of the increase: with Value 1, Step 2 and the range 0 to 10, Minus gives
                // -1, Max(-1, 0) gives 0 and Min(0, 10) keeps 0.
                tb.Value = tb.Min(tb.Max(tb.Minus(tb.Value, tb.Step), tb.MinValue), tb.MaxValue);

                e.Handled = true;
            }

            private static void Cmd_DecreaseValueCanExecute(object sender, CanExecuteRoutedEventArgs e)
            {
                var tb = sender as TextBoxWithUpDownLinear<T>;
                // Decrease is only offered while MinValue is strictly below Value.
                e.CanExecute = (tb != null) && tb.Less(tb.MinValue, tb.Value);
                e.Handled = true;
            }
            #endregion


            #region Generic helper

            protected abstract T Plus(T v1, T v2);
            protected abstract T Minus(T v1, T v2);

            /// <summary>
            /// On a tie Less is false, so Min returns v2 and Max returns v1; since both are equal
            /// the result is that same value.
            /// </summary>
            protected T Min(T v1, T v2) => Less(v1, v2) ? v1 : v2;
            protected T Max(T v1, T v2) => Less(v1, v2) ? v2 : v1;

            /// <summary>
            /// True only when CompareTo returns exactly -1, the value int, float and double return
            /// for less-than; equal values give false.
            /// </summary>
            protected bool Less(T v1, T v2) => v1.CompareTo(v2) == -1;

            /// <summary>
            /// Checks a parsed value against the inclusive range MinValue to MaxValue; an in-range
            /// value is only reported, not written to Value, while an out-of-range one is written
            /// only if AlwaysSetValue is set.
            /// </summary>
            protected virtual bool IsValidValue(T value)
            {
                if (Less(value, MinValue) || Less(MaxValue, value))
                {
                    if (AlwaysSetValue)
                    {
                        Value = value;
                    }
                    return false;
                }
                return true;
            }
            public override string GetErrorMessage()
            {
                // Fills the localized range message with the current bounds, so it follows later
                // changes to MinValue or MaxValue.
                return string.Format(Properties.Localizable.StrValueNotInRange, MinValue, MaxValue);
            }
            #endregion
        }


        /// <summary>
        /// A class deriving from TextBoxWithUpDown for doing arithmetic with ints.
        /// </summary>
        public class TextBoxWithUpDownLinearInt : TextBoxWithUpDownLinear<int>
        {

            #region Static Constructor
            private static readonly Type _myType = typeof(TextBoxWithUpDownLinearInt);

            // Explicit static constructor to tell C# compiler not to mark type as beforefieldinit
            static TextBoxWithUpDownLinearInt()
            {
                // Defaults for int: Value 0 and bound two-way unless a binding says otherwise, the
                // whole int range as bounds, and a step of 1.
                ValueProperty.OverrideMetadata(_myType, new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
                MinValueProperty.OverrideMetadata(_myType, new FrameworkPropertyMetadata(int.MinValue));
                MaxValueProperty.OverrideMetadata(_myType, new FrameworkPropertyMetadata(int.MaxValue));
                StepProperty.OverrideMetadata(_myType, new FrameworkPropertyMetadata(1));
            }
            #endregion


            #region Generic helper
            protected override int Plus(int v1, int v2) => v1 + v2;
            protected override int Minus(int v1, int v2) => v1 - v2;
            /// <summary>
            /// The text is expected as a string and parsed with the current culture; "abc" fails
            /// before any range check, while "12" with a range of 0 to 10 parses and then fails in
            /// IsValidValue(12).
            /// </summary>
            public override bool IsValidValue(object value) => Int32.TryParse((string)value, out int val) && IsValidValue(val);
            #endregion
        }


        /// <summary>
        /// A class deriving from TextBoxWithUpDown for doing arithmetic with Singles.
        /// </summary>
        public class TextBoxWithUpDownLinearSingle : TextBoxWithUpDownLinear<Single>
        {


            #region Static Ctor
            private static readonly Type _myType = typeof(TextBoxWithUpDownLinearSingle);

            // Explicit static constructor to tell C# compiler not to mark type as beforefieldinit
            static TextBoxWithUpDownLinearSingle()
            {
                // The defaults are float literals because a metadata default must match the
                // property type, and a plain 0 would be an int.
                ValueProperty.OverrideMetadata(_myType, new FrameworkPropertyMetadata(0f, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
                MinValueProperty.OverrideMetadata(_myType, new FrameworkPropertyMetadata(float.MinValue));
                MaxValueProperty.OverrideMetadata(_myType, new FrameworkPropertyMetadata(float.MaxValue));
                StepProperty.OverrideMetadata(_myType, new FrameworkPropertyMetadata(1f));
            }
            #endregion


            #region Generic helper
            protected override float Plus(float v1, float v2) => v1 + v2;
            protected override float Minus(float v1, float v2) => v1 - v2;
            /// <summary>
            /// Single.TryParse uses the current culture, so the decimal separator expected in the
            /// text follows it.
            /// </summary>
            public override bool IsValidValue(object value) => Single.TryParse((string)value, out float val) && IsValidValue(val);
            #endregion
        }


        /// <summary>
        /// A class deriving from TextBoxWithUpDown for doing arithmetic with doubles.
        /// </summary>
        public class TextBoxWithUpDownLinearDouble : TextBoxWithUpDownLinear<Double>
        {
            #region Static Constructor
            private static readonly Type _myType = typeof(TextBoxWithUpDownLinearDouble);

            // Explicit static constructor to tell C# compiler not to mark type as beforefieldinit
            static TextBoxWithUpDownLinearDouble()
            {
                ValueProperty.OverrideMetadata(_myType, new FrameworkPropertyMetadata(0.0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
                MinValueProperty.OverrideMetadata(_myType, new FrameworkPropertyMetadata(double.MinValue));
                MaxValueProperty.OverrideMetadata(_myType, new FrameworkPropertyMetadata(double.MaxValue));
                StepProperty.OverrideMetadata(_myType, new FrameworkPropertyMetadata(1.0d));
            }

            #endregion


            #region Generic helper

            protected override double Plus(double v1, double v2) => v1 + v2;
            protected override double Minus(double v1, double v2) => v1 - v2;
            public override bool IsValidValue(object value) => Double.TryParse((string)value, out double val) && IsValidValue(val);
            #endregion
        }
}
