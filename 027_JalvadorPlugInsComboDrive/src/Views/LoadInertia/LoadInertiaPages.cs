/*
 * These are the pages of the load inertia wizard. Each page claims the function states its
 * RecognizeState override accepts. Page_Warning answers to State_Warning and Page_Setup to
 * State_Setup. Page_Done serves both State_Calculate and State_Done, and it resets its title,
 * description, button texts and prompt on each state change.
 */
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.Functions;
using Jalvador.DrivesLib.Properties;
using Jalvador.DrivesLib.Views;
using Jalvador.PlugIns.ComboDrive.Models.Functions.LoadInertia;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ComboDrive.Views.LoadInertia
{

	/// <summary>
	/// Binds every inertia page to the LoadInertia function type so all of them share its context.
	/// </summary>
	public abstract class LoadInertiaPageBase : FunctionPageT<Models.Functions.LoadInertia.LoadInertia>
	{
		protected LoadInertiaPageBase(string title, string description, WizardDialog parent)
				: base(title, description, parent, false)
		{
		}
	}

    /// <summary>
    /// Interaction logic for Page_Done.xaml
    /// </summary>
    public partial class Page_Done : LoadInertiaPageBase
	{
		public Page_Done(WizardDialog parent)
			: base(Localizable.StrTuning, Localizable.StrStoreInertia, parent)
		{
			InitializeComponent();
			// These defaults match the State_Done labels. RecognizeState overwrites them whenever
			// a state arrives.
			CloseButtonText = Localizable.StrCancel;
			BackButtonText = Localizable.btnTextRestartInertiaDetection;
		}

		/// <summary>
		/// During State_Calculate this page acts as the progress page, with the default back text,
		/// an abort close button and no prompt. During State_Done it shows results, and its back
		/// button restarts detection.
		/// </summary>
		protected override bool RecognizeState(IFunctionState state)
		{
			if (state is State_Calculate)
			{
				this.Title = Localizable.StrTuning;
				this.Description = Localizable.StrDetectInertia;
				this.BackButtonText = WizardPageBase.DefaultBackButtonText;
				this.CloseButtonText = Localizable.btnTextAbort;

				PromptText = string.Empty;
                    
				return true;
			}
			else if (state is State_Done)
			{
				this.Title = Localizable.StrResults;
				this.Description = Localizable.StrStoreInertia;
				this.BackButtonText = Localizable.btnTextRestartInertiaDetection;
				this.CloseButtonText = Localizable.StrCancel;

				// The save-to-drive prompt appears only when the function reports no error. After
				// an error the prompt is empty.
				PromptText = Context.HasError
					? string.Empty
					: Localizable.promtTextSaveResultToDrive;

				return true;
			}

			// Any other state is left for another page to claim.
			return false;
		}
	}



    /// <summary>
    /// Interaction logic for Page_Setup.xaml
    /// </summary>
    public partial class Page_Setup : LoadInertiaPageBase
	{
		public Page_Setup(WizardDialog parent)
			: base(Localizable.StrSetup, Localizable.StrInitParameters, parent)
		{
			InitializeComponent();
			NextButtonText = Localizable.btnTextRun;
		}

		/// <summary>
		/// The setup prompt is fixed and does not depend on the state.
		/// </summary>
		public override string PromptText
		{
			get { return Localizable.StrPtLoadInertiaSetup; }
		}

		protected override bool RecognizeState(IFunctionState state)
		{
			return state is State_Setup;
		}
	}

	/// <summary>
	/// Interaction logic for Page_Warning.xaml
	/// </summary>
	public partial class Page_Warning : LoadInertiaPageBase
	{
		public Page_Warning(WizardDialog parent)
				: base(Localizable.StrWarning,
				Localizable.StrWarningLoadInertiaToBePerform,
				parent)
		{
			InitializeComponent();
		}

		protected override bool RecognizeState(IFunctionState state)
		{
			return state is State_Warning;
		}
	}
}
