/*
 * Hosts the application's pages as child controls of one hidden container and switches between
 * them, with the outgoing page hidden and the incoming page shown, enabled and given the polling
 * of visible panels. It also owns the overlays laid over pages: menus hidden by display age, a
 * message-box stack that disables everything else until the last box closes, a lazily built popup
 * keyboard, and an idle popup shown by a one-second timer once the mouse stays still long enough.
 * References and styles are queued while pages load and settled in one pass by ResolveReferences
 * and ApplyStyles; Clear undoes all of this state. Cross-thread callers are marshalled to the
 * creating thread through Invoke, and the async-provider list is double-buffered and rebuilt after
 * selection or panel changes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using Jalvador.HMI.Controls;
using Jalvador.TECP;
using System.Runtime.CompilerServices;
using System.Reflection;
using Timer = System.Windows.Forms.Timer;

namespace Jalvador.HMI.Support
{
	internal class PageManager : Control
	{
		private const int IdleTimerGranularity = 1000;
		/// <summary>
		/// Compared against the upper-cased mode, so "persistent" in any letter case selects it.
		/// </summary>
		private const string IdlePopupPersistentMode = "PERSISTENT";

		/// <summary>
		/// Managed ID of the thread that built the control, which NeedsInvoke compares against.
		/// </summary>
		private int m_MyThreadID = -1;

		private TVBFocusManager _focusManager;

		private List<Page> _pages = new List<Page>();
		private int _selectedIndex = -1;

		private Dictionary<string, Style> _styles = new Dictionary<string, Style>();
		private int _displayInfoMode;
		public readonly ControlMetadata Metadata;

		public bool BetaMode = false;
		/// <summary>
		/// Handler built once, so subscribers receive the same delegate instance each time and can
		/// remove it later.
		/// </summary>
		public readonly MouseEventHandler OnControl_MouseDown;

		/// <summary>
		/// One-element argument array holding the click delegate, passed to the reflected add and
		/// remove accessors; because the same delegate instance goes in every time, the remove call
		/// matches an earlier add.
		/// </summary>
		private object[] m_BtnClickHandlerArgs;
		/// <summary>
		/// Resolvables queued with their owners until ResolveReferences runs; null until the first
		/// one is queued and again after resolving.
		/// </summary>
		private List<KeyValuePair<ITGDResolvable, ComponentMetadata>> m_ToResolve;
		private bool m_HasResolved;
		private List<IAsyncEventsProvider> m_AsyncEventsProviders;
		/// <summary>
		/// Previous provider list, kept as a spare so the next rebuild can reuse it instead of
		/// allocating.
		/// </summary>
		private List<IAsyncEventsProvider> m_AsyncEventsProvidersCopy;
		/// <summary>
		/// Starts true so the first GetAsyncEventsProviders call builds the list.
		/// </summary>
		private bool m_UpdateAsyncEventProvidersList = true;
		private object m_AsyncEventsProvidersLock = new object();

		public bool HasResolved
		{
			// True from the end of ResolveReferences until the next Clear; while true,
			// AddResolvable resolves at once instead of queuing.
			get { return m_HasResolved; }
		}

		public GlobalPollRegistry GlobalPollRegistry { get; private set; }

		public PageManager( int displayInfoMode )
		{
			m_MyThreadID = Thread.CurrentThread.ManagedThreadId;
			this.Name = "PageManager";
			this.BackColor = System.Drawing.SystemColors.Control;
			// Starts hidden; pages and panels become visible on their own.
			this.Visible = false;

			_displayInfoMode = displayInfoMode;
			_focusManager = new TVBFocusManager();
			Metadata = new ControlMetadata( this, null );
			OnControl_MouseDown = new MouseEventHandler( OnControl_MouseDownHandler );
			m_BtnClickHandlerArgs = new object[] { (EventHandler)OnChildControl_Click };
			GlobalPollRegistry = new GlobalPollRegistry();

			// The idle-popup handlers are created once and stored so HookScreenSaverEvents can
			// remove exactly the instances it added.
			_idlePopupMouseMove = new MouseEventHandler((s,e) =>
			{
				if (!IdleIsPersistentMode())
				{
					// Some mice seem to send small deltas spontaneously, so we need to pull the screen saver when it's really moved

					Point nowMouse = Control.MousePosition;
					if (nowMouse.X != _lastScreenSaverMousePoint.X || nowMouse.Y != _lastScreenSaverMousePoint.Y)
					{
						this.HideScreenSaver(false);
						_lastScreenSaverMousePoint = nowMouse;

					}
				}
			});
			// When the idle popup hides itself, its handlers are removed so they do not fire for
			// later showings.
			_idlePopupClosed = new EventHandler((s,e) => { this.HookScreenSaverEvents((TVBPanel)s, false); });
			// Losing mouse capture hides the idle popup, unless the mode is persistent.
			_idlePopupMouseCaptureChanged = new EventHandler((s,e) => { this.HideScreenSaver(true); });
		}

		public Page SelectedPage
		{
			get
			{
				// A negative index means no page is selected, as after Clear.
				if (_selectedIndex < 0 || _pages.Count == 0)
				{
					return null;
				}
				return _pages[_selectedIndex];
			}
		}

		public int SelectedIndex
		{
			get { return _selectedIndex; }
			set
			{
				if (value != _selectedIndex)
				{
					// A page switch touches controls, so calls from other threads run through
					// Invoke on the creating thread; assigning the current index does nothing.
					if (InvokeRequired)
					{
						Invoke(s_SelectIndexDelegate, this, value);
					}
					else
					{
						SelectIndexCore(value);
					}
				}
			}
		}

		private delegate void SelectIndexDelegate(PageManager This, int index);
		/// <summary>
		/// Static delegate so each cross-thread assignment does not allocate a new one.
		/// </summary>
		private static SelectIndexDelegate s_SelectIndexDelegate = (This, index ) => This.SelectIndexCore(index);

		/// <summary>
		/// Runs the switch: leaves the old page, shows the new one, updates the index, notifies
		/// listeners, and then starts polling on the new page.
		/// </summary>
		private void SelectIndexCore(int value)
		{
			// Menus and the keyboard belong to the page being left, so they are dismissed first.
			ClosePopupKeyBoard();
			HideYoungerMenus(0);
			Page cur = SelectedPage;
			if (cur != null)
			{
				cur.PreviewDeSelected();
				// Takes focus onto the container so no control on the departing page keeps it.
				this.Focus();
			}
			if (value >= 0 && value < _pages.Count)
			{
				Page p = _pages[value];
				p.PreviewSelected();
				p.Visible = true;

				// While message boxes are open the new page starts disabled and is recorded, so
				// HideMessagePanel re-enables it when the last box closes.
				if (this._modalMessagesVisible != null && this._modalMessagesVisible.Count > 0)
				{
					p.Enabled = false;
					if (this._modalControlsToEnableMemo == null)
					{
						this._modalControlsToEnableMemo = new List<Control>();
					}
					if (!this._modalControlsToEnableMemo.Contains(p))
					{
						this._modalControlsToEnableMemo.Add(p);
					}
				}
				else
				{
					p.Enabled = true;
				}
			}

			// _selectedIndex has not been updated yet, so SelectedPage is still the old page here
			// and this hides it after the new one became visible.
			if (SelectedPage != null)
			{
				SelectedPage.Visible = false;
			}
			_selectedIndex = value;
			
			// Selection changes which controls provide async events, so the cached list is rebuilt
			// on the next request.
			this.m_UpdateAsyncEventProvidersList = true;

			// Compares page objects, not indexes: listeners and OnDeSelected run only when a
			// different page results.
			if (!object.ReferenceEquals(cur, SelectedPage))
			{
				if (cur != null)
					cur.OnDeSelected();

				if (this.SelectionChanged != null)
				{
					this.SelectionChanged(this, EventArgs.Empty);
				}
            }
			if (SelectedPage != null)
			{
				// Visible TVBPanel overlays are polled as part of the new page, so their poll
				// objects are attached before OnSelected.
				foreach (Control c in this.Controls)
				{
					TVBPanel panel = c as TVBPanel;
					if(panel != null)
					{
						if(Utilities.IsWindowVisible(c))
						{
							SelectedPage.AddDataPolling(ControlMetadata.GetMetadata(panel).EnumPollObjects(true));
						}
					}
				}
				SelectedPage.OnSelected();
			}
		}


		/// <summary>
		/// Occurs when the current selection is changed.
		/// </summary>
		public event EventHandler SelectionChanged;

		/// <summary>
		/// Adds a new Page to the collection of pages.
		/// </summary>
		/// <param name="pageTitle">The title of the page to be added.</param>
		/// <param name="pageID">The pageID of the page to be added.</param>
		/// <returns>The page that was added.</returns>
		public Page Add(string pageTitle, string pageID, Dictionary<Type, List<PropSetter>> defaults)
		{
			// Page numbers are 1-based and follow insertion order: the third page added gets 3.
			// Each page is added both as a child control and to _pages.
			Page p = new Page(pageTitle, pageID, (ushort)(_pages.Count+1), defaults, this);
			this.Controls.Add(p);
			_pages.Add(p);
			return p;
		}

		public Page GetPage(string name, int start, int length)
		{
			int ix = GetPageIndex(name, start, length);
			if (ix >= 0)
			{
				return _pages[ix];
			}
			return null;
		}

		public Page GetFirstPage()
		{
			if (_pages.Count > 0)
			{
				return _pages[0];
			}
			return null;
		}

		/// <summary>
		/// Finds a page whose PageID equals, ignoring case, the slice of name from start with
		/// length characters; length -1 means the whole name. Example: name "xMAINy", start 1,
		/// length 4 matches the PageID "Main". Null or empty name gives -1.
		/// </summary>
		public int GetPageIndex(string name, int start = 0, int length = -1)
		{
			if (String.IsNullOrEmpty(name))
			{
				return -1;
			}
			int cnt = length;
			if (length == -1)
			{
				cnt = name.Length;
			}
			for (int i = 0; i < _pages.Count; i++)
			{
				// Only IDs exactly as long as the slice are compared, so a prefix never matches.
				if (cnt == _pages[i].PageID.Length)
				{
					int r = string.Compare(_pages[i].PageID, 0, name, start, cnt, StringComparison.OrdinalIgnoreCase);
					if (r == 0)
					{
						return i;
					}
				}
			}
			return -1;
		}

		public void SelectByName(string name)
		{
			int pageIx = GetPageIndex(name, 0, name.Length);
			if (pageIx < 0)
			{
				// A missing page raises an error rather than leaving the selection unchanged.
				throw new TGDRuntimeException(this, "Unable to find page {0}", name);
			}
			if (pageIx >= 0)
			{
				this.SelectedIndex = pageIx;
			}
		}



		public delegate void ClearPageAction(string pageName);

		/// <summary>
		/// A clear's progress callback, called as each page or control is taken down; it answers
		/// whether nothing is left to take down, after which the clear reports no more progress.
		/// </summary>
		public delegate bool ClearPageProgress(string pageName);

		/// <summary>
		/// Clear, reporting each page taken down until the callback answers that none is left.
		/// </summary>
		public void Clear(ClearPageProgress onPageClear, bool stopWhenAllDown = true)
		{
			bool allDown = false;
			// Forwards each taken-down name to the callback until it answers true; after that,
			// with stopWhenAllDown, later names are not reported.
			Clear(delegate(string pageName) {
				if (onPageClear != null && !(allDown && stopWhenAllDown))
					allDown = onPageClear(pageName);
			});
		}

		/// <summary>
		/// The pages and other controls a clear has still to take down (all but the popup
		/// keyboard, which survives it).
		/// </summary>
		public List<Control> DownNodes
		{
			get
			{
				// Returns a fresh snapshot list, so callers may count or iterate it while Clear
				// removes controls.
				var nodes = new List<Control>();
				foreach (Control c in this.Controls)
					if (_popupKeyboard == null || !_popupKeyboard.IsInstanceOrChild(c))
						nodes.Add(c);
				return nodes;
			}
		}

		/// <summary>
		/// Resets the manager for a new load: idle popup, disabled-control counts, focus, keyboard,
		/// selection and metadata are reset first, then every child control except the popup
		/// keyboard is removed and disposed, and finally the registries and caches are emptied.
		/// </summary>
		public void Clear(ClearPageAction onPageClear)
		{
			this.HideScreenSaver(false);
			this.SetIdlePopup(null, 0, null);

			if (m_DisabledChildren != null)
				m_DisabledChildren.Clear();

			_focusManager.Clear();

			this.ClosePopupKeyBoard();
			this._selectedIndex = -1;
			this.Metadata.Clear();

			// Removing at i shifts the next control into slot i, so i only advances past controls
			// that are kept, which are the popup keyboard and its children.
			int i = 0;
			while (i < this.Controls.Count)
			{
				Page page = this.Controls[i] as Page;
				if (page != null)
				{
					this.Controls.Remove(page);
					page.Dispose();
					if (onPageClear != null)
					{
						string pageName = page.Name;
						if (!string.IsNullOrEmpty(pageName))
						{
							// Reports the text between the first ']' and the last '.'. Example:
							// "[x]Main.page" gives idx1 2 and idx2 7, so Substring(3, 4) is
							// "Main"; "Main.page" has idx1 -1 and gives Substring(0, 4), also
							// "Main".
							int idx1 = pageName.IndexOf(']');
							int idx2 = pageName.LastIndexOf('.');
							if (idx1 > 0 || idx2 > idx1)
							{
								pageName = pageName.Substring(idx1 + 1, (idx2 > 0 ? idx2 : pageName.Length) - idx1 - 1);
							}
						}
						onPageClear(pageName);
					}
					continue;
				}

				if (_popupKeyboard == null || !_popupKeyboard.IsInstanceOrChild(this.Controls[i]))
				{
					Control other = this.Controls[i];
					this.Controls.Remove(other);
					other.Dispose();
					if (onPageClear != null)
					{
						string pageName = other.Name;
						onPageClear(pageName);
					}
					continue;
				}

				++i;
			}
			if (this._modalMessagesVisible != null)
			{
				this._modalMessagesVisible.Clear();
			}

			if (this._modalControlsToEnableMemo != null)
			{
				this._modalControlsToEnableMemo.Clear();
			}

			_pages.Clear();
			_styles.Clear();
			m_HasResolved = false;
			if (m_ToResolve != null)
			{
				m_ToResolve.Clear();
			}
			GlobalPollRegistry.Clear();

			// Caches are emptied and a collection forced after all controls were disposed, so
			// memory from the old pages is released before the next load.
			ProblemReport.AssertNoUI();
			ObjectFactory.ClearObjectCache();
			CanvasCache.ClearCache();
			System.GC.Collect();
		}

		public TVBFocusManager FocusManager
		{
			get { return _focusManager; }
		}

		private Size m_fixedSize;
		public Size FixedSize
		{
			get
			{
				return m_fixedSize;
			}
			set
			{
				if (m_fixedSize != value)
				{
					m_fixedSize = value;
					// An empty size is stored but does not resize the control.
					if (!m_fixedSize.IsEmpty)
					{
						this.Size = m_fixedSize;
					}
				}
			}
		}
		
		bool m_KeypadOpened = false;
		internal bool IsKeypadOpened
		{
			get
			{
				return this.m_KeypadOpened;
			}
			set
			{
				// The event fires only on a real change, so repeated opens or closes raise it
				// once.
				if (this.m_KeypadOpened != value)
				{
					this.m_KeypadOpened = value;
					if (this.IsKeypadOpenedChanged != null)
					{
						this.IsKeypadOpenedChanged(this, EventArgs.Empty);
					}
				}
			}
		}
		internal event EventHandler IsKeypadOpenedChanged;

		private TVBVirtKeyBoard _popupKeyboard;
		internal List<PropSetter> PopupKeyboardDefaultPropertySetters;
		public void ClosePopupKeyBoard()
		{
			// A disposed keyboard is skipped; the field is nulled by OnPopupKeyboardDisposed and
			// the next PopupKeyboard access recreates it.
			if (_popupKeyboard != null && !_popupKeyboard.IsDisposed)
			{
				_popupKeyboard.Visible = false;
				IsKeypadOpened = false;
			}
		}

		private void OnPopupKeyboardClosed(object sender, EventArgs args)
		{
			this.ClosePopupKeyBoard();
		}

		private void OnPopupKeyboardOpened(object sender, EventArgs args)
		{
			this.IsKeypadOpened = true;
		}

		private void OnPopupKeyboardDisposed(object sender, EventArgs args)
		{
			this._popupKeyboard = null;
		}

		public int DisplayInfoMode
		{
			get
			{
				return _displayInfoMode;
			}
		}

		/// <summary>
		/// Null or unknown IDs both give null; lookups are exact-key in the dictionary.
		/// </summary>
		public Style GetStyle(string styleID)
		{
			if (styleID == null)
			{
				return null;
			}
			if (_styles != null)
			{
				if (_styles.ContainsKey(styleID))
				{
					return _styles[styleID];
				}
			}
			return null;
		}

		internal void AddStyles(Style style)
		{
			if (style != null)
			{
				// A later style with the same name replaces the earlier one.
				_styles[style.Name] = style;
			}
		}

		public void AddResolvable(ITGDResolvable resolvable, ComponentMetadata owner)
		{
			// After ResolveReferences has run, late arrivals are resolved at once against their
			// owner's page.
			if (m_HasResolved)
			{
				resolvable.Resolve(owner.Page, owner);
			}
			else
			{
				if (m_ToResolve == null)
				{
					m_ToResolve = new List<KeyValuePair<ITGDResolvable, ComponentMetadata>>(32);
				}
				m_ToResolve.Add(new KeyValuePair<ITGDResolvable, ComponentMetadata>(resolvable, owner));
			}
		}

		/// <summary>
		/// Accepts a single resolvable or any nesting of collections of them; strings are left out
		/// because they enumerate as chars. An object that is both a collection and a resolvable is
		/// handled both ways.
		/// </summary>
		public void AddResolvable(object resolvable, ComponentMetadata owner)
		{
			System.Collections.IEnumerable enumerable = resolvable as System.Collections.IEnumerable;
			if(enumerable != null && !(enumerable is IEnumerable<char>))
			{
				foreach(object res in enumerable)
				{
					this.AddResolvable(res, owner);
				}
			}

			ITGDResolvable r = resolvable as ITGDResolvable;
			if (r != null)
			{
				this.AddResolvable(r, owner);
			}
		}

		internal delegate bool UpdateProgressDelegate(int percentage);

		/// <summary>
		/// Resolves each page first, so page-level styles exist before queued children resolve,
		/// then the queued resolvables in queue order. Progress is reported in whole percent of
		/// pages plus queued items: with 4 pages and 6 items each step adds 10, and update is
		/// called only when the percent rises.
		/// </summary>
		internal void ResolveReferences(UpdateProgressDelegate update)
		{
			int total = _pages.Count + (m_ToResolve == null ? 0 : m_ToResolve.Count);
			int percentage = 0;
			if (total > 0)
			{
				// Reports 0 once at the start, and only if there is work.
				update(percentage);
			}

			TelteRix.WriteLine("Resolving {0} references...", total);
			int count = 0;
			// Resolve the pages' containers to have their styles resolved before to resolve their children
			foreach (Page page in _pages)
			{
				if (page.Metadata != null)
				{
					page.ProcessPostponedValues();
					page.Metadata.Resolve(page); // Resolve page children controls

					if (total > 0)
					{
						int percent = ((++count) * 100) / total;
						if (percent > percentage)
						{
							percentage = percent;
							if (!update(percent))
							{
								// A false answer from update leaves only the current loop.
								break;
							}
						}
					}
				}
			}

			if (m_ToResolve != null)
			{
				for (int i = 0; i < m_ToResolve.Count; i++)
				{
					KeyValuePair<ITGDResolvable, ComponentMetadata> kvp = m_ToResolve[i];
					ComponentMetadata meta = kvp.Value;
					kvp.Key.Resolve(meta.Page, meta);

					if (total > 0)
					{
						int percent = ((++count) * 100) / total;
						if (percent > percentage)
						{
							percentage = percent;
							if (!update(percent))
							{
								break;
							}
						}
					}
				}
				// The queue is dropped even when some items were skipped, and HasResolved becomes
				// true below.
				m_ToResolve.Clear();
				m_ToResolve = null;
			}

			m_HasResolved = true;
		}

		internal void ApplyStyles()
		{
			foreach (Page page in _pages)
			{
				try
				{
					if (page.StyleProvider == null)
					{
						// Pages without a provider get one bound to their own
						// StyleProviderDelegate.
						page.SetStyleProvider2(new StyleProviderDelegate2(page.StyleProviderDelegate));
					}
					if (page.Metadata.m_Children != null)
					{
						foreach (ControlMetadata child in page.Metadata.m_Children)
						{
							IStylable stylableChild = child.Control as IStylable;
							// Delegate equality compares target and method, so a child is updated
							// only when its provider is not already this page's delegate.
							if (stylableChild != null && stylableChild.StyleProvider != new StyleProviderDelegate2(page.StyleProviderDelegate))
							{
								child.SetStyleProvider(new StyleProviderDelegate2(page.StyleProviderDelegate));
							}
						}
					}
				}
				catch (TGDRuntimeException exc)
				{
					// A style failure on one page is logged and the remaining pages are still
					// styled.
					ProblemReport.AddMsgAndLog(exc.SourceObject, exc.Message);
				}
				
			}
		}


		public bool HasPage(string name)
		{
			return this.GetPageIndex(name, 0, name.Length) >= 0;
		}

		/// <summary>
		/// Makes the keyboard in case it is not created yet
		/// </summary>
		public TVBVirtKeyBoard PopupKeyboard
		{
			get
			{
				// Built on the creating thread through Invoke, which needs the container's handle
				// to exist.
				if (_popupKeyboard == null)
				{
					this.Invoke(new GenericDelegate(() =>
					{
						_popupKeyboard = new TVBVirtKeyBoard();
						_popupKeyboard.Visible = false;
						_popupKeyboard.Closed += new EventHandler(this.OnPopupKeyboardClosed);
						_popupKeyboard.Opened += new EventHandler(this.OnPopupKeyboardOpened);
						// Disposal nulls the field, so a disposed keyboard is replaced on the next
						// access.
						_popupKeyboard.Disposed += new EventHandler(this.OnPopupKeyboardDisposed);

						this.Controls.Add(_popupKeyboard);
					}));
				}
				return _popupKeyboard;
			}
		}

		private Dictionary<Control, int> m_DisabledChildren = null;
		/// <summary>
		/// Counts how many times a control was disabled; it comes back enabled only when
		/// EnableChild has been called as often. Example: disabled twice and enabled once, it stays
		/// disabled with a count of 1.
		/// </summary>
		private void DisableChild(Control c)
		{
			if (m_DisabledChildren == null)
				m_DisabledChildren = new Dictionary<Control, int>();

			int cnt = 0;
			if (m_DisabledChildren.ContainsKey(c))
				cnt = m_DisabledChildren[c];
			m_DisabledChildren[c] = (++cnt);
			c.Enabled = false;
		}

		private void EnableChild(Control c)
		{
			if (m_DisabledChildren != null)
			{
				if (m_DisabledChildren.ContainsKey(c))
				{
					int cnt = m_DisabledChildren[c];
					--cnt;
					if (cnt == 0)
					{
						c.Enabled = true;
						m_DisabledChildren.Remove(c);
					}
					else
						this.m_DisabledChildren[c] = cnt;

				}
			}
		}

		EventInfo m_lastEventInfo;
		/// <summary>
		/// A click on any subscribed control closes all open menus, unless its Click handlers
		/// include one that opens a Menu popup.
		/// </summary>
		void OnChildControl_Click(object sender, EventArgs e)
		{
			
			Control c1 = sender as Control;
			
			bool isopen = false;
			ControlMetadata meta = ControlMetadata.GetMetadata(c1);
			if (meta != null)
			{
				EventData d = ComponentMetadata.GetEvent(c1, "Click");
				if (d != null)
				{
					foreach (EventHandlerBase h in d.Handlers)
					{
						OpenPopupEventHandler poph = h as OpenPopupEventHandler;
						if (poph != null)
						{
							if (poph.m_Mode == TVBPanel.PanelBehavior.Menu)
							{
								isopen = true;
								break;
							}
						}
					}
				}
				if (!isopen)
					HideYoungerMenus(0);
			}
		}

		/// <summary>
		/// Walks root and all descendants through reflection, removing and, when sbscribe is true,
		/// re-adding OnChildControl_Click on each one that exposes a Click event.
		/// </summary>
		public void SubscribeButtonClick(Control root, bool sbscribe)
		{
			
			EventInfo evt = null;
			// The Click event info is cached by declaring type and reused while that type repeats.
			// Removing before adding keeps one subscription when called twice.
			if (m_lastEventInfo == null || !object.ReferenceEquals(m_lastEventInfo.DeclaringType, root.GetType()))
			{
				evt = ComponentMetadata.GetEvents(root.GetType()).Get("Click");
				if (evt != null)
					m_lastEventInfo = evt;
			}
			else
			{
				evt = m_lastEventInfo;
			}
			if (evt != null)
			{
				evt.GetRemoveMethod().Invoke(root, m_BtnClickHandlerArgs);
				if (sbscribe)
					evt.GetAddMethod().Invoke(root, m_BtnClickHandlerArgs);
			}
			foreach (Control c in root.Controls)
			{
				this.SubscribeButtonClick(c, sbscribe);
			}
		}



		/// <summary>
		/// Finds the menu the click belongs to by climbing TVBPanel parents to the first Menu
		/// panel, and passes its TimeDisplayed to HideYoungerMenus, so that menu and older ones
		/// stay open. Outside any menu the time is 0, which closes every menu.
		/// </summary>
		void OnControl_MouseDownHandler(object sender, MouseEventArgs e)
		{
			Control target = sender as Control;
			TVBPanel menu = sender as TVBPanel;
			if (menu == null || menu.Behavior != TVBPanel.PanelBehavior.Menu)
			{
				menu = Utilities.GetParent<TVBPanel>(target);
				while (menu != null && menu.Behavior != TVBPanel.PanelBehavior.Menu)
				{
					target = menu;
					menu = Utilities.GetParent<TVBPanel>(target);
				}
			}
			int menu_time = 0;
			if (menu != null)
			{
				PanelBehaviour b = ControlMetadata.GetBehavior<PanelBehaviour>(menu);
				if (b != null)
					menu_time = b.TimeDisplayed;
			}
			HideYoungerMenus(menu_time);
		}

		/// <summary>
		/// Hides visible Menu panels shown later than time. Example: menus A with TimeDisplayed 100
		/// and B with 200; a click inside A gives time 100, so B (200 - 100 &gt; 0) closes and A
		/// stays. Time 0 hides all of them.
		/// </summary>
		private void HideYoungerMenus(int time)
		{
			foreach (object ctrl in this.Controls)
			{
				TVBPanel win1 = ctrl as TVBPanel;
				if (win1 != null)
				{
					if (Utilities.IsWindowVisible(win1))
					{
						if (win1.Behavior == TVBPanel.PanelBehavior.Menu)
						{
							PanelBehaviour b = ControlMetadata.GetBehavior<PanelBehaviour>(win1);
							if (b != null)
							{
								if (time == 0 || b.TimeDisplayed - time > 0)
								{
									win1.Visible = false;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Stack of open message boxes; the last entry is the topmost.
		/// </summary>
		private List<TVBPanel> _modalMessagesVisible = null;
		/// <summary>
		/// Controls disabled by a message box, re-enabled together when the stack empties.
		/// </summary>
		private List<Control> _modalControlsToEnableMemo = null;
		
		internal void ShowMessagePanel(TVBPanel panel)
		{
			if (this._modalMessagesVisible == null)
			{
				this._modalMessagesVisible = new List<TVBPanel>(4);
			}
			if (!this._modalMessagesVisible.Contains(panel))
			{
				this._modalMessagesVisible.Add(panel);
			}
			else if (!object.ReferenceEquals(this._modalMessagesVisible[this._modalMessagesVisible.Count - 1], panel))
			{
				this._modalMessagesVisible.Remove(panel);
				this._modalMessagesVisible.Add(panel);
			}
			panel.Behavior = TVBPanel.PanelBehavior.MessageBox;
			// Child index 0 places the panel in front of its siblings.
			panel.Parent.Controls.SetChildIndex(panel, 0);
			panel.Enabled = true;
			panel.Visible = true;
			HideYoungerMenus(0);

			// remember all visible controls and enabled controls
			// except for the popup keyboard and the message panel
			// and disable them
			foreach (Control ctrl in this.Controls)
			{
				if (!object.ReferenceEquals(ctrl, panel))
				{
					if (!ReferenceEquals(ctrl, this._popupKeyboard))
					{
						// Controls for which ProblemReport.IsBtn answers true stay usable under a
						// message box.
						if (!ProblemReport.IsBtn(ctrl))
						{
							if (Utilities.IsWindowVisible(ctrl))
							{
								if (ctrl.Enabled)
								{
									if (this._modalControlsToEnableMemo == null)
									{
										this._modalControlsToEnableMemo = new List<Control>();
									}
									if (!this._modalControlsToEnableMemo.Contains(ctrl))
									{
										this._modalControlsToEnableMemo.Add(ctrl);
									}
									ctrl.Enabled = false;
								}
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Removes the panel from the stack; if boxes remain, the new top one is brought to the
		/// front and enabled, otherwise every remembered control is re-enabled.
		/// </summary>
		internal void HideMessagePanel(TVBPanel panel)
		{
			if (this._modalMessagesVisible != null)
			{
				if (this._modalMessagesVisible.Contains(panel))
				{
					if (this._modalMessagesVisible.Contains(panel))
					{
						this._modalMessagesVisible.Remove(panel);
						panel.Visible = false;
					}
					if (this._modalMessagesVisible.Count > 0)
					{
						TVBPanel otherPanel = this._modalMessagesVisible[this._modalMessagesVisible.Count - 1];
						panel.Parent.Controls.SetChildIndex(otherPanel, 0);
						otherPanel.Enabled = true;
					}
					else
					{
						if (this._modalControlsToEnableMemo != null && this._modalControlsToEnableMemo.Count > 0)
						{
							foreach (Control ctrl in this._modalControlsToEnableMemo)
							{
								ctrl.Enabled = true;
							}
							this._modalControlsToEnableMemo.Clear();
						}
					}
				}
			}
		}

		/// <summary>
		/// Metadata of floating panels registered with the manager; locked because it is read and
		/// changed from more than one thread.
		/// </summary>
		private List<ControlMetadata> m_Panels = new List<ControlMetadata>();

		/// <summary>
		/// Called by TVBPanel when it is initialized
		/// </summary>
		internal void AddPanel(TVBPanel panel)
		{
			ControlMetadata meta = ControlMetadata.GetMetadata(panel);
			bool changed = false;
			lock (m_Panels)
			{
				if (!m_Panels.Contains(meta))
				{
					m_Panels.Add(meta);
					changed = true;
				}
			}

			if (changed)
			{
				// The parent is set before the ParentChanged subscription, so this assignment does
				// not remove the panel again.
				meta.Control.Parent = this;
				meta.Control.ParentChanged += new EventHandler(this.OnPanelRemoved);
				this.m_UpdateAsyncEventProvidersList = true;
			}
		}

		/// <summary>
		/// Called by TVBPanel when its Parent == null
		/// </summary>
		void OnPanelRemoved(object sender, EventArgs e)
		{
			TVBPanel panel = sender as TVBPanel;
			if (panel != null)
			{
				ControlMetadata meta = ControlMetadata.GetMetadata(panel);
				bool changed = false;
				lock (m_Panels)
				{
					if (m_Panels.Contains(meta))
					{
						m_Panels.Remove(meta);
						changed = true;
					}
				}
				panel.ParentChanged -= new EventHandler(OnPanelRemoved);
				if (changed)
				{
					this.m_UpdateAsyncEventProvidersList = true;
				}
			}
		}

		public bool HasPanel(TVBPanel panel)
		{
			ControlMetadata meta = ControlMetadata.GetMetadata(panel);
			return m_Panels.Contains(meta);
		}

		public int m_UpdateSessionId = 0;

		/// <summary>
		/// Pushes bound source values into controls for the selected page and the registered
		/// panels, but only when the call belongs to the selected page's poll registry. Every call
		/// takes a new session ID, which is passed down through the recursive update.
		/// </summary>
		internal void BindingsSourceToControl(PollRegistry currentRegistry, ref bool cancelFlag)
		{
			this.m_UpdateSessionId++;

			Page currentPage = this.SelectedPage;
			if (currentPage == null || currentPage.m_PollRegistry != currentRegistry)
			{
				return;
			}

			if (currentPage != null)
			{
				currentPage.Metadata.BindingsSourceToControlRecursive(m_UpdateSessionId, ref cancelFlag);
			}

			lock (m_Panels)
			{
				if (m_Panels.Count > 0)
				{
					// Count is read again on each pass because the list may change while the lock
					// is released.
					for (int i = 0; i < m_Panels.Count; i++)
					{
						if (cancelFlag)
							break;
						ControlMetadata meta = m_Panels[i];

						try
						{
							// The lock is released around each panel's update, so AddPanel and
							// OnPanelRemoved are not blocked meanwhile; finally re-enters it so
							// the enclosing lock statement exits balanced.
							Monitor.Exit(m_Panels);
							meta.BindingsSourceToControlRecursive(m_UpdateSessionId, ref cancelFlag);
						}
						finally
						{
							Monitor.Enter(m_Panels);
						}

					}
				}
			}



		}



		#region IDLE POPUPS

		private Timer _timerIdlePopupTimer;
		private string _idlePopupName = null;
		private int _idlePopupTimeMilliseconds = 0;
		private string _idlePopupMode = null;
		private MouseEventHandler _idlePopupMouseMove;
		private EventHandler _idlePopupClosed;
		private EventHandler _idlePopupMouseCaptureChanged;
		private OpenPopupEventHandler _openIdlePopupHandler;
		private int _idleStart;


		public string IdlePopupName
		{
			get { return this._idlePopupName; }
		}

		public int IdlePopupTimeMilliseconds
		{
			get { return this._idlePopupTimeMilliseconds; }
		}

		public string IdlePopupMode
		{
			get { return this._idlePopupMode; }
		}

		/// <summary>
		/// Sets up or turns off the idle popup: an empty name or a non-positive time stops the
		/// timer. Each call restarts the idle period from the current tick count and mouse
		/// position.
		/// </summary>
		internal void SetIdlePopup(string popupName, int popupTimeMilliseconds, string popupMode)
		{
			this._idlePopupTimeMilliseconds = popupTimeMilliseconds;
			_idleStart = Environment.TickCount;
			_lastScreenSaverMousePoint = Control.MousePosition;
			this._idlePopupMode = popupMode;
			if (!String.IsNullOrEmpty(popupMode))
			{
				this._idlePopupMode = this._idlePopupMode.ToUpper();
			}

			if (String.IsNullOrEmpty(popupName) || popupTimeMilliseconds <= 0)
			{
				if (this._timerIdlePopupTimer != null)
				{
					this._timerIdlePopupTimer.Enabled = false;
				}
				_openIdlePopupHandler = null;
				this._idlePopupName = popupName;
				return;
			}
			if (this._timerIdlePopupTimer == null)
			{
				this._timerIdlePopupTimer = new Timer();
				this._timerIdlePopupTimer.Tick += new EventHandler(OnDisplayScreenSaver);
			}
			this._timerIdlePopupTimer.Enabled = false;
			this._timerIdlePopupTimer.Interval = IdleTimerGranularity;
			// The open-popup handler is rebuilt only for a new name or when none exists, and needs
			// a selected page; with no page selected the name is stored, the handler stays null
			// and ticks never show a popup.
			if (this._idlePopupName != popupName || this._openIdlePopupHandler == null)
			{
				if (!String.IsNullOrEmpty(popupName) && this.SelectedIndex >= 0)
				{
					try
					{
						_openIdlePopupHandler = OpenPopupEventHandler.FromString(popupName, 0,
							TVBPanel.PanelBehavior.MessageBox, ControlMetadata.GetMetadata(this.SelectedPage), 0);
					}
					catch
					{
						// A failed build leaves no handler behind before the error reaches the
						// caller.
						_openIdlePopupHandler = null;
						throw;
					}
				}
				this._idlePopupName = popupName;
			}
			this._timerIdlePopupTimer.Enabled = true;
		}

		/// <summary>
		/// Runs once per second. While no idle popup is showing, a moved mouse restarts the idle
		/// period; a still mouse lets it run until it reaches the configured time. Example: at
		/// 60000 ms and a still mouse, the popup opens on roughly the sixtieth tick.
		/// </summary>
		private void OnDisplayScreenSaver(object sender, EventArgs e)
		{
			Timer t = sender as Timer;
			if (t != null)
			{
				if ((_screenSaverDisplayed == null) || (!_screenSaverDisplayed.Visible))
				{
					Point nowMouse = Control.MousePosition;
					if (nowMouse.X == _lastScreenSaverMousePoint.X && nowMouse.Y == _lastScreenSaverMousePoint.Y)
					{
						int now = Environment.TickCount;
						if (now - _idleStart >= _idlePopupTimeMilliseconds
							&& _openIdlePopupHandler != null && SelectedIndex >= 0)
						{
							try
							{
								_lastScreenSaverMousePoint = Control.MousePosition;
								_openIdlePopupHandler.handleEvent(SelectedPage, e);
								TVBPanel ssPanel = _openIdlePopupHandler.Panel;
								// A different panel was opened, so the previous one is hidden and
								// unhooked first.
								if (!object.ReferenceEquals(ssPanel, _screenSaverDisplayed))
								{
									this.HideScreenSaver(false);
								}
								if (ssPanel != null && ssPanel.Visible)
								{
									// As soon as the screen saver is displayed we need to make sure it does not include any 
									// mouse hovering or active effect in its image, so we pass it all the mouse input.
									if (!IdleIsPersistentMode())
									{
										ssPanel.Capture = true;
									}
									HookScreenSaverEvents(ssPanel, true);
									_screenSaverDisplayed = ssPanel;
								}
							}
							catch (Exception exc)
							{
								TelteRix.WriteLine("ScreenSaver failed: {0}", exc.Message);
							}
						}
					}
					else
					{
						_lastScreenSaverMousePoint = nowMouse;
						_idleStart = Environment.TickCount;
					}
				}
			}
		}

		Point _lastScreenSaverMousePoint = Point.Empty;

		/// <summary>
		/// Handlers are removed before being added, so repeated hooking never subscribes twice.
		/// </summary>
		void HookScreenSaverEvents(TVBPanel ssPanel, bool hook)
		{
			ssPanel.MouseMove -= this._idlePopupMouseMove;
			ssPanel.OnHide -= this._idlePopupClosed;
			ssPanel.MouseCaptureChanged -= this._idlePopupMouseCaptureChanged;
			if (hook)
			{
				ssPanel.MouseCaptureChanged += this._idlePopupMouseCaptureChanged;
				ssPanel.OnHide += this._idlePopupClosed;
				ssPanel.MouseMove += this._idlePopupMouseMove;
			}
		}

		public IntPtr GetScreenSaverHandle()
		{
			IntPtr result = IntPtr.Zero;
			if (this._screenSaverDisplayed != null)
				result = this._screenSaverDisplayed.Handle;

			return result;
		}

		TVBPanel _screenSaverDisplayed = null;

		/// <summary>
		/// With ifAllowed false the popup is always hidden; with true a persistent popup stays.
		/// Hiding restarts the idle period so the popup does not return on the next tick.
		/// </summary>
		public bool HideScreenSaver(bool ifAllowed)
		{
			TVBPanel ss = _screenSaverDisplayed;

			if (ss != null && (!ifAllowed || !IdleIsPersistentMode()))
			{
				_screenSaverDisplayed = null;
				HookScreenSaverEvents(ss, false);
				ss.Capture = false; // Restore capture
				ss.Visible = false;
				_idleStart = Environment.TickCount;
				return true;
			}

			return false;
		}

		bool IdleIsPersistentMode()
		{
			return !String.IsNullOrEmpty(_idlePopupMode) && _idlePopupMode == IdlePopupPersistentMode;
		}

		#endregion


		#region ASYNC MANAGER

		internal IEnumerable<Page> spyPages
		{
			get
			{
				return _pages;
			}
		}
		internal Page spyPageByIndex(int index)
		{
			if (index < 0 || index >= this._pages.Count)
			{
				return null;
			}
			return this._pages[index];
		}

		


		/// <summary>
		/// True when called from a thread other than the one that constructed the manager.
		/// </summary>
		public bool NeedsInvoke
		{
			get
			{
				return (m_MyThreadID != Thread.CurrentThread.ManagedThreadId);
			}
		}

		private delegate void FindAsyncEventsProviderDelegate(Control ctrl, List<IAsyncEventsProvider> list);

		private static void FindAsyncEventsProviders(Control ctrl, List<IAsyncEventsProvider> list)
		{
			if (ctrl != null)
			{
				IAsyncEventsProvider p = ctrl as IAsyncEventsProvider;
				if (p != null)
				{
					list.Add(p);
				}
				foreach (Control c in ctrl.Controls)
				{
					FindAsyncEventsProviders(c, list);
				}
			}
		}

		/// <summary>
		/// Returns the cached providers of the selected page's control tree and of the registered
		/// panels; the list is rebuilt only after a selection or panel change. The new list
		/// replaces the old one under the lock, and the old one becomes the spare that the next
		/// rebuild clears and refills.
		/// </summary>
		public IEnumerable<IAsyncEventsProvider> GetAsyncEventsProviders()
		{
			if (this.m_UpdateAsyncEventProvidersList)
			{
				this.m_UpdateAsyncEventProvidersList = false;
				List<IAsyncEventsProvider> lst;

				lock (this.m_AsyncEventsProvidersLock)
				{
					lst = this.m_AsyncEventsProvidersCopy;
					this.m_AsyncEventsProvidersCopy = null;
					if (lst == null)
					{
						lst = new List<IAsyncEventsProvider>();
					}
					else
						lst.Clear();
				}
				Page cur = this.SelectedPage;
				if (cur != null)
				{
					if (this.InvokeRequired)
						this.Invoke(new FindAsyncEventsProviderDelegate(PageManager.FindAsyncEventsProviders), this.SelectedPage, lst);
					else
						FindAsyncEventsProviders(this.SelectedPage, lst);
				}
				lock(m_Panels)
				{
					foreach(ControlMetadata m in m_Panels)
					{
						IAsyncEventsProvider pv = m.Control as IAsyncEventsProvider;
						if (pv != null)
						{
							lst.Add(pv);
						}
					}
				}
				lock (this.m_AsyncEventsProvidersLock)
				{
					this.m_AsyncEventsProvidersCopy = this.m_AsyncEventsProviders;
					this.m_AsyncEventsProviders = lst;
				}
			}
			return this.m_AsyncEventsProviders;
		}

		#endregion

		/// <summary>
		/// Matches name against a pattern using only its first '*', comparing ordinally with case.
		/// Examples: "*Setup" tests the suffix, "Main*" the prefix, and "Al*ms" both, with name at
		/// least 4 characters long. An empty pattern matches every name.
		/// </summary>
		private static bool MatchPageNamePattern(string pattern, string name)
		{
			if (string.IsNullOrEmpty(pattern))
			{
				return true;
			}
			int i = pattern.IndexOf('*');
			if (i < 0)
			{
				return name == pattern;
			}
			if (i == 0)
			{
				int m = pattern.Length - 1;
				return name.Length >= m && string.CompareOrdinal(name, name.Length - m, pattern, 1, m) == 0;
			}
			if (i == pattern.Length - 1)
			{
				int n = pattern.Length - 1;
				return name.Length >= n && string.CompareOrdinal(name, 0, pattern, 0, n) == 0;
			}
			int j = i;
			int k = pattern.Length - i - 1;
			return name.Length >= j + k && string.CompareOrdinal(name, 0, pattern, 0, j) == 0
				&& string.CompareOrdinal(name, name.Length - k, pattern, i + 1, k) == 0;
		}

		/// <summary>
		/// Joins the IDs of matching pages, in page order, with sep between them. A first pass
		/// counts matches and characters so the builder is sized exactly: pages "A" and "Bc" with
		/// sep ", " give capacity (2 - 1) * 2 + 3 = 5 and the result "A, Bc". No match gives an
		/// empty string.
		/// </summary>
		public string GetPageNames(string pattern, string sep)
		{
			int len = 0;
			int pageCnt = 0;
			bool allPages = (string.IsNullOrEmpty(pattern) || pattern == "*");
			foreach (Page p in this._pages)
			{
				string name = p.PageID;
				if (allPages || MatchPageNamePattern(pattern, name))
				{
					len += name.Length;
					++pageCnt;
				}
			}
			if (pageCnt == 0)
			{
				return string.Empty;
			}
			StringBuilder sb = new StringBuilder((pageCnt - 1) * sep.Length + len);
			foreach (Page p2 in this._pages)
			{
				string pageID = p2.PageID;
				if (allPages || MatchPageNamePattern(pattern, pageID))
				{
					sb.Append(pageID);
					// pageCnt counts down the remaining matches, so no separator follows the last
					// one.
					if (--pageCnt > 0)
					{
						sb.Append(sep);
					}
				}
			}
			return sb.ToString();
		}
	}
}
