/*
 * Keeps one manager per project that holds a flat list of code items gathered from the project's
 * registered programs, and rebuilds each program's items only when needed. The static Register
 * hooks a program's load and change events. Those events, and the controller's compile and program
 * state events for encrypted programs, only set a per-program flag. The next EnumItems call holds
 * _getItemsLock while it rebuilds each flagged program through the subclass's UpdateItemsInProgram
 * and then clears the flags. Subclasses raise a token whenever the list changes, so callers can
 * tell when nothing has changed and skip the work.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ICSharpCode.AvalonEdit.Document;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
	/// <summary>
	/// Base class for all types of manager's
	/// </summary>
	/// <typeparam name="TItem">Program item model type</typeparam>
	/// <typeparam name="TManager">Type of manager implemented from this base</typeparam>
	public abstract class ItemManager<TItem, TManager> :
		IDisposable, IItemManager 
		
		where TItem : CodeLabel where TManager : ItemManager<TItem, TManager>
	{
		#region Types & Constants
		/// <summary>
		/// Maps each registered program to a flag meaning its items must be rebuilt before the next
		/// enumeration. Every access locks this dictionary itself, separately from _getItemsLock.
		/// </summary>
		private readonly Dictionary<TextProjectItemBase, bool> _programs =
			new Dictionary<TextProjectItemBase, bool>();

		public delegate void EnumItemHandler(TItem item);
		#endregion

		#region Private fields
		/// <summary>
		/// Static, so one value is shared by all managers of the same closed generic type. Each
		/// constructor overwrites it, and GetOrCreateManager uses it as the key to find the manager
		/// on a project.
		/// </summary>
		private static string _projectAttachedObjectNames;
		protected IProject _owner;
		/// <summary>
		/// Serializes enumeration with the rebuilds it triggers. Subclasses take it again on the
		/// same thread, which lock allows because it is reentrant.
		/// </summary>
		protected readonly object _getItemsLock = new object();
		/// <summary>
		/// Change counter compared with the caller's token in EnumItems; subclasses increment it
		/// when _items changes.
		/// </summary>
		protected int _itemToken;
		/// <summary>
		/// Items of all registered programs together. Subclasses use each item's Location to find
		/// and remove the items of one program.
		/// </summary>
		protected System.Collections.ObjectModel.ObservableCollection<TItem> _items =
			new System.Collections.ObjectModel.ObservableCollection<TItem>();
		#endregion

		#region Constructors
		/// <summary>
		/// Attaches itself to the project before hooking events, so a later GetOrCreateManager on
		/// this project finds this instance instead of creating another.
		/// </summary>
		protected ItemManager(IProject owner, string projectAttachedObjectNames)
		{
			_projectAttachedObjectNames = projectAttachedObjectNames;
			_owner = owner;
			_owner.SetAttachedObject(_projectAttachedObjectNames, this);
			_owner.PropertyChanged += OnProjectPropertyChanged;
			AttachToCompileStateChanged();
		}
		#endregion

		#region Private methods

		/// <summary>
		/// Only called from EnumItems, under _getItemsLock. Works on a snapshot of the flagged
		/// programs and clears a program's flag after rebuilding it.
		/// </summary>
		private void UpdateItemsInChangedPrograms()
		{
			var changedPrograms = GetProgramsByModifiedStatus(true);
			ClearEncryptedItemsCache(changedPrograms.Where(p => p.IsItemEncrypted).Select(item => item.ItemName).ToArray());
			foreach (var p in changedPrograms)
			{
				UpdateItemsInProgram(p, null, false);
				SetProgramModified(p, false);
			}
		}

		private void AddProgram(TextProjectItemBase program, bool modified)
		{
			lock (_programs)
			{
				_programs.Add(program, modified);
			}
		}

		private void AddOrUpdate(TextProjectItemBase program, bool modified)
		{
			lock (_programs)
			{
				_programs[program] = modified;
			}
		}

		private void RemoveProgram(TextProjectItemBase program)
		{
			lock (_programs)
			{
				_programs.Remove(program);
			}
		}

		/// <summary>
		/// Matches ItemName case-insensitively. With no match, FirstOrDefault yields a default pair
		/// whose Key is null, so null is returned and isModified stays false.
		/// </summary>
		private TextProjectItemBase GetProgramByName(string programName, out bool isModified)
		{
			isModified = false;
			lock (_programs)
			{
				var pair = _programs.FirstOrDefault(item => string.Compare(item.Key.ItemName, programName, true) == 0);
				if (pair.Key != null)
				{
					isModified = pair.Value;
				}

				return pair.Key;
			}
		}
		
		private void SetProgramModified(TextProjectItemBase program, bool modified)
		{
			lock (_programs)
			{
				if (_programs.ContainsKey(program))
				{
					_programs[program] = modified;
				}
			}
		}

		private void SetProgramModified(string programName, bool modified)
		{
			lock (_programs)
			{
				var program = _programs.FirstOrDefault(item => string.Compare(item.Key.ItemName, programName, true) == 0).Key;
				if (program != null)
				{
					_programs[program] = modified;
				}
			}
		}

		/// <summary>
		/// ToArray materializes the result inside the lock. Where alone is lazy and would enumerate
		/// the dictionary after the lock was released.
		/// </summary>
		private IEnumerable<TextProjectItemBase> GetProgramsByModifiedStatus(bool modified)
		{
			lock (_programs)
			{
				return _programs.Where(item => item.Value == modified).Select(item => item.Key).ToArray();
			}
		}
		#endregion

		#region Protected methods

		/// <summary>
		/// The cast reaches the private _programs of the resolved manager, and an already
		/// registered program is skipped. Handlers are removed before being added so each is
		/// attached once. The program starts unflagged, so it contributes no items until a load,
		/// change or state event flags it.
		/// </summary>
		protected static void Register(Program program, Func<IProject, TManager> creator)
		{
			var manager = (ItemManager<TItem, TManager>)GetOrCreateManager(program.Project, creator);
			if (!manager._programs.Keys.Contains(program))
			{
				program.NotifyCodeFileChanged -= manager.OnCodeFileChanged;
				program.NotifyCodeFileChanged += manager.OnCodeFileChanged;
				program.NotifyCodeFileLoaded -= manager.OnCodeFileLoaded;
				program.NotifyCodeFileLoaded += manager.OnCodeFileLoaded;
				manager.AddProgram(program, false);
				manager.ClearEncryptedItemsCache(new [] { program.ItemName });
			}
        }

		/// <summary>
		/// Works whether or not the program was registered. Its items are dropped with onlyRemove
		/// set, and removing an absent dictionary key does nothing.
		/// </summary>
		protected static void Unregister(Program program, Func<IProject, TManager> creator)
		{
			var manager = GetOrCreateManager(program.Project, creator);
			program.NotifyCodeFileChanged -= manager.OnCodeFileChanged;
			program.NotifyCodeFileLoaded -= manager.OnCodeFileLoaded;
			manager.UpdateItemsInProgram(program, null, true);
			manager.RemoveProgram(program);
			manager.ClearEncryptedItemsCache(new [] { program.ItemName });
		}

		/// <summary>
		/// The static name is null until a manager of this type has been constructed, so creator
		/// runs directly. After that the project's attached object is reused, and creator runs only
		/// if none of the right type is stored.
		/// </summary>
		protected static TManager GetOrCreateManager(IProject project, Func<IProject, TManager> creator)
        {
            return _projectAttachedObjectNames == null ? creator(project) 
                : (project.GetAttachedObject(_projectAttachedObjectNames) as TManager ?? creator(project));
        }

		protected static IEnumerable<CodeLabel> GetItems(IProject project, Func<IProject, TManager> creator)
		{
			return GetOrCreateManager(project, creator).CopyItems();
		}

		protected abstract void UpdateItemsInProgram(TextProjectItemBase program, ITextLineControl editor, bool onlyRemove);

		protected abstract void ClearEncryptedItemsCache(IEnumerable<string> libraries);
		#endregion

		#region IDisposable implementation

		/// <summary>
		/// Setting _owner to null makes a second call do nothing. Clearing the attached slot means
		/// GetOrCreateManager will build a fresh manager for the project.
		/// </summary>
		public void Dispose()
		{
			if (_owner != null)
			{
				_owner.PropertyChanged -= OnProjectPropertyChanged;
				if (_owner.Controller != null)
				{
					_owner.Controller.CompileStateChanged -= OnProgramCompileStateChanged;
					_owner.Controller.ProgramStateChanged -= OnProgramStateChanged;
				}
				_owner.SetAttachedObject(_projectAttachedObjectNames, null);
				_owner = null;
			}
		}

		#endregion

		#region IItemManager implementation

		/// <summary>
		/// Rebuilds flagged programs first, then calls handler for every item only when userToken
		/// is null or differs from the current token. Example: a caller keeps newToken 5 and passes
		/// 5 again; it gets no callbacks until an update raises the token to 6.
		/// </summary>
		public void EnumItems(EnumItemHandler handler, int? userToken, out int newToken)
		{
			if (handler == null)
			{
				throw new ArgumentNullException("handler");
			}

			lock (_getItemsLock)
			{
				UpdateItemsInChangedPrograms();
				if (!userToken.HasValue || userToken.Value != _itemToken)
				{
					// Something has changed since last time of enum
					foreach (var item in _items)
					{
						handler(item);
					}
				}
				newToken = _itemToken;
			}
		}

		/// <summary>
		/// A null token forces a full enumeration into a new list, so callers never iterate _items
		/// directly.
		/// </summary>
		public virtual IEnumerable<CodeLabel> CopyItems()
		{
			var copies = new List<CodeLabel>();
			int token;
			EnumItems(label => copies.Add(label), null, out token);
			return copies;
		}
		#endregion

		#region Event handlers

		/// <summary>
		/// Only encrypted programs are flagged here, and only when not already flagged. Plain
		/// programs are flagged by their code file events instead.
		/// </summary>
		private void OnProgramCompileStateChanged(object sender, COMPILEStateEventArgs e)
		{
			bool isModified;
			var item = GetProgramByName(e.ProgramName, out isModified);
			if (item != null && item.IsItemEncrypted && !isModified)
			{
				SetProgramModified(item, true);
			}
		}

		private void OnProgramStateChanged(ProgramStateEvent e)
		{
			bool isModified;
			var item = GetProgramByName(e._programName, out isModified);
			if (item != null && item.IsItemEncrypted)
			{
				SetProgramModified(item, true);
			}
		}

		private void OnCodeFileLoaded(object sender, TextProjectItemBase p)
		{
			SetProgramModified(p.DisplayName, true);
		}

		private void OnCodeFileChanged(object sender, TextProjectItemBase p)
		{
			SetProgramModified(p.DisplayName, true);
		}

		/// <summary>
		/// Removing before adding keeps a single subscription when this runs again on each
		/// Controller property change. Without a controller nothing is hooked until one is set.
		/// </summary>
		private void AttachToCompileStateChanged()
		{
			if (_owner.Controller != null)
			{
				_owner.Controller.CompileStateChanged -= OnProgramCompileStateChanged;
				_owner.Controller.CompileStateChanged += OnProgramCompileStateChanged;
				_owner.Controller.ProgramStateChanged -= OnProgramStateChanged;
				_owner.Controller.ProgramStateChanged += OnProgramStateChanged;
			}
		}

		private void OnProjectPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Controller")
			{
				AttachToCompileStateChanged();
			}
		}
		#endregion
	}
}
