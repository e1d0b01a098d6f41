/*
 * Supplies the shared base for editors of a kinematic group that keep a model object (Target) and
 * a working copy (Edited) side by side. The base takes the target and edit context and finds the
 * root joint's modifier. It also prepares a joint list that subclasses fill after building Edited.
 * Subclasses must assign Edited in their constructors and implement ApplyToTarget, which writes
 * the copy back, and CreateEditMode, which supplies the interactive mode. Setting Owner relinks
 * both the model and the copy to the owner's matching objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.BaseLib;
using Jalvador.Lib3D.Model;

namespace Jalvador.PlugIns.Visualization3D.Modes
{
    /// <summary>
    /// 运动链编辑器基类
    /// </summary>
    internal abstract class KinematicGroupModifierBase<TKinematicGroup> : NotifyPropertyChangedBase, IKinematicGroupModifier, IDisposable where TKinematicGroup : class, IKinematicGroup
    {
        public ICadRoboEditContext Context { get; }
        public TKinematicGroup Target { get; private set; }
        IKinematicGroup IKinematicGroupModifier.Target => Target;
        /// <summary>
        /// Subclasses fill this list in their constructors, and JointsEnum exposes it read-only. It
        /// may hold null entries for joints that had no modifier in the context.
        /// </summary>
        protected List<JointModifier> _jointsEnum;
        public IReadOnlyList<JointModifier> JointsEnum => _jointsEnum;
        public TKinematicGroup Edited { get; protected set; }
        IKinematicGroup IKinematicGroupModifier.Edited => Edited;

        bool _isModified;
        public bool IsModified
        {
            get => _isModified;
            protected set
            {
                // A notification is raised only on an actual change, so setting the same value
                // twice fires one event at most.
                if (_isModified != value)
                {
                    _isModified = value;
                    NotifyPropertyChanged(nameof(IsModified));
                }
            }
        }

        IKinematicGroupModifier _owner;
        public IKinematicGroupModifier Owner {
            get => _owner;
            set
            {
                // Setting the owner points Target's owner at the owner's Target and Edited's owner
                // at the owner's Edited. This keeps the model tree and the copy tree parallel.
                // Edited must already be assigned before this runs.
                if (value != _owner)
                {
                    _owner = value;
                    Target.Owner = value.Target;
                    Edited.Owner= value.Edited;
                    NotifyPropertyChanged(nameof(Owner));
                }
            }
        }

        public JointModifier Root { get; }

        public KinematicGroupModifierBase(TKinematicGroup target, ICadRoboEditContext context, int jointsCount)
        {
            Target = target ?? throw new ArgumentNullException(nameof(target));
            Context = context ?? throw new ArgumentNullException(nameof(context));
            // jointsCount only sizes the list's initial capacity, and the list still grows if more
            // joints are added.
            _jointsEnum = new List<JointModifier>(jointsCount);
            // Root is null when no joint modifier in the context wraps the group's root joint.
            Root = context.AllJoints.FirstOrDefault(jm => jm.Target == target.Root);
        }

        /// <summary>
        /// 应用到目标。
        /// </summary>
        public abstract void ApplyToTarget();

        /// <summary>
        /// 创建编辑模式
        /// </summary>
        /// <returns>编辑模式。</returns>
        public abstract IKinematiGroupEditMode CreateEditMode();

        /// <summary>
        /// Does nothing here; subclasses may override it to release their own resources.
        /// </summary>
        public virtual void Dispose()
        {

        }
    }
}
