/*
 * Toolbar entry that lets the user choose how values are presented. It offers one checkable
 * sub-command per value presenter, when the control implements IToolWithSelectablePresenter.
 * Choosing a sub-command makes that presenter current, moves the check mark to that entry alone
 * and copies its icon to the parent, whose ImageKey change is announced. The parent has no action
 * of its own, hides its arrow, requests the selected-item style and is enabled only while the
 * control is in debug mode.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Global;
using static Jalvador.SharedLibrary.Known;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.Themes;

namespace Jalvador.PlugIns.IEC61131_3.Views.Commands
{
    public class ControlCommand_Edit_ToolValueConverter_Ext : ControlCommand_Base<IItemView> 
    {
        /// <summary>
        /// Owned by this command and exposed through SubCommands; it is disposed together with the
        /// parent.
        /// </summary>
        private List<ControlCommand_Base<IItemView>> _subCommands = new List<ControlCommand_Base<IItemView>>();

        public ControlCommand_Edit_ToolValueConverter_Ext(IItemView control)
        : base(control, Localizable.StrDecimalNumbers, IconSet.DisplayAsFloat, null)
        {
            AppearsInContextMenu = false;

            FillSubCommands(control);

            ArrowVisibility = false;
            SetStyleForSelectedItem = true;

            SubCommands = _subCommands;
        }

        public override bool IsEnabled
        {
            get
            {
                // The null check covers the state after Dispose, when _control has been reset to
                // default.
                return _control != null && _control.IsDebugMode;
            }
        }
        

        protected override void DoExecute()
        {
        }

        /// <summary>
        /// A control that is not an IToolWithSelectablePresenter, or one with no presenters, leaves
        /// the list empty. In that case no entry gets the default check mark.
        /// </summary>
        private void FillSubCommands(IItemView control)
        {
            IToolWithSelectablePresenter tool = control as IToolWithSelectablePresenter;
            if (tool != null)
            {
                foreach (IToolValueConverter valuePresenter in tool.ValuePresenters)
                {
                    // Each pass of foreach has its own valuePresenter variable, so every delegate
                    // captures its own presenter.
                    Action<IItemView, ControlSubCommand> readOnlyAction = delegate (IItemView itemView, ControlSubCommand controlSubCommand)
                    {
                        tool.CurrentValuePresenter = valuePresenter;

                        // Set all (previous) sub-command as false, so that only most recent is check marked
                        foreach (var subCommand in _subCommands)
                        {
                            subCommand.IsChecked = false;
                        }
                        controlSubCommand.IsChecked = true;

                        // The parent announces ImageKey only if this icon differs from its current
                        // one.
                        ImageKey = valuePresenter.DisplayIconKey;
                    };

                    // The first entry is checked again on every pass; after the first pass the
                    // setter sees no change and raises nothing.
                    _subCommands.Add(
                        new ControlSubCommand(
                            _control
                            , valuePresenter.DisplayName
                            , valuePresenter.DisplayIconKey
                            , readOnlyAction));

                    // Set Default check mark
                    _subCommands[0].IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Sub-commands are disposed before the base cleanup, so each leaves the polling list and
        /// unhooks from the control.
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

        // class to make sub commands possible
        private class ControlSubCommand : ControlCommand_Base<IItemView>
        {
            private Action<IItemView, ControlSubCommand> _executeAction;
             

            private bool _isChecked;
            /// <summary>
            /// Unlike the base setter, this one only stores the flag and announces it on change. It
            /// never calls Execute, so the selection delegate can clear and set check marks without
            /// re-running itself.
            /// </summary>
            public override bool IsChecked
            {
                get
                {
                    return _isChecked;
                }

                set
                {
                    if (_isChecked != value)
                    {
                        _isChecked = value;

                        NotifyPropertyChanged("IsChecked");
                    }
                }
            }

            internal ControlSubCommand(IItemView control, string name, System.Windows.ResourceKey imgKey, Action<IItemView, ControlSubCommand> executeAction)
                : base(control, name, imgKey, null)
            {
                _executeAction = executeAction;
            }

            protected override void DoExecute()
            {
                // Passes itself, so the shared delegate knows which entry to check.
                _executeAction(_control, this);
            }
        }
    }
}
