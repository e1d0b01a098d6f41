#region Using Directives
using System.ComponentModel;

using Jalvador.SharedLibrary;
#endregion

namespace Jalvador.MotionPerfect.Editor.MC_CONFIG
{
	/// <summary>
	/// Represents a MCCONFIGEditor action for deleting a MCCONFIG parameter.
	/// </summary>
	internal class MC_CONFIGEditAction_Delete : MC_CONFIGEditAction_Add
	{
		/*
		=======================================================================
		== Constructor
		======================================================================= 
		*/
		/// <summary>
		/// Constructor for <see cref="MC_CONFIGEditAction_Delete"/>.
		/// </summary>
		/// <param name="deleted">The MCCONFIG-parameter that was deleted.</param>
		public MC_CONFIGEditAction_Delete(IMCConfigParameter deleted)
			: base(deleted)
		{
		}

		/*
		=======================================================================
		== Methods
		======================================================================= 
		*/
		/// <summary>
		/// Undoes this action and is meant to return controls to their 'before' state.
		/// </summary>
		/// <returns><c>true</c> if undo was successful.</returns>
		public override bool Undo(IMCConfigParameterEditor context)
		{
            // Delete is the inverse of add: undo re-adds the stored clone and do removes it.
            return base.Do(context);
		}

		/// <summary>
		/// Performs this action and is meant to apply state to controls in accordance with the action.
		/// </summary>
		/// <returns><c>true</c> if action was successfully executed</returns>
		public override bool Do(IMCConfigParameterEditor context)
		{
            return base.Undo(context);
        }
	}
}
