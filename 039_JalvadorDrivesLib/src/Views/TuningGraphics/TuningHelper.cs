/*
 * Helpers for the tuning graphics: a routed command for opening a popup editor, a deferred tooltip
 * that closes on its own, and attachment of validation rules to a TextBox's Text binding.
 * ManualTuningValidationRule checks text by writing it into a parameter value and reading back
 * IsValid, and it reports DisplayValueRange when validation fails.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Views.TuningGraphics
{
   /// <summary>
   /// Static helper class
   /// </summary>
   public static class TuningHelper
   {
      public static RoutedUICommand Cmd_OpenPopUpEditor = new RoutedUICommand(Localizable.StrOpenPopupEditor, "Open Popup Editor", typeof(TuningHelper));

      internal static void ShowToolTip(System.Windows.Threading.Dispatcher dispather, FrameworkElement element, string message)
      {
         if (element != null)
         {
            TooltipPopup toolTip = new TooltipPopup();
            toolTip.StaysOpen = false;
            // The tooltip is queued at ApplicationIdle so it opens after pending work on the
            // dispatcher, and it is shown below the element for three seconds.
            dispather.BeginInvoke(new System.Action(() =>
               {
                  toolTip.Show(element, PlacementMode.Bottom, message, TimeSpan.FromSeconds(3));
               }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
         }
      }

      internal static void SetValidationRule(TextBox textBox, ValidationRule validationRule)
      {
         // Text must carry a binding here. Existing rules are cleared first so rules never pile
         // up, and a null rule leaves none.
         var binding = textBox.GetBindingExpression(TextBox.TextProperty).ParentBinding;
         binding.ValidationRules.Clear();
         if (validationRule != null)
         {
            binding.ValidationRules.Add(validationRule);
         }
      }

      internal static void SetValidationRule(TextBox textBox, IParameterValue value)
      {
         SetValidationRule(textBox, GetValidationRule(value));
      }

      internal static ValidationRule GetValidationRule(IParameterValue value)
      {
         ValidationRule result = null;
         if (value is ParameterValue_Direct direct)
         {
            // Only direct parameter values get a rule, and it validates through a new
            // ParameterValue_Direct with the same Info, so checking text does not write into the
            // bound value itself. Other types give null, which clears the rules.
            result = new ManualTuningValidationRule(new ParameterValue_Direct(direct.Info, null));
         }

         return result;
      }

      internal static void ClearValidationRules(TextBox textBox)
      {
         var binding = textBox.GetBindingExpression(TextBox.TextProperty);
         if (binding != null)
         {
            binding.ParentBinding.ValidationRules.Clear();
         }
      }

      public static void ExecuteIfType<T>(object obj, Action<T> action)
      {
         // The action runs only when obj is a T, and null never matches.
         if (obj is T objT)
         {
            action(objT);
         }
      }
   }

   /// <summary>
   /// Validation rule using the value itself to perform the validation.
   /// The binding will perform the update of the value if success.
   /// </summary>
   internal class ManualTuningValidationRule : ValidationRule
   {
      private IParameterValue _value;

      public ManualTuningValidationRule(IParameterValue value)
      {
         _value = value;
      }

      public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
      {
         if (_value != null)
         {
            // Non-string input becomes null, and with no wrapped value every input is valid.
            _value.DisplayValue = value as string;
            if (!_value.IsValid)
            {
               return new ValidationResult(false, _value.DisplayValueRange);
            }
         }

         return ValidationResult.ValidResult;
      }
   }
}
