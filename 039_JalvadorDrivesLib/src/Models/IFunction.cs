using System;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Models
{
	/// <summary>
	/// Represents complex actions that provides operations started
	/// by a button. 
	/// 
    /// Example: An Auto-tune function contains two steps. Step1 - esponse selector.
	/// Step2 - Do auto-tune. 
	///         The auto  tune function is represended by an object contains
	///         the drive value AutotuneState (a read only bit field) that represents the
	///         state for the like BUSY, DONE, etc. When
	///         selected step is performed by writing different value to AutotuneCmd value.
	/// The sequence of this object:
	///  - user select response type
	///  -   as soon the selection is added to the auto tune command object 
	///  -   set the AutotuneCmd value
	///  - start the auto tune command 
	///  when the command is 
	///  issued a background thread is started and 
	/// </summary>
	public interface IFunction : System.ComponentModel.INotifyPropertyChanged, IDisposable, IHelp
	{
		/// <summary>
		/// Advances the function to its next step; callers should check CanMoveNext first.
		/// </summary>
		void MoveNext();

		/// <summary>
		/// False while the current step cannot advance, for example while it is busy or finished.
		/// </summary>
		bool CanMoveNext { get; }

		/// <summary>
		/// Tells whether MoveBack is currently allowed.
		/// </summary>
		bool CanMoveBack { get; }

		/// <summary>
		/// Returns to the previous step; callers should check CanMoveBack first.
		/// </summary>
		void MoveBack();

		/// <summary>
		/// Stops the running step; the outcome is reported through the state events and HasError.
		/// </summary>
		void Abort();

		/// <summary>
		/// True while a background step is running; the UI can use it to disable buttons.
		/// </summary>
		bool IsBusy { get; }

		/// <summary>
		/// Raised after the function has switched to another state.
		/// </summary>
		event EventHandler<FunctionStateChangeArgs> StateChanged;

		/// <summary>
		/// Raised before the state switch, so handlers still see the old state.
		/// </summary>
		event EventHandler<FunctionStateChangeArgs> StateChanging;
		
		/// <summary>
		/// Raised once the whole sequence of steps has finished.
		/// </summary>
		event EventHandler Completed;

		/// <summary>
		/// Indicates if the last operation completes with error
		/// <see cref="LastError"/>
		/// </summary>
		bool HasError { get; }

		/// <summary>
		/// The human readable description of the error
		/// <see cref="HasError"/>
		/// </summary>
		string LastError { get; }

		/// <summary>
		/// Human readable current state if the function.
		/// </summary>
		string StatusDescription { get; }
	}

	/// <summary>
	/// Represents one of the state of a function.
	/// </summary>
    public interface IFunctionState : System.ComponentModel.INotifyPropertyChanged, IDisposable
    {
		/// <summary>
		/// Advances this single state; the owning function decides which state comes next.
		/// </summary>
		void MoveNext();

		/// <summary>
		/// Tells whether this state can currently advance.
		/// </summary>
		bool CanMoveNext { get; }

		/// <summary>
		/// Steps this state back; callers should check CanMoveBack first.
		/// </summary>
		void MoveBack();

		/// <summary>
		/// Tells whether this state can currently step back.
		/// </summary>
		bool CanMoveBack { get; }

		/// <summary>
		/// Cancels this state; WasAborted then reports true.
		/// </summary>
		void Abort();

		/// <summary>
		/// Separates an aborted state from one that finished normally.
		/// </summary>
		bool WasAborted { get; }

		/// <summary>
		/// True while this state is doing work.
		/// </summary>
		bool IsBusy { get; }

		/// <summary>
		/// Marks the state as done.
		/// </summary>
		void Finish();

		/// <summary>
		/// Brings the state back so it can run again.
		/// </summary>
		void Restart();

		/// <summary>
		/// Human readable text for this state.
		/// </summary>
		string Description { get; }
	}
}
