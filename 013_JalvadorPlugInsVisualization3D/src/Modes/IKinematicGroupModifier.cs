using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.Lib3D.Model;
using Jalvador.PlugIns.Visualization3D.Properties;

namespace Jalvador.PlugIns.Visualization3D.Modes
{
    /// <summary>
    /// Wraps a kinematic group for editing. Changes are made on Edited and copied to Target only by
    /// ApplyToTarget.
    /// </summary>
    interface IKinematicGroupModifier : IDisposable
    {
        /// <summary>If this modifier manages a collective group, the owner should be the collective group modifier, otherwise <see>null</see>.</summary>
        IKinematicGroupModifier Owner { get; set; }

        /// <summary>Returns the KinematicGroup that is handled by this modifier</summary>
        /// <remarks>If this modifier is used fpr 'create kinematic group' operations, the function return 'null'.</remarks>
        IKinematicGroup Target { get; }

        /// <summary>Returns the <see cref="IKinematicGroup"/> that is currently in process of beeing edited.</summary>
        IKinematicGroup Edited { get; }

        /// <summary>Wther there are unsaved modifications that should be applied to <see cref="Target"/>.</summary>
        bool IsModified { get; }

        /// <summary>Returns the list of contained joint modifier that have been built from edited.Joints result.</summary>
        IReadOnlyList<JointModifier> JointsEnum { get; }

        /// <summary>Returns the root joint modifier that have been built from groups Edited.Root joint.</summary>
        JointModifier Root { get; }

        /// <summary>Creates an edit mode used for editing this particular IKinematicGroupModifier.</summary>
        IKinematiGroupEditMode CreateEditMode();

        /// <summary>Applies all changes made to this IKinematicGroupModififer to the original IKinematicGroup held in <see cref="Target"/></summary>
        void ApplyToTarget();
    }
}
