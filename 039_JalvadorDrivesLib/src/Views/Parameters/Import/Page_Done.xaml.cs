/*
 * Final wizard page of the parameter import, which shows the progress while imported values are
 * applied. It listens to the Progress and PropertyChanged events of the ImportParameters context
 * and moves those subscriptions to the new context whenever the DataContext changes. When applying
 * completes, the close button changes from abort to the default text. Going back is then allowed
 * only if the import ended with an error.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.Parameters.Import;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Extensions;

namespace Jalvador.DrivesLib.Views.Parameters.Import
{
  /// <summary>
  /// Interaction logic for Page_Done.xaml
  /// </summary>
  public partial class Page_Done : ImportParametersPageBase
  {
    private ImportParameters _importParameters; // keep a reference since the Parent.EnableCancel may be wrong if DataContext is changed
    /// <summary>
    /// Backing field for ProgressText; it holds the latest progress or log message.
    /// </summary>
    private string _progressText;

    public Page_Done(WizardDialog parent) : base(Jalvador.SharedLibrary.Properties.Localizable.StrFinish, string.Empty, parent, isProgressPage: true)
    {
      InitializeComponent();
      // Starts with the abort text because applying may still be running when the page opens.
      CloseButtonText = Jalvador.DrivesLib.Properties.Localizable.btnTextAbort;
      // Progress is subscribed on the current context and is moved when the DataContext
      // changes.
      Context.PropertyChanged += this.Context_PropertyChanged;
      Context.Progress += this.Context_ImportParametersProgress;

      DataContextChanged += Page_Done_DataContextChanged;
      // Remembers which context holds the subscriptions, so they can be removed from that same
      // object later.
      _importParameters = Context;
    }

    public override bool CanMoveToPrevPage
    {
      // Going back is allowed only after applying has finished and reported an error, as well as
      // whatever the base class requires.
      get { return base.CanMoveToPrevPage && Context.ApplyImportValuesCompleted && Context.HasError; }
    }

    private void Page_Done_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      // Removes the handlers from the old context before subscribing to the new one, so events
      // from a replaced context no longer reach this page.
      _importParameters.PropertyChanged -= this.Context_PropertyChanged; // keep a reference since the Parent.EnableCancel may be wrong if DataContext is changed
      _importParameters.Progress -= this.Context_ImportParametersProgress;
      _importParameters = Context;
      _importParameters.Progress += this.Context_ImportParametersProgress;

      _importParameters.PropertyChanged += this.Context_PropertyChanged; 
    }

    protected override bool RecognizeState(IFunctionState state)
    {
      return state is State_Done;
    }

    private void Context_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      if (e.PropertyName == nameof(Context.ApplyImportValuesCompleted))
      {
        // Reads the stored context, which is the one the handler is subscribed to.
        CloseButtonText = _importParameters.ApplyImportValuesCompleted  ? WizardPageBase.DefaultCloseButtonText : Jalvador.DrivesLib.Properties.Localizable.btnTextAbort;
        // CanMoveToPrevPage depends on ApplyImportValuesCompleted, so bindings have to be told to
        // read it again.
        NotifyPropertyChanged(nameof(CanMoveToPrevPage));
      }
    }

    /// <summary>
    /// Handles progress reports by passing the message to ProgressText and the percentage to the
    /// page's progress bar.
    /// </summary>
    private void Context_ImportParametersProgress(string message, int percentage)
    {
      // Update Progress text
      ProgressText = message;


      //update progress bar percentage
      Progress.Percentage = percentage;
    }


    protected override void OnMessageLogged(string message)
    {
      base.OnMessageLogged(message);

      // Blank log messages are ignored so they don't erase the current progress text.
      if (!string.IsNullOrWhiteSpace(message))
      {
        ProgressText = message;
      }
    }

    public string ProgressText
    {
      get
      {
        return _progressText;
      }

      set
      {
        // Notifies only on a real change, which avoids needless binding updates.
        if (_progressText != value)
        {
          _progressText = value;
          NotifyPropertyChanged(nameof(ProgressText));
        }
      }
    }
  }
}
