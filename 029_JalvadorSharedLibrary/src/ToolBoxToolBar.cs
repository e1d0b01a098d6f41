/*
 * Fills a ToolBar with one image button per component of every category marked ToolBarCategory,
 * putting a separator between consecutive categories that have components. The Categories setter
 * moves the CollectionChanged subscription to the new collection, and both the setter and that
 * event request a rebuild through the dispatcher rather than rebuilding at once. Each button hands
 * its left-button-down and mouse-move events to a single DragDropHelper created with the toolbar.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Specialized;
using Jalvador.SharedLibrary.ToolBox;

namespace Jalvador.SharedLibrary
    {
    public partial class ToolBoxToolBar : ToolBar
        {
        /// <summary>
        /// Only this collection's CollectionChanged is observed; changes inside a category's
        /// Components list don't request a rebuild by themselves.
        /// </summary>
        private ObservableCollectionEx<ToolBoxCategory> _categories = null;
        /// <summary>
        /// Set by the outer dispatcher action and cleared by the first inner one that sees it, so
        /// several queued requests collapse into one rebuild.
        /// </summary>
        private bool _updateDeffered = false;

        private DragDropHelper _dragDropHelper;

        public ToolBoxToolBar()
            {
                _dragDropHelper = new DragDropHelper(this);
            }

        public ObservableCollectionEx<ToolBoxCategory> Categories
            {
            get { return _categories; }
            set
                {
                // Assigning the same collection again is a no-op and doesn't request a rebuild.
                if (_categories == value)
                    return;

                if (_categories != null)
                    {
                    UnsubscribeFromCategories();
                    }

                _categories = value;

                if (_categories != null)
                    {
                    SubscribeToCategories();
                    }

                // Also runs when the collection becomes null, which leaves the toolbar empty after
                // the rebuild.
                DefferUpdateButtons();
                }
            }

        private void SubscribeToCategories()
            {
            _categories.CollectionChanged += OnCollectionChanged;
            }

        private void UnsubscribeFromCategories()
            {
            _categories.CollectionChanged -= OnCollectionChanged;
            }

        private void OnCollectionChanged(Object sender, NotifyCollectionChangedEventArgs args)
            {
            DefferUpdateButtons();
            }

        private void DefferUpdateButtons()
            {
            // push UpdateButton at the end of the queue
            Dispatcher.BeginInvoke(new Action(() =>
            {
                _updateDeffered = true;
                // Two hops through the queue: if three changes arrive together, the three outer
                // actions run first and each sets the flag and queues an inner action; the first
                // inner action clears the flag and rebuilds, and the other two find it false and
                // do nothing.
                this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (_updateDeffered == true)
                            {
                            _updateDeffered = false;
                            UpdateButtons();
                            }
                    }));
            }));
            }

        private void UpdateButtons()
            {
            bool previousHadItems = false;

            // Every rebuild starts from an empty Items list, so existing buttons and their
            // handlers are dropped and recreated.
            Items.Clear();

            if (_categories != null && _categories.Count > 0)
                {
                // Read once and shared by every button created in this pass.
                Cursor toolBoxCursor = ToolBoxContentControlEx.MoveCursor;

                foreach (ToolBoxCategory category in _categories)
                    {
                    if (category.ToolBarCategory)
                        {
                        ObservableCollectionEx<IToolBoxComponent> components = category.Components;

                        if (components != null && components.Count > 0)
                            {
                            // A separator goes in front of each qualifying category except the
                            // first, and categories that are skipped or have no components add
                            // neither buttons nor separators.
                            if (previousHadItems)
                                {
                                // insert separator
                                var separator = new Separator();
                                ToolBar.SetOverflowMode(separator, OverflowMode.Never);
                                Items.Add(separator);
                                ToolBar.SetOverflowMode(separator, OverflowMode.AsNeeded);
                                }
                            else
                                {
                                previousHadItems = true;
                                }

                            foreach (IToolBoxComponent comp in components)
                                {
                                var img = new AlignedImage();
                                ImageHelper.SetSourceResourceKey(img, comp.IconKey);
                                
                                var button = new Button();
                                // The component travels with the button as DataContext, so it
                                // stays reachable from the sender passed to the mouse handlers.
                                button.DataContext = comp;
                                button.Content = img;
                                button.ToolTip = comp.Name;
                                button.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(Button_PreviewMouseLeftButtonDown);
                                button.PreviewMouseMove += Button_PreviewMouseMove;
                                button.Cursor = toolBoxCursor;

                                ToolBar.SetOverflowMode(button, OverflowMode.Never);
                                Items.Add(button);
                                ToolBar.SetOverflowMode(button, OverflowMode.AsNeeded);
                                }
                            }

                        }
                    }
                }

            }

        private void Button_PreviewMouseLeftButtonDown(Object sender, MouseButtonEventArgs e)
            {
            _dragDropHelper.OnMouseDown(sender as FrameworkElement, e);
            }

        private void Button_PreviewMouseMove(Object sender, MouseEventArgs e)
            {
            _dragDropHelper.OnMouseMove(sender as FrameworkElement, e);
            }
        }
    }
