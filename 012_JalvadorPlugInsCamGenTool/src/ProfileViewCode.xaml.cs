/*
 * Shows the program source generated from a speed profile (a Curve), hosts a language-specific
 * preview control for it, and lets the user copy that code, create a new program from it, or
 * update the generated sections in existing project programs. Setting Profile subscribes to change
 * events on the profile and its interpolator and rebuilds the preview and the code. A change to
 * the interpolator's points only regenerates the code, a ProgrammingLanguage change also rebuilds
 * the preview, and a Project change only regenerates the code. Every generation takes the same
 * route: CodeGenerationManager.GetFactoryFor(Profile), then fac.CreateGenerator(Project), then
 * SectorWriter.WriteSector. Any failure empties Code and puts an error message in the preview host
 * in place of the preview. Dispose sets Profile to null, which detaches the event handlers, and
 * disposes the preview control.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using Microsoft.Win32;
using Jalvador.BaseLib;
using Jalvador.PlugIns.CamGenTool.Properties;
using Jalvador.ProfilesLib.Logic;
using Jalvador.ProfilesLib.Models;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Themes;

namespace Jalvador.PlugIns.CamGenTool
{
    /// <summary>
    /// Interaction logic for ProfileViewCode.xaml
    /// </summary>
    public partial class ProfileViewCode : System.Windows.Controls.UserControl, INotifyPropertyChanged, IDisposable, Jalvador.SharedLibrary.IHelp
    {
        /// <summary>
        /// Backing field for Code. It is null until the first generation and is set to empty on any
        /// generation failure.
        /// </summary>
        private string _code;
        /// <summary>
        /// Backing field for LanguageIconKey. It is taken from the factory's first descriptor and
        /// reset to null whenever the preview control is torn down.
        /// </summary>
        private ResourceKey _languageIconKey;
        /// <summary>
        /// The preview control currently placed in _previewCodeHost, kept only if it implements
        /// IDisposable. A preview that does not implement IDisposable is still shown but is not
        /// tracked here. This control owns it and disposes it when it is replaced and in Dispose.
        /// </summary>
        private IDisposable _previewControl;

        public string HelpKeyword
        {
            get { return @"CamGen/CamGen_Editor_Code_View"; }
        }

        #region Container
        /// <summary>
        /// IDocumentContainer interface of container item
        /// </summary>
        public Jalvador.SharedLibrary.IDocumentContainer Container
        {
          get { return (Jalvador.SharedLibrary.IDocumentContainer)GetValue(ContainerProperty); }
          set { SetValue(ContainerProperty, value); }
        }

        /// <summary>
        /// Association to the window.
        /// </summary>
        public static readonly DependencyProperty ContainerProperty =
          DependencyProperty.Register("Container", typeof(IDocumentContainer), typeof(ProfileViewCode));
        #endregion

        #region Project
        public Jalvador.SharedLibrary.IProject Project
        {
          get { return (Jalvador.SharedLibrary.IProject)GetValue(ProjectProperty); }
          set { SetValue(ProjectProperty, value); }
        }

        /// <summary>
        /// Association to the window.
        /// </summary>
        public static readonly DependencyProperty ProjectProperty =
          DependencyProperty.Register("Project", typeof(IProject), typeof(ProfileViewCode), new FrameworkPropertyMetadata(
              null, OnProjectChanged));


        /// <summary>
        /// Static dependency-property callback. It forwards to the instance method and ignores
        /// senders of any other type.
        /// </summary>
        private static void OnProjectChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
      {
        ProfileViewCode pv = sender as ProfileViewCode;
        if (pv != null)
          pv.OnProjectChanged();
      }

        /// <summary>
        /// Regenerates Code because the code generator is created from Project. The preview control
        /// is left unchanged. Nothing happens while Profile is null.
        /// </summary>
        private void OnProjectChanged()
        {
            if (Profile != null)
            {
                try
                {
                    var fac = CodeGenerationManager.GetFactoryFor(Profile);
                    if (fac == null)
                      throw new NotSupportedException(string.Format(Localizable.Str_SpecifiedProgrammingLanguage_0_IsNotSupported_, Profile.ProgrammingLanguage));
                    Code = Jalvador.ProfilesLib.Logic.SectorWriter.WriteSector(Profile, fullSource: true, posTransform: null, codeGenerator: fac.CreateGenerator(Project));
                }
                catch (Exception ex)
                {
                    // An empty Code also disables Cmd_CreateProgram and Cmd_UpdatePrograms,
                    // because their CanExecute handlers require non-empty Code.
                    Code = string.Empty;
                    DisplayCodeGenerationError(ex);
                }
            }
        }

        #endregion Project

        #region Profile

        /// <summary>
        /// Profile property
        /// </summary>
        public Jalvador.ProfilesLib.Models.Curve Profile
        {
            get { return (Jalvador.ProfilesLib.Models.Curve)GetValue(ProfileProperty); }
            set { SetValue(ProfileProperty, value); }
        }

        /// <summary>
        /// Dependency property for port list
        /// </summary>
        public static readonly DependencyProperty ProfileProperty =
          DependencyProperty.Register("Profile", typeof(Jalvador.ProfilesLib.Models.Curve), typeof(ProfileViewCode),
          new FrameworkPropertyMetadata(
                default(Jalvador.ProfilesLib.Models.Curve),
                OnProfileChanged));

        private static void OnProfileChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
          ProfileViewCode pv = sender as ProfileViewCode;
          if (pv != null)
            pv.OnProfileChanged(e.NewValue as Jalvador.ProfilesLib.Models.Curve, e.OldValue as Jalvador.ProfilesLib.Models.Curve);          
        }

        /// <summary>
        /// The old profile is unsubscribed before the new one is subscribed, so a replaced profile
        /// no longer triggers regeneration. When the new value is null, as in Dispose, this only
        /// unsubscribes, and UpdatePreviewControl only tears down the current preview.
        /// </summary>
        private void OnProfileChanged(Jalvador.ProfilesLib.Models.Curve profile, Jalvador.ProfilesLib.Models.Curve oldProfile)
        {
          if (oldProfile != null)
          {
            ((INotifyPropertyChanged)oldProfile.Interpolator).PropertyChanged -= OnProfilePointsChanged;
            ((NotifyPropertyChangedBase)oldProfile).PropertyChanged -= OnProfilePropertyChanged;
          }
          if (profile != null)
          {
            ((INotifyPropertyChanged)profile.Interpolator).PropertyChanged += OnProfilePointsChanged;
            ((NotifyPropertyChangedBase)profile).PropertyChanged += OnProfilePropertyChanged;
          }

          UpdatePreviewControl(updateCode: true);
        }

        private void OnProfilePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
          // A language change needs a different preview control and icon. The code itself is
          // regenerated for the new language by this path.
          if (e.PropertyName == "ProgrammingLanguage")
          {
            UpdatePreviewControl(updateCode: true);
          }
        }

        /// <summary>
        /// Runs when the profile's interpolator raises PropertyChanged, whatever the property name,
        /// and regenerates Code for the current profile and project.
        /// </summary>
        private void OnProfilePointsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (Profile != null)
            {
                try
                {
                    var fac = CodeGenerationManager.GetFactoryFor(Profile);
                    if (fac == null)
                      throw new NotSupportedException(string.Format(Localizable.Str_SpecifiedProgrammingLanguage_0_IsNotSupported_, Profile.ProgrammingLanguage));
                    Code = Jalvador.ProfilesLib.Logic.SectorWriter.WriteSector(Profile, fullSource: true, posTransform: null, codeGenerator: fac.CreateGenerator(Project));
                    // Puts the existing preview back into the host, since an earlier failure may
                    // have replaced the host content with _errorMessage.
                    if (_previewControl != null)
                      _previewCodeHost.Content = _previewControl;
                }
                catch (Exception ex)
                {
                    Code = string.Empty;
                    DisplayCodeGenerationError(ex);
                }
            }
        }
        #endregion

        /// <summary>
        /// Bound property retrieving the generated code.
        /// </summary>
        public string Code
        {
            get
            {
                return _code;
            }

            private set
            {
                // Raises PropertyChanged only on a real change, using ordinary string equality.
                // The preview's DataContext is bound to this property, so a change here is what
                // refreshes the preview.
                if (_code != value)
                {
                    _code = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Resource key for icon of programming language.
        /// </summary>
        public ResourceKey LanguageIconKey
        {
            get
            {
                return _languageIconKey;
            }

            private set
            {
                // Reference comparison: a different key instance counts as a change even if the
                // two keys would compare equal.
                if (!object.ReferenceEquals(_languageIconKey, value))
                {
                    _languageIconKey = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// First tears down the current preview: it detaches the preview from the host, drops its
        /// DataContext binding, disposes it and clears the icon. Then, if there is a profile, it
        /// builds a new preview for the profile's language and, when updateCode is true,
        /// regenerates Code. An exception anywhere in the rebuild, including First() on a factory
        /// with no descriptors, empties Code and shows the error.
        /// </summary>
        private void UpdatePreviewControl(bool updateCode)
        {
          if (_previewControl != null)
          {
            if (_previewCodeHost != null)
              _previewCodeHost.Content = null;
            (_previewControl as FrameworkElement)?.ClearValue(DataContextProperty);
            _previewControl.Dispose();
            _previewControl = null;
            LanguageIconKey = null;
          }

          if (Profile != null)
          {
            try
            {
              var fac = CodeGenerationManager.GetFactoryFor(Profile);
              if (fac == null)
                throw new NotSupportedException(string.Format(Localizable.Str_SpecifiedProgrammingLanguage_0_IsNotSupported_, Profile.ProgrammingLanguage));

              if (fac != null)
              {
                LanguageIconKey = fac.Descriptors.First().IconKey;
                var view = fac.PreviewFactory;
                if (view != null)
                {
                  var ctrl = view.CreateView(null, null);
                  if (ctrl != null)
                  {
                    // Host content is set to any created control, but _previewControl receives it
                    // only when the control implements IDisposable.
                    _previewControl = (_previewCodeHost.Content = ctrl) as IDisposable;
                    // Binds the preview's DataContext one-way to Code on the nearest enclosing
                    // UserControl, so later Code changes reach the preview without further calls.
                    ctrl.SetBinding(DataContextProperty, new System.Windows.Data.Binding("Code")
                    {
                      Mode = System.Windows.Data.BindingMode.OneWay,
                      RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.FindAncestor, typeof(UserControl), 1)
                    });
                  }
                }

                if (updateCode)
                {
                  // Also update the generated code
                  Code = Jalvador.ProfilesLib.Logic.SectorWriter.WriteSector(Profile, fullSource: true, posTransform: null, codeGenerator: fac.CreateGenerator(Project));
                }
              }
              else
              {
                Code = string.Empty;
              }
            }
            catch (Exception ex)
            {
              Code = string.Empty;
              DisplayCodeGenerationError(ex);
            }
          }
        }

        /// <summary>
        /// One reusable error element. DisplayCodeGenerationError overwrites its text and swaps it
        /// into the preview host.
        /// </summary>
        private IconAndMessage _errorMessage = new Jalvador.SharedLibrary.IconAndMessage()
        {
          ImageKey = IconSet.ProhibitedIcon24,
          HorizontalAlignment = HorizontalAlignment.Center,
          VerticalAlignment = VerticalAlignment.Center
        };


        /// <summary>
        /// Routed commands with localized text. Their CanExecute handlers below enable them only
        /// when there is a main window and non-empty Code.
        /// </summary>
        public static readonly RoutedCommand Cmd_CreateProgram = new RoutedUICommand(Jalvador.SharedLibrary.Properties.Localizable.StrCreateProgram, "Cmd_CreateProgram", typeof(ProfileViewCode));
    public static readonly RoutedCommand Cmd_UpdatePrograms = new RoutedUICommand(Jalvador.SharedLibrary.Properties.Localizable.StrUpdatePrograms, "Cmd_UpdatePrograms", typeof(ProfileViewCode));

        public ProfileViewCode()
        {
            InitializeComponent();
        }

        #region INotifyPropertyChanged

        /// <summary>
        /// Event that is raised whenever a property changes. Implementation of <see cref="INotifyPropertyChanged"/>.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies that a property value has changed.
        /// </summary>
        /// <param name="propertyName">Name of the property that has changed.</param>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // With CallerMemberName the event carries the calling property's name, here "Code" or
            // "LanguageIconKey".
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion INotifyPropertyChanged


        /// <summary>
        /// Displays the given exception.
        /// </summary>
        /// <param name="ex">Exception thrown during code generation.</param>
        private void DisplayCodeGenerationError(Exception ex)
        {
            // A null exception is ignored. The preview control is not disposed here, so a later
            // successful points change can put it back into the host.
            if (ex != null)
            {
                _errorMessage.Content = ex.Message;
                _previewCodeHost.Content = _errorMessage;
            }
        }


        /// <summary>
        /// Copies the generated code to clipboard.
        /// </summary>
        private void OnCopyClick(object sender, RoutedEventArgs e)
        {
          // When the preview is an input element, the Copy command is routed to it, and what gets
          // copied depends on that control. Otherwise the whole generated Code text goes to the
          // clipboard.
          IInputElement inputElement = _previewControl as IInputElement;
          if (inputElement != null)
            ApplicationCommands.Copy.Execute(null, inputElement);
          else
            ClipboardHelper.SafeSetText(Code);
        }

        /// <summary>
        /// Setting Profile to null runs OnProfileChanged, which unsubscribes from the profile and
        /// tears down the preview. The preview reference captured beforehand then has its
        /// DataContext binding cleared and is disposed.
        /// </summary>
        public void Dispose()
        {
          var tmp = _previewControl;
          Profile = null;
          _previewControl = null;
          if (tmp != null)
          {
            (tmp as FrameworkElement)?.ClearValue(DataContextProperty);
            tmp.Dispose();
          }
        }

        /// <summary>
        /// Undo and Redo act on the profile through IEditableObjectWithUndo. They are disabled and
        /// do nothing while Profile is null.
        /// </summary>
        private void Cmd_Undo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Profile != null && ((IEditableObjectWithUndo)Profile).CanUndo;
        }

        private void Cmd_Undo_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (Profile != null)
                ((IEditableObjectWithUndo)Profile).ExecuteUndo();
        }

        private void Cmd_Redo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Profile != null && ((IEditableObjectWithUndo)Profile).CanRedo;
        }

        private void Cmd_Redo_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (Profile != null)
                ((IEditableObjectWithUndo)Profile).ExecuteRedo();
        }

        /// <summary>
        /// The main window is needed because Execute runs inside it. Non-empty Code means the last
        /// generation succeeded.
        /// </summary>
        private void Cmd_CreateProgram_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
          e.CanExecute = Container != null && Container.MainWindow != null && !string.IsNullOrEmpty(Code);
        }

        /// <summary>
        /// Passes the current Code to the factory without regenerating it. The program name is the
        /// profile name upper-cased with the current culture, so "cam1" becomes "CAM1". Exceptions
        /// are handled inside mw.RunTryCatchBlock.
        /// </summary>
        private void Cmd_CreateProgram_Execute(object sender, ExecutedRoutedEventArgs e)
        {
          var mw = Container?.MainWindow;
          if (mw != null)
          {
            mw.RunTryCatchBlock(() =>
          {          
            string progName = Profile.Name.ToUpper();

            var fac = CodeGenerationManager.GetFactoryFor(Profile);
            if (fac == null)
              throw new NotSupportedException(string.Format(Localizable.Str_SpecifiedProgrammingLanguage_0_IsNotSupported_, Profile.ProgrammingLanguage));
            fac.CreateProgram(this,
              programName: progName,
              sourceCode: Code,
              targetProject: Project,
              options: ProgramFactoryFlags.OpenProgram);
          });
          }
        }

        private void Cmd_UpdatePrograms_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
         e.CanExecute = Container != null && Container.MainWindow != null && !string.IsNullOrEmpty(Code);
        }

        /// <summary>
        /// Depth-first walk that adds a (parent, item) pair for each descendant whose descriptor is
        /// in descriptors, using default equality. The walk also recurses into matching items, so
        /// matches nested inside other matches are collected too. A null children sequence ends
        /// that branch.
        /// </summary>
        private void FillChildItems(IItemBase parent, IEnumerable<IItemBase> children, IEnumerable<IItemDescriptorBase> descriptors, List<Tuple<IItemBase, IItemBase>> textItems)
        {
          if (children != null)
          {
            foreach (var item in children)
            {
              if (descriptors.Contains((IItemDescriptorBase)item.Descriptor))
                textItems.Add(new Tuple<IItemBase, IItemBase>(parent, item));
              FillChildItems(item, item.ChildItems, descriptors, textItems);
            }
          }
        }

        private void Cmd_UpdatePrograms_Execute(object sender, ExecutedRoutedEventArgs e)
        {
          var mw = Container?.MainWindow;
          if (mw != null)
          {
            mw.RunTryCatchBlock(() =>
          {
            // 1. Find all programs of the project which contain sections of code that have been
            // generated by a CAMGen speed profile. Sections are identified by their start marker
            // and the ID (or index) of the speed profile.
            // 2. Then those sections will be updated with new code in the project program item.

            var fac = CodeGenerationManager.GetFactoryFor(Profile);
            if (fac == null)
              throw new NotSupportedException(string.Format(Localizable.Str_SpecifiedProgrammingLanguage_0_IsNotSupported_, Profile.ProgrammingLanguage));
            // Here the generator is used in reverse: Parse turns a program item's text into an XML
            // tree that FindCamGenSections can search.
            var xmlConverter = fac.CreateGenerator(Project);
            if (xmlConverter == null)
              throw new NotSupportedException(string.Format(Localizable.Str_SpecifiedProgrammingLanguage_0_IsNotSupported_, Profile.ProgrammingLanguage));

            // The newly generated section element is built once and shared by every Section
            // created below.
            var newSectionElement = Jalvador.ProfilesLib.Logic.SectorWriter.WriteSectorElement(
              Profile,
              fullSource: true,
              posTransform: null);

            // Search all the text program items of projects
            var textDescriptors = fac.Descriptors;

            var textItems = new List<Tuple<IItemBase, IItemBase>>();
            // A top-level item with a matching descriptor is added with a null parent, and its
            // children are not searched. Any other top-level item is searched recursively.
            foreach (IProjectItem projItem in Project.Items)
            {
              if (textDescriptors.Contains((IItemDescriptorBase)projItem.Descriptor))
                textItems.Add(new Tuple<IItemBase, IItemBase>(null, projItem));
              else
                FillChildItems(projItem, ((IItemBase)projItem).ChildItems, textDescriptors, textItems);
            }

            // Search text items for corresponding code that have been generated by a speed profile
            var filteredItems = new List<UpdateProgramsWindow.Section>();
            var filteredEntries = new List<UpdateProgramsWindow.ProgramEntry>();
            try
            {
              if (textItems.Any())
              {
                foreach (var p in textItems)
                {
                  var sections = new List<XElement>();
                  // A parse failure is logged and only that item is skipped. The remaining items
                  // are still searched.
                  try
                  {
                    XElement root = xmlConverter.Parse(p.Item2);
                    if (root != null)
                      FindCamGenSections(root, sections);
                  }
                  catch (Exception ex)
                  {
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                  }

                  // One ProgramEntry is created per item that has at least one matching section.
                  // Each Section links its entry, the old section element and the new element, and
                  // is also collected in a flat list for the dialog.
                  if (sections.Any())
                  {
                    UpdateProgramsWindow.ProgramEntry en = new UpdateProgramsWindow.ProgramEntry(p.Item2, p.Item1, xmlConverter, fac.PreviewFactory);
                    filteredEntries.Add(en);
                    foreach (var sec in sections)
                    {
                      UpdateProgramsWindow.Section section = new UpdateProgramsWindow.Section(en, sec, newSectionElement);
                      en.AddSection(section);

                      filteredItems.Add(section);
                    }
                  }
                }
              }          

              // With no matches, only a warning is shown, which can be suppressed with the
              // don't-show-again option.
              if (!filteredItems.Any())
              {
                MPMessageBox.Show(MPMessageBox.Outlook.Warning, mw.Window, Localizable.StrNoReferencesFound,
                  Localizable.StrNoProgramsContainSectionsOfCodeThatHavePreviouslyBeenGeneratedByCamGenForThisProfile, showDontShowAgain: true);
              }
              else
              {
                UpdateProgramsWindow wnd = new UpdateProgramsWindow();
                wnd.DataContext = filteredItems;

                // Replace is called on the entries only when the dialog returns true. Cancel or a
                // null result leaves every program as it was.
                var result = mw.ShowChildDialog(this, wnd, isDialog: true, windowLocation: Jalvador.Themes.WindowLocation.Center);
                if (result == true)
                {
                  foreach (var item in filteredEntries)
                  {
                    item.Replace();
                  }
                }
              }
            }
            finally
            {
              // Entries are disposed on every path: cancel, no matches, after replacement, or on
              // an exception.
              foreach (var item in filteredEntries)
                item.Dispose();
            }
          });
          }
        }


        /// <summary>
        /// Recursively collects the "code" elements, matched by local name, whose start attribute
        /// begins with "Start CamGen Sector" and that belong to this profile. The first "property"
        /// child named ID (case-insensitive) is compared case-insensitively with Profile.ID. If
        /// that property exists but differs, the index fallback is not tried.
        /// </summary>
        private void FindCamGenSections(XElement element, List<XElement> sections)
        {
            if (element.Name.LocalName == "code")
            {
                string prefixSector = element.GetAttributeValueOrDefault("start", string.Empty);
                if (!string.IsNullOrWhiteSpace(prefixSector) &&
                    prefixSector.StartsWith("Start CamGen Sector"))
                {
                    // Search for id (speed profile)
                    bool add = false;
                    string curveId = string.Empty;
                    foreach (var prop in element.Elements("property"))
                    {
                        string n = prop.GetAttributeValueOrDefault("name", string.Empty);
                        if (!string.IsNullOrEmpty(n) && string.Compare(n, "ID", true) == 0)
                        {
                            curveId = prop.GetAttributeValueOrDefault("value", string.Empty);
                            break;
                        }
                    }
                    if (!string.IsNullOrEmpty(curveId))
                    {
                        if (string.Compare(curveId, Profile.ID, true) == 0)
                        {
                            add = true;
                        }
                    }
                    else
                    {
                        // Fallback in case no ID is found in the properties: use the speed profile index.
                        int index = -1;
                        // Fallback used when there is no ID property or its value is empty. For
                        // start="Start CamGen Sector 3", Substring yields " 3", which int.TryParse
                        // accepts despite the leading space, giving 3, so the section matches only
                        // when Profile.Index is 3.
                        if (int.TryParse(prefixSector.Substring("Start CamGen Sector".Length), out index) &&
                           index == Profile.Index)
                        {
                            add = true;
                        }
                    }
                  
                    if (add)
                        sections.Add(element);
                }
            }

            // The search descends into children of every element, matched or not, so nested code
            // elements are checked as well.
            foreach (var item in element.Elements())
            {
                FindCamGenSections(item, sections);
            }
        }

    }
}
