/*
 * Declares the application's shared WPF routed commands as static fields, each built from
 * localized display text, a command name, the owner type and, for many, a keyboard gesture that
 * WPF registers when the command is constructed. Related commands follow modifier patterns on one
 * key, e.g. F2, F3, F5, F9 and F10 with or without Shift or Control. Two handler methods match the
 * CanExecuteRoutedEventHandler and ExecutedRoutedEventHandler signatures, so they can be attached
 * through a CommandBinding for Cmd_ProgramAutorun. A clipboard check uses DF_DescriptionSet to
 * tell whether the paste-descriptions action has data to work with.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
/// <summary>
/// Class contains definitions of shared commands.
/// </summary>
public static class Commands
  {
  #region Fields

  /// <summary>
  /// These program commands take no gesture collection, so they can only be invoked through UI
  /// elements or code that refers to them, not by a key press.
  /// </summary>
  public static RoutedUICommand Cmd_ProgramRename = new RoutedUICommand(Localizable.CmdRename, "Cmd_ProgramRename", typeof(Commands));
  public static RoutedUICommand Cmd_ProgramDelete = new RoutedUICommand(Localizable.CmdDelete, "Cmd_ProgramDelete", typeof(Commands));
  public static RoutedUICommand Cmd_ProgramCopy = new RoutedUICommand(Localizable.CmdProgramCopy, "Cmd_ProgramCopy", typeof(Commands));

  /// <summary>
  /// A gesture passed at construction lands in the InputGestures collection, so Ctrl+S triggers the
  /// command wherever it has a binding in the focused element's route.
  /// </summary>
  public static RoutedUICommand Cmd_Save = new RoutedUICommand(
    Localizable.CmdSave,
    "Cmd_Save", typeof(Commands),
    new InputGestureCollection { new KeyGesture(Key.S, ModifierKeys.Control) });

  /// <summary>
  /// Passing null for the gestures behaves like the three-argument constructor used elsewhere: the
  /// command starts with an empty gesture collection.
  /// </summary>
  public static RoutedUICommand Cmd_PrintDirect = new RoutedUICommand(Localizable.CmdPrintAll, "Cmd_PrintDirect", typeof(Commands), null);

  public static RoutedUICommand Cmd_Print = new RoutedUICommand(
    Localizable.CmdPrint,
    "Cmd_Print", typeof(Commands),
    new InputGestureCollection { new KeyGesture(Key.P, ModifierKeys.Control) });

  public static RoutedUICommand Cmd_PrintPageSetup = new RoutedUICommand(Localizable.CmdPageSetup, "Cmd_PrintPageSetup", typeof(Commands), null);
  public static RoutedUICommand Cmd_PrintPreview = new RoutedUICommand(Localizable.CmdPrintPreview, "Cmd_PrintPreview", typeof(Commands), null);

  public static RoutedUICommand Cmd_SelectNone = new RoutedUICommand(
    Localizable.CmdSelectNone,
    "Cmd_SelectNone", typeof(Commands),
    new InputGestureCollection { new KeyGesture(Key.A, ModifierKeys.Control | ModifierKeys.Shift) });

  public static RoutedUICommand Cmd_ToggleBookmark = new RoutedUICommand(
    Localizable.CmdToggleBookmark,
    "Cmd_ToggleBookmark", typeof(Commands),
    new InputGestureCollection { new KeyGesture(Key.F2, ModifierKeys.Control) });

  /// <summary>
  /// Plain F2 moves forward, Shift+F2 backward and Ctrl+F2 toggles; the same plain/Shift split is
  /// used for F3 searching below.
  /// </summary>
  public static RoutedUICommand Cmd_GotoBookmarkForward = new RoutedUICommand(
    Localizable.CmdGotoNextBookmark,
    "Cmd_GotoBookmarkForward", typeof(Commands),
    new InputGestureCollection { new KeyGesture(Key.F2) });

  public static RoutedUICommand Cmd_GotoBookmarkBackward = new RoutedUICommand(
    Localizable.CmdGotoPrevBookmark,
    "Cmd_GotoBookmarkBackward", typeof(Commands),
    new InputGestureCollection { new KeyGesture(Key.F2, ModifierKeys.Shift) });

  public static RoutedUICommand Cmd_ClearBookmarks = new RoutedUICommand(
    Localizable.CmdClearAllBookmarks,
    "Cmd_ClearBookmarks", typeof(Commands),
    new InputGestureCollection { new KeyGesture(Key.A, ModifierKeys.Control | ModifierKeys.Shift) });

  public static RoutedUICommand Cmd_GotoLine = new RoutedUICommand(
    Localizable.CmdGotoLineLabel,
    "Cmd_GotoLine", typeof(Commands),
    new InputGestureCollection { new KeyGesture(Key.G, ModifierKeys.Control) });

  /// <summary>
  /// Key.Subtract is the numeric keypad minus key; Ctrl alone goes backward and Ctrl+Shift goes
  /// forward.
  /// </summary>
  public static RoutedUICommand Cmd_NavigateForward = new RoutedUICommand(
    Localizable.StrNavigateForward,
    "Cmd_NavigateForward", typeof(Commands),
    new InputGestureCollection { new KeyGesture(Key.Subtract, ModifierKeys.Control | ModifierKeys.Shift) });

  public static RoutedUICommand Cmd_NavigateBackward = new RoutedUICommand(
    Localizable.StrNavigateBackward,
    "Cmd_NavigateBackward", typeof(Commands),
    new InputGestureCollection { new KeyGesture(Key.Subtract, ModifierKeys.Control) });

  /// <summary>
  /// F3 and Shift+F3 repeat the last search forward and backward, while the Control variants below
  /// search for the current selection instead.
  /// </summary>
  public static RoutedUICommand Cmd_FindForward = new RoutedUICommand(
    Localizable.CmdFindNext,
    "Cmd_FindForward", typeof(Commands),
    new InputGestureCollection { new KeyGesture(Key.F3) });

  public static RoutedUICommand Cmd_FindBackward = new RoutedUICommand(
    Localizable.CmdFindPrev,
    "Cmd_FindBackward", typeof(Commands),
    new InputGestureCollection { new KeyGesture(Key.F3, ModifierKeys.Shift) });

  public static RoutedUICommand Cmd_FindSelectedForward = new RoutedUICommand(
    Localizable.CmdFindNextOccurrenceCurrentSelection,
    "Cmd_FindSelectedForward", typeof(Commands),
    new InputGestureCollection { new KeyGesture(Key.F3, ModifierKeys.Control) });

  public static RoutedUICommand Cmd_FindSelectedBackward = new RoutedUICommand(
    Localizable.CmdFindPrevOccurrenceCurrentSelection,
    "Cmd_FindSelectedBackward", typeof(Commands),
    new InputGestureCollection { new KeyGesture(Key.F3, ModifierKeys.Control | ModifierKeys.Shift) });

  /// <summary>
  /// The replace commands have no gestures and rely on buttons or menus in the find and replace UI.
  /// </summary>
  public static RoutedUICommand Cmd_ReplaceForward = new RoutedUICommand(Localizable.CmdReplaceNext, "Cmd_ReplaceForward", typeof(Commands));
  public static RoutedUICommand Cmd_ReplaceBackward = new RoutedUICommand(Localizable.CmdReplaceNext, "Cmd_ReplaceBackward", typeof(Commands));
  public static RoutedUICommand Cmd_ReplaceAll = new RoutedUICommand(Localizable.CmdReplaceAll, "Cmd_ReplaceAll", typeof(Commands));

  /// <summary>
  /// Ctrl+F and Ctrl+H act on the current editor; adding Alt to either gives the project-wide
  /// variant declared after it.
  /// </summary>
  public static RoutedUICommand Cmd_OpenFind = new RoutedUICommand(
    Localizable.CmdFind,
    "Cmd_OpenFind", typeof(Commands),
    new InputGestureCollection { new KeyGesture(Key.F, ModifierKeys.Control) });
  
  public static RoutedUICommand Cmd_OpenReplace = new RoutedUICommand(
    Localizable.CmdReplace,
    "Cmd_OpenReplace", typeof(Commands),
    new InputGestureCollection { new KeyGesture(Key.H, ModifierKeys.Control) });

  public static RoutedUICommand Cmd_OpenFindInProject = new RoutedUICommand(
    Localizable.CmdFindInProject,
    "Cmd_OpenFindInProject", typeof(Commands),
    new InputGestureCollection { new KeyGesture(Key.F, ModifierKeys.Control | ModifierKeys.Alt) });

  public static RoutedUICommand Cmd_OpenReplaceInProject = new RoutedUICommand(
    Localizable.CmdReplaceInProject,
    "Cmd_OpenReplaceInProject", typeof(Commands),
    new InputGestureCollection { new KeyGesture(Key.H, ModifierKeys.Control | ModifierKeys.Alt) });

  public static RoutedUICommand Cmd_FindAllInProject = new RoutedUICommand(
    Localizable.StrFindAll,
    "Cmd_FindAllInProject", typeof(Commands),
    new InputGestureCollection { new KeyGesture(Key.F, ModifierKeys.Control | ModifierKeys.Alt) });

  /// <summary>
  /// F9 toggles a breakpoint and Ctrl+F9 switches it between enabled and disabled.
  /// </summary>
  public static RoutedUICommand Cmd_ToggleBreakPoint = new RoutedUICommand(
    Localizable.CmdToggleBreakpoint,
    "Cmd_ToggleBreakPoint", typeof(Commands),
    new InputGestureCollection { new KeyGesture(Key.F9) });

  public static RoutedUICommand Cmd_ClearBreakPoints = new RoutedUICommand(Localizable.StrClearAllBreakpoints, "Cmd_ClearBreakPoints", typeof(Commands));

  public static RoutedUICommand Cmd_ToggleBreakPointEnabled = new RoutedUICommand(
    Localizable.CmdEnableDisableBreakpoint,
    "Cmd_ToggleBreakPointEnabled", typeof(Commands),
    new InputGestureCollection { new KeyGesture(Key.F9, ModifierKeys.Control) });

  /// <summary>
  /// The third KeyGesture argument is a display string, so menus show Localizable.gsCtrl text
  /// rather than the name WPF would generate for Key.Oem6.
  /// </summary>
  public static RoutedUICommand Cmd_MatchScope = new RoutedUICommand(
    Localizable.CmdMatchScope,
    "Cmd_MatchScope", typeof(Commands),
    new InputGestureCollection { new KeyGesture(Key.Oem6, ModifierKeys.Control, Localizable.gsCtrl) });

  public static RoutedUICommand Cmd_ProgramPause = new RoutedUICommand(
    Localizable.CmdPause,
    "Cmd_ProgramPause", typeof(Commands),
    new InputGestureCollection { new KeyGesture(Key.Pause, ModifierKeys.Shift) });

  /// <summary>
  /// F5 runs and Shift+F5 stops; the stepping commands below use F10, F11 and modifier combinations
  /// of F10.
  /// </summary>
  public static RoutedUICommand Cmd_ProgramRun = new RoutedUICommand(
    Localizable.CmdRun,
    "Cmd_ProgramRun", typeof(Commands),
    new InputGestureCollection { new KeyGesture(Key.F5) });

  public static RoutedUICommand Cmd_ProgramRunOnProcess = new RoutedUICommand(Localizable.CmdRunOnProcess, "Cmd_ProgramRunOnProcess", typeof(Commands));

  public static RoutedUICommand Cmd_ProgramStop = new RoutedUICommand(
    Localizable.CmdStop,
    "Cmd_ProgramStop", typeof(Commands),
    new InputGestureCollection { new KeyGesture(Key.F5, ModifierKeys.Shift) });

  public static RoutedUICommand Cmd_ProgramStep = new RoutedUICommand(
    Localizable.CmdStep,
    "Cmd_ProgramStep", typeof(Commands),
    new InputGestureCollection { new KeyGesture(Key.F10) });

  public static RoutedUICommand Cmd_ProgramStepIn = new RoutedUICommand(
    Localizable.CmdStepIn,
    "Cmd_ProgramStepIn", typeof(Commands),
    new InputGestureCollection { new KeyGesture(Key.F11) });

  public static RoutedUICommand Cmd_ProgramStepOut = new RoutedUICommand(
    Localizable.CmdStepOut,
    "Cmd_ProgramStepOut", typeof(Commands),
    new InputGestureCollection { new KeyGesture(Key.F10, ModifierKeys.Shift) });

  public static RoutedUICommand Cmd_ProgramSetLine = new RoutedUICommand(
    Localizable.CmdSetLine,
    "Cmd_ProgramSetLine", typeof(Commands),
    new InputGestureCollection { new KeyGesture(Key.F10, ModifierKeys.Control | ModifierKeys.Shift) });

  public static RoutedUICommand Cmd_ProgramStartFromLine = new RoutedUICommand(Localizable.CmdStartFromLine, "Cmd_ProgramStartFromLine", typeof(Commands));

  public static RoutedUICommand Cmd_ProgramCompile = new RoutedUICommand(
    Localizable.CmdCompile,
    "Cmd_ProgramCompile", typeof(Commands),
    new InputGestureCollection { new KeyGesture(Key.F7) });

  public static RoutedUICommand Cmd_ProgramDebug = new RoutedUICommand(
    Localizable.CmdDebug,
    "Cmd_ProgramDebug", typeof(Commands),
    new InputGestureCollection { new KeyGesture(Key.D, ModifierKeys.Control | ModifierKeys.Shift) });

  public static RoutedUICommand Cmd_ProgramAutorun = new RoutedUICommand(Localizable.CmdSetAUTORUN, "Cmd_ProgramAutorun", typeof(Commands));

  /// <summary>
  /// A plain RoutedCommand carries no Text, so any UI showing it must supply its own label.
  /// </summary>
  public static readonly RoutedCommand Cmd_ChangeItemGroup = new RoutedCommand("Cmd_ChangeItemGroup", typeof(Commands));

  public static RoutedUICommand Cmd_OpenEditor = new RoutedUICommand(
    Localizable.CmdEdit,
    "Cmd_OpenEditor", typeof(Commands),
    new InputGestureCollection { new KeyGesture(Key.E, ModifierKeys.Control) });

  public static RoutedUICommand Cmd_WatchVariable = new RoutedUICommand(
    Localizable.CmdWatchVariable,
    "Cmd_WatchVariable", typeof(Commands),
    new InputGestureCollection { new KeyGesture(Key.W, ModifierKeys.Control) });

  /// <summary>
  /// The display string Localizable.gsDel is passed so the gesture text shown next to the command
  /// comes from the localized resources.
  /// </summary>
  public static RoutedUICommand Cmd_Delete = new RoutedUICommand(
    Localizable.CmdDelete,
    "Cmd_Delete", typeof(Commands),
    new InputGestureCollection { new KeyGesture(Key.Delete, ModifierKeys.None, Localizable.gsDel) });

  /// <summary>
  /// Created with the parameterless constructor, so no gestures are registered and no localized
  /// text is supplied here.
  /// </summary>
  public static RoutedUICommand Cmd_ReportAppProblem = new RoutedUICommand();
  public static RoutedUICommand Cmd_OpenWeb = new RoutedUICommand();

  /// <summary>
  /// The three description clipboard commands use Ctrl+Shift with X, C and V; their Name values
  /// omit the Cmd_ prefix used by the other commands.
  /// </summary>
  public static RoutedUICommand Cmd_CutDescriptions = new RoutedUICommand(
    Localizable.StrCutDescriptions,
    "CutDescriptions", typeof(Commands),
    new InputGestureCollection { new KeyGesture(Key.X, ModifierKeys.Control | ModifierKeys.Shift) });

  public static RoutedUICommand Cmd_CopyDescriptions = new RoutedUICommand(
    Localizable.StrCopyDescriptions,
    "CopyDescriptions", typeof(Commands),
    new InputGestureCollection { new KeyGesture(Key.C, ModifierKeys.Control | ModifierKeys.Shift) });

  public static RoutedUICommand Cmd_PasteDescriptions = new RoutedUICommand(
    Localizable.StrPasteDescriptions,
    "PasteDescriptions", typeof(Commands),
    new InputGestureCollection { new KeyGesture(Key.V, ModifierKeys.Control | ModifierKeys.Shift) });

  /// <summary>
  /// Clipboard data format name checked by HasDescriptionSetInClipboard; as a const its value is
  /// copied into any assembly that uses it.
  /// </summary>
  public const string DF_DescriptionSet = "DescriptionSet";

  public static readonly RoutedUICommand Cmd_ImportDescriptions = new RoutedUICommand(Localizable.StrImportDescriptions___, "Cmd_ImportDescriptions", typeof(Commands));
  public static readonly RoutedUICommand Cmd_ExportDescriptions = new RoutedUICommand(Localizable.StrExportDescriptions___, "Cmd_ExportDescriptions", typeof(Commands));
  /// <summary>
  /// These fields are typed as RoutedCommand although they hold RoutedUICommand instances, so code
  /// reading Text must cast them first.
  /// </summary>
  public static readonly RoutedCommand Cmd_ExpandAllSections = new RoutedUICommand(Localizable.StrExpandAll, "Cmd_ExpandAllSections", typeof(Commands));
  public static readonly RoutedCommand Cmd_CollapseAllSections = new RoutedUICommand(Localizable.StrCollapseAll, "Cmd_CollapseAllSections", typeof(Commands));
  public static readonly RoutedCommand Cmd_InsertControllerData = new RoutedUICommand(Localizable.StrInsertControllerData, "Cmd_InsertControllerData", typeof(Commands));

  /// <summary>
  /// The sequence K then O together with Control is passed to MultiKeyGesture, which handles
  /// matching the two-key chord; K then U below uncomments.
  /// </summary>
  public static RoutedUICommand Cmd_SelectionComment = new RoutedUICommand(
    Localizable.CmdCommentOutSelectedText,
    "Cmd_SelectionComment", typeof(Commands),
    new InputGestureCollection { new MultiKeyGesture(new[] { Key.K, Key.O }, ModifierKeys.Control) });

  public static RoutedUICommand Cmd_SelectionUnComment = new RoutedUICommand(
    Localizable.CmdUnCommentOutSelectedText,
    "Cmd_SelectionUnComment", typeof(Commands),
    new InputGestureCollection { new MultiKeyGesture(new[] { Key.K, Key.U }, ModifierKeys.Control) });

  public static RoutedUICommand Cmd_SwitchToAlternateEditor = new RoutedUICommand(Localizable.StrSwitchToAlternativeEditor, "Cmd_SwitchToAlternateEditor", typeof(Commands));

  /// <summary>
  /// Ctrl+Q triggers reformatting of the text.
  /// </summary>
  public static RoutedUICommand Cmd_TextFormat = new RoutedUICommand(
    Localizable.CmdReformat,
    "Cmd_TextFormat", typeof(Commands),
    new InputGestureCollection { new KeyGesture(Key.Q, ModifierKeys.Control) });

  public static readonly RoutedUICommand Cmd_ShowReleaseNotes = new RoutedUICommand(Localizable.StrReleaseNotes, "Cmd_ShowReleaseNotes", typeof(StaticCommands));
  #endregion

  /// <summary>
  /// Checks if the command is enabled for the provided controller or runnable (if parameter is controller or runnable).
  /// </summary>
  public static void Cmd_ProgramAutorun_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
    // Keeps the CanExecute query from routing further through the element tree, so the value
    // computed here is the answer.
    e.ContinueRouting = false;

    // For a controller, the command is enabled when it is in channel mode, not locked, and owns at
    // least one remote state whose type is autorun-capable; e.g. a controller whose three remote
    // states are all non-autorunnable gets null from FirstOrDefault and so false.
    if (e.Parameter is IController controller)
      {
      e.CanExecute = controller.IsInChannelMode && !controller.IsLocked
                                                && controller.RemoteStates
                                                             .FirstOrDefault(rs => rs.Type.IsAutoRunnableType()) != null;
      }
    else
      {
      // Any other parameter is treated as a runnable item; a non-IRunnableItem, a missing
      // RemoteState or a missing Controller each turns into null along this chain.
      var runnableItem = e.Parameter as IRunnableItem;
      var rs = runnableItem?.RemoteState;
      controller = rs?.Controller;
      // The null checks come before each dereference, so short-circuit evaluation stops at the
      // first null and yields false instead of throwing.
      e.CanExecute = rs is not null && rs.Type.IsAutoRunnableType() && controller is not null && controller.IsInChannelMode && !controller.IsLocked;
      }
    }

  /// <summary>
  /// Executes the command for the provided runnable parameter.
  /// </summary>
  public static void Cmd_ProgramAutorun_Execute(object sender, ExecutedRoutedEventArgs e)
    {
    // A controller parameter, which CanExecute also accepts, is not an IRunnableItem and so
    // reaches the configuration window as null here.
    var runnableItem = e.Parameter as IRunnableItem;
    IMainWindow mainWindow = MPSingletons.MainWindow;
    // Without a main window instance, the command does nothing.
    if (mainWindow != null)
      {
      // Opens the runnable configuration window with the RW_AUTORUN value, passing null for the
      // last argument.
      mainWindow.ShowRunnableCfgWindow(runnableItem, RunnableCFGWindow.RW_AUTORUN, null);
      }
    }

  /// <summary>
  /// Indicates if the clipboard has description sets.
  /// </summary>
  /// <returns>True if description set is in clipboard, otherwise false.</returns>
  public static bool HasDescriptionSetInClipboard()
    {
    // Either the custom description format or any text makes the result true; e.g. a clipboard
    // holding only plain text from another application still returns true.
    var hasDescriptionSet = Clipboard.ContainsData(DF_DescriptionSet);
    var canPasteText = Clipboard.ContainsText();

    return hasDescriptionSet || canPasteText;
    }
  }
}
