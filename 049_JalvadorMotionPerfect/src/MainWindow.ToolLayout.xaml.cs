using Aga.Controls.Tree;
using AvalonDock;
using AvalonDock.Controls;
using AvalonDock.Layout;
using AvalonDock.Layout.Serialization;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using Jalvador.BaseLib;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.RemoteDeviceLib;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.ColorTuner;
using static Jalvador.SharedLibrary.MPSingletons;
using Jalvador.Themes;
using Windows.Native;
using Point = System.Windows.Point;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : TWindow, INotifyPropertyChanged, ILayoutUpdateStrategy, IMainWindow, IComponentHost
    {
        private void OnUITheme_Click(object sender, RoutedEventArgs e)
        {
            // The theme name is taken from the menu item's CommandParameter.
            string skinName = (sender as MenuItem).CommandParameter.ToString();
            App.Current.SetSkin(skinName);
        }

        private void OnThemeChanged(object sender, Jalvador.Themes.SkinService.SkinChangedEventArgs e)
        {
            // The new skin only takes full effect after the application restarts, so the user is
            // told to restart.
            MPMessageBox.Show(MPMessageBox.Outlook.OK, this, StringTable.StrSkinChanged, StringTable.StrTheSkinHasBeenChanged_nYouNeedToRestartTheApplicationForTheChangesToTakeEffect, usesMarkdown: true);
        }

        private void OnUIThemeTestControls_Click(object sender, RoutedEventArgs e)
        {
            var window = new SkinTestWindow();
            ShowChildDialog(this, window, false, WindowLocation.Right);
        }

        private void RedrawUI(ItemModel cause)
        {
            ItemModel.Refresh(this);
        }

        public void OnOpenColorTunerWindow(object sender, RoutedEventArgs e)
        {
        }

        private void MenuItemWorkInProgress_Click(object sender, RoutedEventArgs e)
        {
        }

        private void MenuItemGCCollect_Click(object sender, RoutedEventArgs e)
        {
        }

        private void MenuItemCrash_Click(object sender, RoutedEventArgs e)
        {
        }

        private void MenuItemRunTimer_Click(object sender, RoutedEventArgs e)
        {
        }

        private void MenuItemImportSettings_Click(object sender, RoutedEventArgs e)
        {
        }

        private void MenuItemEditorDiagnostics_DisplayPanel_Click(object sender, RoutedEventArgs e)
        {
        }

        private void MenuItemEditorDiagnostics_ExecuteScript_Click(object sender, RoutedEventArgs e)
        {
        }

        private void MenuItemSessionLog_Click(object sender, RoutedEventArgs e)
        {
        }

        private void OpenPRMBLKTestToolMenuItem_Click(object sender, RoutedEventArgs e)
        {
        }

        private void OpenCommunicationsWatchToolMenuItem_Click(object sender, RoutedEventArgs e)
        {
        }

        private void MenuItemSimulateCommsLock_Click(object sender, RoutedEventArgs e)
        {
        }

        private void MenuItemViewSessionLog_Click(object sender, RoutedEventArgs e)
        {
        }

        private void RestartApp()
        {
            // The current process id is passed to the restarted instance as the /parent argument.
            SharedLibrary.MPSingletons.App.RequestRestart($"/parent={Process.GetCurrentProcess().Id}");
        }

        private void MenuItem_SwitchDPI(object sender, RoutedEventArgs e)
        {

        }

        private void MenuItemIconResourceTest_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Returns the tool control for toolName, creating its anchorable and adding it to the
        /// layout if needed. The work runs on the UI thread. The method returns null when there is
        /// no docking manager or when no control could be created.
        /// </summary>
        public IToolControl OpenOrCreateToolControl(string toolName, bool activate)
        {
            IToolControl tc = null;
            this.ExecuteInUIContext(() =>
            {
                if (MainDockingManager == null)
                {
                    return;
                }
                var la = GetToolContainer(toolName);
                if (la == null)
                {
                    la = new LayoutAnchorable
                    {
                        ContentId = toolName,
                        CanClose = true,
                    };
                    tc = CreateAndAssignToolControl(la, false);
                    if (tc == null)
                    {
                        return;
                    }
                    AddToLayout(la, tc);
                }
                else
                {
                    tc = la.Content as IToolControl;
                    if (tc == null)
                    {
                        tc = CreateAndAssignToolControl(la, false);
                        if (tc == null)
                        {
                            return;
                        }
                    }
                }

                la.Show(activate);
                if (la.IsVisible && activate)
                {
                    // The call to Show doesn't always move the anchorable into 
                    // a visible and activated state, at least it didn't before, so we
                    // explicitly set its visible and activated states.
                    if (!tc.Tool.LastPosition.isDocked)
                    {
                        AdjustFloatingWindowFromToolSettings(la, tc);
                    }
                    la.IsActive = true;
                    if (tc != null)
                    {
                        // Focus is queued at Input priority so that it is applied after AvalonDock
                        // finishes its own activation, which could otherwise take the focus back.
                        Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
                        {
                            SetFocusConditionally(tc.DefaultFocusedElement);
                        }));
                    }
                }
            });
            return tc;
        }

        /// <summary>
        /// Places a newly created anchorable from the tool's saved LastPosition. An undocked tool
        /// is floated at its saved floating bounds. A docked tool goes to the side named by
        /// dockHint, and Right is used for any unlisted hint.
        /// </summary>
        private void AddToLayout(LayoutAnchorable la, IToolControl tc)
        {
            var layout = MainDockingManager.Layout;

            var ps = tc.Tool.LastPosition;

            // If the anchorable has no root yet, it is parented to the layout before being wrapped
            // in a pane, so that DockAsDocument can find the layout.
            void MoveToFloating()
            {
                if (la.Root == null)
                {
                    la.Parent = layout;
                }
                var p = new LayoutAnchorablePane(la);
                layout.RootPanel.Children.Add(p);
                la.DockAsDocument();
            }

            if (!ps.isDocked)
            {
                // The floating bounds are copied onto both the pane and the anchorable before
                // Float, so the floating window opens at the saved position and size.
                LayoutAnchorablePane availablep = layout.RootPanel.Descendents().OfType<LayoutAnchorablePane>()
                    .FirstOrDefault();
                if (availablep == null)
                {
                    availablep = new LayoutAnchorablePane(la);
                    layout.RootPanel.InsertChildAt(0, availablep);
                }
                else
                {
                    availablep.Children.Add(la);
                }
                la.FloatingLeft = availablep.FloatingLeft = ps.fleft;
                la.FloatingTop = availablep.FloatingTop = ps.ftop;
                la.FloatingWidth = availablep.FloatingWidth = ps.fwidth;
                la.FloatingHeight = availablep.FloatingHeight = ps.fheight;
                la.Float();
                return;
            }

            // The placement is tried in order of preference. First comes a same-side group with
            // the desired orientation. Next is a single-child group that can be re-oriented, then
            // wrapping any same-side group, then wrapping a lone same-side pane. The last choice
            // is a brand-new group on the root panel. Floating windows are excluded from every
            // search.
            void AddToExistingPane(AnchorSide anchorSide, Orientation groupOrientation, Orientation panelOrientation, bool insertAtTop)
            {
                IEnumerable<LayoutAnchorablePaneGroup> sidedPaneGroups = layout.Descendents().OfType<LayoutAnchorablePaneGroup>()
                    .Where(g => g.FindParent<LayoutFloatingWindow>() == null && g.GetSide() == anchorSide);

                // Try to find a suitable existing pane group.
                LayoutAnchorablePaneGroup pg = sidedPaneGroups.FirstOrDefault(g => g.Orientation == groupOrientation);
                if (pg != null)
                {
                    // We found a pane group with the desired orientation, so just add our p to that.
                    pg.Children.Add(new LayoutAnchorablePane(la));
                    return;
                }
                // Only a group with exactly one child can be re-oriented, because turning it
                // around does not rearrange any existing siblings.
                pg = sidedPaneGroups.FirstOrDefault(g => g.Orientation != groupOrientation && g.ChildrenCount == 1);
                if (pg != null)
                {
                    // We found a pane group with the opposite orientation that has a single
                    // child, so we change the orientation to the desired value and add our
                    // p to it.
                    pg.Orientation = groupOrientation;
                    pg.Children.Add(new LayoutAnchorablePane(la));
                    return;
                }
                pg = sidedPaneGroups.FirstOrDefault();
                if (pg != null)
                {
                    // We found a non-empty pane group, so we replace it with a new group
                    // that contains both the non-empty pane group and our new p.
                    var newGroup = new LayoutAnchorablePaneGroup() { Orientation = groupOrientation };
                    // The new group takes the old group's place in its parent before the old group
                    // is added as a child, so the old group never has two parents.
                    pg.Parent.ReplaceChild(pg, newGroup);
                    newGroup.Children.Add(pg);
                    newGroup.Children.Add(new LayoutAnchorablePaneGroup(new LayoutAnchorablePane(la)));
                    if (groupOrientation == Orientation.Horizontal)
                    {
                        // Because the new group is directly replacing the existing one, copy over the dockheight (in addition to aligning with the old one below)
                        newGroup.DockHeight = pg.DockHeight;
                    }
                    else
                    {
                        newGroup.DockWidth = pg.DockWidth;
                    }
                    return;
                }
                LayoutAnchorablePane sidedPane = layout.Descendents().OfType<LayoutAnchorablePane>()
                    .FirstOrDefault(p => p.FindParent<LayoutFloatingWindow>() == null && p.GetSide() == anchorSide);
                if (sidedPane != null)
                {
                    // We found a side pane, so replace it with a new pane group and add both
                    // the side p and the new p to it.
                    var newGroup = new LayoutAnchorablePaneGroup() { Orientation = groupOrientation };
                    sidedPane.Parent.ReplaceChild(sidedPane, newGroup);
                    newGroup.Children.Add(new LayoutAnchorablePaneGroup(sidedPane));
                    newGroup.Children.Add(new LayoutAnchorablePaneGroup(new LayoutAnchorablePane(la)));
                    if (groupOrientation == Orientation.Horizontal)
                    {
                        // Because the new group is directly replacing the existing one, copy over the dockheight (in addition to aligning with the old one below)
                        newGroup.DockHeight = sidedPane.DockHeight;
                    }
                    else
                    {
                        newGroup.DockWidth = sidedPane.DockWidth;
                    }
                    return;
                }
                // When we reach here, no side panels are currently present. We'll need to
                // insert one.
                LayoutPanel panel = layout.RootPanel;
                // The side group has to sit in a panel whose orientation runs across that side.
                // Top and bottom need a vertical panel, and left and right need a horizontal one.
                // If the root is wrong, a matching inner panel is used, or else the old root is
                // wrapped in a new one.
                if (panel.Orientation != panelOrientation)
                {
                    // We need to change the orientation of the root panel. If there's an inner
                    // panel with the desired orientation, use it instead.
                    panel = panel.Children.OfType<LayoutPanel>().FirstOrDefault(p => p.Orientation == panelOrientation);
                    if (panel == null)
                    {
                        layout.RootPanel = panel = new LayoutPanel(layout.RootPanel) { Orientation = panelOrientation };
                    }
                }
                sidedPane = new LayoutAnchorablePane(la);
                pg = new LayoutAnchorablePaneGroup(sidedPane) { Orientation = groupOrientation };
                if (groupOrientation == Orientation.Horizontal)
                {
                    sidedPane.DockHeight = pg.DockHeight = DoubleToGridLength(ps.dheight);
                }
                else
                {
                    sidedPane.DockWidth = pg.DockWidth = DoubleToGridLength(ps.dwidth);
                }
                // Top and Left insert at index 0, and Bottom and Right append at the end.
                panel.InsertChildAt(insertAtTop ? 0 : panel.ChildrenCount, pg);
            }


            // If no association could be located place the tool in a reasonable spot
            switch (ps.dockHint)
            {
                case DockHint.Top:
                    AddToExistingPane(AnchorSide.Top, Orientation.Horizontal, Orientation.Vertical, true);
                    break;

                case DockHint.Left:
                    AddToExistingPane(AnchorSide.Left, Orientation.Vertical, Orientation.Horizontal, true);
                    break;

                case DockHint.Bottom:
                    AddToExistingPane(AnchorSide.Bottom, Orientation.Horizontal, Orientation.Vertical, false);
                    break;

                case DockHint.Floating:
                    MoveToFloating();
                    break;

                case DockHint.Right:
                default:
                    AddToExistingPane(AnchorSide.Right, Orientation.Vertical, Orientation.Horizontal, false);
                    break;
            }
        }

        /// <summary>
        /// Applies the tool's saved SizeToContent and ResizeMode to the floating window that Show
        /// created for this anchorable. It does nothing when the anchorable is docked and so has no
        /// LayoutFloatingWindow parent.
        /// </summary>
        private void AdjustFloatingWindowFromToolSettings(LayoutAnchorable la, IToolControl tc)
        {
            LayoutFloatingWindow fw = la.FindParent<LayoutFloatingWindow>();
            if (fw != null)
            {
                // Find the LayoutFloatingWindowControl for the LayoutFloatingWindow created by the anchorable.Show call above
                LayoutFloatingWindowControl fwc = MainDockingManager.FloatingWindows.FirstOrDefault(fwc_ => fwc_.Model == fw);
                FixSizeToContentAndResizeMode(fwc, tc);    // Need to set the width/height after the call above otherwise some odd resizeing behavior as the window shows itself
            }
        }

        private static void FixSizeToContentAndResizeMode(LayoutFloatingWindowControl fwc, IToolControl tc)
        {
            if (fwc == null || tc == null)
            {
                return;
            }

            var tps = tc.Tool.LastPosition;
            if (tps == null)
            {
                return;
            }

            // SkipSizeChanged stays set while the size and SizeToContent are changed here. It is
            // cleared at Background priority so the resizes queued by these changes run first.
            SetSkipSizeChanged(fwc, true);
            // The window is briefly switched to Manual so that the fixed dimension can be assigned
            // before the saved SizeToContent mode is restored.
            if (tps.sizeToContent != System.Windows.SizeToContent.Manual)
            {
                fwc.SizeToContent = System.Windows.SizeToContent.Manual;
                if (tps.sizeToContent == System.Windows.SizeToContent.Height)
                {
                    fwc.Width = tps.fwidth;
                }

                if (tps.sizeToContent == System.Windows.SizeToContent.Width)
                {
                    fwc.Height = tps.fheight;
                }

                fwc.SizeToContent = tps.sizeToContent;
                // The minimum sizes are measured at Background priority, after the window has laid
                // out with the restored mode, so that ActualWidth and ActualHeight hold real
                // values.
                fwc.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    if (fwc.Content is FrameworkElement content && tc is FrameworkElement realTC)
                    {
                        FrameworkElement rootVisual = PresentationSource.FromVisual(realTC)?.RootVisual as FrameworkElement;
                        // This is the chrome the root visual adds around the tool control. Taking
                        // it off the content size gives the tool's own minimum. For example,
                        // content 400 wide inside a root visual 20 wider than the tool gives a
                        // MinWidth of 380.
                        var widthDifference = rootVisual == null ? 0 : rootVisual.ActualWidth - realTC.ActualWidth;
                        var heightDifference = rootVisual == null ? 0 : rootVisual.ActualHeight - realTC.ActualHeight;
                        if (tps.sizeToContent == System.Windows.SizeToContent.WidthAndHeight || tps.sizeToContent == System.Windows.SizeToContent.Width)
                        {
                            realTC.MinWidth = Math.Max(0, Math.Ceiling(content.ActualWidth - widthDifference));
                        }
                        if (tps.sizeToContent == System.Windows.SizeToContent.WidthAndHeight || tps.sizeToContent == System.Windows.SizeToContent.Height)
                        {
                            realTC.MinHeight = Math.Max(0, Math.Ceiling(content.ActualHeight - heightDifference));
                        }
                    }
                }));
            }
            else
            {
                // A window with a Manual setting is still forced back to Manual, so a mode left on
                // the window control does not persist.
                fwc.SizeToContent = System.Windows.SizeToContent.Manual;   // Just in case
            }
            fwc.ResizeMode = tps.resizeMode;
            fwc.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => SetSkipSizeChanged(fwc, false)));
        }

        /// <summary>
        /// A value whose magnitude is at most 1 is read as a star proportion and anything larger as
        /// pixels. For example 0.3 gives 0.3*, while 250 gives 250 pixels.
        /// </summary>
        private static GridLength DoubleToGridLength(double value)
        {
            return new GridLength(value, Math.Abs(value) <= 1 ? GridUnitType.Star : GridUnitType.Pixel);
        }

        /// <summary>
        /// Keeps the anchorable in step with its tool. Hibernating hides the container and detaches
        /// it from the tool, and waking shows it again. Events from tools that are not in _toolsMap
        /// are ignored.
        /// </summary>
        private void OnToolPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is ITool tool && _toolsMap.TryGetValue(tool, out LayoutAnchorable toolContainer) && toolContainer != null)
            {
                switch (e.PropertyName)
                {
                    case nameof(ITool.IsHibernated):
                        toolContainer.ExecuteInUIContext(() =>
                        {
                            if (tool.IsHibernated)
                            {
                                // Save the closed location and size in the tool
                                var ps = tool.LastPosition;
                                // The floating bounds are read before Hide, so that a later reopen
                                // through AddToLayout can restore them.
                                ps.fleft = toolContainer.FloatingLeft;
                                ps.ftop = toolContainer.FloatingTop;
                                ps.fwidth = toolContainer.FloatingWidth;
                                ps.fheight = toolContainer.FloatingHeight;

                                // Don't want to close it but would rather just hide it - otherwise it changes the layout below such that restoring a window may move it to a different position
                                if (!toolContainer.IsHidden)
                                {
                                    toolContainer.Hide();
                                }

                                _toolsMap.Remove(tool);
                                tool.PropertyChanged -= OnToolPropertyChanged;
                                var content = toolContainer.Content;    // Keep a reference to this before we set the Content to null where we lose the reference
                                toolContainer.Content = null;   // Activate this after we've removed the tool from the _toolsMap so we don't recieve that messages resulting from that code path trying to thrash our content
                                toolContainer.PropertyChanged -= OnToolContainerPropertyChanged;
                                toolContainer.Closed -= OnToolContainerClosed;

                                if (MainDockingManager.ActiveContent == content)
                                {
                                    // When you close a tool that is taking the focus away from the document tabs it pollutes the AvalonDock.ActiveConten property.
                                    // This hangs onto the reference of that tool, which leaks memory.  So if we're closing the active content then we
                                    // set the ActiveContent to null so the pollution is removed and then we can close and properly dispose of the tool.
                                    MainDockingManager.ActiveContent = null;
                                }

                                // A hibernated tool that was the last active document would
                                // otherwise stay referenced. Clearing it and raising the change
                                // lets listeners pick a new document.
                                if (_lastActiveDocument == content)
                                {
                                    _lastActiveDocument = null;
                                    ForceActiveDocumentChanged();
                                }
                                content = null;    // NULL this here just for good measure that we break references for the GC - this is probably unnecessary, but it can't hurt
                            }
                            else if (toolContainer.IsHidden)
                            {
                                toolContainer.Show();
                            }
                        });
                        break;
                    case nameof(ITool.Title):
                        toolContainer.ExecuteInUIContext(() => 
                        {
                            toolContainer.Title = tool.Title; 
                        });
                        break;
                }
            }
        }

        /// <summary>
        /// Supplies content for anchorables and documents restored from a saved layout. Any model
        /// whose content cannot be created or woken is cancelled, so it is dropped from the
        /// restored layout.
        /// </summary>
        private void OnLayoutDeserialziation(object sender, LayoutSerializationCallbackEventArgs args)
        {
            if (args.Model is LayoutAnchorable anchorable && args.Content == null)
            {
                if (!anchorable.IsHidden)  // No need to wake up an anchorable that's not visible, it will just render multiple times BEFORE we've restored the size and location settings
                {
                    var tc = CreateAndAssignToolControl(anchorable, isRestoringLayout: true);
                    if (tc != null)
                    {
                        try
                        {
                            tc.Tool.WakeUp();  // Need to do this so the overview can get loaded - doesn't seem like anything else causes it to occur
                            args.Content = tc;
                        }
                        catch (Exception ex)   // Handle any errors while waking up the control -- can happen if settings have been imported and the serial number is different
                        {
                            Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                            args.Cancel = true;
                        }
                    }
                    else
                    {
                        args.Cancel = true;   // Someone turned off this tool in the preferences - cancel reloading it.
                    }
                }
            }
            else if (args.Model is LayoutDocument document && args.Content == null)
            {
                if (DocumentContainer.CreateFromId(document) is DocumentContainer dc)
                {
                    args.Content = dc;
                }
                else
                {
                    args.Cancel = true;
                }
            }
        }

        private void OnToolContainerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is LayoutAnchorable toolContainer)
            {
                if (toolContainer.Content is IToolControl tc)
                {
                    switch (e.PropertyName)
                    {
                        case nameof(toolContainer.IsFloating):
                            if (tc is IDockedStateChangedHandler dsct)
                            {
                                dsct.OnDockedStateChanged();
                            }
                            break;
                        // The check on Parent skips the IsHidden changes that are raised while a
                        // container is being detached from the layout.
                        case nameof(toolContainer.IsHidden) when toolContainer.Parent != null:
                            if (toolContainer.IsHidden)
                            {
                                tc.Tool.Hibernate();
                            }
                            else
                            {
                                try
                                {
                                    tc.Tool.WakeUp();
                                }
                                catch (Exception ex)   // Handle any errors while waking up the control -- can happen if settings have been imported and the serial number is different
                                {
                                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                                    toolContainer.Content = null;
                                    // When an exception occurs, we <null> the content, so no need to call 'Closed = true' Because this will be sent to us in an event handler, it can't
                                    // do the normal auto-remove which results in layout exceptions, which themselves can result in a layout loop which hangs the application, so the hide is queued
                                    Dispatcher.BeginInvoke(new Action(() => toolContainer.Hide(false)));
                                }
                            }
                            break;
                        case nameof(toolContainer.IsActive):
                            if (tc != null && toolContainer.IsActive)
                            {
                                SetFocusConditionally(tc.DefaultFocusedElement);
                                if (toolContainer.IsFloating)
                                {
                                    // Find the floating window's root window so that we can move it to the top
                                    var fw = toolContainer.FindParent<LayoutFloatingWindow>();
                                    if (fw != null)
                                    {
                                        LayoutFloatingWindowControl fwc = MainDockingManager.FloatingWindows.FirstOrDefault(fwc_ => fwc_.Model == fw);
                                        if (fwc != null)
                                        {
                                            // SWP_NOSIZE and SWP_NOMOVE make this change only the
                                            // z-order, which brings the floating window above the
                                            // other windows.
                                            User32.SetWindowPos(new WindowInteropHelper(fwc).Handle, NativeConstants.HWND_TOP, 0, 0, 0, 0, SetWindowPosFlags.SWP_NOSIZE | SetWindowPosFlags.SWP_NOMOVE);
                                        }
                                    }
                                }
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Focus is not moved while a menu item or button has keyboard focus, so that the click
        /// that caused the activation keeps its focus.
        /// </summary>
        public static void SetFocusConditionally(IInputElement element)
        {
            if (element != null)
            {
                IInputElement focusedElement = Keyboard.FocusedElement;
                if (!(focusedElement is MenuItem || focusedElement is ButtonBase))
                {
                    element.SetFocus();
                }
            }
        }

        public static bool GetSkipSizeChanged(UIElement element)
        {
            return (bool)element.GetValue(SkipSizeChangedProperty);
        }

        public static void SetSkipSizeChanged(UIElement element, bool value)
        {
            element.SetValue(SkipSizeChangedProperty, value.Box());
        }
    }
}
