/*
 * Attaches metadata to a WinForms control through its Tag and arranges these objects in a tree
 * through m_Children. Once ChangeParent sets an adopter, that tree can differ from the controls'
 * own parent chain. Resolution walks down the tree, caching each window handle and creating a
 * type-specific behaviour object. It must run before the visibility-gated binding updates, which
 * read that cached handle. Binding refresh, poll-object enumeration, style propagation and
 * clean-up all recurse through the same child list, and problem messages collect in a report
 * created on first use and shown on the control.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Jalvador.HMI.Controls;
using Jalvador.HMIClient.Inspector;


namespace Jalvador.HMI.Support
{
	internal class ControlMetadata : ComponentMetadata
	{
		/// <summary>
		/// Typed view of the base Component; the cast throws if the component is not a Control.
		/// </summary>
		public Control Control
		{
			get { return (Control)Component; }
		}

		public override Control OwnerControl
		{
			get { return Control; }
		}

		object m_Behaviour;
		/// <summary>
		/// Window handle captured in ResolveCore; it stays zero until then, which makes
		/// GetControlVisibleThreadSafe report false.
		/// </summary>
		IntPtr m_cachedWndHandle;
		/// <summary>
		/// Child metadata nodes; null until the first child is added, so every walker checks for
		/// null first.
		/// </summary>
		public List<ControlMetadata> m_Children;
		ControlMetadata m_adopter;
		ProblemReport.ControlReport m_ProblemReport;
		/// <summary>
		/// Session id of the last recursive binding pass that reached this node, so each node is
		/// visited at most once per session.
		/// </summary>
		int m_lastBindingUpdateSessionId;

		public ControlMetadata Adopter
		{
			get { return m_adopter; }
			// A change of adopter removes this node from the old adopter's list and adds it to the
			// new one, creating that list when needed. If the new adopter already lists this node,
			// the field is set back to null instead of keeping the assignment.
			set
			{
				if (m_adopter != value)
				{
					if (m_adopter != null)
						m_adopter.m_Children.Remove(this);
					m_adopter = value;
					if (m_adopter != null)
					{
						if (m_adopter.m_Children == null)
							m_adopter.m_Children = new List<ControlMetadata>();
						if (!m_adopter.m_Children.Contains(this))
							m_adopter.m_Children.Add(this);
						else
							m_adopter = null;
					}
				}
			}
		}

		public ControlMetadata(Control control, Page page)
		: base(control, page)
		{
			// GetMetadata and the static GetBehavior<T> find the metadata from the control through
			// this Tag; any previous Tag value is replaced.
			if (Control != null)
				Control.Tag = this;
		}

		public override void ResolveCore(ITGDResolveContext context)
		{
			// Reading Control.Handle below needs a control, so a null one fails before the base
			// resolution runs.
			if (Control == null)
				throw new TGDRuntimeException(this, "Cannot resolve metadata with null control");
				
			base.ResolveCore(context);
			
			// Reading Handle makes WinForms create the window if it does not exist yet; the cached
			// value lets GetControlVisibleThreadSafe query visibility by handle without going
			// through the Control object.
			m_cachedWndHandle = Control.Handle;

			if (m_Children != null)
			{
				foreach (ControlMetadata child in m_Children)
					child.Resolve(context);
			}
			// Children are resolved before the behaviour is created; only text boxes and panels
			// get a behaviour, and other controls keep null, so GetBehavior returns null for them.
			if (Control is TVBTextBox)
				m_Behaviour = new TextBoxBehaviour( (TVBTextBox)Control, this );
			else if (Control is TVBPanel)
				m_Behaviour = new PanelBehaviour((TVBPanel)Control, this);
			ITGDResolvable behaviour = m_Behaviour as ITGDResolvable;
			if (behaviour != null)
				behaviour.Resolve(context, this);
		}

		public ControlMetadata GetChildByName(string str, int start, int length, bool recursive)
		{
			// optimization, in the (infrequent) case of this being called with the entire rest of the
			// string, then there's no point calling Substring at all.
			string name = (start == 0 && length == str.Length) ? str : str.Substring(start, length);
			if (m_Children != null)
			{
				int i;
				// Direct children are checked first with a case-insensitive ordinal comparison,
				// then each child subtree is searched depth-first. For children A and B where B
				// has a child named c, a recursive lookup of "C" checks A and B, then A's subtree,
				// then finds c under B.
				for (i = 0; i < m_Children.Count; i++)
				{
					if (String.Compare(m_Children[i].Control.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
					{
						return m_Children[i];
					}
				}
				if (recursive)
				{
					foreach (ControlMetadata child in m_Children)
					{
						// The already extracted name is passed on, so the substring is taken only
						// once.
						ControlMetadata result = child.GetChildByName(name, recursive);
						if (result != null)
							return result;
					}
				}
			}
			return null;
		}

		public ControlMetadata GetChildByName(string str, bool recursive)
		{
			return GetChildByName(str, 0, str.Length, recursive);
		}

		public ControlMetadata GetOrCreateChild(Control child)
		{
			string str = child.Name;
			// this should always be okay
			if (m_Children == null)
				m_Children = new List<ControlMetadata>();

			// The lookup covers the whole subtree, so a control whose name matches any descendant
			// reuses that node; only when nothing matches is a new node appended to this node's
			// direct children.
			ControlMetadata result = this.GetChildByName(child.Name,true);
			if (result == null)
			{
				result = CreateControlMetadata(child, this.Page);
				m_Children.Add(result);
			}
			return result;
		}

		/// <summary>
		/// Creates an appropriate child instance of ControlMetadata for the specified child
		/// control.  Normally this just creates a plain old ControlMetadata, but special
		/// controls may have additional functionality that needs a derived class.
		/// </summary>
		private static ControlMetadata CreateControlMetadata(Control control, Page page)
		{
			TVBDataGrid dataGrid = control as TVBDataGrid;
			if (dataGrid != null)
				return new DataGridMetadata(dataGrid, page);

			TVBEditor textEditor = control as TVBEditor;
			if (textEditor != null)
				return new TextEditorMetadata(textEditor, page);

			return new ControlMetadata(control, page);
		}

		internal static ControlMetadata GetMetadata(Control control)
		{
			if (control != null )
				return control.Tag as ControlMetadata;

			return null;
		}

		/// <summary>
		/// Returns null when no behaviour was created or when it is not of type T.
		/// </summary>
		public T GetBehavior<T>() where T : class
		{
			return m_Behaviour as T;
		}

		public static T GetBehavior<T>(Control c) where T : class
		{
			// A control with no metadata in its Tag yields null rather than throwing.
			ControlMetadata cmd = c.Tag as ControlMetadata;
			if (cmd == null)
				return null;
			return cmd.GetBehavior<T>();
		}

		#region Clean-up

		internal override void Clear()
		{
			base.Clear();

			// The report is detached from the control and hidden before being dropped, so a later
			// AddProblem starts a fresh one.
			if (m_ProblemReport != null)
			{
				m_ProblemReport.DetachFrom(Control);
				m_ProblemReport.UIVisible = false;
				m_ProblemReport = null;
			}

			// A behaviour that implements IDisposable is disposed; the child nodes are disposed
			// and the list released, so nothing of the tree below this node remains after Clear.
			IDisposable disposable = m_Behaviour as IDisposable;
			if (disposable != null)
				disposable.Dispose();
			m_Behaviour = null;
			if (m_Children != null)
			{
				foreach (ControlMetadata child in m_Children)
					child.Dispose();
				m_Children.Clear();
				m_Children = null;
			}

		}
		#endregion

		#region Problems and errors

		public override void AddProblem(string message)
		{
			if (m_ProblemReport == null)
			{
				m_ProblemReport = new ProblemReport.ControlReport();
				m_ProblemReport.AttachTo(Control);
			}
			// The message goes to the inspector only when AddMsg reports it as added.
			bool msgAdded = m_ProblemReport.AddMsg(message);

			if (msgAdded)
				InspectorForm.AddProblemReport(this, message);
		}

		public void ShowProblemReport(bool show)
		{
			if (m_ProblemReport != null)
				m_ProblemReport.UIVisible = show;
		}

		internal ProblemReport.ControlReport spyProblemReport
		{
			get { return m_ProblemReport; }
		}

		#endregion


		/// <summary>
		/// Gives the iterator below a way to call the base implementation.
		/// </summary>
		IEnumerable<Pollable> EnumBasePollObjects(bool recursive)
		{
			return base.EnumPollObjects(recursive);
		}

		/// <summary>
		/// The base poll objects of this node come first, followed, only when recursive is set, by
		/// those of each child subtree in list order.
		/// </summary>
		public override IEnumerable<Pollable> EnumPollObjects(bool recursive)
		{
			foreach (Pollable p in EnumBasePollObjects(recursive))
				yield return p;

			if (recursive && m_Children != null)
			{
				foreach (ControlMetadata child in m_Children)
				{
					foreach (Pollable p in child.EnumPollObjects(recursive))
						yield return p;
				}
			}
		}



		/// <summary>
		/// Pushes the style provider to every control in the subtree that implements IStylable,
		/// following m_Children rather than the WinForms parent chain.
		/// </summary>
		internal void SetStyleProvider(StyleProviderDelegate2 styleProviderDelegate)
		{
			IStylable stylable = Control as IStylable;
			if (stylable != null)
				stylable.SetStyleProvider2(styleProviderDelegate);
			if (m_Children != null)
			{
				foreach (ControlMetadata child in m_Children)
					child.SetStyleProvider(styleProviderDelegate);
			}
		}

		#region Update values from data bound object to corresponding control

		delegate bool GetVisibleDelegate(Control ctrl);
		
		private static GetVisibleDelegate s_GetVisibleDelegate = ctrl => ctrl != null && ctrl.Visible;

		/// <summary>
		/// Returns false until ResolveCore has cached a handle; after that it asks the window
		/// system whether that handle is visible.
		/// </summary>
		protected bool GetControlVisibleThreadSafe()
		{
			if (m_cachedWndHandle == IntPtr.Zero)
				return false;

			return Utilities.IsWindowVisible(m_cachedWndHandle);
		}

		public void BindingsSourceToControlRecursive(int sessionID, ref bool cancelFlag)
		{
			// if the control is visible, then even if BindingsSourceToControl
			// fails, we will recurse on the children to evaluate Visible binds
			// for each child
			if (m_lastBindingUpdateSessionId == sessionID)
				return;
			// Because the session is recorded first, a node reached twice in one pass, for example
			// through an adopter, is updated only once.
			m_lastBindingUpdateSessionId = sessionID;

			if (GetControlVisibleThreadSafe())
			{
				this.BindingsSourceToControl(ref cancelFlag);
				if (m_Children != null)
				{
					foreach (ControlMetadata child in m_Children)
					{
						// The shared cancelFlag is checked before each child, so once any node
						// sets it the remaining siblings are skipped here and in every caller up
						// the tree.
						if (cancelFlag)
							break;
						// check adopter, since children may not be subsets of the control
						if (child.Adopter == null || child.Adopter == this)
							child.BindingsSourceToControlRecursive(sessionID, ref cancelFlag);
					}
				}
			}
			else
			{
				// A hidden control still evaluates its Visible binding, so it can become visible
				// on a later pass; its other bindings and its children are skipped.
				PropBinding binding = GetBinding("Visible");
				if (binding != null)
					binding.SourceToControl();
			}
		}

		public void InvalidateBindingValuesRecursive(int sessionID, ref bool cancelFlag)
		{
			if (m_lastBindingUpdateSessionId == sessionID)
				return;
			m_lastBindingUpdateSessionId = sessionID;

			// Uses the same session guard as above; hidden controls and their subtrees are
			// skipped, and cancelFlag is passed down without being checked between children.
			if (GetControlVisibleThreadSafe())
			{
				this.InvalidateBindingValues(ref cancelFlag);
				if (m_Children != null)
				{
					foreach (ControlMetadata child in m_Children)
						child.InvalidateBindingValuesRecursive(sessionID, ref cancelFlag);
				}
			}
		}
		#endregion

		/// <summary>
		/// Depth-first search for the node whose m_Children list directly contains child; returns
		/// null when none does.
		/// </summary>
		private static ControlMetadata FindParent(ControlMetadata container, ControlMetadata child)
		{
			if (container.m_Children == null)
				return null;

			if (container.m_Children.Contains(child))
				return container;

			foreach (ControlMetadata node in container.m_Children)
			{
				ControlMetadata result = FindParent(node, child);
				if (result != null)
					return result;
			}
			return null;
		}

		/// <summary>
		/// Returns false when either side has no page, when newParent is already the adopter, or
		/// when newParent wraps this very control. It returns true without changes when the control
		/// already sits in that container.
		/// </summary>
		public bool ChangeParent(ControlMetadata newParent)
		{
			if (this.Page == null || newParent == null || newParent.Page == null)
				return false;

			if (Adopter == newParent)
				return false;

			Control oldParent = Control.Parent;
			Control container = newParent.Control;
			if (oldParent == container)
				return true;

			if (container == Control)
				return false;

			// move this control to a new parent
			// change the parent property
			Adopter = newParent;

			// The old page is read from the control before reparenting; the new one is newParent
			// itself when it is a Page, otherwise its nearest Page ancestor.
			Page oldPage = Control.GetParent<Page>();                   // find the old page
			Page newPage = newParent.Control is Page ? (Page)newParent.Control : newParent.Control.GetParent<Page>(); // find the new page

			// Visibility is sampled before the move, so a panel whose visibility changes with its
			// new container can raise its show/hide notifications afterwards.
			bool oldVisible = Control.Visible;
			Control.Parent = container; // maybe fires child event
			Control.BringToFront();

			if (oldPage != newPage)
			{
				TVBPanel panel = newParent.Control as TVBPanel;
				if (panel == null)
					panel = newParent.Control.GetParent<TVBPanel>();

				// When the control moves to another page and that page is currently selected, the
				// poll objects of this node and its subtree are added to that page's polling.
				if (Page.Manager.SelectedPage == newPage)  // include items in poll query
					Page.Manager.SelectedPage.AddDataPolling(this.EnumPollObjects(true));
			}

			TVBPanel thisPanel = Control as TVBPanel;
			if (thisPanel != null && oldVisible != thisPanel.Visible)
				TVBPanel.FireOnShowHideRecursive(Control, thisPanel.Visible);

			return true;
		}

		/// <summary>
		/// These properties hand the base collections directly to the inspector.
		/// </summary>
		public List<LocalVariable> SpyVariables
		{
			get { return m_Variables; }
		}

		public List<DataProperty> SpyDataProperties
		{
			get { return m_Properties; }
		}

		public List<PropBinding> SpyBindings
		{
			get { return m_Bindings; }
		}

		public List<EventData> SpyEventHandlers
		{
			get { return m_EventHandlers; }
		}
	}
}
