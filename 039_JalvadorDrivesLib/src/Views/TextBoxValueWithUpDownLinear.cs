/*
 * Turns a text box into a stepper for a drive value. The up and down commands parse the value's
 * display text into the runtime type of its minimum, add or subtract one, and clamp the result to
 * the minimum or maximum from the value's info. The result is written back as formatted display
 * text. The same parse-and-compare helpers decide whether each command can run, so stepping stops
 * at the bounds. When Value changes, MaxLength is recomputed from the formatted bounds, and
 * conversion errors are swallowed instead of thrown.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Jalvador.DrivesLib.Models;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.DrivesLib.Views
{
    public class TextBoxValueWithUpDownLinear : TextBoxWithUpDownLinearBase
    {
        /// <summary>
        /// Raised after an up or down step has written the new display value.
        /// </summary>
        public event EventHandler CommandIncreaseDecreaseExecuted;

        private static readonly Type _myType = typeof(TextBoxValueWithUpDownLinear);

        #region Dependency Property
        /// <summary>
        /// The DependencyProperty for the Value property.
        /// Flags:              None
        /// Default Value:      null
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(
                "Value",
                typeof(IValue),
                _myType,
                new FrameworkPropertyMetadata(
                        (IValue)null));

        /// <summary>
        /// Gets or sets the Value property.
        /// </summary>
        public IValue Value
        {
            get { return (IValue)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private string GetMinValue(IValue value)
        {
            // Falls back to "0" when no value info is available.
            return GetValueInfo(value)?.minAsString ?? "0";
        }

        private string GetMaxValue(IValue value)
        {
            return GetValueInfo(value)?.maxAsString ?? "0";
        }
        #endregion

        #region Private Functions

        /// <summary>
        /// Class-level bindings route the shared increase and decrease commands to these static
        /// handlers for every instance, with the control arriving as sender.
        /// </summary>
        static TextBoxValueWithUpDownLinear()
        {
            CommandManager.RegisterClassCommandBinding(_myType, new CommandBinding(TextBoxWithUpDown.Cmd_IncreaseValue, Cmd_IncreaseValueExecuted, Cmd_IncreaseValueCanExecute));
            CommandManager.RegisterClassCommandBinding(_myType, new CommandBinding(TextBoxWithUpDown.Cmd_DecreaseValue, Cmd_DecreaseValueExecuted, Cmd_DecreaseValueCanExecute));
        }

        /// <summary>
        /// Prefers the info stored on the value itself and otherwise asks driveDataHelper for a
        /// default. The value must not be null.
        /// </summary>
        private static valueInfo_i GetValueInfo(IValue value)
        {
            if (value.Info.Item is valueInfo_i i)
            {
                return i;
            }
            else
            {
                return driveDataHelper.GetDefaultValueInfo(value.Info);
            }
        }

        /// <summary>
        /// Reads the formatter's parsed display text and converts it to the type of the info's min,
        /// for example an int when min is an int.
        /// </summary>
        private static dynamic GetValyeFromType(IValue value)
        {
            dynamic valueInfo_i = GetValueInfo(value);

            return GetValueFromType(value.Formatter.ParseValue(value.DisplayValue), valueInfo_i.min);
        }

        /// <summary>
        /// Because callers pass a dynamic minValue, T is chosen at run time. Reflection takes the
        /// first public one-parameter Parse, such as int.Parse(string). Any failure returns
        /// minValue: with min -100, "12" gives 12 and "abc" gives -100.
        /// </summary>
        private static T GetValueFromType<T>(string value, T minValue)
        {
            T returnValue = minValue;

            try
            {

                var method = typeof(T).GetMethods().FirstOrDefault(item => item.Name == "Parse" && item.GetParameters().Count() == 1);

                var parameters = new string[] { value };

                returnValue = (T)method.Invoke(null, parameters);
            }

            catch { }

            return returnValue;
        }

        /// <summary>
        /// Bound or Value changes re-coerce Value. Only a Value change resets MaxLength, since that
        /// length depends on the value's own info and formatter.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            switch (e.Property.Name)
            {
                case "MinValue":
                case "MaxValue":
                    this.CoerceValue(ValueProperty);
                    break;

                case "Value":
                    this.CoerceValue(ValueProperty);
                    this.UpdateValueMaxLength();
                    break;
            }
        }

        /// <summary>
        /// A MaxLength of 0 means no limit for a WPF TextBox. It is used when there is no formatter
        /// or when formatting throws. If min formats as "-100" and max as "50", the limit is 4.
        /// </summary>
        private void UpdateValueMaxLength()
        {
            int maxLength = 0;
            if (this.Value?.Formatter != null)
            {
                var minValue = this.GetMinValue(this.Value);
                var maxValue = this.GetMaxValue(this.Value);
                try
                {
                    maxLength = Math.Max(this.Value.Formatter.FormatValue(minValue).Length, this.Value.Formatter.FormatValue(maxValue).Length);
                }
                catch
                {

                }
            }

            this.MaxLength = maxLength;
        }

        private static void Cmd_IncreaseValueExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var ctl = sender as TextBoxValueWithUpDownLinear;
            // Plus increments Value in place, then Min clamps it to the maximum. For example, 9
            // becomes 10 with max 10.
            ctl.Value.DisplayValue = ctl.Min(ctl.GetMaxValue(ctl.Value), ctl.Plus(ctl.Value)).DisplayValue;
            ctl.CommandIncreaseDecreaseExecuted?.Invoke(ctl, new EventArgs());
            e.Handled = true;
        }

        private static void Cmd_IncreaseValueCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var ctl = sender as TextBoxValueWithUpDownLinear;
            // This Less overload is true only while the current value is below the maximum.
            e.CanExecute = ctl != null && ctl.Value != null && !string.IsNullOrEmpty(ctl.Value.DisplayValue) && ctl.Less(ctl.Value, ctl.GetMaxValue(ctl.Value));
            e.Handled = true;
        }

        private static void Cmd_DecreaseValueExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var ctl = sender as TextBoxValueWithUpDownLinear;
            // Mirrors the increase path: decrement, then clamp to the minimum.
            ctl.Value.DisplayValue = ctl.Max(ctl.GetMinValue(ctl.Value), ctl.Minus(ctl.Value)).DisplayValue;
            ctl.CommandIncreaseDecreaseExecuted?.Invoke(ctl, new EventArgs());
            e.Handled = true;
        }

        private static void Cmd_DecreaseValueCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var ctl = sender as TextBoxValueWithUpDownLinear;
            // True only while the minimum is below the current value.
            e.CanExecute = ctl != null && ctl.Value != null && !string.IsNullOrEmpty(ctl.Value.DisplayValue) && ctl.Less(ctl.GetMinValue(ctl.Value), ctl.Value); ;
            e.Handled = true;
        }
        #endregion

        #region Protected Member Functions
        /// <summary>
        /// Despite its name, this writes the bound v1 into v2 when v1 is smaller, and returns the
        /// same v2 object. Any exception leaves v2 unchanged.
        /// </summary>
        protected IValue Min(string v1, IValue v2)
        {
            try
            {

                dynamic valueInfo_i = GetValueInfo(v2);

                var v1v = GetValueFromType(v1, valueInfo_i.min);

                var v2v = GetValyeFromType(v2);

                // The comparison is dynamic, so it uses the runtime type's operator and is cast
                // back to bool.
                if ((bool)(v1v < v2v))
                {
                    v2.DisplayValue = v2.Formatter.FormatValue(v1v.ToString()); ;
                }
            }
            catch
            {

            }
            return v2;
        }

        /// <summary>
        /// Raises v2 to the bound v1 when v1 is larger, mutating and returning v2.
        /// </summary>
        protected IValue Max(string v1, IValue v2)
        {
            try
            {
                dynamic valueInfo_i = GetValueInfo(v2);

                dynamic v1v = GetValueFromType(v1, valueInfo_i.min); ;

                dynamic v2v = GetValyeFromType(v2);

                if ((bool)(v1v > v2v))
                {
                    v2.DisplayValue = v2.Formatter.FormatValue(v1v.ToString());
                }
            }
            catch
            {

            }
            return v2;
        }

        /// <summary>
        /// Adds one with the runtime type's + operator and writes the formatted result back, so "7"
        /// becomes "8". On failure the value is returned unchanged.
        /// </summary>
        protected IValue Plus(IValue value)
        {
            try
            {
                dynamic v2v = GetValyeFromType(value);

                // v1 now should be v2v + 1;
                dynamic v1 = v2v + 1;

                value.DisplayValue = value.Formatter.FormatValue(v1.ToString());
            }
            catch
            {

            }

            return value;
        }

        protected IValue Minus(IValue value)
        {
            try
            {
                dynamic v2v = GetValyeFromType(value);

                // v1 now should be v2v - 1;
                dynamic v1 = v2v - 1;

                value.DisplayValue = value.Formatter.FormatValue(v1.ToString());
            }
            catch
            {

            }

            return value;
        }


        /// <summary>
        /// True when the bound v1 is below v2's current value. Any exception yields false, which
        /// disables the command.
        /// </summary>
        protected bool Less(string v1, IValue v2)
        {
            try
            {
                dynamic valueInfo_i = GetValueInfo(v2);
                dynamic v1v = GetValueFromType(v1, valueInfo_i.min);
                dynamic v2v = GetValyeFromType(v2);
                var b =  v1v < v2v;

                return (bool)b;
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Operands are swapped relative to the other overload. It is true when v1's current value
        /// is below the bound v2, computed as bound &gt; value.
        /// </summary>
        protected bool Less(IValue v1, string v2)
        {
            try
            {
                dynamic valueInfo_i = GetValueInfo(v1);
                dynamic v1v = GetValueFromType(v2, valueInfo_i.min);
                dynamic v2v = GetValyeFromType(v1);
                var b = v1v > v2v;

                return (bool)b;
            }
            catch
            {
            }

            return false;
        }
        #endregion
    }
}
