using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Services
{
	/// <summary>
	/// This class provides cache of System function blocks of the connected controller
	/// </summary>
	internal class SystemFunctionBlocksCache : IDisposable
	{
		#region CacheStorage

		 // stores list of supported function block information by controller
		private Dictionary<IController, IEnumerable<FunctionBlockInfo>> _cacheFBI = new Dictionary<IController, IEnumerable<FunctionBlockInfo>>();

		// stores list of supported function block information for no controller (lib cache)
		private IEnumerable<FunctionBlockInfo> _nullFBI = null;

		// stores list of supported function block variable info by controller
		private Dictionary<IController, IEnumerable<VariableTreeNode>> _cacheVTN = new Dictionary<IController, IEnumerable<VariableTreeNode>>();

		// stores list of supported function block variable info for no controller (lib cache)
		private IEnumerable<VariableTreeNode> _nullVTN = null;

		// initializer lock
		private object _initLock = new object();

		#endregion

		#region Construction/Disposition

		/// <summary>
		/// Constructor.
		/// </summary>
		public SystemFunctionBlocksCache()
		{
			// The handler stays attached until Dispose, so the service must outlive every
			// controller state change that should refresh the cache.
			ApplicationEventsSink appSink = ServiceManager.GetService<ApplicationEventsSink>();
			appSink.ControllerStateChanged += OnControllerStateChanged;
		}

		/// <summary>
		/// Destructor
		/// </summary>
		public void Dispose()
		{
			ApplicationEventsSink appSink = ServiceManager.GetService<ApplicationEventsSink>();
			appSink.ControllerStateChanged -= OnControllerStateChanged;
			
			lock (_initLock)
			{
				_cacheFBI.Clear();
				_cacheVTN.Clear();
				_nullFBI = null;
				_nullVTN = null;
			}
		}

		/// <summary>
		/// Handles controller state changes.
		/// </summary>
		private void OnControllerStateChanged(object sender, ConnectionStateChangeArgs e)
		{
			// Only the transition into LoggedOn fills the cache; any other change drops
			// per-controller entries while the library cache for no controller is kept.
			if (e.NewState == ConnectionState.LoggedOn && e.OldState != ConnectionState.LoggedOn)
			{
				IController controller = sender as IController;

				Initialize(controller);
			}
			else
			{
				lock (_initLock)
				{
					_cacheFBI.Clear();
					_cacheVTN.Clear();
				}
			}
		}

		/// <summary>
		/// Initializes cache with device loaded system function blocks
		/// in a background thread.
		/// </summary>
		private void Initialize(IController controller)
		{
			System.Threading.Thread thread = new System.Threading.Thread(
				new System.Threading.ThreadStart(
				delegate
				{
					// Background threads do not keep the process alive, so a slow native read
					// cannot block shutdown.
					System.Threading.Thread.CurrentThread.IsBackground = true;

					// log message that this thread has started initializing cache
					CancelableOperation.Progress.LogMessage(Localizable.StrLoadingIECFunctionBlocksCache);

					// Null output list means only the caches are filled; nothing is collected for
					// a caller.
					List<FunctionBlockInfo> blocks = null;
				
					// cache system function blocks for the connected controller
					GetSystemBlocks(ref blocks, controller);

					// cache libraries (without the controller)
					GetSystemBlocks(ref blocks, null);
				}
				));
			// The thread is not joined, so callers may reach the synchronous path first; the lock
			// makes whichever runs first build the entry and the other reuse it.
			thread.Start();
		}

		#endregion

		#region Functional

		/// <summary>
		/// Fills the tree nodes for a controller, or the library cache when controller is null,
		/// building the cache first if needed.
		/// </summary>
		public void GetSystemBlocks(List<VariableTreeNode> blocks, IController controller)
		{
			List<FunctionBlockInfo> fbi = null;
			GetSystemBlocks(ref fbi, controller);

			if (blocks != null)
			{
				lock (_initLock)
				{
					// A controller whose entry was cleared between the build and this lock adds
					// nothing rather than failing.
					if (controller != null)
					{
						IEnumerable<VariableTreeNode> first = null;
						if (_cacheVTN.TryGetValue(controller, out first))
							blocks.AddRange(first);
					}
					else
						blocks.AddRange(_nullVTN);
				}
			}
		}

		/// <summary>
		/// Matches the symbol case-insensitively; isFunction is true when the found block is not
		/// instanciable.
		/// </summary>
		public bool IsSystemBlock(string symbol, IController controller, out bool isFunction)
		{
			isFunction = false;

			// if the cache hasnt initialized still, do this synchronously for speed
			List<FunctionBlockInfo> fbi = null;
			// Builds the cache synchronously if the background thread has not done it yet.
			GetSystemBlocks(ref fbi, controller);

			lock (_initLock)
			{
				if (controller != null)
				{
					IEnumerable<FunctionBlockInfo> first = null;
					// The entry can be gone if a state change cleared it after the build above.
					if (!_cacheFBI.TryGetValue(controller, out first))
						return false;

					FunctionBlockInfo check = first.FirstOrDefault(b => string.Compare(b.DisplayName, symbol, true) == 0);
					if (check != null)
					{
						isFunction = !check.IsInstanciable;

						return true;
					}
					else
						return false;
				}
				else
				{
					FunctionBlockInfo check = _nullFBI.FirstOrDefault(b => string.Compare(b.DisplayName, symbol, true) == 0);
					if (check != null)
					{
						isFunction = !check.IsInstanciable;

						return true;
					}
					else
						return false;
				}
			}
		}

		/// <summary>
		/// Builds and caches block data under the lock when missing; otherwise appends the cached
		/// list to blocks when given. When it builds, blocks only receives entries that pass the
		/// controller filter.
		/// </summary>
		public void GetSystemBlocks(ref List<FunctionBlockInfo> blocks, IController controller)
		{
			// initializer of the locked function 
			IEnumerable<FunctionBlockInfo> initFBI = null;

			lock (_initLock)
			{
				// Null controller selects the library cache, which is empty only while _nullFBI is
				// null; a controller selects its dictionary entry.
				if (controller == null && _nullFBI == null || controller != null && !_cacheFBI.TryGetValue(controller, out initFBI))
				{
					// function block info
					List<FunctionBlockInfo> fbi = new List<FunctionBlockInfo>();

					// variable tree node info
					List<VariableTreeNode> vtn = new List<VariableTreeNode>();

					// get all system blocks
					uint nb = NativeAPI.DBReg.GetNbBlock(4095u);
					// The array is sized by the count call, so both calls must use the same mask.
					uint[] iTabBlock = new uint[nb];
					NativeAPI.DBReg.GetBlocks(4095u, iTabBlock);

					for (int iBlock = 0; iBlock < nb; ++iBlock)
					{
						uint iBlockId = iTabBlock[iBlock];

						// make token for freeing the native string buffer
						using (NativeAPI.DBReg.LockStringValueBuffer())
						{
							uint iCategory = 0;
							uint iTaskMask = 0;
							uint nbparam = 0;
							uint nboutput = 0;

							string name = System.Runtime.InteropServices.Marshal.PtrToStringUni(
								NativeAPI.DBReg.GetBlockDesc(iBlockId, ref iCategory, ref iTaskMask, ref nbparam, ref nboutput)
							);

							// check that this block is supported for the connected controller
							if (controller == null || ServiceManager.GetService<SupportedFunctionBlocksFilter>().SupportsIECFunction(controller, name))
							{
								// A second buffer token guards the library name string, which is
								// copied out before the token is released.
								using (NativeAPI.DBReg.LockStringValueBuffer())
								{
									string symbol = System.Runtime.InteropServices.Marshal.PtrToStringUni(
										NativeAPI.DBReg.GetBlockLibName(iBlockId)
									);

									// The raw library symbol is the fallback when lookup throws or
									// gives an empty name.
									string libName = symbol;

									try { libName = FunctionBlocks.GetLibName(symbol); }
									catch (Exception) { }
									
									if (string.IsNullOrEmpty(libName))
										libName = symbol;

									// Block id is passed twice; the category bits 4, 64 and 1024
									// each mark the block as instanciable when set.
									FunctionBlockInfo info = new FunctionBlockInfo(name, 
										symbol, 
										libName, 
										iBlockId, 
										iBlockId, 
										(int)nbparam, 
										(int)nboutput, 
										((iCategory & 4u) != 0) || ((iCategory & 64u) != 0) || ((iCategory & 1024u) != 0), 
										false, 
										0,
										0,
										false,
										false);

									fbi.Add(info);
									
									// no strucures included
									if (!info.IsStruct)
										vtn.Add(new VariableTreeNode(info, null, true));

									// optional output array
									if (blocks != null)
										blocks.Add(info);
								}
							}
						}
					}

					// The cache keeps the lists built here, so later callers share the same
					// instances.
					IEnumerable<FunctionBlockInfo> setFBI = fbi;
					IEnumerable<VariableTreeNode> setVTN = vtn;

					// cache for the controller
					if (controller != null)
					{
						_cacheFBI[controller] = setFBI;
						_cacheVTN[controller] = setVTN;
					}
					else
					{
						_nullFBI = setFBI;
						_nullVTN = setVTN;
					}
				}
				else
				{
					if (blocks != null)
						blocks.AddRange(controller != null ? initFBI : _nullFBI);
				}
			}
		}
		#endregion
	}
}
