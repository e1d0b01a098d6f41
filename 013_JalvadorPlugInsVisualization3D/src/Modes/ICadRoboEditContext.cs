/*
 * Declares the context that edit modes work against. It exposes the joint, part and kinematic
 * group collections, the render target and navigator, the current view mode, the loaded model in
 * DataObject and the selected part. It also declares name checks for joints and kinematic group
 * prefixes, and the creation, lookup and removal of kinematic group modifiers and their joint
 * modifiers.
 */
using System.Collections.Generic;
using System.Windows;
using Jalvador.Lib3D;
using Jalvador.Lib3D.Model;
using Jalvador.Lib3D.Render;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.Visualization3D.Modes
{
    internal interface ICadRoboEditContext
    {
        ObservableCollectionEx<JointModifier> AllJoints { get; }
        IEnumerable<JointModifier.Assoc> AllParts { get; }
        IEnumerable<IKinematicGroupModifier> AllKinematicGroups { get; }
        IRenderTarget CadRoboVisual { get; }
        ViewNavigator3D Navigator { get; }
        IViewMode Mode { get; }
        /// <summary>
        /// Sub-modes report their start and their end to the context through this pair of calls.
        /// </summary>
        void OnSubModeStart(IViewMode subMode);
        void OnSubModeEnd(IViewMode subMode);

        /// <summary>Provides and receives the selected part</summary>
        JointModifier.Assoc SelectedPart { get; set; }
        void SetSuggestedJointModifier(JointModifier jm);
        JointModifier GetSuggestedJointModifier();

        ISpatialObject DataObject { get; }  //Current Loaded model

        string JointNameCheck(string name, JointModifier exclude);
        string CreateKinematicGroupPrefixName(string prefix);
        string CheckKinematicGroupPrefixName(string name, IKinematicGroupModifier exclude);
        void CreateJointModifiersForKinematicGroup(IKinematicGroup kg);
        IKinematicGroupModifier GetOrCreateKinematicGroupModifier(IKinematicGroup kg);
        void RemoveKinematicGroup(IKinematicGroupModifier kgm, bool warnUser = false);
    }
}
