/*
 * A small modal dialog asks for a name and a field delimiter for a recipe import and hands both
 * back to the caller. The name is checked through the CheckName delegate, which the caller
 * supplies and which starts as an empty-name test. The delimiter is only checked for being blank.
 * Both checks run on every text change and again on OK or Enter, and a failing check shows one
 * shared tooltip under the offending text box. ShowRecipeImportDlg fills the boxes from its ref
 * arguments, shows the dialog through the main window, and writes the values back only when the
 * dialog returns true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Themes;
using Jalvador.Themes;
namespace Jalvador.PlugIns.IEC61131_3.Views
{
   public partial class RecipeImportDlg : TWindow, IHelp
   {
      public string HelpKeyword
      {
         get => "IEC/" + SharedLibrary.Known.IECHelpKeyword.GeneralIECTopic;
      }

      /// <summary>
      /// Receives the dialog and the trimmed name; returning false blocks OK, and the delegate may
      /// call ShowNameProblemTooltip to explain why.
      /// </summary>
      public delegate bool CheckNameDelegate(RecipeImportDlg sender, string name);
      public CheckNameDelegate CheckName;

      /// <summary>
      /// One tooltip serves both text boxes; its PlacementTarget tells which box it currently
      /// points at.
      /// </summary>
      private ToolTip _messageWrongName = new ToolTip();
      private IconAndMessage _tooltipContent = new IconAndMessage(Jalvador.SharedLibrary.Themes.IconSet.ProhibitedIcon24, null);

      #region Constructor
      /// <summary>
      /// Initializes a new instance of the <see cref="RecipeImportDlg"/> class.
      /// </summary>
      public RecipeImportDlg()
      {
         InitializeComponent();

         // Default validator; ShowRecipeImportDlg overwrites it with whatever delegate the caller
         // passes, including null.
         CheckName = CheckEmptyName;

         // Prepopulate the fileDelimiter
         FileDelimiter = ";";

         // Closes the tooltip along with the window, since the tooltip is not part of the window's
         // content.
         this.Closed += (o, e) =>
         {
            _messageWrongName.IsOpen = false;
         };

         _messageWrongName.Content = _tooltipContent;
      }
      #endregion

      #region Event Handler

      /// <summary>
      /// A null delegate accepts any name. A passing check closes the tooltip only if it points at
      /// the name box, so a delimiter warning stays up; on failure, showing a message is left to
      /// the delegate.
      /// </summary>
      private bool CheckNameOk()
      {
         bool retVal = false;
         if (CheckName == null)
         {
            retVal = true;
         }
         else if (CheckName(this, ItemName))
         {
            if (_messageWrongName.PlacementTarget == __nameTextBox)
            {
               _messageWrongName.IsOpen = false;
            }
            retVal = true;
         }
         else
         {
            retVal = false;
         }
         return retVal;
      }

      /// <summary>
      /// Validates the deliminter is not empty
      /// </summary>
      private bool CheckDelimiterOk()
      {
         // A blank or whitespace-only delimiter fails and shows the tooltip on the delimiter box;
         // passing closes it only when it points there.
         bool retVal = CheckForEmptyTextBox(this, __delimiterTextBox, Localizable.StrDelimiterCannotBeEmpty);
         if (retVal)
         {
            if (_messageWrongName.PlacementTarget == __delimiterTextBox)
            {
               _messageWrongName.IsOpen = false;
            }
         }
         return retVal;
      }

      private void OnKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
      {
         // Enter in the name box acts like OK; keys from other boxes are ignored here.
         if (sender == __nameTextBox && e.Key == System.Windows.Input.Key.Return)
         {
            // Short-circuit: with a bad name the delimiter check and its tooltip are skipped.
            if (CheckNameOk() && CheckDelimiterOk())
            {
               DialogResult = true;
               Close();
            }
         }
      }

      private void OnClickOk(object sender, RoutedEventArgs e)
      {
         if (CheckNameOk() && CheckDelimiterOk())
         {
            DialogResult = true;
            Close();
         }
      }
      #endregion Event Handler

      /// <summary>
      /// Shows the name problem tooltip.
      /// </summary>
      /// <param name="messageText">The message text.</param>
      public void ShowNameProblemTooltip(string messageText)
      {
         ShowProblemTooltip(messageText, __nameTextBox);
      }

      /// <summary>
      /// When the tooltip is already open only its text changes, and it stays under whichever box
      /// it was placed on.
      /// </summary>
      public void ShowProblemTooltip(string messageText, UIElement placementTarget)
      {
         _tooltipContent.Content = messageText;
         if (!_messageWrongName.IsOpen)
         {
            _messageWrongName.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            _messageWrongName.PlacementTarget = placementTarget;
            _messageWrongName.IsOpen = true;
         }
      }

      public string ItemName
      {
         // Trimmed, so "  Recipe1 " comes back as "Recipe1" and a whitespace-only name comes back
         // empty.
         get { return __nameTextBox.Text.Trim(); }
         set
         {
            // A new value is validated at once, which can open the tooltip before the dialog is
            // shown.
            if (__nameTextBox.Text != value)
            {
               __nameTextBox.Text = value;
               CheckNameOk();

            }
         }
      }
      public string FileDelimiter
      {
         get { return __delimiterTextBox.Text; }
         set
         {
            if (__delimiterTextBox.Text != value)
            {
               __delimiterTextBox.Text = value;
               CheckDelimiterOk();
            }
         }
      }

      private void Window_Loaded(object sender, RoutedEventArgs e)
      {
         // Deferred through the dispatcher so selecting and focusing run after loading has
         // finished.
         Dispatcher.BeginInvoke(new Action(() =>
         {
            // Select name
            this.__nameTextBox.SelectAll();

            this.__nameTextBox.Focus();
         }));
      }

      /// <summary>
      /// Closing and reopening an open tooltip makes it reposition under its target after the
      /// window moves.
      /// </summary>
      private void WindowLocationChanged(object sender, EventArgs e)
      {
         if (_messageWrongName.IsOpen)
         {
            _messageWrongName.IsOpen = false;
            _messageWrongName.IsOpen = true;
         }
      }

      // Check whether the name is empty or not
      public bool CheckEmptyName(RecipeImportDlg sender, string text)
      {
         // Tests the name box text itself rather than the passed name; empty or whitespace-only
         // text fails and shows the empty-name message.
         return CheckForEmptyTextBox(this, __nameTextBox, SharedLibrary.Properties.Localizable.ErrEmptyName);
      }

      public static bool CheckForEmptyTextBox(RecipeImportDlg sender, System.Windows.Controls.TextBox textBox, string msg)
      {
         if (string.IsNullOrWhiteSpace(textBox.Text))
         {
            // With a null sender the check only reports the result and shows no tooltip.
            sender?.ShowProblemTooltip(msg, textBox);
            return false;
         }
         return true;
      }

      private void NameTextBox_TextChanged(object sender, TextChangedEventArgs e)
      {
         CheckNameOk();
      }

      private void DelimiterTextBox_TextChanged(object sender, TextChangedEventArgs e)
      {
         CheckDelimiterOk();
      }

      public static bool ShowRecipeImportDlg(ref string name, FrameworkElement sender, CheckNameDelegate check, ref string delimiter, IMainWindow parent)
      {
         RecipeImportDlg dlg = new RecipeImportDlg();
         dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
         dlg.CheckName = check;
         dlg.ItemName = name;
         // A null or empty delimiter keeps the default semicolon set in the constructor.
         if (!string.IsNullOrEmpty(delimiter))
         {
            dlg.FileDelimiter = delimiter;
         }

         // Only a true result from the main window's child dialog copies name and delimiter back;
         // otherwise the ref arguments stay as they were.
         if (parent.ShowChildDialog(parent.Window, dlg, true, Jalvador.Themes.WindowLocation.Center) == true)
         {
            name = dlg.ItemName;
            delimiter = dlg.FileDelimiter;
            return true;
         }
         return false;
      }



   }
}
