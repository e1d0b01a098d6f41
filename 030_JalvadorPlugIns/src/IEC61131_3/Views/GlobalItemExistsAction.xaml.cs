/*
 * Shows a task dialog, owned by the main window, when a type or global variable name already
 * exists, and reports which resolution the user picked. Each button click records its Action, sets
 * the parent window's DialogResult to true and closes it. Rename buttons are enabled only for the
 * flags set in canRename. Any close without a true DialogResult yields Action.Close.
 */
using Pelrorix.Windows.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Views;

/// <summary>
/// Interaction logic for GlobalItemExistsAction.xaml
/// </summary>
public partial class GlobalItemExistsAction
{
    /// <summary>
    /// UseGlobal and UseTaskGlobal get 0 and 1 by default, the same numbers as the MergeAction
    /// constants, while AskUser is set apart as -1.
    /// </summary>
    public enum DefaltMergeAction
    {
        UseGlobal,

        UseTaskGlobal,

        AskUser = -1
    }

    private readonly TaskDialogWindow _parentWindow;

    private const int MergeActionUseGlobal = 0;

    private const int MergeActionUseTaskGlobal = 1;

    /// <summary>
    /// Bit flags; All is GlobalItem | IECItem, so 3 enables both rename buttons.
    /// </summary>
    [Flags]
    public enum CanRename
    {
        None = 0,
        GlobalItem = 1,
        IECItem = 2,
        All = 3,

    }

    public enum DialogMode
    {
        Type,
        Variable
    }

    /// <summary>
    /// UseGlobal and UseTaskGlobal are pinned to 0 and 1 by the constants, and the rest follow as
    /// 2, 3 and 4.
    /// </summary>
    public enum Action
    {
        UseGlobal = MergeActionUseGlobal,

        UseTaskGlobal = MergeActionUseTaskGlobal,

        RenameGlobal,

        RenameTaskGlobal,

        Close
    }

    /// <summary>
    /// Removes clearItem only if all of its bits are set. All (3) minus GlobalItem (1) gives
    /// IECItem (2), while GlobalItem minus All stays GlobalItem because not every bit of All is
    /// present.
    /// </summary>
    public static CanRename ClearCanRename(CanRename currentValue,
         CanRename clearItem)
    {
        return ((currentValue & clearItem) == clearItem)
            ? currentValue ^ clearItem
            : currentValue;
    }

    public Action SelectedAction { get; private set; }

    public string Details { get; private set; }

    public GlobalItemExistsAction(TaskDialogWindow parentWindow, CanRename canRename)
    {
        // Set before InitializeComponent so that bindings in the markup resolve against this
        // instance.
        DataContext = this;
        _parentWindow = parentWindow;
        InitializeComponent();
        __buttonUseGlobal.Click += (a, b) =>
        {
            SetSelectedAction(Action.UseGlobal);
        };

        __buttonUseTaskItem.Click += (a, b) =>
        {
            SetSelectedAction(Action.UseTaskGlobal);
        };

        // A disabled rename button never gets a Click handler, so it cannot produce its Action.
        __buttonRenameGlobalItem.IsEnabled = (canRename & CanRename.GlobalItem) == CanRename.GlobalItem;
        if (__buttonRenameGlobalItem.IsEnabled)
        {
            __buttonRenameGlobalItem.Click += (a, b) =>
            {
                SetSelectedAction(Action.RenameGlobal);
            };
        }

        __buttonRenameTaskItem.IsEnabled = (canRename & CanRename.IECItem) == CanRename.IECItem;
        if (__buttonRenameTaskItem.IsEnabled)
        {
            __buttonRenameTaskItem.Click += (a, b) =>
            {
                SetSelectedAction(Action.RenameTaskGlobal);
            };
        }
    }

    private void SetSelectedAction(Action action)
    {
        SelectedAction = action;
        // ShowDialog returns SelectedAction only when DialogResult is true, so this must be set
        // before closing.
        _parentWindow.DialogResult = true;
        _parentWindow.Close();
    }

    public static Action ShowDialog(string parentName, string name, DialogMode mode, CanRename canRename = CanRename.All)
    {
        TaskDialog td = new()
        {
            TaskDialogWindow =
            {
                Title = Properties.Localizable.StrResolveNameClash,
                IsCloseButtonEnabled = false,
                ShowInTaskbar = false
            },
            Header = string.Format(
                mode == DialogMode.Type ? Properties.Localizable.StrTypeWithName_0_Exists_1 : Properties.Localizable.StrGlobalVariableWithName_0_Exists_1_,
                name,
                parentName)
        };

        MPMessageBox.SetOutlook(td, MPMessageBox.Outlook.kill);
        td.TaskDialogWindow.Owner = td.ParentWindow = MPSingletons.MainWindow.Window;
        td.TaskDialogButton = TaskDialogButton.None;
        GlobalItemExistsAction a = new(td.TaskDialogWindow, canRename);
        td.Content = a;
        td.Show();

        return td.TaskDialogWindow.DialogResult == true ? a.SelectedAction : Action.Close;
    }
}
