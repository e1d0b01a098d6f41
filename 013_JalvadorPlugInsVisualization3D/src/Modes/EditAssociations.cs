/*
 * Runs an interactive mode in which the user attaches parts to one joint by clicking them in the
 * 3D view. The constructor records every part's current parent so that End can restore those
 * parents when cancelling. On both apply and cancel, each part's visibility is recomputed from
 * that recorded parent. A click hit-tests the scene. A part not yet in the joint's association
 * list is associated to the joint, marked with the selection bit and selected in the side panel.
 * Start adds the panel to the navigator's UI holder and End removes it, while the panel calls back
 * into ExcludeEntity and End.
 */
using System;
using Jalvador.SharedLibrary;
using Jalvador.Lib3D;
using Jalvador.Lib3D.Render;
using Jalvador.PlugIns.Visualization3D.Themes;
using System.Collections.Generic;
using System.Windows;
using System.ComponentModel;
using System.Windows.Input;
using System.Linq;

namespace Jalvador.PlugIns.Visualization3D.Modes
{
    class EditAssociations : ViewModeBase<ViewNavigator3D>
    {
        /// <summary>
        /// Each part paired with the parent visual it had when the mode was built; End and
        /// ExcludeEntity restore parents from it.
        /// </summary>
        List<ParentChild<IRenderTarget, JointModifier.Assoc>> _originalParents;
        EditAssociationsPanel _panel;
        /// <summary>
        /// Bit mask the hit-test filter checks in CombinedCustomState and that is set on a part's
        /// data origin once the part is associated here.
        /// </summary>
        long _selectedEntityFlag;
        ICadRoboEditContext _context;
        JointModifier _joint;
        bool _hideOnClick;


        public EditAssociations(ViewNavigator3D nav,
                                MouseButton defaultTrackBtn,                                
                                long selectedEntityFlag,
                                ICadRoboEditContext context,
                                JointModifier joint)
                                : base(nav, IconSet.Cursor_FineCross, defaultTrackBtn)
        {
            context.ThrowOnNull(nameof(context));
            joint.ThrowOnNull(nameof(joint));

            _context = context;
            _joint = joint;
                        
            _panel = new EditAssociationsPanel(this);
                     
            // AllParts is enumerated twice, once to size the list and once to fill it.
            _originalParents = new List<ParentChild<IRenderTarget, JointModifier.Assoc>>(context.AllParts.Count());
            foreach (var v in context.AllParts)
            {
                _originalParents.Add(new ParentChild<IRenderTarget, JointModifier.Assoc>(v.ParentVisual, v));
            }

            _selectedEntityFlag = selectedEntityFlag;            
            EndOnCompletion = true;
        }

        public string Title => Properties.Localizable.StrJointAssociations;
        public bool HideOnClick
        {
            get => _hideOnClick;
            set
            {
                // Setting the current value again changes no part and raises no notification.
                if(_hideOnClick != value)
                {
                    _hideOnClick = value;
                    // Only parts already associated to the joint follow the flag: true hides them,
                    // false shows them.
                    foreach (var a in Associations)
                        a.IsVisible = !_hideOnClick;
                    NotifyPropertyChanged(nameof(HideOnClick));
                }
            }
        }
        
        public override void Start(MouseButton? track)
        {
            base.Start(track);
            _nav.UIHolder.Children.Add(_panel);
        }

        public override void End(bool cancel)
        {
            if (_panel != null)
                _nav.UIHolder.Children.Remove(_panel);

            if(cancel)
            {
                // Cancel puts every part back under its recorded parent, undoing both clicks and
                // exclusions.
                foreach (var s in _originalParents)
                {
                    s.Child.AssociateTo(s.Parent);
                    
                    // A joint parent passes on its own visibility; any other parent shows the part
                    // unless that parent is hidden, and a part with no parent is shown.
                    if (s.Parent is JointModifier joint)
                        s.Child.IsVisible = joint.IsVisible;
                    else
                        s.Child.IsVisible = s.Parent == null || !s.Parent.Hidden;
                }
            }
            else
            {
                // Apply keeps the new associations, but visibility is still taken from the
                // recorded original parent.
                foreach (var s in _originalParents)
                {
                    if (s.Parent is JointModifier joint)
                        s.Child.IsVisible = joint.IsVisible;
                    else
                        s.Child.IsVisible = s.Parent == null || !s.Parent.Hidden;
                }
            }
                            
            base.End(cancel);
        }

        protected override void EndTracking(bool apply)
        {
            base.EndTracking(apply);
        }

        /// <summary>
        /// Tolerance handed to HitTest together with the mouse pixel position.
        /// </summary>
        const int hitArea = 10;
        public override void OnMouseDown(MouseButtonEventArgs e)
        {
            if (e.IsPressed(_trackBtn))
            {
                var pixel = _nav.PixelTransform.GetMousePixelPosition(e);
                // Traversal stops at any target whose combined state lacks the selected-entity bit
                // and continues into targets that have it.
                var hit = _nav.Engine.HitTest(HitMode.VisibleFrontMost, (float)pixel.X, (float)pixel.Y,
                                              hitArea, ((IRenderTarget x) => { return (x.CombinedCustomState & _selectedEntityFlag) == 0 ? TraverseState.Stop : TraverseState.Continue; }));

                if (hit != null && hit.Object.DataOrigin != null)
                {                    
                    // A part already associated to the joint is only selected again, not
                    // re-associated.
                    var assoc = Associations.FirstOrDefault(x => x.Visual == hit.Object);

                    if (assoc == null)
                    {
                        // Otherwise the hit visual is looked up among all parts; a match moves
                        // under this joint, is shown or hidden per HideOnClick and gets the
                        // selection bit.
                        assoc = _context.AllParts.FirstOrDefault(x => x.Visual == hit.Object);
                        if (assoc != null)
                        {
                            assoc.AssociateTo(_joint);
                            assoc.IsVisible = !HideOnClick;
                            hit.Object.DataOrigin.CustomState |= _selectedEntityFlag;
                        }
                    }

                    // Selection is posted to the panel's dispatcher; when the visual matched no
                    // part, assoc is null and Select receives null.
                    _panel.Dispatcher.BeginInvoke( new Action(() => 
                        {                            
                            _panel.Select(assoc);
                        }) );
                }

                // Track-button presses are always marked handled, even when nothing was hit, so
                // the base never sees them.
                e.Handled = true;
            }
            else
                base.OnMouseDown(e);
        }

        /// <summary>
        /// Linear search over all joints for the first whose associations contain a; returns null
        /// when none does.
        /// </summary>
        JointModifier GetOwner(JointModifier.Assoc a)
        {
            foreach(var j in _context.AllJoints)
            {                
                if(j.Associations.Contains(a))
                    return j;
            }
            return null;
        }

        public override void OnKeyDown(KeyEventArgs e)
        {
            if(e.Key == Key.Escape)
            {
                // Escape ends tracking without applying and fires Ended, and the key still reaches
                // the base handler.
                EndTracking(false);
                FireEnded();
            }
            base.OnKeyDown(e);
        }

        /// <summary>
        /// The joint's own collection, so panel bindings see parts appear as they are associated.
        /// </summary>
        public ObservableCollectionEx<JointModifier.Assoc> Associations => _joint.Associations;

        public override void Dispose()
        {
            base.Dispose();
        }

                
        /// <summary>
        /// Acts only on a part associated to the joint. The part returns to its recorded parent, or
        /// to the root robot visual when that parent was this joint, so exclusion never leaves it
        /// under the joint.
        /// </summary>
        public void ExcludeEntity(JointModifier.Assoc entity)
        {
            if (Associations.Contains(entity))
            {
                var orig = _originalParents.FirstOrDefault(x => x.Child == entity);
                if(orig != null)
                    orig.Child.AssociateTo(orig.Parent != _joint ? orig.Parent : _context.CadRoboVisual);
            }            
        }
    }
}
