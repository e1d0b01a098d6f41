using System;
using System.Drawing;
using System.Windows.Forms;

using Jalvador.HMI.Controls;

namespace Jalvador.HMI.Support {
    internal class PanelBehaviour : IDisposable {
        private TVBPanel m_Panel;
        private ControlMetadata m_ControlData;
        private Control m_originalParent;
        private int m_originalZPos;
        private int m_TimeDisplayed;
        private bool m_LastVisibleState;
        private bool m_InHandleBehavior;

        public int TimeDisplayed
        {
            get { return m_TimeDisplayed; }
        }

        /// <summary>
        /// Creates a new instance of the behaviour class.
        /// </summary>
        public PanelBehaviour(TVBPanel ctrl, ControlMetadata data) {
            //Set memeber factors
            this.m_Panel = ctrl;
            this.m_ControlData = data;
            this.m_originalParent = m_Panel.Parent;
            // The original parent and z-order are captured once here. They are used to put a
            // Standard panel back exactly where it was. This requires the panel to already have a
            // parent.
            this.m_originalZPos = m_originalParent.Controls.IndexOf(m_Panel);

            //Subscribe to the events
            this.m_Panel.VisibleChanged += new EventHandler(OnPanel_VisibleChanged);
            this.m_Panel.BehaviorChanged += new EventHandler(OnPanel_BehaviorChanged);

            //Set the initial state of the panel.
            m_LastVisibleState = Utilities.IsWindowVisible(m_Panel);
            HandleBehaviorChanged();
            HandleVisibleChanged(m_LastVisibleState);
        }

        /// <summary>
        /// Handles the PanelBehavious behavior changed event.
        /// </summary>
        private void OnPanel_BehaviorChanged(Object sender, EventArgs e) {
            HandleBehaviorChanged();
        }

        /// <summary>
        /// Handle the panel behaviour being changed.
        /// </summary>
        private void HandleBehaviorChanged() {
            try {
                m_InHandleBehavior = true;
                //Retrieve the PageManager if it exists.
                PageManager pgMngr = ((m_ControlData != null) && (m_ControlData.Page != null)) ? m_ControlData.Page.Manager : null;

                if (m_Panel.Behavior != TVBPanel.PanelBehavior.Normal) {
                    //Determine if the panel is in our global controls collection
                    bool IsInGlobal = pgMngr.Controls.Contains(m_Panel);

                    if (!IsInGlobal) {
                        //Move the panel to the global controls page.
                        Point originalScreenLoc = this.m_Panel.Parent.PointToScreen(this.m_Panel.Location);
                        m_Panel.Location = pgMngr.PointToClient(originalScreenLoc);

                        //Add the panel to the manager and unsubscribe to its click events - we'll sub to them when it becomes visible.
                        pgMngr.AddPanel(m_Panel);
                    }

                    if (m_Panel.Visible) {
                        //If the menu is currently visible, we need to record the timestamp of when it became visible.
                        if (m_Panel.Behavior == TVBPanel.PanelBehavior.Menu) {
                            // Environment.TickCount is in milliseconds and wraps roughly every
                            // 24.9 days, so any elapsed time computed from it must tolerate
                            // wraparound.
                            m_TimeDisplayed = Environment.TickCount;
                        }

                        int idx = 0;
                        for (int i = 0; i < m_Panel.Parent.Controls.Count; ++i) {
                            TVBPanel TvbPnl = m_Panel.Parent.Controls[i] as TVBPanel;
                            // The first TVBPanel whose Behavior is at or below this panel's own
                            // becomes the insertion point, so a panel stays above every
                            // lower-ranked panel and below higher-ranked ones. If none qualifies,
                            // idx stays 0 and the panel goes to the very front.
                            if (TvbPnl != null && TvbPnl.Behavior <= m_Panel.Behavior) {
                                idx = i;
                                break;
                            }
                        }

                        // This must happen before polling is added below, because polling needs
                        // the panel already parented under the manager.
                        m_Panel.Parent.Controls.SetChildIndex(m_Panel, idx);

                        //Imporant to do this after bringing it front, so that the panel has controls parernt set and polling can work on it.
                        ControlMetadata cm = ControlMetadata.GetMetadata(m_Panel);
                        // Polling is added only when the panel was just moved into the manager. A
                        // panel already there is assumed to have its polling registered.
                        if (!IsInGlobal && cm != null && pgMngr.SelectedPage != null) {
                            pgMngr.SelectedPage.AddDataPolling(cm.EnumPollObjects(true));
                        }
                    }

                    //Re-subscribe to the click events.
                    pgMngr.SubscribeButtonClick(m_Panel, m_Panel.Behavior == TVBPanel.PanelBehavior.Menu);
                }
                else if (m_Panel.Parent == pgMngr && m_originalParent != null) {
                    //Move it back to its original page.
                    Point originalScreenLoc = this.m_Panel.PointToScreen(Point.Empty);
                    m_originalParent.Controls.Add(m_Panel);

                    // The saved index is restored only while it is still in range. Otherwise the
                    // panel keeps the end position that Add gave it.
                    if (m_originalParent.Controls.Count > m_originalZPos) {
                        m_originalParent.Controls.SetChildIndex(m_Panel, m_originalZPos);
                    }

                    m_Panel.Location = m_originalParent.PointToClient(originalScreenLoc);
                }
            }
            finally {
                m_InHandleBehavior = false;
            }
        }

        /// <summary>
        /// Handles the PanelBehaviours visibility changing.
        /// </summary>
        private void OnPanel_VisibleChanged(object sender, EventArgs e) {
            // Either check is enough to count as visible. Only a real change from the last
            // recorded state is acted on, so repeated VisibleChanged events do not re-run the show
            // logic.
            bool newVisibleState = Utilities.IsWindowVisible(m_Panel) || m_Panel.Visible;
            if (newVisibleState != m_LastVisibleState) {
                HandleVisibleChanged(newVisibleState);
                m_LastVisibleState = newVisibleState;
            }
        }

        /// <summary>
        /// Handle the panel behaviour visibility being changed.
        /// </summary>
        private void HandleVisibleChanged(bool visible) {
            //Retrieve the PageManager if it exists.
            PageManager pgMngr = ((m_ControlData != null) && (m_ControlData.Page != null)) ? m_ControlData.Page.Manager : null;
            bool objChanged = false;

            if (visible) {
                if (m_Panel.Behavior == TVBPanel.PanelBehavior.Menu) {
                    m_TimeDisplayed = Environment.TickCount;
                    m_Panel.Parent.Controls.SetChildIndex(m_Panel, 0);

                    //Make sure we pickup the controls that are now visible
                    objChanged = true;
                }
                else if (m_Panel.Behavior == TVBPanel.PanelBehavior.MessageBox) {
                    pgMngr.ShowMessagePanel(m_Panel);

                    //Make sure we pickup the controls that are now visible
                    objChanged = true;
                }
                else if (m_Panel.Behavior == TVBPanel.PanelBehavior.OnTop) {
                    m_Panel.Parent.Controls.SetChildIndex(m_Panel, 0);

                    //Make sure we pickup the controls that are now visible
                    objChanged = true;
                }
            }
            else if (pgMngr != null) {
                // Every hide is reported here, whatever the behaviour, not just message panels.
                pgMngr.HideMessagePanel(m_Panel);
            }

            // Polling is refreshed only for panels now owned by the manager, because the controls
            // that just became visible need data.
            if (objChanged && pgMngr.Controls.Contains(m_Panel) && pgMngr.SelectedPage != null) {
                //Need to update the polling as the visible state has changed.
                pgMngr.SelectedPage.AddDataPolling(ControlMetadata.GetMetadata(m_Panel).EnumPollObjects(true));
            }
        }

        #region Cleanup

        public void Dispose() {
            if (m_Panel != null) {
                // A new delegate over the same target and method compares equal, so this removes
                // the subscription made in the constructor.
                m_Panel.VisibleChanged -= new EventHandler(OnPanel_VisibleChanged);
                m_Panel.BehaviorChanged -= new EventHandler(OnPanel_BehaviorChanged);

                m_Panel = null;
            }

            m_originalParent = null;
            m_ControlData = null;
            this.m_TimeDisplayed = 0;
        }
        #endregion
    }
}
