namespace Pelrorix.Windows.Controls
{
	using System.Windows;
	using System.Windows.Controls;


	/// <summary>
	/// Represents a class used to select a template based on whether the content being displayed is a string.
	/// </summary>
	internal abstract class TextDataTemplateSelector : DataTemplateSelector
	{
		#region Private Fields

		private readonly string _templateName;

		#endregion


		#region Public Constructors

		protected TextDataTemplateSelector(string templateName) => _templateName = templateName;

		#endregion


		#region Public Methods

		/// <summary>
		/// Returns null when neither branch applies, so WPF falls back to its default content
		/// rendering.
		/// </summary>
		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			// A content template already set on the presenting container takes precedence, so that content
			// consisting of non-string objects is rendered the way its own template defines

			if (container is ContentPresenter content && content.ContentTemplate != null)
			{
				return content.ContentTemplate;
			}

			// String content is rendered with the text template registered under this selector's key

			if (item is string)
			{
				// The key is scoped to the TaskDialog type, so a template with the same name
				// elsewhere in the application does not match.
				var key = new ComponentResourceKey(typeof(TaskDialog), _templateName);

				// TryFindResource returns null rather than throwing when the template is missing,
				// and the lookup needs Application.Current to be set.
				return Application.Current.TryFindResource(key) as DataTemplate;
			}

			// For any other item no selection is made

			return null;
		}

		#endregion
	}


	/// <summary>
	/// Each subclass only supplies the resource key of the text template for its part of the
	/// dialog.
	/// </summary>
	internal class HeaderDataTemplateSelector : TextDataTemplateSelector
	{
		public HeaderDataTemplateSelector() : base("headerDataTemplate")
		{
		}
	}


	internal class ContentDataTemplateSelector : TextDataTemplateSelector
	{
		public ContentDataTemplateSelector() : base("contentDataTemplate")
		{
		}
	}


	internal class DetailDataTemplateSelector : TextDataTemplateSelector
	{
		public DetailDataTemplateSelector() : base("detailDataTemplate")
		{
		}
	}


	internal class FooterDataTemplateSelector : TextDataTemplateSelector
	{
		public FooterDataTemplateSelector() : base("footerDataTemplate")
		{
		}
	}
}
