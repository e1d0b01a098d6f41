using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Globalization;

namespace Jalvador.SharedLibrary
{
    public class MaskedTextBox : TextBox
    {
        /// <summary>
        /// Identifies the <see cref="Mask"/> dependency property.
        /// </summary>
        public static DependencyProperty MaskProperty;

        /// <summary>
        /// Holds the instance of the masked text provider used to give activeness.
        /// </summary>
        private   System.ComponentModel.MaskedTextProvider _maskProvider;

        /// <summary>
        /// Gets or sets the string format of the display text.
        /// </summary>
        public string Mask
        {
            get { return (string)GetValue(MaskProperty); }
            set { SetValue(MaskProperty, value); }
        }


        /// <summary>
        /// Invoked when the value of the <see cref="Mask"/> property has been changed.
        /// </summary>
        /// <param name="d">The dependency property source.</param>
        /// <param name="e">The event args.</param>
        private static void MaskChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MaskedTextBox mtb = d as MaskedTextBox;
            if (mtb == null)
            {
                return;
            }
            mtb.ResetMaskProvider();
            mtb.CoerceValue(TextBox.TextProperty);
        }

        /// <summary>
        /// Gets the enabled masked text provider.
        /// </summary>
        private MaskedTextProvider MaskProvider
        {
            get
            {
                // Built lazily from the current Mask, Culture and PromptChar. Setting it to null
                // forces a rebuild with the new settings.
                if (_maskProvider == null)
                {
                    _maskProvider = new MaskedTextProvider(Mask, Culture);
                    _maskProvider.PromptChar = PromptChar;
                    // With IncludePrompt off, ToString leaves empty positions out instead of
                    // filling them with the prompt character.
                    _maskProvider.IncludePrompt = false;
                }
                return _maskProvider;
            }
        }

        /// <summary>
        /// Releases the masked text provider and resets the masked text.
        /// </summary>
        /// <remarks>This method is invoked when the input format or the current culture is changed 
        /// to re-generate the masked text with the new settings.</remarks>
        private void ResetMaskProvider()
        {
            if (_maskProvider != null)
            {
                // Saves the text as it was before the provider is dropped, so that it can be
                // reapplied under the new mask or culture.
                Text = _maskProvider.ToString();
            }
            _maskProvider = null;
        }


        public static DependencyProperty CultureProperty;

        public CultureInfo Culture
        {
            get { return (CultureInfo)GetValue(CultureProperty); }
            set { SetValue(CultureProperty, value); }
        }

        private static void CultureChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MaskedTextBox mtb = d as MaskedTextBox;
            if (mtb == null)
            {
                return;
            }

            // recreate input provider for new culture
            mtb.ResetMaskProvider();
            mtb.CoerceValue(TextBox.TextProperty);
        }


        public static DependencyProperty PromptCharProperty;
        public char PromptChar
        {
            get { return (char)GetValue(PromptCharProperty); }
            set { SetValue(PromptCharProperty, value); }
        }

        private static void PromptCharChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MaskedTextBox mtb = d as MaskedTextBox;
            if (mtb == null)
            {
                return;
            }

            // apply the new prompt char to the input provider
            mtb.MaskProvider.PromptChar = mtb.PromptChar;
            mtb.CoerceValue(TextBox.TextProperty);
        }




        /// <summary>
        /// Gets a value indicating whether the mask has been completed or not.
        /// </summary>
        public bool MaskCompleted
        {
            get
            {
                MaskedTextProvider mtp = MaskProvider;
                // Loads the current Text first, because the provider may still hold stale input.
                mtp.Set(Text);
                return mtp.MaskCompleted;
            }
        }


        static MaskedTextBox()
        {
            MaskProperty = DependencyProperty.Register("Mask",
                typeof(string), typeof(MaskedTextBox), new FrameworkPropertyMetadata("0", MaskChanged));
            CultureProperty = DependencyProperty.Register("Culture",
                typeof(CultureInfo), typeof(MaskedTextBox), new FrameworkPropertyMetadata(CultureInfo.CurrentUICulture, CultureChanged));
            PromptCharProperty = DependencyProperty.Register("PromptChar",
                typeof(char), typeof(MaskedTextBox), new FrameworkPropertyMetadata('_', PromptCharChanged));


            // Every write to Text passes through the mask. This includes bindings and the
            // refreshes on focus change.
            TextBox.TextProperty.OverrideMetadata(typeof(MaskedTextBox), new FrameworkPropertyMetadata()
            {
                CoerceValueCallback = CoerceText
            });

            // Paste and Cut are turned off, so text that skipped the mask cannot get in and the
            // literals cannot be cut out.
            CommandManager.RegisterClassCommandBinding(typeof(MaskedTextBox),
                new CommandBinding(ApplicationCommands.Paste, null, SuppressCommand));
            CommandManager.RegisterClassCommandBinding(typeof(MaskedTextBox),
                new CommandBinding(ApplicationCommands.Cut, null, SuppressCommand));
        }

        public MaskedTextBox() 
        {
            this.GotFocus += (o, e) =>
                {
                    this.CoerceValue(TextBox.TextProperty);
                };
            this.LostFocus += (o, e) =>
                {
                    this.CoerceValue(TextBox.TextProperty);
                };
        }


        /// <summary>
        /// Coerceses the <see cref="TextBox.Text"/> property.
        /// </summary>
        /// <param name="d">The dependency property source.</param>
        /// <param name="value">The value of the <see cref="TextBox.Text"/> dependency property.</param>
        /// <returns>The coerced value of the <see cref="TextBox.Text"/> dependency property.</returns>
        private static object CoerceText(DependencyObject d, object value)
        {
            MaskedTextBox textBox = d as MaskedTextBox;
            if (textBox == null)
            {
                return value;
            }

            MaskedTextProvider provider = textBox.MaskProvider; 
            provider.Set((string)value ?? string.Empty);
            // Without focus, the stored text leaves out prompts. While editing, the display string
            // shows the prompt characters as placeholders.
            if (textBox.IsKeyboardFocused == false)
            {
                return provider.ToString();
            }
            return provider.ToDisplayString();
        }

        static void SuppressCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            e.Handled = true;
        }

        private void RefreshText(int pos)
        {
            Text = MaskProvider.ToDisplayString();
            SelectionStart = pos;
        }

        /// <summary>
        /// Gets the index of the editable character starting from the specified position, searching forward.
        /// </summary>
        /// <param name="startPos">The index of the character to start looking for an editable character.</param>
        /// <returns>The index of the next editable character.</returns>
        private int SkipToEditableCharacter(int startPos)
        {
            // When no editable position remains from startPos on, the caret stays where it is.
            int pos = MaskProvider.FindEditPositionFrom(startPos, true);
            if (pos == -1)
            {
                return startPos;
            }
            return pos;
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            MaskedTextProvider provider = MaskProvider;
            provider.Set(Text);
            int pos = SelectionStart;
            // Typing at or after the end of the text does not change the provider; the caret is
            // only refreshed.
            if (pos < Text.Length)
            {
                pos = SkipToEditableCharacter(pos);
                bool res;
                // With Insert toggled on, typing overwrites. Otherwise it inserts and pushes the
                // later characters to the right. A character the mask rejects leaves the caret
                // where it is.
                if (Keyboard.IsKeyToggled(Key.Insert))
                {
                    res = provider.Replace(e.Text, pos);
                    if (res)
                    {
                        ++pos;
                    }
                }
                else
                {
                    res = provider.InsertAt(e.Text, pos);
                    if (res)
                    {
                        ++pos;
                    }
                }
                pos = SkipToEditableCharacter(pos);
            }
            RefreshText(pos);
            // The input is always consumed, so the TextBox never inserts raw characters by itself.
            e.Handled = true;

            base.OnPreviewTextInput(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            MaskedTextProvider provider = MaskProvider;
            provider.Set(Text);

            int pos = SelectionStart;
            // Delete, Space and Backspace are handled here because they never raise
            // PreviewTextInput.
            if (e.Key == Key.Delete && pos < Text.Length)
            {
                if (provider.RemoveAt(pos))
                {
                    RefreshText(pos);
                }
                e.Handled = true;
            }
            else if (e.Key == Key.Space)
            {
                if (provider.InsertAt(" ", pos))
                {
                    pos++;
                    pos = SkipToEditableCharacter(pos);
                    RefreshText(pos);
                }
                e.Handled = true;
            }
            else if (e.Key == Key.Back)
            {
                // Backspace at position 0 does nothing, but the key is still consumed.
                if (pos > 0)
                {
                    pos--;
                    if (provider.RemoveAt(pos))
                    {
                        RefreshText(pos);
                    }
                }
                e.Handled = true;
            }
        }
    }
}
