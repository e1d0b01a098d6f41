/*
 * Backs the general IEC 61131-3 options page. Each option is held in a local field and exposed as
 * a property that raises a change notification only when its value actually changes. The XAML
 * binds to these properties because the page is its own DataContext. The constructor fills the
 * properties from the stored settings. SaveValues copies them back into three settings stores,
 * saves, and reapplies the editor settings. ReloadValues re-reads the stored values and
 * ResetValues reads the defaults, and both refill the properties through the same setters so the
 * bound controls update.
 */
using System.Windows;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
   /// <summary>
   /// Interaction logic for PageSettingsGeneral.xaml
   /// </summary>
   public partial class PageSettingsGeneral : PageSettingsBase
   {
      /// <summary>
      /// The values are loaded before DataContext is set, so the bindings see the stored values the
      /// first time they attach.
      /// </summary>
      public PageSettingsGeneral() {
         this.TreePath = Localizable.TreePathIECSettingsGeneral;
         this.InitializeComponent();
         this.ReloadValues();

         this.DataContext = this;
      }

      public override string HelpKeyword => "MotionPerfect/Options_IEC61131_3_Editing_General";

      /// <summary>
      /// A threshold of 0 means the short cycle time warning is off, and any positive value turns
      /// it on.
      /// </summary>
      private double _shortCycleTimeWarningThreshold;
      public double ShortCycleTimeWarningThreshold {
         get => _shortCycleTimeWarningThreshold;
         set {
            if(_shortCycleTimeWarningThreshold != value) {
               _shortCycleTimeWarningThreshold = value;
               NotifyPropertyChanged(nameof(ShortCycleTimeWarningThreshold));
               // GenerateShortCycleTimeWarning is computed from this field, so it has to be
               // notified as well.
               NotifyPropertyChanged(nameof(GenerateShortCycleTimeWarning));
            }
         }
      }

      /// <summary>
      /// Is not stored separately. Turning it on sets the threshold to 10, and turning it off sets
      /// it to 0. Setting the value it already has changes nothing: with a threshold of 25, setting
      /// true keeps 25.
      /// </summary>
      public bool GenerateShortCycleTimeWarning {
         get => _shortCycleTimeWarningThreshold > 0;
         set {
            if(value != GenerateShortCycleTimeWarning) {
               if(value) {
                  ShortCycleTimeWarningThreshold = 10;
               } else {
                  ShortCycleTimeWarningThreshold = 0;
               }
            }
         }
      }

      private bool _askToCopySpyListsToWatchTool;
      public bool AskToCopySpyListsToWatchTool {
         get => _askToCopySpyListsToWatchTool;
         set {
            if(_askToCopySpyListsToWatchTool != value) {
               _askToCopySpyListsToWatchTool = value;
               NotifyPropertyChanged(nameof(AskToCopySpyListsToWatchTool));
            }
         }
      }

      private bool _showStructuresInToolbox;
      public bool ShowStructuresInToolbox {
         get => _showStructuresInToolbox;
         set {
            if(_showStructuresInToolbox != value) {
               _showStructuresInToolbox = value;
               NotifyPropertyChanged(nameof(ShowStructuresInToolbox));
            }
         }
      }

      private bool _showCompileResults;
      public bool ShowCompileResults {
         get => _showCompileResults;
         set {
            if(_showCompileResults != value) {
               _showCompileResults = value;
               NotifyPropertyChanged(nameof(ShowCompileResults));
            }
         }
      }

      /// <summary>
      /// Starts as true, but the constructor's ReloadValues overwrites it with the stored value.
      /// </summary>
      private bool _showProgramType = true;
      public bool ShowProgramType {
         get => _showProgramType;
         set {
            if(_showProgramType != value) {
               _showProgramType = value;
               NotifyPropertyChanged(nameof(ShowProgramType));
            }
         }
      }

      private bool _showBindingItemInTree;
      public bool ShowBindingItemInTree {
         get => _showBindingItemInTree;
         set {
            if(_showBindingItemInTree != value) {
               _showBindingItemInTree = value;
               NotifyPropertyChanged(nameof(ShowBindingItemInTree));
            }
         }
      }

      private string _doNotUpdateHwDefsFwVersion;
      public string DoNotUpdateHwDefsFwVersion {
         get => _doNotUpdateHwDefsFwVersion;
         set {
            if(_doNotUpdateHwDefsFwVersion != value) {
               _doNotUpdateHwDefsFwVersion = value;
               NotifyPropertyChanged(nameof(DoNotUpdateHwDefsFwVersion));
            }
         }
      }

      /// <summary>
      /// Stored in the settings as an int and cast to and from this enum on save and load.
      /// </summary>
      private GlobalItemExistsAction.DefaltMergeAction _globalDataDefaultMergeAction;
      public GlobalItemExistsAction.DefaltMergeAction GlobalDataDefaultMergeAction {
         get => _globalDataDefaultMergeAction;
         set {
            if(_globalDataDefaultMergeAction != value) {
               _globalDataDefaultMergeAction = value;
               NotifyPropertyChanged(nameof(GlobalDataDefaultMergeAction));
            }
         }
      }

      /// <summary>
      /// Starts as 1 until the constructor loads the stored value.
      /// </summary>
      private int _maxNumberOfBatchVars = 1;
      public int MaxNumberOfBatchVars {
         get => _maxNumberOfBatchVars;
         set {
            if(_maxNumberOfBatchVars != value) {
               _maxNumberOfBatchVars = value;
               NotifyPropertyChanged(nameof(MaxNumberOfBatchVars));
            }
         }
      }
      public override void SaveValues() {
         // Several setting names differ from the property names: uiShortCycleTimeThreshold,
         // bPromptConvertSpyList and ShowProgramTypeInTree.
         Settings.Default.uiShortCycleTimeThreshold = ShortCycleTimeWarningThreshold;
         Settings.Default.bPromptConvertSpyList = AskToCopySpyListsToWatchTool;
         Settings.Default.ShowCompileResults = ShowCompileResults;
         Settings.Default.DoNotUpdateHwDefsFwVersion = DoNotUpdateHwDefsFwVersion;
         Settings.Default.ShowProgramTypeInTree = ShowProgramType;
         Settings.Default.ShowBindingItemInTree = ShowBindingItemInTree;
         Jalvador.PlugIns.IEC61131_3.Properties.Settings.Default.ShowStructuresInToolbox = ShowStructuresInToolbox;
         Jalvador.PlugIns.IEC61131_3.Properties.Settings.Default.GlobalDataDefaultMergeAction = (int)GlobalDataDefaultMergeAction;
         SharedLib_SettingsProxy.Default.MaxNumberOfBatchVars = MaxNumberOfBatchVars;

         // Saving happens after every value has been copied in. ApplyEditorSettings comes last so
         // it reads the values just written.
         Settings.Default.Save();
         
         IECEditorSettings.ApplyEditorSettings();
      }

      public override void ReloadValues() {
         // Reload drops any values set in memory but not saved. The stored values are then pushed
         // through the setters.
         Properties.Settings.Default.Reload();
         ShortCycleTimeWarningThreshold = Settings.Default.uiShortCycleTimeThreshold;
         AskToCopySpyListsToWatchTool = Settings.Default.bPromptConvertSpyList;
         ShowCompileResults = Settings.Default.ShowCompileResults;
         DoNotUpdateHwDefsFwVersion = Settings.Default.DoNotUpdateHwDefsFwVersion;
         ShowProgramType = Settings.Default.ShowProgramTypeInTree;
         ShowBindingItemInTree = Settings.Default.ShowBindingItemInTree;
         GlobalDataDefaultMergeAction = (GlobalItemExistsAction.DefaltMergeAction)Jalvador.PlugIns.IEC61131_3.Properties.Settings.Default.GlobalDataDefaultMergeAction;
         ShowStructuresInToolbox = Jalvador.PlugIns.IEC61131_3.Properties.Settings.Default.ShowStructuresInToolbox;
         MaxNumberOfBatchVars = SharedLib_SettingsProxy.Default.MaxNumberOfBatchVars;
      }

      public override void ResetValues() {
         // Reset puts the settings back to their defaults. The properties are then refilled from
         // those values in the same order as ReloadValues.
         Settings.Default.Reset();
         ShortCycleTimeWarningThreshold = Settings.Default.uiShortCycleTimeThreshold;
         AskToCopySpyListsToWatchTool = Settings.Default.bPromptConvertSpyList;
         ShowCompileResults = Settings.Default.ShowCompileResults;
         DoNotUpdateHwDefsFwVersion = Settings.Default.DoNotUpdateHwDefsFwVersion;
         ShowProgramType = Settings.Default.ShowProgramTypeInTree;
         ShowBindingItemInTree = Settings.Default.ShowBindingItemInTree;
         GlobalDataDefaultMergeAction = (GlobalItemExistsAction.DefaltMergeAction)Jalvador.PlugIns.IEC61131_3.Properties.Settings.Default.GlobalDataDefaultMergeAction;
         ShowStructuresInToolbox = Jalvador.PlugIns.IEC61131_3.Properties.Settings.Default.ShowStructuresInToolbox;
         MaxNumberOfBatchVars = SharedLib_SettingsProxy.Default.MaxNumberOfBatchVars;
      }

      /// <summary>
      /// Only clears the property and refreshes the binding. The empty value reaches the settings
      /// on the next SaveValues.
      /// </summary>
      private void OnRemoveRestrictions_Click(object sender, RoutedEventArgs e) {
         DoNotUpdateHwDefsFwVersion = string.Empty;
      }
   }
}
