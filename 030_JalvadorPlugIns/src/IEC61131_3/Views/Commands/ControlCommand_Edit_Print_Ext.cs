/*
 * Print menu entry that has no action of its own and instead exposes three sub-commands on the
 * same control: print, page setup and print preview. Each sub-command wraps a delegate that, when
 * the control is a ContentControl whose content is a TextEditorBase, opens the matching dialog on
 * that editor. If no such editor is found the delegate does nothing. The parent takes its enabled
 * state from CanPrint through its base class, while the sub-commands use the default IsEnabled of
 * true. Disposing the parent disposes the sub-commands first.
 */
using System.Collections.Generic;
using System.Windows;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Themes;
using Jalvador.SharedLibrary.TextEditing;

namespace Jalvador.PlugIns.IEC61131_3.Views.Commands
{
    public class ControlCommand_Edit_Print_Ext : ControlCommand_Edit_Print
    {
        // class to make sub commands possible
        private class ControlSubCommand : ControlCommand_Base<IItemView>
        {
            /// <summary>
            /// Receives the control when the command executes rather than capturing it when the
            /// delegate is created.
            /// </summary>
            private System.Action<IItemView> _executeAction;

            internal ControlSubCommand(IItemView control, string name, System.Windows.ResourceKey imgKey, System.Action<IItemView> executeAction)
                : base(control, name, imgKey, null)
            {
                _executeAction = executeAction;
            }

            /// <summary>
            /// Passes the current _control. After Dispose that is default, and the content lookup
            /// turns null into no action.
            /// </summary>
            protected override void DoExecute()
            {
                _executeAction(_control);
            }
        }

        /// <summary>
        /// Owned by this command: filled once in the constructor, handed out through SubCommands
        /// and disposed together with the parent.
        /// </summary>
        private List<ControlCommand_Base<IItemView>> _subCommands = new List<ControlCommand_Base<IItemView>>();

        public ControlCommand_Edit_Print_Ext(IItemView control)
        : base(control, Jalvador.SharedLibrary.Properties.Localizable.ttPrint, IconSet.PrintIcon, null)
        {
            AppearsInContextMenu = false;

            FillSubCommands();

            // Assigned after filling, so SubCommands is this same list instance.
            SubCommands = _subCommands;
        }

        /// <summary>
        /// The parent entry does nothing; the work is done by its sub-commands.
        /// </summary>
        protected override void DoExecute()
        {
        }

        /// <summary>
        /// Every sub-command is built on the parent's control, so each one subscribes to that
        /// control and joins the shared polling list on its own.
        /// </summary>
        private void FillSubCommands()
        {
            System.Action<IItemView> printAction = delegate (IItemView itemView)
            {
                TextEditorBase editor = GetPrintContentCreator<TextEditorBase>(itemView);
                if (editor != null)
                {
                    editor.PrintDialog();
                }
            };
            _subCommands.Add(
                new ControlSubCommand(
                    _control
                    , Jalvador.SharedLibrary.Properties.Localizable.CmdPrint
                    , IconSet.PrintIcon
                    , printAction));

            System.Action<IItemView> pageSetupAction = delegate (IItemView itemView)
            {
                TextEditorBase editor = GetPrintContentCreator<TextEditorBase>(itemView);
                if (editor != null)
                {
                    editor.PageSetupDialog();
                }
            };
            _subCommands.Add(
                new ControlSubCommand(
                    _control
                    , Jalvador.SharedLibrary.Properties.Localizable.CmdPageSetup
                    , IconSet.PrintPageSetupIcon
                    , pageSetupAction));

            System.Action<IItemView> printPreviewAction = delegate (IItemView itemView)
            {
                TextEditorBase editor = GetPrintContentCreator<TextEditorBase>(itemView);
                if (editor != null)
                {
                    editor.PrintPreviewDialog();
                }
            };

            // The print preview entry gets no icon; null is passed as its image key.
            _subCommands.Add(
                new ControlSubCommand(
                    _control
                    , Jalvador.SharedLibrary.Properties.Localizable.CmdPrintPreview
                    , null
                    , printPreviewAction));
        }

        /// <summary>
        /// Sub-commands are disposed before the base cleanup, so each unhooks from the control and
        /// leaves the polling list while the parent still holds the control.
        /// </summary>
        protected override void OnDispose(bool isDisposing)
        {
            if (isDisposing)
            {
                foreach (var subCommand in _subCommands)
                {
                    subCommand.Dispose();
                }
                _subCommands.Clear();
            }

            base.OnDispose(isDisposing);
        }

        /// <summary>
        /// The constraint requires a DependencyObject that also implements IPrintContentCreator.
        /// The method returns null when the item is not a ContentControl or when its content is not
        /// of the requested type.
        /// </summary>
        private static TPrintContentCreator GetPrintContentCreator<TPrintContentCreator>(IItemView item)
            where TPrintContentCreator : DependencyObject, IPrintContentCreator
        {
            System.Windows.Controls.ContentControl contentControl = item as System.Windows.Controls.ContentControl;
            if (contentControl != null)
            {
                return contentControl.Content as TPrintContentCreator;
            }

            return null;
        }
    }
}
