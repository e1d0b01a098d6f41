namespace Pelrorix.Windows.Controls
{
	using System;
	using System.Media;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Input;
	using System.Windows.Interop;
	using System.Windows.Media;
	using Pelrorix.Windows.Controls.Themes;


	/// <summary>
	/// A message dialog with a header, content, expandable detail, footer and a row of buttons,
	/// shown in its own <see cref="TaskDialogWindow"/>. Show returns the chosen button as a
	/// <see cref="TaskDialogResult"/>; content controls may also close the window themselves
	/// through TaskDialogWindow.DialogResult.
	/// </summary>
	public class TaskDialog : HeaderedContentControl
	{
		#region Public Static Fields

		public static readonly DependencyProperty HeaderBackgroundProperty = DependencyProperty.Register
		(
			nameof(HeaderBackground),
			typeof(Brush),
			typeof(TaskDialog),
			new FrameworkPropertyMetadata()
		);

		public static readonly DependencyProperty HeaderForegroundProperty = DependencyProperty.Register
		(
			nameof(HeaderForeground),
			typeof(Brush),
			typeof(TaskDialog),
			new FrameworkPropertyMetadata()
		);

		public static readonly DependencyProperty HeaderIconProperty = DependencyProperty.Register
		(
			nameof(HeaderIcon),
			typeof(TaskDialogIcon),
			typeof(TaskDialog),
			new FrameworkPropertyMetadata(TaskDialogIcon.None, OnPartsChanged)
		);

		public static readonly DependencyProperty DetailProperty = DependencyProperty.Register
		(
			nameof(Detail),
			typeof(object),
			typeof(TaskDialog),
			new FrameworkPropertyMetadata(null, OnPartsChanged)
		);

		public static readonly DependencyProperty FooterProperty = DependencyProperty.Register
		(
			nameof(Footer),
			typeof(object),
			typeof(TaskDialog),
			new FrameworkPropertyMetadata(null, OnPartsChanged)
		);

		public static readonly DependencyProperty FooterIconProperty = DependencyProperty.Register
		(
			nameof(FooterIcon),
			typeof(TaskDialogIcon),
			typeof(TaskDialog),
			new FrameworkPropertyMetadata(TaskDialogIcon.None, OnPartsChanged)
		);

		public static readonly DependencyProperty TaskDialogButtonProperty = DependencyProperty.Register
		(
			nameof(TaskDialogButton),
			typeof(TaskDialogButton),
			typeof(TaskDialog),
			new FrameworkPropertyMetadata(TaskDialogButton.OK, OnPartsChanged)
		);

		public static readonly DependencyProperty Button1TextProperty = DependencyProperty.Register
		(
			nameof(Button1Text),
			typeof(string),
			typeof(TaskDialog),
			new FrameworkPropertyMetadata(null, OnPartsChanged)
		);

		public static readonly DependencyProperty Button2TextProperty = DependencyProperty.Register
		(
			nameof(Button2Text),
			typeof(string),
			typeof(TaskDialog),
			new FrameworkPropertyMetadata(null, OnPartsChanged)
		);

		public static readonly DependencyProperty Button3TextProperty = DependencyProperty.Register
		(
			nameof(Button3Text),
			typeof(string),
			typeof(TaskDialog),
			new FrameworkPropertyMetadata(null, OnPartsChanged)
		);

		#endregion


		#region Private Fields

		private bool _resultChosen;
		private Image _headerImage;
		private Image _footerImage;
		private Expander _detailExpander;

		#endregion


		#region Constructors

		static TaskDialog()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(TaskDialog), new FrameworkPropertyMetadata(typeof(TaskDialog)));
			// The standard buttons of the template carry their result in Tag.
			EventManager.RegisterClassHandler(typeof(TaskDialog), ButtonBase.ClickEvent, new RoutedEventHandler(OnButtonClick));
		}

		public TaskDialog()
		{
			CommandBindings.Add(new CommandBinding(TaskDialogCommands.Button1, (s, e) => Choose(TaskDialogResult.Button1)));
			CommandBindings.Add(new CommandBinding(TaskDialogCommands.Button2, (s, e) => Choose(TaskDialogResult.Button2)));
			CommandBindings.Add(new CommandBinding(TaskDialogCommands.Button3, (s, e) => Choose(TaskDialogResult.Button3)));
			CommandBindings.Add(new CommandBinding(TaskDialogCommands.OK, (s, e) => Choose(TaskDialogResult.OK)));

			TaskDialogWindow = new TaskDialogWindow(this);
		}

		#endregion


		#region Public Properties

		public Brush HeaderBackground
		{
			get => (Brush)GetValue(HeaderBackgroundProperty);

			set => SetValue(HeaderBackgroundProperty, value);
		}

		public Brush HeaderForeground
		{
			get => (Brush)GetValue(HeaderForegroundProperty);

			set => SetValue(HeaderForegroundProperty, value);
		}

		public TaskDialogIcon HeaderIcon
		{
			get => (TaskDialogIcon)GetValue(HeaderIconProperty);

			set => SetValue(HeaderIconProperty, value);
		}

		/// <summary>
		/// Shown under the content behind a Show Details / Hide Details expander.
		/// </summary>
		public object Detail
		{
			get => GetValue(DetailProperty);

			set => SetValue(DetailProperty, value);
		}

		public object Footer
		{
			get => GetValue(FooterProperty);

			set => SetValue(FooterProperty, value);
		}

		public TaskDialogIcon FooterIcon
		{
			get => (TaskDialogIcon)GetValue(FooterIconProperty);

			set => SetValue(FooterIconProperty, value);
		}

		/// <summary>
		/// The set of standard buttons.
		/// </summary>
		public TaskDialogButton TaskDialogButton
		{
			get => (TaskDialogButton)GetValue(TaskDialogButtonProperty);

			set => SetValue(TaskDialogButtonProperty, value);
		}

		/// <summary>
		/// The text of the first custom button (result Button1); no text, no button.
		/// </summary>
		public string Button1Text
		{
			get => (string)GetValue(Button1TextProperty);

			set => SetValue(Button1TextProperty, value);
		}

		public string Button2Text
		{
			get => (string)GetValue(Button2TextProperty);

			set => SetValue(Button2TextProperty, value);
		}

		public string Button3Text
		{
			get => (string)GetValue(Button3TextProperty);

			set => SetValue(Button3TextProperty, value);
		}

		/// <summary>
		/// The button that Enter presses.
		/// </summary>
		public TaskDialogResult DefaultResult { get; set; } = TaskDialogResult.None;

		/// <summary>
		/// The button chosen. Closing the window without a button gives Cancel when the button
		/// set has Cancel, Close for the Close set, and None otherwise.
		/// </summary>
		public TaskDialogResult Result { get; private set; } = TaskDialogResult.None;

		/// <summary>
		/// Played when the window appears.
		/// </summary>
		public TaskDialogSound SystemSound { get; set; } = TaskDialogSound.None;

		/// <summary>
		/// The owner of the dialog window when TaskDialogWindow.Owner is not set.
		/// </summary>
		public Window ParentWindow { get; set; }

		/// <summary>
		/// The native owner of the dialog window when neither TaskDialogWindow.Owner nor
		/// ParentWindow is set.
		/// </summary>
		public IntPtr ParentWindowHandle { get; set; }

		public TaskDialogWindow TaskDialogWindow { get; }

		#endregion


		#region Public Methods

		/// <summary>
		/// Shows the window, modally unless TaskDialogWindow.IsModal is false, and returns the
		/// chosen button (None at once for a modeless window).
		/// </summary>
		public TaskDialogResult Show()
		{
			Window window = TaskDialogWindow;
			if (window.Owner == null)
			{
				if (ParentWindow != null && ParentWindow != window)
					window.Owner = ParentWindow;
				else if (ParentWindowHandle != IntPtr.Zero)
					new WindowInteropHelper(window).Owner = ParentWindowHandle;
			}

			if (TaskDialogWindow.IsModal)
				window.ShowDialog();
			else
				window.Show();
			return Result;
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			_headerImage = GetTemplateChild("PART_HeaderIcon") as Image;
			_footerImage = GetTemplateChild("PART_FooterIcon") as Image;
			_detailExpander = GetTemplateChild("PART_Detail") as Expander;
			if (_detailExpander != null)
			{
				_detailExpander.Expanded += (s, e) => _detailExpander.Header = Properties.Resources.StrHideDetails;
				_detailExpander.Collapsed += (s, e) => _detailExpander.Header = Properties.Resources.StrShowDetails;
			}
			UpdateParts();
		}

		#endregion


		#region Internal Methods

		/// <summary>
		/// Called by the window as it appears.
		/// </summary>
		internal void OnWindowShown()
		{
			_resultChosen = false;
			Result = TaskDialogResult.None;
			PlaySound(SystemSound);
		}

		/// <summary>
		/// Called by the window when it has closed; sets the result of a close without a button.
		/// </summary>
		internal void OnWindowClosed()
		{
			if (_resultChosen)
				return;
			switch (TaskDialogButton)
			{
				case TaskDialogButton.Cancel:
				case TaskDialogButton.OkCancel:
				case TaskDialogButton.YesNoCancel:
					Result = TaskDialogResult.Cancel;
					break;
				case TaskDialogButton.Close:
					Result = TaskDialogResult.Close;
					break;
				default:
					Result = TaskDialogResult.None;
					break;
			}
		}

		#endregion


		#region Private Methods

		private static void OnButtonClick(object sender, RoutedEventArgs e)
		{
			if (e.OriginalSource is Button button && button.Tag is TaskDialogResult result && button.TemplatedParent == sender)
			{
				e.Handled = true;
				((TaskDialog)sender).Choose(result);
			}
		}

		private static void OnPartsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((TaskDialog)d).UpdateParts();
		}

		private void Choose(TaskDialogResult result)
		{
			Result = result;
			_resultChosen = true;
			bool positive = result == TaskDialogResult.OK || result == TaskDialogResult.Yes || result == TaskDialogResult.Button1
				|| result == TaskDialogResult.Button2 || result == TaskDialogResult.Button3;
			try
			{
				// Closes a window shown by ShowDialog; a modeless window refuses DialogResult.
				TaskDialogWindow.DialogResult = positive;
			}
			catch (InvalidOperationException)
			{
				TaskDialogWindow.Close();
			}
		}

		/// <summary>
		/// Shows the icons, the detail expander and the buttons that the properties ask for.
		/// </summary>
		private void UpdateParts()
		{
			SetIcon(_headerImage, HeaderIcon);
			SetIcon(_footerImage, FooterIcon);
			if (_detailExpander != null)
			{
				_detailExpander.Visibility = Detail == null ? Visibility.Collapsed : Visibility.Visible;
				_detailExpander.Header = _detailExpander.IsExpanded ? Properties.Resources.StrHideDetails : Properties.Resources.StrShowDetails;
			}

			TaskDialogButton set = TaskDialogButton;
			SetButton("PART_Button1", Button1Text, !string.IsNullOrEmpty(Button1Text), TaskDialogResult.Button1);
			SetButton("PART_Button2", Button2Text, !string.IsNullOrEmpty(Button2Text), TaskDialogResult.Button2);
			SetButton("PART_Button3", Button3Text, !string.IsNullOrEmpty(Button3Text), TaskDialogResult.Button3);
			SetButton("PART_OK", Properties.Resources.Str_Ok, set == TaskDialogButton.OK || set == TaskDialogButton.OkCancel, TaskDialogResult.OK);
			SetButton("PART_Yes", Properties.Resources.Str_Yes, set == TaskDialogButton.YesNo || set == TaskDialogButton.YesNoCancel, TaskDialogResult.Yes);
			SetButton("PART_No", Properties.Resources.Str_No, set == TaskDialogButton.YesNo || set == TaskDialogButton.YesNoCancel, TaskDialogResult.No);
			SetButton("PART_Cancel", Properties.Resources.Str_Cancel, set == TaskDialogButton.Cancel || set == TaskDialogButton.OkCancel || set == TaskDialogButton.YesNoCancel, TaskDialogResult.Cancel);
		}

		private void SetButton(string partName, string text, bool visible, TaskDialogResult result)
		{
			if (GetTemplateChild(partName) is Button button)
			{
				button.Content = text;
				button.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
				button.IsDefault = visible && result == DefaultResult;
				button.IsCancel = visible && result == TaskDialogResult.Cancel;
			}
		}

		/// <summary>
		/// Error has no icon of its own name and shows the Stop icon.
		/// </summary>
		private static void SetIcon(Image image, TaskDialogIcon icon)
		{
			if (image == null)
				return;
			ResourceKey key;
			switch (icon)
			{
				case TaskDialogIcon.Information:
					key = IconSet.Information;
					break;
				case TaskDialogIcon.Question:
					key = IconSet.Question;
					break;
				case TaskDialogIcon.Error:
					key = IconSet.Stop;
					break;
				case TaskDialogIcon.Warning:
					key = IconSet.Warning;
					break;
				case TaskDialogIcon.Shield:
					key = IconSet.Shield;
					break;
				default:
					key = null;
					break;
			}
			if (key == null)
			{
				image.ClearValue(Image.SourceProperty);
				image.Visibility = Visibility.Collapsed;
			}
			else
			{
				image.SetResourceReference(Image.SourceProperty, key);
				image.Visibility = Visibility.Visible;
			}
		}

		private static void PlaySound(TaskDialogSound sound)
		{
			switch (sound)
			{
				case TaskDialogSound.Beep:
					SystemSounds.Beep.Play();
					break;
				case TaskDialogSound.Exclamation:
					SystemSounds.Exclamation.Play();
					break;
				case TaskDialogSound.Question:
					SystemSounds.Question.Play();
					break;
				case TaskDialogSound.Hand:
					SystemSounds.Hand.Play();
					break;
				case TaskDialogSound.Asterisk:
					SystemSounds.Asterisk.Play();
					break;
			}
		}

		#endregion
	}
}
