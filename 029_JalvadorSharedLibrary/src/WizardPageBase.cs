#region Using directives

using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Controls;

#endregion

namespace Jalvador.SharedLibrary {
    #region WizardPageBase class implementation

    /// <summary>
    /// One page of a WizardDialog. The dialog shows its Title and Description in the page list,
    /// its content in the page area and its button texts and prompt under it. A page that is not
    /// included, or skipped in one direction, is passed over by Next or Back.
    /// </summary>
    public class WizardPageBase : UserControl, INotifyPropertyChanged, IDisposable {

        #region Default texts
        public static string DefaultPromptText => Properties.Localizable.StrPressNextToContinue;
        public static string DefaultNextButtonText => Properties.Localizable.StrNext__;
        public static string DefaultBackButtonText => Properties.Localizable.StrBack__;
        public static string DefaultFinishButtonText => Properties.Localizable.StrFinish;
        public static string DefaultCloseButtonText => Properties.Localizable.StrClose;
        #endregion

        #region Message icons
        /// <summary>
        /// Icons of the messages pages show (the task dialog's information, warning and stop icons).
        /// </summary>
        public static System.Windows.ResourceKey IconInformationKey => Pelrorix.Windows.Controls.Themes.IconSet.Information;
        public static System.Windows.ResourceKey IconWarningKey => Pelrorix.Windows.Controls.Themes.IconSet.Warning;
        public static System.Windows.ResourceKey IconStopKey => Pelrorix.Windows.Controls.Themes.IconSet.Stop;
        #endregion

        #region Constructors
        public WizardPageBase() {
        }
        public WizardPageBase(WizardDialog wizard) {
            Wizard = wizard;
        }
        /// <summary>
        /// The title also serves as the page name.
        /// </summary>
        public WizardPageBase(string title, string description, WizardDialog wizard)
            : this(title, title, description, wizard) {
        }
        public WizardPageBase(string pageName, string title, string description, WizardDialog wizard = null) {
            _pageName = pageName;
            _title = title;
            _description = description;
            Wizard = wizard;
        }
        #endregion

        #region Public properties
        public WizardDialog Wizard { get; set; }

        public string PageName {
            get => _pageName;
            set => Set(ref _pageName, value);
        }
        public virtual string Title {
            get => _title;
            set => Set(ref _title, value);
        }
        public virtual string Description {
            get => _description;
            set => Set(ref _description, value);
        }
        public virtual string PromptText {
            get => _promptText;
            set => Set(ref _promptText, value);
        }
        public virtual string NextButtonText {
            get => _nextButtonText;
            set => Set(ref _nextButtonText, value);
        }
        public string BackButtonText {
            get => _backButtonText;
            set => Set(ref _backButtonText, value);
        }
        public string FinishButtonText {
            get => _finishButtonText;
            set => Set(ref _finishButtonText, value);
        }
        public string CloseButtonText {
            get => _closeButtonText;
            set => Set(ref _closeButtonText, value);
        }
        public string ExtraButtonText {
            get => _extraButtonText;
            set => Set(ref _extraButtonText, value);
        }
        public virtual bool HasExtraButton {
            get => _hasExtraButton;
            set => Set(ref _hasExtraButton, value);
        }
        /// <summary>
        /// Set by the wizard while the page is its current page.
        /// </summary>
        public bool IsActive {
            get => _isActive;
            set => Set(ref _isActive, value);
        }
        public bool IsIncluded {
            get => _isIncluded;
            set => Set(ref _isIncluded, value);
        }
        public virtual bool SkipForward => false;
        public virtual bool SkipBackward => false;
        public virtual bool CanMoveToNextPage {
            get => _canMoveToNextPage;
            set => Set(ref _canMoveToNextPage, value);
        }
        public virtual bool CanMoveToPrevPage {
            get => _canMoveToPrevPage;
            set => Set(ref _canMoveToPrevPage, value);
        }
        public virtual bool SupportsHelp => false;
        public virtual string HelpKeyword => null;
        #endregion

        #region Page events
        public virtual void OnActivatePage() {
        }
        public virtual void OnDeactivatePage() {
        }
        public virtual void OnResetPage() {
        }
        /// <summary>
        /// Returns whether the wizard may move on to the next page.
        /// </summary>
        public virtual bool OnNextPage() {
            return true;
        }
        /// <summary>
        /// Returns whether the wizard may move back to the previous page.
        /// </summary>
        public virtual bool OnPrevPage() {
            return true;
        }
        public virtual bool OnRestart() {
            return true;
        }
        public virtual bool OnFinish() {
            return true;
        }
        public virtual bool OnCancel() {
            return true;
        }
        public virtual void OnExtraAction() {
        }
        #endregion

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null) {
            if (!Equals(field, value)) {
                field = value;
                NotifyPropertyChanged(propertyName);
            }
        }
        #endregion

        #region IDisposable members
        public virtual void Dispose() {
        }
        #endregion

        #region Fields
        string _pageName;
        string _title;
        string _description;
        string _promptText = DefaultPromptText;
        string _nextButtonText = DefaultNextButtonText;
        string _backButtonText = DefaultBackButtonText;
        string _finishButtonText = DefaultFinishButtonText;
        string _closeButtonText = DefaultCloseButtonText;
        string _extraButtonText = string.Empty;
        bool _hasExtraButton;
        bool _isActive;
        bool _isIncluded = true;
        bool _canMoveToNextPage = true;
        bool _canMoveToPrevPage = true;
        #endregion
    }
    #endregion
}
