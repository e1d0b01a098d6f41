using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.PlugIns.RoboTool
{
    /// <summary>
    /// For control for Robot Tool.
    /// </summary>
    public partial class RoboToolTabPanel : UserControl
    {
        private static Type _myType = typeof(RoboToolTabPanel);

        /// <summary>
        /// Identifies the <see cref="IsReadOnly"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), _myType,
            new PropertyMetadata(Jalvador.BaseLib.BoxedBool.False));
        
        /// <summary>
        /// Identifies the <see cref="ButtonAreaContent"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ButtonAreaContentProperty =
            DependencyProperty.Register("ButtonAreaContent", typeof(object), _myType);

        /// <summary>
        /// For saving last opened tab.
        /// </summary>
        private static int s_LastOpenedTab = -1;

        /// <summary>
        /// Reference to the jog init helper.
        /// </summary>
        private IDisposable _jogInitHelperReference;

        /// <summary>
        /// Whether or not we have started the move to point update.
        /// </summary>
        private bool _moveToPointStarted;

        /// <summary>
        /// Gets or sets whether we can modify robots, frames, and points within this control.
        /// </summary>
        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public object ButtonAreaContent
        {
            get { return (object)GetValue(ButtonAreaContentProperty); }
            set { SetValue(ButtonAreaContentProperty, value); }
        }

        /// <summary>
        /// Construct.
        /// </summary>
        public RoboToolTabPanel()
        {
            // In the designer no data service is attached.
            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
                this.DataContext = RoboDataService.GetSingleton();

            InitializeComponent();
            if(s_LastOpenedTab >= 0)
            {
                TabItem tabItem = __TabControl.Items[s_LastOpenedTab] as TabItem;
                // A remembered collision tab is not restored when the controller lacks collision
                // support; the first tab is used instead.
                if(tabItem != null && tabItem.Content is Page_CollisionObjectManager && !RoboToolPlugIn.IsCollisionSupported)
                {
                    s_LastOpenedTab = 0; // Reset
                }
                __TabControl.SelectedIndex = s_LastOpenedTab;
            }
        }

        /// <summary>
        /// Handles tab switching.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Arguments.</param>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged also bubbles up from selectors nested inside the tabs. Only changes
            // made by this TabControl are handled.
            if (e.OriginalSource != __TabControl)
                return;

            // The jog model reference is held only while the jog tab is selected.
            if (e.AddedItems.Contains(__TabItemJogRobot))
            {
                AddJogModelReference();
            }
            else if (e.RemovedItems.Contains(__TabItemJogRobot))
            {
                ReleaseJogModelReference();
            }
            if (e.AddedItems.Contains(__TabItemPointManager))
            {
                StartMoveToPointUpdate(); // We can safely assume that Jog is not in use here.
            }
            else if (e.RemovedItems.Contains(__TabItemPointManager))
            {
                StopMoveToPointUpdate();
            }

            TabItem addTab = (e.AddedItems.Count > 0 ? e.AddedItems[0] as TabItem : null);
            IButtonAreaContent bac = (addTab?.Content) as IButtonAreaContent;
            // A new tab that offers no button area clears the previous tab's buttons.
            if (bac != null)
                ButtonAreaContent = bac.CreateButtonAreaContent();
            else
                ClearValue(ButtonAreaContentProperty);

            // The next panel that is constructed reopens this tab.
            s_LastOpenedTab = __TabControl.SelectedIndex;
        }

        /// <summary>
        /// Adds the reference to the jog model.
        /// </summary>
        private void AddJogModelReference()
        {
            // The null check keeps at most one jog reference per panel, however often the jog tab
            // is reselected.
            if (_jogInitHelperReference == null)
            {
                _jogInitHelperReference = new JogRobotControl.JogModel.InitHelper.Reference();
            }
        }

        /// <summary>
        /// Releases the reference to the jog model.
        /// </summary>
        private void ReleaseJogModelReference()
        {
            if (_jogInitHelperReference != null)
            {
                _jogInitHelperReference.Dispose();
                _jogInitHelperReference = null;
            }
        }

        /// <summary>
        /// Starts the move to point update.
        /// </summary>
        private void StartMoveToPointUpdate()
        {
            if (!_moveToPointStarted)
            {
                // The flag pairs each StartUpdate with exactly one StopUpdate, even when start or
                // stop is requested twice.
                _moveToPointStarted = true;
                RoboDataService.GetSingleton().MoveToPointConfig.StartUpdate();
            }
        }

        /// <summary>
        /// Stops the move to point update.
        /// </summary>
        private void StopMoveToPointUpdate()
        {
            if (_moveToPointStarted)
            {
                _moveToPointStarted = false;
                RoboDataService.GetSingleton().MoveToPointConfig.StopUpdate();
            }
        }

        /// <summary>
        /// Dispose and release all references.
        /// </summary>
        public void DisposeAll()
        {
            // This can be called more than once, since each release runs only while its matching
            // start is active.
            ReleaseJogModelReference();
            StopMoveToPointUpdate();
        }
    }
}
