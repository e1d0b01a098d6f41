using System.Windows;
using System.Windows.Controls;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
  public partial class PackageGeneratedMessageContent : UserControl, IHelp
  {
    /// <summary>
    /// Both flags default to true.
    /// </summary>
    public static readonly DependencyProperty GenerateProjectKeyProperty =
      DependencyProperty.Register("GenerateProjectKey", typeof(bool), typeof(PackageGeneratedMessageContent), new PropertyMetadata(BoxedBool.True));

    /// <summary>
    /// Returns true if we are to generate a project key.
    /// </summary>
    public bool GenerateProjectKey
    {
      get { return (bool)GetValue(GenerateProjectKeyProperty); }
      set { SetValue(GenerateProjectKeyProperty, value); }
    }

    /// <summary>
    /// Bound to the checkbox's IsEnabled. When this is false the user cannot toggle
    /// GenerateProjectKey, but its current value is kept.
    /// </summary>
    public static readonly DependencyProperty NeedsProjectKeyProperty =
      DependencyProperty.Register("NeedsProjectKey", typeof(bool), typeof(PackageGeneratedMessageContent), new PropertyMetadata(BoxedBool.True));

    /// <summary>
    /// Gets or sets a flag indicating if there will be protected content packages that require a key.
    /// </summary>
    public bool NeedsProjectKey
    {
      get { return (bool)GetValue(NeedsProjectKeyProperty); }
      set { SetValue(NeedsProjectKeyProperty, value); }
    }


    public string HelpKeyword
    {
      // Used by the property and by the More information link, so the help topic is changed in one
      // place.
      get { return "MotionPerfect/PROJECT_ENCRYPTION_GENERATION_A_PROJECT_KEY"; }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PackageGeneratedMessageContent"/> class.
    /// </summary>
    public PackageGeneratedMessageContent()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Called when a help link is clicked.
    /// </summary>
    /// <param name="sender">The link</param>
    /// <param name="e">The link arguments.</param>
    private void OnMoreInfoHyperlinkClick(object sender, RoutedEventArgs e)
    {
      HelpRegistry.Instance.LaunchHelp(HelpKeyword);
    }

  }
}
