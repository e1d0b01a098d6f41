/*
 * Interactive multi-selection of scene objects: each click with the tracking button hit-tests the
 * scene near the cursor and adds the hit object's DataOrigin to an observable list. The
 * selected-entity flag is ORed into that object's CustomState, which also makes later hit tests
 * treat it as SelectedSkip instead of Active. PickEntityWindow binds its list to the same
 * collection, and its remove buttons call ExcludeEntity, which drops the entity and clears the
 * flag bit again. OK or Escape ends the mode.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.PlugIns.Visualization3D.Properties;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.Visualization3D.Themes;
using Jalvador.Lib3D.Render;
using Jalvador.Lib3D;

namespace Jalvador.PlugIns.Visualization3D.Modes
{
    internal class PickEntity : ViewModeBase<ViewNavigator3D>
    {
        private PickEntityWindow _panel;
        private ObservableCollection<ISpatialObject> _entities = new ObservableCollection<ISpatialObject>();
        private long _selectedEntityFlag = 0;
        /// <summary>
        /// Radius in pixels passed to the hit test around the cursor.
        /// </summary>
        private const int hitArea = 10;
        public PickEntity(ViewNavigator3D nav, MouseButton defaultTrackBtn,  long selectedEntityFlag)
            : base(nav, IconSet.Cursor_FineCross, defaultTrackBtn)
        {
            _panel = new PickEntityWindow(this);
            _selectedEntityFlag = selectedEntityFlag;
            EndOnCompletion = true;

        }
        #region ViewMode Members
        public override void Start(MouseButton? track)
        {
            base.Start(track);
            _nav.UIHolder.Children.Add(_panel);
        }
        public override void End(bool cancel)
        {
            if (_panel != null) _nav.UIHolder.Children.Remove(_panel);
            base.End(cancel);
        }

        protected override void EndTracking(bool apply)
        {
            base.EndTracking(apply);
        }

        public override void OnMouseDown(MouseButtonEventArgs e)
        {
            // Only the tracking button picks; other buttons fall through to the base handler.
            if (MouseHelpers.IsPressed(e, _trackBtn))
            { 
                var p = _nav.PixelTransform.GetMousePixelPosition(e);
                Engine engine = _nav.Engine;               
           
                
                // Objects whose combined state already carries the selection flag are traversed as
                // SelectedSkip, all others as Active.
                var hit = engine.HitTest(HitMode.Closest, (float)p.X, (float)p.Y,hitArea, 
                    c => (c.CombinedCustomState & _selectedEntityFlag) != 0 ? TraverseState.SelectedSkip : TraverseState.Active);
                if (hit != null && hit.Object.DataOrigin != null )
                {
                    // The Contains check keeps duplicates out, so clicking the same entity twice
                    // adds it and sets its flag only once.
                    if (!_entities.Contains(hit.Object.DataOrigin))
                    {
                        _entities.Add(hit.Object.DataOrigin);
                        hit.Object.DataOrigin.CustomState |= _selectedEntityFlag;
                    }
                }

                // Picking clicks are marked handled and never reach the base handler.
                e.Handled = true;
                return;
            }
            base.OnMouseDown(e);
        }
        public override void OnKeyDown(KeyEventArgs e)
        {
            // Escape ends tracking without applying and raises Ended, then still passes the key to
            // the base handler.
            if (e.Key == Key.Escape)
            {
                EndTracking(false);
                FireEnded();
            }         
            base.OnKeyDown(e);
        }
        #endregion

        public ObservableCollection<ISpatialObject> Entities { get { return _entities; } }

        public override void Dispose()
        {
            base.Dispose();
        }

        public void ExcludeEntity(ISpatialObject entity)
        {
            if (_entities.Contains(entity))
            {
                _entities.Remove(entity);
                // Clears only the selection bit: CustomState 0b0101 with flag 0b0100 becomes
                // 0b0001.
                entity.CustomState &= ~_selectedEntityFlag;
            }
        }
    }

    internal partial class PickEntityWindow : UserControl
    {
        private PickEntity _mode;
        private ObservableCollection<ISpatialObject> _itemsSource;
        public PickEntityWindow(PickEntity mode)
        {
            DataContext = this;
            InitializeComponent();
            _itemsSource = mode.Entities;
            // The list shows the mode's live collection, so picks and removals appear without
            // copying.
            __List.ItemsSource = _itemsSource;
            _mode = mode;
        }

        private void OnOk_Clicked(object sender, RoutedEventArgs e)
        {
            _mode.End(false);
        }

        private void OnEntityRemove(object sender, RoutedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (element != null)
            {
                // The remove button's DataContext is the list row's entity; other senders are
                // ignored.
                ISpatialObject entity = element.DataContext as ISpatialObject;
                if (entity != null) _mode.ExcludeEntity(entity);
            }
        }
    }
}
