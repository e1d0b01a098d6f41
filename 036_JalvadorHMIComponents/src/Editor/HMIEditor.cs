/*
 * Hosts an editable page of control hosts as a WPF user control. LoadPage reads TGD data into a
 * PageHost tree and stores the TGT that supplies component and property metadata. Mouse, keyboard
 * and drag input are turned into edit modes, and the Mode property keeps one of them current,
 * stopping the previous one. Property changes, creation, deletion and z-order edits are recorded
 * on an undo stack and set IsPageModified. Style setters are applied from a style and its chain of
 * base styles, using sets of applied keys so the most derived value wins. Copy and paste travel as
 * XML in a registered native clipboard format, and helper methods convert parent-relative bounds
 * to page coordinates for zoom, scroll margins, alignment and grid snapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.Xml;
using Jalvador.TGDLib;
using Jalvador.SharedLibrary;
using WPF = Jalvador.HMIComponents.Editor;
using Jalvador.HMIComponents.Editor.Undo;
using Windows.Native;

namespace Jalvador.HMIComponents.Editor
{
   public partial class HMIEditor : UserControl, INotifyPropertyChanged, IActiveElementProviderWithValidator
   {
      // version of Designer.dll
      public Version DesignerVersion { get; } = Jalvador.TGDLib.LoadedAssembly.HMIClientAssembly?.Assembly.GetName().Version;

      public const string KeyHooks_PropertyName = "KeyHooks";
      /// <summary>
      /// Data-format key that OnDragEnter uses to pull an IHMIComponentDescription out of the drag
      /// payload, which then starts the drag-new mode.
      /// </summary>
      public const string ObjectTypeDescriptorValue = "Jalvador-IHMIComponentDescription";

      /// <summary>
      /// Non-null only while a focused-edit mode runs. SetFocusedEditMode and the mode's Ended
      /// handler clear it, and IsInFocusedEditMode is derived from it.
      /// </summary>
      private WPF.Mode_FocusedEdit _focusedEditMode;
      /// <summary>
      /// Created on first read of the MemberInfoProvider property and kept for the editor's
      /// lifetime.
      /// </summary>
      private MemberInfoProvider _propertyInfoProvider;
      private EditorSelection _selection;
      /// <summary>
      /// Set by LoadPage, which throws if it is null and uses it to build the page file location.
      /// UnloadPage clears it.
      /// </summary>
      private IFileFolderContext _folderProivider;
      private HMIPage _page;
      private PageHost _pageHost;
      /// <summary>
      /// One-element array holding the page host. GetActiveElements returns it when nothing is
      /// selected, and GetAllHosts concatenates it.
      /// </summary>
      private PageHost[] _pageHostEnum;
      /// <summary>
      /// Its IsVirtKbdUsedChanged handler, wired in the constructor, switches FocusedModeProvider
      /// and the save exclusion of its popup host.
      /// </summary>
      private VirtKeyboardEventDetector _popupUsageDetector;
      /// <summary>
      /// Raises InvisibleHostsChanged, which invalidates the editor margin because hidden hosts are
      /// left out of the margin calculation.
      /// </summary>
      private HiddenContentTracker _hiddenHostTracker;
      /// <summary>
      /// Supplied by LoadPage and cast to TGT for metadata lookups. Several checks treat a null
      /// value as "accept every property", for example when deciding whether a change marks the
      /// page modified.
      /// </summary>
      private Jalvador.TGDLib.PrivateTGT _tgt;
      /// <summary>
      /// Shared by every editing operation. Its IsCollecting flag decides whether
      /// OnHostedControlPropertyChanged records property changes.
      /// </summary>
      private Jalvador.BaseLib.UndoStack _undoStack;
      /// <summary>
      /// Every mode created in the constructor is added here through RegisterMode so that Dispose
      /// can dispose each one.
      /// </summary>
      private List<IMode> _registeredModes = new List<IMode>(8);

      /// <summary>
      /// Descriptors for the ScrollViewer viewport and extent sizes, shared by all instances. Each
      /// instance subscribes its own __Scroller in the constructor and unsubscribes in Dispose, so
      /// CanBeScrolled and ReadyToPan are re-notified whenever scrolling geometry changes.
      /// </summary>
      private static DependencyPropertyDescriptor _dpVW;
      private static DependencyPropertyDescriptor _dpVH;
      private static DependencyPropertyDescriptor _dpEW;
      private static DependencyPropertyDescriptor _dpEH;

      /// <summary>
      /// Runs once per process. Any exception in the try block is swallowed, so descriptor fields
      /// assigned before a failure keep their values and the later ones stay null.
      /// </summary>
      static HMIEditor()
      {
         // The left side is the static Type field declared in the toolbox region. It receives the
         // mode class so callers can pass it to StartEditMode.
         Mode_TestPageSize = typeof(Mode_TestPageSize);
         try
         {
            _dpVW = DependencyPropertyDescriptor.FromProperty(ScrollViewer.ViewportWidthProperty, typeof(ScrollViewer));
            _dpVH = DependencyPropertyDescriptor.FromProperty(ScrollViewer.ViewportHeightProperty, typeof(ScrollViewer));
            _dpEW = DependencyPropertyDescriptor.FromProperty(ScrollViewer.ExtentWidthProperty, typeof(ScrollViewer));
            _dpEH = DependencyPropertyDescriptor.FromProperty(ScrollViewer.ExtentHeightProperty, typeof(ScrollViewer));
            RegisterTGDValueHosts();
         }
         catch (Exception)
         {
         }
      }

      /// <summary>
      /// Registers the data-grid-columns and key-hooks value hosts. It is called only from the
      /// static constructor, inside that constructor's swallowing try block.
      /// </summary>
      private static void RegisterTGDValueHosts()
      {
         ValueHostDataGridColumns.RegisterMe();
         ValueHostKeyHooks.RegisterMe();
      }

      #region Style applicator
      /// <summary>
      /// Holds the style IDs of the base-style chain currently being applied, innermost last.
      /// StyleApplicatorInternal checks it to break cycles, so a style based on itself, or A based
      /// on B based on A, is applied only once per chain.
      /// </summary>
      Stack<string> _styleApplicatorDeadlockProtecter = new Stack<string>(8);

      /// <summary>
      /// Applies the setters of styleID to host, then recurses into the base style. appliedProps,
      /// appliedEvents and appliedVars hold the keys already applied, so a setter in a derived
      /// style beats the same setter in its base. Returns false only when the style cannot be
      /// found, and true otherwise, including the cycle case. privateOnly limits setters to those
      /// with no explicit target or a target equal to the host's content name. StyleApplicator
      /// passes true for every host except the page.
      /// </summary>
      public bool StyleApplicatorInternal(ContentHost host, string styleID, HashSet<string> appliedProps, HashSet<string> appliedEvents, HashSet<string> appliedVars, bool privateOnly)
      {
         // Example: applying A, based on B, based on A, pushes A, then B, then meets A here and
         // returns without applying anything more.
         if (_styleApplicatorDeadlockProtecter.Contains(styleID))
            return true; // looks like the base style is defined to be based on itself, so we ignore it.

         try
         {
            // The push sits inside the try so the finally pops it on every exit, including the
            // early return false and any exception from GetStyle.
            _styleApplicatorDeadlockProtecter.Push(styleID);
            string contentName = host.ContentName;
            // GetStyle searches the host, then its ControlHost ancestors, and finally the page
            // host.
            TGDData.Style style = GetStyle(styleID, host);
            if (style == null)
            { // no such style and we unmark all the styled properties
               // Only property hosts lose their styled mark here. Events and variables keep their
               // flags. A recursive call from a derived style ignores this false result.
               foreach (ContentHost.PropertyHost ph in host.PropertyHosts)
               {
                  ph.IsStyled = false;
               }

               return false;
            }

            // Setters run before the base-style recursion at the end, so a derived style claims
            // each key first and the base can only fill keys not yet in the applied sets.
            if (style.Setters.Count > 0)
            {
               // Working copies of the host's members. A matched slot is set to null, so within
               // this style each member is matched by at most one setter, even when applying it
               // threw and its key was never recorded.
               ContentHost.PropertyHost[] TGTPropertiesCopy = host.PropertyHosts.ToArray();
               ContentHost.EventHost[] TGTEventsCopy = host.EventHosts.ToArray();
               UserVariable[] TGTVariablesCopy = host.Variables.ToArray();

               foreach (TGDData.Style.ISetter setter in style.Setters)
               {
                  // Only hosts other than the page run in private mode. Because this skip happens
                  // first, the explicit-target branches below are reached only when the page host
                  // is being styled.
                  if (privateOnly && setter.ExplicitTarget != null && string.CompareOrdinal(setter.ExplicitTarget, contentName) != 0)
                     // we are in private mode - skip non-relevant setters
                     continue;

                  TGDData.Style.PropSetter propertySetter = setter as TGDData.Style.PropSetter;
                  if (propertySetter != null)
                  { // if this is a CustomStyle property setter then we don't have to apply it. It has been passed to us as 'styleID'
                     // A CustomStyle setter aimed at this host names the style currently being
                     // applied, so applying it again is skipped.
                     if (string.Compare(setter.Name, "CustomStyle", StringComparison.Ordinal) == 0
                        && (setter.ExplicitTarget == null || string.Compare(setter.ExplicitTarget, contentName) == 0))
                        continue;

                     string propName = null;
                     ContentHost.PropertyHost TGTPropertyHost = null;
                     // The setter targets the host itself, so the key is the bare property name.
                     if (setter.ExplicitTarget == null || string.CompareOrdinal(setter.ExplicitTarget, contentName) == 0)
                     {
                        propName = setter.Name;
                        // The key was already set by a more derived style or by an earlier setter,
                        // so this one is ignored.
                        if (appliedProps.Contains(propName))
                           continue;

                        for (int i = 0; i < TGTPropertiesCopy.Length; ++i)
                        {
                           if (TGTPropertiesCopy[i] != null && string.Compare(TGTPropertiesCopy[i].Descriptor.Name, setter.Name, StringComparison.Ordinal) == 0)
                           {
                              TGTPropertyHost = TGTPropertiesCopy[i];
                              // remove this TGT property from the list so it is not undone twice
                              TGTPropertiesCopy[i] = null;
                              break;
                           }
                        }
                     }
                     else if (setter.ExplicitTarget != null)
                     { // apply explicit target style
                        // The key combines target and name, for example target "Gauge2" and name
                        // "Value" give "Gauge2.Value". Such keys never match the host's own member
                        // names when StyleApplicator later sets IsStyled.
                        propName = GetSetterPath(setter.ExplicitTarget, setter.Name);
                        if (appliedProps.Contains(propName))
                           continue;

                        // The target is searched by content name across the whole page. If no host
                        // matches, the setter is ignored.
                        ContentHost subHost = FindHostByContentName(setter.ExplicitTarget);
                        if (subHost != null)
                        {
                           TGTPropertyHost = subHost.PropertyHosts.FirstOrDefault(x => string.CompareOrdinal(x.Descriptor.Name, setter.Name) == 0);
                        }
                     }

                     // A failed apply is swallowed and its key is not recorded, so a base style
                     // processed later may still set that property.
                     if (TGTPropertyHost != null)
                     {
                        try
                        {
                           // The value is applied through the styled host even when the property
                           // host belongs to an explicit-target sub-host.
                           host.ApplyPropertyValue(TGTPropertyHost, propertySetter.Value, Environment);
                           appliedProps.Add(propName);
                        }
                        catch (Exception)
                        {
                        }
                     }
                  }

                  // Event setters follow the same key and lookup scheme as property setters, with
                  // their own applied set.
                  TGDData.Style.EventSetter idEventSetter = setter as TGDData.Style.EventSetter;
                  if (idEventSetter != null)
                  {
                     string key = null;
                     ContentHost.EventHost TGTEventHost = null;
                     if (setter.ExplicitTarget == null || string.CompareOrdinal(setter.ExplicitTarget, contentName) == 0)
                     {
                        key = setter.Name;
                        if (appliedEvents.Contains(key))
                           continue;

                        for (int i = 0; i < TGTEventsCopy.Length; ++i)
                        {
                           if (TGTEventsCopy[i] != null && string.Compare(TGTEventsCopy[i].Descriptor.Name, setter.Name, StringComparison.Ordinal) == 0)
                           {
                              TGTEventHost = TGTEventsCopy[i];
                              // remove this TGT event from the list so it is not undone twice
                              TGTEventsCopy[i] = null;
                              break;
                           }
                        }
                     }
                     else if (setter.ExplicitTarget != null)
                     { // apply explicit target style
                        key = GetSetterPath(setter.ExplicitTarget, setter.Name);
                        if (appliedEvents.Contains(key))
                           continue;

                        ContentHost subHost = FindHostByContentName(setter.ExplicitTarget);
                        if (subHost != null)
                        {
                           TGTEventHost = subHost.EventHosts.FirstOrDefault(x => string.CompareOrdinal(x.Descriptor.Name, setter.Name) == 0);
                        }
                     }

                     if (TGTEventHost != null)
                     {
                        try
                        {
                           // Unlike properties, events are applied through the event host's own
                           // owning host, not through the styled host.
                           TGTEventHost.Host.ApplyEventValue(idEventSetter.EventData, Environment);
                           appliedEvents.Add(key);
                        }
                        catch (Exception)
                        {
                        }
                     }
                  }

                  // Variable setters construct their value in the current Environment. A setter
                  // whose value is null clears the variable to null.
                  TGDData.Style.VarSetter varSetter = setter as TGDData.Style.VarSetter;
                  if (varSetter != null)
                  {
                     string key = null;
                     UserVariable variable = null;
                     if (setter.ExplicitTarget == null || string.CompareOrdinal(setter.ExplicitTarget, contentName) == 0)
                     {
                        key = setter.Name;
                        if (appliedVars.Contains(key))
                           continue;

                        for (int i = 0; i < TGTVariablesCopy.Length; ++i)
                        {
                           if (TGTVariablesCopy[i] != null && string.Compare(TGTVariablesCopy[i].Name, setter.Name, StringComparison.Ordinal) == 0)
                           {
                              variable = TGTVariablesCopy[i];
                              // remove this variable from the list so it is not undone twice
                              TGTVariablesCopy[i] = null;
                              break;
                           }
                        }
                     }
                     else if (setter.ExplicitTarget != null)
                     { // apply explicit target style
                        key = GetSetterPath(setter.ExplicitTarget, setter.Name);
                        if (appliedVars.Contains(key))
                           continue;

                        ContentHost subHost = FindHostByContentName(setter.ExplicitTarget);
                        if (subHost != null)
                        {
                           variable = subHost.Variables.FirstOrDefault(x => string.CompareOrdinal(x.Name, setter.Name) == 0);
                        }
                     }

                     if (variable != null)
                     {
                        try
                        {
                           // ConstructValue runs inside the try, so a value that cannot be built
                           // in this Environment leaves the variable unchanged and its key
                           // unrecorded.
                           variable.Value = (varSetter.Value == null ? null : varSetter.Value.ConstructValue(Environment));
                           appliedVars.Add(key);
                        }
                        catch (Exception)
                        {
                        }
                     }
                  }
               }
            }

            // now base style properties
            if (!string.IsNullOrEmpty(style.BaseStyle))
               StyleApplicatorInternal(host, style.BaseStyle, appliedProps, appliedEvents, appliedVars, privateOnly);

            return true;
         }
         finally
         {
            // Balances the push above, so sibling branches of a later, separate application do not
            // see this style ID as part of their chain.
            _styleApplicatorDeadlockProtecter.Pop();
         }
      }

      /// <summary>
      /// A null target gives the bare name. Otherwise the result is "target.name". The same format
      /// is used for properties, events and variables.
      /// </summary>
      private static string GetSetterPath(string targetName, string propName)
      {
         if (targetName == null)
            return propName;

         return targetName + '.' + propName;
      }

      /// <summary>
      /// Looks on the host, then climbs ControlHost parents until a style is found or the chain
      /// ends, and finally asks the page host. A non-ControlHost host stops the climb at once and
      /// goes straight to the page.
      /// </summary>
      private TGDData.Style GetStyle(string styleID, ContentHost host)
      {
         TGDData.Style style;
         do
         {
            style = host.GetStyle(styleID);
            if (style != null)
               break;

            ControlHost ch = host as ControlHost;
            if (ch == null)
               break;
            host = ch.Parent;
         }
         while (host != null);

         if (style == null)
            style = _pageHost.GetStyle(styleID);

         return style;
      }

      /// <summary>
      /// The public entry point for applying a style. It starts with empty applied sets, applies
      /// the chain, then sets IsStyled on each of the host's own properties, events and variables
      /// according to whether its bare name was applied. It always returns 0.
      /// </summary>
      public ulong StyleApplicator(ContentHost host, string styleID)
      {
         HashSet<string> appliedProps = new HashSet<string>();
         HashSet<string> appliedEvents = new HashSet<string>();
         HashSet<string> appliedVars = new HashSet<string>();
         // The page host may style named controls through explicit targets. Every other host
         // styles only itself.
         bool privateOnly = !(host is PageHost);
         StyleApplicatorInternal(host, styleID, appliedProps, appliedEvents, appliedVars, privateOnly);

         // IsStyled is recomputed for every member, so members no longer covered by the style lose
         // the flag.
         foreach (var ph in host.PropertyHosts)
         {
            ph.IsStyled = appliedProps.Contains(ph.Descriptor.Name);
         }

         foreach (var eh in host.EventHosts)
         {
            eh.IsStyled = appliedEvents.Contains(eh.Descriptor.Name);
         }

         foreach (var v in host.Variables)
         {
            v.IsStyled = appliedVars.Contains(v.Name);
         }

         return 0;
      }

      /// <summary>
      /// Hosts is a post-order walk that already ends with the page host, and the page host is then
      /// re-applied once more explicitly.
      /// </summary>
      public void ReApplyAllStyles()
      {
         foreach (ControlHost host in Hosts)
         {
            host.ReApplyStyles();
         }

         this.PageHost.ReApplyStyles();
      }


      #endregion

      /// <summary>
      /// True while a focused-edit mode started by SetFocusedEditMode is still running.
      /// </summary>
      public bool IsInFocusedEditMode { get { return _focusedEditMode != null; } }

      /// <summary>
      /// Handles a Windows Forms mouse click. Only a right click whose sender is a ControlHost
      /// opens the context menu.
      /// </summary>
      private void FEeditControl_MouseClick(object sender, System.Windows.Forms.MouseEventArgs args)
      {
         if (args.Button == System.Windows.Forms.MouseButtons.Right)
         {
            if (sender is ControlHost)
               RaiseDisplayContextMenu();
         }
      }

      /// <summary>
      /// Makes the provider's control host a popup unless that exact instance is already listed. A
      /// different popup with the same content type is replaced and disposed.
      /// </summary>
      internal void RegisterFocusedEditMode(IFocusedModeProvider provider)
      {
         ControlHost chost = provider.ControlHost;
         if (!_popups.Contains(chost))
         { // first popup of a given type added to the editor
            AddOrReplacePopupHost(chost);
         }
      }

      /// <summary>
      /// Stops any running focused-edit mode, then, for a non-null provider, registers its popup
      /// and starts a new mode as the current Mode. A null provider just ends the mode. The
      /// notification at the end covers both paths.
      /// </summary>
      internal void SetFocusedEditMode(IFocusedModeProvider provider)
      {
         if (_focusedEditMode != null)
         {
            // Stop(true) is the same call the Mode setter uses when it replaces a running mode.
            _focusedEditMode.Stop(true);
            _focusedEditMode = null;
         }

         if (provider != null)
         {
            RegisterFocusedEditMode(provider);
            _focusedEditMode = new WPF.Mode_FocusedEdit(this);
            // When the mode ends by itself the field is cleared here, so IsInFocusedEditMode turns
            // false without another SetFocusedEditMode call.
            _focusedEditMode.Ended += (sender, cancel) =>
            {
               _focusedEditMode = null;
               NotifyPropertyChanged("IsInFocusedEditMode");
            };
            // Assigning Mode stops any other current mode and subscribes Handler_ModeEnded to the
            // new one.
            Mode = _focusedEditMode.Start(provider);
         }

         NotifyPropertyChanged("IsInFocusedEditMode");
      }

      /// <summary>
      /// Popup hosts live outside the page tree, so Hosts never visits them. AddOrReplacePopupHost
      /// keeps at most one per content type. They are disposed by RemovePopupHost, ClearPopups and
      /// Dispose.
      /// </summary>
      private List<ControlHost> _popups = new List<ControlHost>();

      /// <summary>
      /// Marks the host as a popup and routes its content property changes to the popup handler,
      /// which never records undo actions.
      /// </summary>
      private void AddPopupHost(ControlHost popup)
      {
         popup.IsPopup = true;
         popup.ContentPropertyChanged = OnPopupHostedControlPropertyChanged;
         _popups.Add(popup);
      }

      /// <summary>
      /// The change handler is detached before Dispose so that property changes raised during
      /// disposal are not processed.
      /// </summary>
      private void RemovePopupHost(ControlHost popup)
      {
         popup.ContentPropertyChanged = null;
         _popups.Remove(popup);
         popup.Dispose();
      }

      /// <summary>
      /// Matches on the exact runtime type of the content. If the same instance is already listed
      /// nothing happens. Otherwise the old instance of that type is removed and disposed before
      /// the new one is added.
      /// </summary>
      private void AddOrReplacePopupHost(ControlHost popup)
      {
         var type = popup.Content.GetType();
         ControlHost current = _popups.FirstOrDefault(p => p.Content.GetType() == type);
         if (popup == current)
            return;

         if (current != null)
            RemovePopupHost(current);

         AddPopupHost(popup);
      }

      /// <summary>
      /// Only changes from listed popups count. Position and size changes are ignored. Other
      /// properties mark the page modified when there is no TGT or the TGT knows that property for
      /// the content type. No undo action is recorded.
      /// </summary>
      private void OnPopupHostedControlPropertyChanged(object sender, PropertyDescriptor propertyInfo, object oldValue, object newValue)
      {
         ControlHost owner = _popups.FirstOrDefault(h_ => h_.Content == sender);
         if (owner != null)
         {
            // do not pay attention to size/location changes, keyboards do not resize themselves
            var name = propertyInfo.Name;
            if (name == "Location"
               || name == "Size"
               || name == "Left" || name == "Top")
               return;

            if (_tgt == null || ((TGT)_tgt).GetProperty(sender.GetType().ToString(), propertyInfo.Name, false) != null)
               IsPageModified = true;
         }
      }

      /// <summary>
      /// Reuses a popup whose content type's full name matches, ignoring case. Otherwise it looks
      /// up the component in the TGT, creates a host and registers it as a popup. It throws
      /// ApplicationException when the TGT has no entry or the host cannot be created, and it needs
      /// a loaded TGT.
      /// </summary>
      internal ControlHost GetOrCreatePopupHost(string typeFullName)
      {
         ControlHost popup = _popups.FirstOrDefault(p => string.Compare(p.Content.GetType().FullName, typeFullName, StringComparison.OrdinalIgnoreCase) == 0);
         if (popup != null)
            return popup;

         TGDLib.Component cd = TGTFilter.ParentTGT.FindComponent(typeFullName);
         if (cd == null)
            throw new ApplicationException(Properties.Localizable.StrMissingTGTInformationFor + typeFullName);

         popup = this.CreateControlHost(cd.AssemblyName, cd.TypeName, cd.Name);
         if (popup == null)
            throw new ApplicationException(Properties.Localizable.StrCannotCreateAnInstanceOf + cd.TypeName);

         popup.IsPopup = true;
         // Clears the four listed effect flags with AND NOT and leaves every other allowed effect
         // as it was.
         popup.AllowedVisualEffects &= ~(ControlHost.VisualEffect.Events | ControlHost.VisualEffect.PlainMove | ControlHost.VisualEffect.NoDraggingOnto | ControlHost.VisualEffect.EventConfiguration);

         AddPopupHost(popup);

         return popup;
      }

      /// <summary>
      /// Builds a host for a descriptor and copies its name, popup flag, styles and group
      /// memberships. Memberships are split on the group delimiter with empty entries dropped.
      /// Property and event values are applied later by ApplyDescriptorValues.
      /// </summary>
      internal ControlHost CreateControlHost(TGDLib.ComponentDescriptor cd)
      {
         ControlHost controlHost = this.CreateControlHost(cd.AssemblyName, cd.ControlType, cd.Name);
         controlHost.ContentName = cd.Name;
         controlHost.IsPopup = cd.IsPopup;

         controlHost.Styles = cd.Styles;
         if (!string.IsNullOrEmpty(cd.GroupMembership))
            controlHost.GroupMembership.AddRange(cd.GroupMembership.Split(Group.GroupReferenceDelimiter, StringSplitOptions.RemoveEmptyEntries));
         return controlHost;
      }

      /// <summary>
      /// Resolves the requested type, or falls back to a placeholder type in the same assembly. It
      /// then instantiates it, applies stock defaults, wraps it in a ControlHost and, for non-dummy
      /// hosts, registers it with the TGT and applies TGT defaults. Each failure becomes an
      /// ApplicationException.
      /// </summary>
      internal ControlHost CreateControlHost(string assemblyName, string typeName, string controlName)
      {
         // load control from the assembly
         Type type = TGDLib.LoadedAssembly.ResolveType(assemblyName, typeName) ??
            TGDLib.LoadedAssembly.ResolveType(assemblyName, "Jalvador.HMI.Controls.TVBUnknown");

         if (type == null)
         {
            throw new ApplicationException(Properties.Localizable.StrCannotFindTheRequestedType + typeName);
         }

         // Activator.CreateInstance needs a public parameterless constructor and throws otherwise.
         // That exception is raised outside the try below, so it is not wrapped.
         object controlObject = Activator.CreateInstance(type);
         if (controlObject == null)
         {
            throw new ApplicationException(Properties.Localizable.StrCannotCreateInstanceOfType + type.ToString());
         }

         // Stock defaults are applied to the raw object before it is wrapped, so the host is
         // created around an already-defaulted control.
         ControlHost.ApplyStockDefaults(controlObject);

         ControlHost contentHost = ControlHost.Create(this, controlObject, assemblyName, typeName); // Control to WidgetHOST
         if (contentHost == null)
         {
            throw new ApplicationException(Properties.Localizable.StrCreatedInstanceIsNotAControl + controlObject.GetType().ToString());
         }

         contentHost.ContentName = controlName;
         //  register the control instance
         try
         {
            // Dummy hosts, presumably for unresolved content, skip TGT registration and TGT
            // defaults but still get member hosts.
            if (!contentHost.IsDummy)
               _tgt.AddComponent(controlObject);
            // Member hosts must exist before ApplyTGTDefaults, which iterates the host's
            // PropertyHosts.
            contentHost.InitMemberHosts(_tgt);

            if (!contentHost.IsDummy)
               this.ApplyTGTDefaults(contentHost);

            return contentHost;
         }
         catch (Exception e)
         {
            // Any failure during registration or defaulting is rethrown with the same message and
            // the original as inner exception.
            throw new ApplicationException(e.Message, e);
         }
      }

      /// <summary>
      /// Depth-first pre-order walk over descriptors. Each host is created, recorded in result
      /// before its children, renamed if its content name clashes, attached to targetContainer (or
      /// listed as a popup), and then used as the container for its own children.
      /// </summary>
      private void CreateControlHosts_treeWalker(IEnumerable<ComponentDescriptor> components,
         ControlHost targetContainer,
         List<Tuple<ComponentDescriptor, ControlHost>> result, bool useHostNames, bool topZ)
      {
         if (components != null)
         {
            foreach (ComponentDescriptor cd in components)
            {
               ControlHost controlHost = this.CreateControlHost(cd);
               // With useHostNames, the host's Name comes from the descriptor, which
               // FindHostByName and undo records rely on. PasteFromData passes false.
               if (useHostNames && !string.IsNullOrEmpty(cd.HostName))
                  controlHost.Name = cd.HostName;
               result.Add(new Tuple<ComponentDescriptor, ControlHost>(cd, controlHost));

               // On a clash the trailing digits are stripped and a fresh name is drawn from the
               // per-base counter. For example "Button3" becomes base "Button", then
               // GenerateNextControlName returns the next free "ButtonN".
               if (IsNameClash(controlHost, cd.Name))
               { // need to rename the control
                  string name = cd.Name;
                  int p = name.Length - 1;
                  while (p >= 0 && char.IsDigit(name[p]))
                     --p;
                  // The name is shortened only when trailing digits were found. A name made only
                  // of digits becomes an empty base.
                  if (p != (name.Length - 1))
                     name = name.Substring(0, p + 1);
                  controlHost.SetContentName(GenerateNextControlName(name));
               }

               // A popup does not join the page tree. Its children are still created with the
               // popup as their container.
               if (!controlHost.IsPopup)
                  AddControlHost(controlHost, targetContainer, topZ);
               else
                  AddOrReplacePopupHost(controlHost);

               CreateControlHosts_treeWalker(cd.Children, controlHost, result, useHostNames, topZ);
            }
         }
      }

      /// <summary>
      /// Creates the whole descriptor tree, then initialises it in passes. First every host gets
      /// its variables, then layout is suspended on all hosts, then descriptor values and groups
      /// are applied, and finally layout is resumed in a finally block even when applying values
      /// throws. Returns the descriptor and host pairs in pre-order.
      /// </summary>
      internal List<Tuple<ComponentDescriptor, ControlHost>> CreateAndInitControlHosts(IEnumerable<ComponentDescriptor> components, bool useHostNames, bool topZ)
      {
         List<Tuple<ComponentDescriptor, ControlHost>> result = new List<Tuple<ComponentDescriptor, ControlHost>>(8);
         CreateControlHosts_treeWalker(components, this.PageHost, result, useHostNames, topZ);

         // A single context spanning every host created in this batch is used for variable
         // creation and value application.
         HostsControlContext context = new HostsControlContext(result.Select(x => x.Item2), this.Environment);

         foreach (var x in result)
         {
            if (x.Item2 != null)
            {
               // All variables are created before any descriptor values are applied, in any host
               // of the batch.
               foreach (var v in x.Item1.Variables)
               {
                  x.Item2.CreateVariable(v, context);
               }
            }
         }

         // Layout is suspended on every created host before any value is applied, so no host lays
         // out in the middle of the batch.
         foreach (var x in result)
         {
            if (x.Item2 != null)
               x.Item2.ContentSuspendLayout();
         }

         try
         {
            foreach (var x in result)
            {
               if (x.Item2 != null)
               {
                  // applyName is false because the content names were set at creation and may have
                  // been changed after a clash. Applying the descriptor name would undo that
                  // rename.
                  ApplyDescriptorValues(x.Item1, x.Item2, context, false);

                  if (x.Item1.Groups != null)
                  {
                     // Adds a new page group for every group listed on the descriptor, after
                     // ApplyDescriptorValues has already created groups it did not find on the
                     // page.
                     foreach (TGDLib.Group g in x.Item1.Groups)
                     {
                        Group group = new Group(this.PageHost, g.Id);
                        this.PageHost.Groups.Add(group);
                     }
                  }
               }
            }
         }
         finally
         {
            foreach (var x in result)
            {
               // Resumed with false. This runs for every created host even if value application
               // threw partway.
               if (x.Item2 != null)
                  x.Item2.ContentResumeLayout(false);
            }
         }

         return result;
      }

      /// <summary>
      /// Forwards to CreateAndInitControlHosts unchanged, so paste and other callers share the same
      /// creation path.
      /// </summary>
      internal List<Tuple<ComponentDescriptor, ControlHost>> CreateAndAddControlHosts(IEnumerable<ComponentDescriptor> components, bool useHostNames, bool topZ)
      {
         return CreateAndInitControlHosts(components, useHostNames, topZ);
      }

      /// <summary>
      /// Applies the TGT default value to each property host that is not styled and whose default
      /// is not null. Properties with a null default keep whatever value they already have.
      /// </summary>
      public void ApplyTGTDefaults(ContentHost host)
      {
         foreach (var ph in host.PropertyHosts)
         {
            // we skip styled properties because they normally have default values
            // also we skip styled properties because the default values were probably applied during styling
            if (!ph.IsStyled)
            {
               var defaultValue = ph.TGTInfo.DefaultValue;
               if (defaultValue != null)
                  host.ApplyPropertyValue(ph, defaultValue, this.Environment);
            }
         }
      }

      /// <summary>
      /// Adds a descriptor for each popup to the component list, marked as a popup. Popups flagged
      /// IgnoreOnSave, such as an unused virtual keyboard host, are left out.
      /// </summary>
      internal static void AddPopupHosts(TGDLib.ComponentDescriptorList resultComponents, IEnumerable<ContentHost> popups)
      {
         if (popups != null)
            foreach (ControlHost host in popups)
            {
               if (host.IgnoreOnSave)
                  continue;
               ComponentDescriptor p = host.CreateDescriptor();
               p.IsPopup = true;
               resultComponents.Add(p);
            }
      }

      /// <summary>
      /// Order matters here. The name is set only when asked. Then plain properties are applied
      /// except Name and CustomStyle, then the base size is refreshed, then events, then
      /// CustomStyle last, then the hidden flag, then any groups not yet on the page. A null host
      /// returns at once.
      /// </summary>
      public static void ApplyDescriptorValues(ComponentDescriptor descriptor, ContentHost host, IControlContext context, bool applyName)
      {
         if (host == null)
            return;

         if (applyName)
            host.ContentName = descriptor.Name;

         // Only the first CustomStyle property is deferred. Any other property flagged that way
         // would be applied in the main loop.
         ComponentDescriptor.Property customStyle =
         descriptor.Properties.FirstOrDefault(x => x.IsCustomStyle); // find the CustomStyle property

         foreach (ComponentDescriptor.Property property in descriptor.Properties)
         {
            // The Name property is always skipped here. The content name is handled only through
            // applyName.
            if (property != customStyle // for now we skip setting value to the CustomStyle, it will be set later, after main xml properties are applied
                && string.CompareOrdinal(property.Name, "Name") != 0) // skip name property
               host.ApplyPropertyValue(property, context);
         }

         ControlHost controlHost = host as ControlHost;
         // The base size is taken after the plain properties, so it reflects the loaded size
         // rather than the stock default.
         if (controlHost != null)
            controlHost.UpdateBaseSize();

         foreach (ComponentDescriptor.Event ev in descriptor.Events)
         {
            host.ApplyEventValue(ev, context);
         }

         // Set the CustomStyle property now so that it could be applied to the message corrently when needed
         if (customStyle != null)
            host.ApplyPropertyValue(customStyle, context);

         // The "H" editor flag hides the control in the editor only. It does not change the
         // control's own visibility property.
         if (controlHost != null && ContentHost.EditorComponentFlags.HasFlag(descriptor.EditorFlags, "H"))
            controlHost.VisibleInEditor = false;

         // create groups for the loaded/pasted/imported desciptor
         if (descriptor.Groups != null)
         {
            // A group already on the page is kept with its aliases unchanged. Only a newly created
            // group copies the descriptor's aliases.
            PageHost page = host.Editor.PageHost;
            foreach (TGDLib.Group g in descriptor.Groups)
            {
               Group group = page.Groups[g.Id];
               if (group == null)
               {
                  group = new Group(page, g.Id);
                  foreach (TGDLib.PropertyAlias p in g.Aliases)
                     group.Aliases.Add(new WPF.PropertyAlias(p.FullName, p.Aka));
                  page.Groups.Add(group);
               }
            }
         }
      }

      #region TGT
      /// <summary>
      /// Lazily created on first access, so the editor is fully constructed before the provider
      /// receives it.
      /// </summary>
      public MemberInfoProvider MemberInfoProvider
      {
         get
         {
            if (_propertyInfoProvider == null)
            {
               _propertyInfoProvider = new MemberInfoProvider(this);
            }
            return _propertyInfoProvider;
         }
      }
      #endregion TGT

      #region Editor handling

      /// <summary>
      /// The thread that constructed the editor, captured during field initialisation.
      /// </summary>
      internal readonly Thread _myThread = Thread.CurrentThread;

      /// <summary>
      /// Sets itself as DataContext so the XAML binds to its own properties. The page host is
      /// created and wired before InitializeComponent. The scroller subscriptions come last because
      /// __Scroller exists only after InitializeComponent, and they rely on the static descriptors
      /// being set.
      /// </summary>
      public HMIEditor()
      {
         this.DataContext = this;

         _pageHost = PageHost.Create(this);
         // Child add and remove events from the page host feed General_HostAdded and
         // General_ControlRemoved, which then wire each new child the same way.
         _pageHost.ChildAdded += Control_ChildAdded;
         _pageHost.ChildRemoved += Control_ChildRemoved;
         _pageHost.ContentPropertyChanged = OnHostedControlPropertyChanged;
         this.Name = "Page";

         _pageHostEnum = new PageHost[] { _pageHost };
         _hiddenHostTracker = new WPF.HiddenContentTracker(this);
         _hiddenHostTracker.InvisibleHostsChanged += (object o, EventArgs a) =>
         {
            InvalidateEditorMargin();
         };

         InitializeComponent();

         // While the virtual keyboard is in use the detector acts as FocusedModeProvider and its
         // popup host is saved. Otherwise the provider is cleared and the host is excluded from
         // saving.
         _popupUsageDetector = new Editor.VirtKeyboardEventDetector(this);
         _popupUsageDetector.IsVirtKbdUsedChanged += (s, a) =>
         {
            this.FocusedModeProvider = _popupUsageDetector.IsVirtKbdUsed ? _popupUsageDetector : null;
            _popupUsageDetector.ControlHost.IgnoreOnSave = !_popupUsageDetector.IsVirtKbdUsed;
         };


         // A selection change invalidates the margin because selection bounds feed
         // UpdateEditorMarginCore, and it raises ActiveElementChanged unless SetActiveElements is
         // suppressing it.
         _selection = new WPF.EditorSelection(this);
         _selection.SelectionChanged += (object o, EventArgs e) =>
         {
            InvalidateEditorMargin();
            RaiseActiveElementChanged();
         };
         // notify now so the selection can receive the notification via binding
         NotifyPropertyChanged("Selection");

         // Every mode is registered so Dispose can dispose it. The typed fields let input handlers
         // compare a mode against _currentMode.
         _modePan = RegisterMode(new WPF.Mode_Pan(this));
         _modeMove = RegisterMode<Mode_Move>(new WPF.Mode_Move(this));
         _modeResize = RegisterMode<Mode_Resize>(new WPF.Mode_Resize(this));
         _modeDragNew = RegisterMode<Mode_DragNew>(new WPF.Mode_DragNew(this));
         _modeModifySelection = RegisterMode<Mode_ModifySelection>(new WPF.Mode_ModifySelection(this));
         _modeTestPageSize = RegisterMode<Mode_TestPageSize>(new WPF.Mode_TestPageSize(this));

         _undoStack = new Jalvador.BaseLib.UndoStack();
         // The editor re-raises the stack's CanUndo, CanRedo and related notifications under its
         // own property names.
         _undoStack.PropertyChanged += UndoStack_PropertyChanged;

         _dpVW.AddValueChanged(__Scroller, Scroller_PropsChanged);
         _dpVH.AddValueChanged(__Scroller, Scroller_PropsChanged);
         _dpEW.AddValueChanged(__Scroller, Scroller_PropsChanged);
         _dpEH.AddValueChanged(__Scroller, Scroller_PropsChanged);
      }

      /// <summary>
      /// Set by Dispose after the page is unloaded and the scroller handlers are removed, before
      /// the modes are disposed.
      /// </summary>
      public bool IsDisposing { get; set; } = false;
      /// <summary>
      /// Unloads the page first, because UnloadPage needs _undoStack, _selection and _pageHost.
      /// Then it removes scroller handlers, disposes modes, the page host, disposable TGT
      /// components and popups. Afterwards _pageHost is null, so Hosts yields nothing.
      /// </summary>
      public void Dispose()
      {
         UnloadPage();
         _dpVW.RemoveValueChanged(__Scroller, Scroller_PropsChanged);
         _dpVH.RemoveValueChanged(__Scroller, Scroller_PropsChanged);
         _dpEW.RemoveValueChanged(__Scroller, Scroller_PropsChanged);
         _dpEH.RemoveValueChanged(__Scroller, Scroller_PropsChanged);

         IsDisposing = true;

         foreach (IMode mode in _registeredModes)
            mode.Dispose();

         _registeredModes.Clear();
         _controlContext = null;

         if (_pageHost != null)
         {
            _pageHost.ChildAdded -= Control_ChildAdded;
            _pageHost.ChildRemoved -= Control_ChildRemoved;
            _pageHost.ContentPropertyChanged = null;
            _pageHost.Dispose();
            _pageHost = null;
         }

         // The null-conditional chain skips disposal when there is no TGT or it holds no
         // components.
         if (((TGT)_tgt)?.Components?.Count > 0)
         {
            foreach (Jalvador.TGDLib.Component c in ((TGT)_tgt).Components)
            {
               (c as IDisposable)?.Dispose();
            }
         }
         _tgt = null;

         if (_popups.Count > 0)
         {
            foreach (ControlHost popup in _popups)
            {
               popup.Dispose();
            }
            _popups.Clear();
         }
      }

      /// <summary>
      /// Viewport or extent changes can change both CanBeScrolled and ReadyToPan.
      /// </summary>
      private void Scroller_PropsChanged(object obj, EventArgs args)
      {
         NotifyPropertyChanged("CanBeScrolled");
         NotifyPropertyChanged("ReadyToPan");
      }

      /// <summary>
      /// Deadlines in tick-count milliseconds, cast to uint, before which drag-enter or drag-leave
      /// events are ignored.
      /// </summary>
      uint _ignoreDragEnterBefore = 0;
      uint _ignoreDragLeaveBefore = 0;
      internal void IgnoreDragEnterFor(uint milliseconds)
      {
         // Example: with TickCount at 5000, a call with 100 ignores drag-enter events until tick
         // 5100.
         _ignoreDragEnterBefore = milliseconds + (uint)System.Environment.TickCount;
      }

      internal void IgnoreDragLeaveFor(uint milliseconds)
      {
         _ignoreDragLeaveBefore = milliseconds + (uint)System.Environment.TickCount;
      }

      /// <summary>
      /// While Space is held (ReadyToPan has a value) the press is consumed so no control gets it.
      /// Panning starts only when the content can actually scroll.
      /// </summary>
      protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
      {
         base.OnPreviewMouseLeftButtonDown(e);
         if (ReadyToPan.HasValue)
         { // we are in the pan mode so we quit setting focus the this
            e.Handled = true;
            if (ReadyToPan.Value)    // begin panning        
               Mode = _modePan.Start(e.GetPosition(this));
         }
      }

      protected override void OnPreviewKeyDown(KeyEventArgs e)
      {
         // Space toggles ReadyToPan, so both press and release re-notify it.
         base.OnPreviewKeyDown(e);
         if (e.Key == Key.Space)
         {
            NotifyPropertyChanged("ReadyToPan");
         }
      }
      protected override void OnKeyUp(KeyEventArgs e)
      {
         base.OnKeyUp(e);
         if (e.Key == Key.Space)
         {
            NotifyPropertyChanged("ReadyToPan");
         }
      }

      /// <summary>
      /// Outside the ignore window, pulls the component description out of the drag data and starts
      /// the drag-new mode. StartDragMode ignores null data. Effects stay None because the mode
      /// itself places the new control.
      /// </summary>
      protected override void OnDragEnter(DragEventArgs e)
      {
         base.OnDragEnter(e);
         if ((uint)System.Environment.TickCount < _ignoreDragEnterBefore)
            return;
         if (e.Data != null)
         {
            IHMIComponentDescription data = e.Data.GetData(HMIEditor.ObjectTypeDescriptorValue) as IHMIComponentDescription;
            StartDragMode(data);
         }
         e.Effects = DragDropEffects.None;
         e.Handled = true;
      }

      /// <summary>
      /// Leaving the editor cancels a running drag-new mode, because Mode = null stops it with
      /// Stop(true).
      /// </summary>
      protected override void OnDragLeave(DragEventArgs e)
      {
         base.OnDragLeave(e);
         if ((uint)System.Environment.TickCount < _ignoreDragLeaveBefore)
            return;
         if (_modeDragNew == _currentMode)
            Mode = null;
      }

      /// <summary>
      /// The drop position is reported in canvas coordinates converted to a drawing point.
      /// </summary>
      protected override void OnDragOver(DragEventArgs e)
      {
         base.OnDragOver(e);
         if (_modeDragNew == _currentMode)
         {
            System.Drawing.Point pt = UIElements.ToDr(e.GetPosition(EditorCanvas));
            _modeDragNew.MovetoPosition(pt);
         }
      }
      /// <summary>
      /// Stop(false) ends the drag-new mode without cancelling. The 100 ms window keeps a
      /// drag-enter that arrives right after the drop from starting another drag mode.
      /// </summary>
      protected override void OnDrop(DragEventArgs e)
      {
         base.OnDrop(e);
         if (_modeDragNew == _currentMode)
         {
            _modeDragNew.Stop(false);
            this.IgnoreDragEnterFor(100);
            Mode = null;
         }
         e.Effects = DragDropEffects.None;
      }

      /// <summary>
      /// Unscaled space added around the page for controls sticking out beyond it. A Left of zero
      /// means stale, because a computed value always has Left of at least 5.
      /// </summary>
      private Thickness _editorMarginCore = new Thickness();
      private const double _minEditorMargin = 10.0;
      private const double _minMarginCore = 5.0;
      /// <summary>
      /// Scales the core margin and adds a fixed 10. Example: a core Left of 5 at scale 2 gives
      /// 5×2+10 = 20.
      /// </summary>
      public Thickness EditorMargin
      {
         get
         {
            UpdateEditorMarginCore();
            return new Thickness(
               _editorMarginCore.Left * _scaleFactor + _minEditorMargin,
               _editorMarginCore.Top * _scaleFactor + _minEditorMargin,
               _editorMarginCore.Right * _scaleFactor + _minEditorMargin,
               _editorMarginCore.Bottom * _scaleFactor + _minEditorMargin);
         }
      }

      internal HMIEditorCanvas EditorCanvas { get { return __EditorCanvas; } }

      public IHiddenContentTracker HiddenContentTracker { get { return _hiddenHostTracker; } }

      /// <summary>
      /// Defaults to the shared instance and can be replaced through the setter.
      /// </summary>
      private Jalvador.BaseLib.PropertyValueThroughDescriptor _propertyValueService = Jalvador.BaseLib.PropertyValueThroughDescriptor.Instance;
      public Jalvador.BaseLib.PropertyValueThroughDescriptor PropertyValueService { get { return _propertyValueService; } set { _propertyValueService = value; } }


      /// <summary>
      /// True when the viewport is smaller than the extent on either axis. It is false before
      /// __Scroller exists.
      /// </summary>
      public bool CanBeScrolled
      {
         get { return __Scroller != null && (__Scroller.ViewportWidth < __Scroller.ExtentWidth || __Scroller.ViewportHeight < __Scroller.ExtentHeight); }
      }

      /// <summary>
      /// Tri-state. Null when Space is not down. Otherwise whether scrolling is possible.
      /// OnPreviewMouseLeftButtonDown consumes the click for both non-null values but pans only on
      /// true.
      /// </summary>
      public bool? ReadyToPan
      {
         get
         {
            if (!(Keyboard.GetKeyStates(Key.Space) & KeyStates.Down).HasFlag(KeyStates.Down))
               return null;

            return CanBeScrolled;
         }
      }



      /// <summary>
      /// A fraction where 1.0 means 100 percent. The ScaleFactors table is in percent, and the
      /// wheel handler converts between the two.
      /// </summary>
      double _scaleFactor = 1.0;
      public double ScaleFactor
      {
         get
         {
            return _scaleFactor;
         }
         // On change it drops the cached transforms so they are rebuilt at the new scale,
         // re-notifies the margin, and rebuilds the grid brush, whose tile size depends on the
         // scale.
         set
         {
            if (_scaleFactor != value)
            {
               _scaleFactor = value;
               NotifyPropertyChanged("ScaleFactor");

               _scaleTransform = null;
               _scaleInvTransform = null;
               NotifyPropertyChanged("ScaleTransform");
               NotifyPropertyChanged("ScaleInvTransform");
               NotifyPropertyChanged("EditorMargin");
               InvalidateGridBrush();
            }
         }
      }

      /// <summary>
      /// The following members define what scaling/zoom factors the editor (and the cmbo box) could virtually apply
      /// </summary>
      public static readonly double[] ScaleFactors = new double[] {10.0
                                                           , 12.5
                                                           , 25.0
                                                           , 100 / 3.0
                                                           , 50.0
                                                           , 200 / 3.0
                                                           , 75.0
                                                           , 80.0
                                                           , 90.0
                                                           , 100.0
                                                           , 125.0
                                                           , 150.0
                                                           , 175.0
                                                           , 200.0
                                                           , 250.0
                                                           , 300.0
                                                           , 400.0
                                                           , 500.0
                                                           , 800.0
                                                           , 1000.0};

      /// <summary>
      /// Built lazily and frozen, so bindings can share it. The ScaleFactor setter discards it.
      /// </summary>
      System.Windows.Media.ScaleTransform _scaleTransform;
      public System.Windows.Media.Transform ScaleTransform
      {
         get
         {
            if (_scaleTransform == null)
            {
               _scaleTransform = new System.Windows.Media.ScaleTransform(_scaleFactor, _scaleFactor);
               _scaleTransform.Freeze();
            }
            return _scaleTransform;
         }
      }

      /// <summary>
      /// The reciprocal scale, for example 0.5 gives 2. It is cached and reset together with the
      /// forward transform.
      /// </summary>
      System.Windows.Media.ScaleTransform _scaleInvTransform;
      public System.Windows.Media.Transform ScaleInvTransform
      {
         get
         {
            if (_scaleInvTransform == null)
            {
               _scaleInvTransform = new System.Windows.Media.ScaleTransform(1.0 / _scaleFactor, 1.0 / _scaleFactor);
               _scaleInvTransform.Freeze();
            }
            return _scaleInvTransform;
         }
      }

      /// <summary>
      /// Recomputes only when stale. It takes the union of the selection bounds and the page bounds
      /// of every host visible in the editor, then reserves how far that union reaches left of or
      /// above zero, or beyond the page width and height, plus 5. Example: union left −30 and right
      /// 900 on an 800-wide page gives Left 35 and Right 105.
      /// </summary>
      public void UpdateEditorMarginCore()
      {
         if (_editorMarginCore.Left == 0)
         {
            // With nothing selected and no visible host these extremes remain, and every side
            // resolves to the minimum of 5.
            double left = double.MaxValue;
            double top = double.MaxValue;
            double right = double.MinValue;
            double bottom = double.MinValue;

            if (_selection != null && !_selection.IsEmpty)
            {
               System.Drawing.Rectangle rect = _selection.Bounds;
               left = rect.Left;
               top = rect.Top;
               right = rect.Right;
               bottom = rect.Bottom;
            }

            foreach (ControlHost host in this.Hosts)
            {
               if (host.GetTreeVisibleInEditor())
               {
                  System.Drawing.Rectangle rect = GetBounds(host);
                  if (left > rect.Left)
                     left = rect.Left;
                  if (top > rect.Top)
                     top = rect.Top;
                  if (right < rect.Right)
                     right = rect.Right;
                  if (bottom < rect.Bottom)
                     bottom = rect.Bottom;
               }
            }

            _editorMarginCore = new Thickness(Math.Max(-left, 0) + _minMarginCore,
                                              Math.Max(-top, 0) + _minMarginCore,
                                              Math.Max(right - this.PageHost.Width, 0) + _minMarginCore,
                                              Math.Max(bottom - this.PageHost.Height, 0) + _minMarginCore);
         }
      }

      /// <summary>
      /// Resetting to zero marks the core stale. The next read of EditorMargin, prompted by the
      /// notification, recomputes it.
      /// </summary>
      public void InvalidateEditorMargin()
      {
         _editorMarginCore = new Thickness();
         NotifyPropertyChanged("EditorMargin");
      }

      /// <summary>
      /// Runs only once the viewport has a size. On each axis a control larger than the viewport
      /// gets viewport/(size×1.2), leaving 20% spare, and otherwise 1.0. The smaller value wins.
      /// Example: a 2000×600 control in a 1000×800 viewport gives min(1000/2400, 1.0) ≈ 0.417.
      /// </summary>
      public void ZoomToFit(ControlHost control)
      {
         if (__Scroller.ViewportWidth > 0 && __Scroller.ViewportHeight > 0)
         {
            Rect controlBounds = UIElements.ToWPF(control.ContentBounds);

            double fitX = (controlBounds.Width > __Scroller.ViewportWidth ? __Scroller.ViewportWidth / (controlBounds.Width * 1.2) : 1.0);
            double fitY = (controlBounds.Height > __Scroller.ViewportHeight ? __Scroller.ViewportHeight / (controlBounds.Height * 1.2) : 1.0);

            // The result is assigned directly and not snapped to a ScaleFactors entry. A control
            // that fits gives 1.0, which resets the zoom to 100%.
            this.ScaleFactor = Math.Min(fitX, fitY);
         }
      }

      public void ScrollToControl(ControlHost control)
      {
         ScrollToRect(control.ContentBounds);
      }

      /// <summary>
      /// Scrolls so the rectangle's top-left corner lands at the viewport's top-left. When the
      /// whole page fits in the viewport and contains the rectangle, the page rectangle is used
      /// instead, so the page stays fully visible.
      /// </summary>
      public void ScrollToRect(System.Drawing.Rectangle rectDr)
      {
         Rect rect = GetRectInScrollViewCoords(rectDr);

         // if the control fits within the SCROLL-VIEW and page rect can also be displayed simulatenously,
         // then we try to center the control and the page simulatenously
         Rect pageRect = GetRectInScrollViewCoords(_pageHost.ContentBounds);
         if (pageRect.Width <= __Scroller.ViewportWidth && pageRect.Height <= __Scroller.ViewportHeight
            && pageRect.Contains(rect))
         { // center the control and the page simulatenously
            rect = pageRect;
         }

         __Scroller.ScrollToHorizontalOffset(rect.Left);
         __Scroller.ScrollToVerticalOffset(rect.Top);
      }

      /// <summary>
      /// Offsets by the unscaled core margin, then scales position and size. Example: (100,50) with
      /// margin (5,5) at scale 2 gives (210,110). The fixed 10 of EditorMargin is not included.
      /// </summary>
      private Rect GetRectInScrollViewCoords(System.Drawing.Rectangle rectDr)
      {
         var result = UIElements.ToWPF(rectDr);
         result.Offset(_editorMarginCore.Left, _editorMarginCore.Top);
         result.Scale(_scaleFactor, _scaleFactor);
         return result;
      }

      /// <summary>
      /// No selection scrolls to the page, one control scrolls to that control, and several scroll
      /// to the combined selection bounds.
      /// </summary>
      public void ScrollToActiveControl()
      {
         IReadOnlyList<ControlHost> selected = _selection.SelectedControls;
         if (selected.Count == 0)
            ScrollToControl(_pageHost);
         else if (selected.Count == 1)
            ScrollToControl(selected[0]);
         else
            ScrollToRect(_selection.Bounds);
      }

      /// <summary>
      /// Walks up to the page's container control, then back down through each parent's
      /// ItemContainerGenerator. It returns null when any level has no generated container.
      /// </summary>
      public ControlHostControl ContainerControlFromHost(ControlHost host)
      {
         if (host == null || host == _pageHost)
            return __PageHostControl;
         else
         {
            ControlHostControl parentControl = ContainerControlFromHost(host.Parent);
            if (parentControl == null)
               return null;
            return parentControl.ItemContainerGenerator?.ContainerFromItem(host) as ControlHostControl;
         }
      }

      private IFocusedModeProvider _focusedModeProvider;
      public IFocusedModeProvider FocusedModeProvider
      {
         get
         {
            return _focusedModeProvider;
         }
         set
         {
            if (_focusedModeProvider != value)
            {
               _focusedModeProvider = value;
               NotifyPropertyChanged("FocusedModeProvider");
            }
         }
      }

      /// <summary>
      /// Toggles the mode. With none running it starts one for the virtual keyboard detector, and
      /// otherwise it ends the running mode.
      /// </summary>
      private void FocusedEdit_Click(object obj, EventArgs args)
      {
         SetFocusedEditMode(_focusedEditMode == null ? this._popupUsageDetector : null);
      }

      #endregion

      #region ContentID handling

      /// <summary>
      /// Gives an empty string for null and "Name (Page)" for the page, or the localized page word
      /// alone when no page is loaded. For a control it gives "ContentName (Type)" with a leading
      /// "TVB" dropped from longer type names, for example TVBGauge becomes "Gauge1 (Gauge)".
      /// </summary>
      private string GetNameWithType(ContentHost ch)
      {
         if (ch == null)
         {
            return string.Empty;
         }
         else if (ch is PageHost)
         {
            if (this.Page == null)
               return Properties.Localizable.StrPage;

            return string.Format("{0} ({1})", this.Page.Name, Properties.Localizable.StrPage);
         }
         else
         {
            string contentType = ch.Content.GetType().Name;
            if (contentType.Length > 3 && contentType.StartsWith("TVB"))
               contentType = contentType.Substring(3);
            return string.Format("{0} ({1})", ch.ContentName, contentType);
         }
      }

      /// <summary>
      /// Re-entrancy guard. Tooltip opening is ignored while a previous call is still building its
      /// text.
      /// </summary>
      bool _isInOnControlToolTipOpening = false;
      /// <summary>
      /// Builds the control's tooltip from its bound properties ("Name = script"), event action
      /// lists, and counts of custom properties and styles, trimming trailing line breaks. An empty
      /// body suppresses the page's tooltip and shows just the name for a control. Otherwise the
      /// name becomes the header. The result is stored in the host's ToolTipInfo.
      /// </summary>
      private void ControlHost_ToolTipOpening(object obj, ToolTipEventArgs e)
      {
         if (_isInOnControlToolTipOpening)
            return;

         try
         {
            _isInOnControlToolTipOpening = true;
            ControlHost contentHost = (e.OriginalSource as FrameworkElement).DataContext as ControlHost;
            bool isPage = (contentHost == _pageHost);

            string tipHeader = null;
            string tipBody = null;
            if (contentHost != null)
            {
               System.Text.StringBuilder tipbuilder = new System.Text.StringBuilder(128);
               foreach (ContentHost.PropertyHost ph in contentHost.PropertyHosts)
               {
                  if (ph.IsBound)
                  {
                     tipbuilder.Append(ph.Descriptor.Name);
                     tipbuilder.Append(" = ");
                     tipbuilder.AppendLine(ph.Binding.ToScript());
                  }
               }

               foreach (ContentHost.EventHost eh in contentHost.EventHosts)
               {
                  if (eh.HasActionList)
                  {
                     tipbuilder.Append(eh.Descriptor.Name);
                     // With several actions, each gets its own line indented by six spaces plus
                     // three per indent level, and continue moves straight on to the next event.
                     if (eh.ActionList.Actions.Count > 1)
                     {
                        tipbuilder.AppendLine(" = ");
                        foreach (var action in eh.ActionList.Actions)
                        {
                           tipbuilder.Append("      ");
                           for (int i = 0, iEnd = eh.ActionList.GetIndentLevel(action); i < iEnd; ++i)
                              tipbuilder.Append("   ");

                           tipbuilder.AppendLine(action.UIString + action.CommentSuffix);
                        }
                        continue;
                     }
                     else
                     {
                        tipbuilder.Append(" = ");
                        // With a single action, it is written on the same line as the event name.
                        EventActionBase action = eh.ActionList.Actions[0];
                        tipbuilder.AppendLine(action.UIString + action.CommentSuffix);
                     }
                  }
               }

               int count = contentHost.VariableCount;
               if (count > 0)
               {
                  tipbuilder.AppendFormat(Properties.Localizable.StrCustomProperties_0_, count);
                  tipbuilder.AppendLine();
               }
               count = contentHost.StyleCount;
               if (count > 0)
               {
                  tipbuilder.AppendFormat(Properties.Localizable.StrStyles_0_, count);
                  tipbuilder.AppendLine();
               }
               // Strips trailing CR and LF characters so an empty builder really means nothing to
               // show.
               while (tipbuilder.Length > 0 && (tipbuilder[tipbuilder.Length - 1] == '\n' || tipbuilder[tipbuilder.Length - 1] == '\r'))
               {
                  --tipbuilder.Length;
               }

               if (tipbuilder.Length == 0)
               {
                  if (isPage)
                     e.Handled = true;
                  else
                     tipBody = GetNameWithType(contentHost);
               }
               else
               {
                  tipHeader = GetNameWithType(contentHost);
                  tipBody = tipbuilder.ToString();
               }

               contentHost.ToolTipInfo = new ToolTipInfo(tipHeader, tipBody);
            }
            else
               e.Handled = true;
         }
         finally
         {
            _isInOnControlToolTipOpening = false;
         }
      }

      #endregion

      #region INotifyPropertyChanged Members

      public event PropertyChangedEventHandler PropertyChanged;
      /// <summary>
      /// CallerMemberName fills in the caller's name when no name is passed. Most callers here pass
      /// the name explicitly.
      /// </summary>
      protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string propertyName = null)
      {
         if (PropertyChanged != null)
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }

      #endregion

      #region Control tree management

      #region ContentHost navigation

      /// <summary>
      /// Case-insensitive comparison of content names across Hosts, including the page host,
      /// excluding c. A null c checks every host. Example: "button1" clashes with "Button1".
      /// </summary>
      private bool IsNameClash(ContentHost c, string name)
      {
         foreach (var host in Hosts)
         {
            if (host != c && string.Compare(host.ContentName, name, true) == 0)
               return true;
         }
         return false;
      }

      /// <summary>
      /// Set while a clash is being resolved, because assigning ContentName below raises another
      /// Name change that must not be re-checked.
      /// </summary>
      bool _inChangingName;
      /// <summary>
      /// Handles property changes from hosts in the page tree. A clashing Name is rejected with a
      /// message, reverted, and replaced by a generated name if the old one also clashes. Then the
      /// property is classified. Only counted changes become an undo action, while collecting, and
      /// set IsPageModified.
      /// </summary>
      private void OnHostedControlPropertyChanged(object sender, PropertyDescriptor propertyInfo, object oldValue, object newValue)
      {
         ControlHost controlHost = this.Hosts.FirstOrDefault(h_ => h_.Content == sender);
         if (controlHost != null)
         {
            string name = propertyInfo.Name;
            if (name == "Name" && !_inChangingName)
            {
               try
               {
                  _inChangingName = true;
                  var nv = newValue as string;
                  var ov = oldValue as string;
                  if (IsNameClash(controlHost, newValue as string))
                  {
                     System.Windows.MessageBox.Show(Properties.Localizable.StrAControlWithSuchNameAlreadyExists___);
                     Type controlType = sender.GetType();
                     nv = ov; // first of all we revert the name 
                     // Generated names come from the content's type name, so they count up from
                     // that type's counter until a free one is found.
                     while (IsNameClash(controlHost, nv))
                     {
                        nv = GenerateNextControlName(controlType);
                     }
                     controlHost.ContentName = nv;
                  }
               }
               finally
               {
                  _inChangingName = false;
               }
            }
            bool checkTGD = false;
            // A geometry change can move a control outside the page, so the margin is recomputed.
            if (name == "Location" || name == "Size" || name == "Bounds")
            {
               InvalidateEditorMargin();
               checkTGD = true;
            }
            else if (name == "Top" || name == "Bottom" || name == "Left" || name == "Right")
            {
               checkTGD = false;
            }
            else if (name == "Parent")
            {
               checkTGD = false;
            }
            else if (name == "BackColor")
            {
               checkTGD = true;
               // The grid color depends on the page's background brightness, so a new page back
               // color rebuilds the grid brush.
               if (controlHost == _pageHost)
               {
                  InvalidateGridBrush();
               }
            }
            else
            { // we check other properties against TGT
               // Any other property counts when no TGT is loaded or the TGT describes it for this
               // content type.
               if (_tgt == null || ((TGT)this._tgt).GetProperty(sender.GetType().ToString(), name, false) != null)
                  checkTGD = true;
            }

            if (checkTGD)
            {
               // LoadPage, PasteFromData and DeleteSelected switch collecting off while they
               // change hosts, so those changes do not arrive here as individual actions.
               if (_undoStack.IsCollecting) // do not undo Location moved etc
               {
                  // The undo record identifies the host by its Name, not its ContentName.
                  _undoStack.AddAction(new Editor.Undo.UndoPropertyValueChange(this, controlHost.Name, propertyInfo, oldValue, newValue));
               }
               IsPageModified = true;
            }
         }
      }

      #region 'Walker' methods

      /// <summary>
      /// Pre-order walk. Stop aborts the whole traversal, Continue descends into the children, and
      /// any other result skips that host's children but carries on with its siblings.
      /// </summary>
      private static TraverseResult HostWalker(ControlHost host, Func<ControlHost, TraverseResult> walker)
      {
         TraverseResult tr = walker(host);
         if (tr == TraverseResult.Stop)
            return tr;
         else if (tr == TraverseResult.Continue)
         {
            foreach (ControlHost subhost in host.Children)
            {
               tr = HostWalker(subhost, walker);
               if (tr == TraverseResult.Stop)
                  return tr;
            }
            return tr;
         }
         else
            return TraverseResult.Continue;
      }

      public static void WalkHosts(ControlHost host, Func<ControlHost, TraverseResult> walker)
      {
         HostWalker(host, walker);
      }

      /// <summary>
      /// Post-order enumeration. Children, recursively, come before their parent, so the starting
      /// host is yielded last.
      /// </summary>
      public static IEnumerable<ControlHost> EnumHosts(ControlHost host)
      {
         foreach (ControlHost subchild in host.Children)
            foreach (ControlHost ch in EnumHosts(subchild))
               yield return ch;
         yield return host;
      }

      /// <summary>
      /// Yields nothing after Dispose. Otherwise it includes the page host itself as the final
      /// element.
      /// </summary>
      public IEnumerable<ControlHost> Hosts { get { return _pageHost == null ? Enumerable.Empty<ControlHost>() : EnumHosts(_pageHost); } }

      #endregion 'Walker' methods


      protected void Control_ChildAdded(object sender, ControlHostEventArgs e)
      {
         General_HostAdded(e);
      }

      /// <summary>
      /// Wires a newly added host, updates the name counter, marks the page modified, raises
      /// ElementCollectionChanged and ControlHostAdded, and invalidates the margin if the child
      /// sticks out of its parent.
      /// </summary>
      internal void General_HostAdded(ControlHostEventArgs e)
      {
         ControlHost child = e.ControlHost;

         child.ContentPropertyChanged = OnHostedControlPropertyChanged;
         // Removing before adding keeps exactly one subscription when a host is re-added, for
         // example after being moved between parents.
         child.ChildAdded -= Control_ChildAdded;
         child.ChildAdded += Control_ChildAdded;
         child.ChildRemoved -= Control_ChildRemoved;
         child.ChildRemoved += Control_ChildRemoved;

         UpdateNextControlName(child, true);
         this.IsPageModified = true;

         RaiseElementCollectionChanged();

         if (ControlHostAdded != null)
            ControlHostAdded(this, e);

         InvalidateEditorMarginIfCtrlOutsideParent(child);
      }

      protected void Control_ChildRemoved(object sender, ControlHostEventArgs e)
      {
         General_ControlRemoved(e);
      }

      /// <summary>
      /// Reverses General_HostAdded. The name counter is adjusted only while the host still has
      /// content, because the content can already be null after disposal.
      /// </summary>
      internal void General_ControlRemoved(ControlHostEventArgs e)
      {
         ControlHost child = e.ControlHost;

         child.ChildAdded -= Control_ChildAdded;
         child.ChildRemoved -= Control_ChildRemoved;
         child.ContentPropertyChanged = null;
         if (child.Content != null) // the host should never be cleared (done in own Dispose() though) on the other hand the content could be null after disposal
            UpdateNextControlName(child, false);
         this.IsPageModified = true;

         RaiseElementCollectionChanged();

         if (ControlHostRemoved != null)
            ControlHostRemoved(this, e);

         InvalidateEditorMarginIfCtrlOutsideParent(child);
      }

      /// <summary>
      /// ContentBounds is relative to the parent, so the child is shifted by the parent's location
      /// before the containment test. Example: parent (100,100,200,200) and child (150,10,80,40)
      /// give (250,110,80,40), whose right edge of 330 passes 300.
      /// </summary>
      private void InvalidateEditorMarginIfCtrlOutsideParent(ControlHost host)
      {
         var childRect = host.ContentBounds;
         // A host with no parent, such as one being removed, is compared against the page host.
         var parentRect = (host.Parent ?? _pageHost).ContentBounds;
         childRect.Offset(parentRect.Left, parentRect.Top);
         if (!parentRect.Contains(childRect))
         {
            InvalidateEditorMargin();
         }
      }

      /// <summary>
      /// Setting Parent attaches the host. atTop gives index 0, the index BringSelectedToFront and
      /// paste use. Otherwise it takes the last index.
      /// </summary>
      internal static void AddControlHost(ControlHost host, ControlHost parent, bool atTop)
      {
         host.Parent = parent;
         if (parent != null)
         {
            int childIndex = atTop ? 0 : parent.Children.Count - 1;
            host.ChildIndex = childIndex;
         }
      }

      /// <summary>
      /// Walks up the Parent chain of Windows Forms controls and U2C widgets, comparing each
      /// ancestor with parent. The child itself is not compared, because each step moves up one
      /// level before comparing.
      /// </summary>
      public static bool CheckIfParent(object child, object parent)
      {
         object curr = child;
         while (curr != null)
         {
            var aComponent = curr as System.Windows.Forms.Control;
            if (aComponent != null)
            {
               curr = aComponent.Parent;
            }
            else
            {
               var aWidget = curr as Jalvador.U2C.U2C_Widget;
               if (aWidget != null)
               {
                  curr = aWidget.Parent;
               }
            }

            if (parent == curr)
               return true;
         }
         return false;
      }

      #endregion ContentHost navigation

      #endregion

      #region Mouse handling

      /// <summary>
      /// Works on _clickedOn rather than its ch argument. Hooking adds the three handlers and
      /// captures the mouse, and unhooking removes them and releases the capture.
      /// </summary>
      private void HookMouse(ControlHostControl ch, bool hook)
      {
         if (hook)
         {
            _clickedOn.LostMouseCapture += Control_LostMouseCapture;
            _clickedOn.MouseMove += Control_MouseMove;
            _clickedOn.MouseUp += Control_MouseUp;
            _clickedOn.CaptureMouse();
         }
         else
         {
            _clickedOn.LostMouseCapture -= Control_LostMouseCapture;
            _clickedOn.MouseUp -= Control_MouseUp;
            _clickedOn.MouseMove -= Control_MouseMove;
            _clickedOn.ReleaseMouseCapture();
         }
      }

      /// <summary>
      /// The pressed host control and the canvas point of the press. _clickPoint is shared with the
      /// page handlers for drag thresholds and right-click tests.
      /// </summary>
      ControlHostControl _clickedOn;
      System.Windows.Point _clickPoint;
      /// <summary>
      /// Any running mode is cancelled and the click ends there. Otherwise the context menu is
      /// closed and the pressed control is tracked with the mouse captured.
      /// </summary>
      private void Control_MouseDown(object sender, MouseButtonEventArgs args)
      {
         args.Handled = true;
         this.Focus();

         if (Mode != null)
         {
            CancelCurrentMode();
            return;
         }

         RaiseCloseContextMenu();

         _clickedOn = sender as ControlHostControl;
         if (_clickedOn != null)
         {
            _clickPoint = args.GetPosition(EditorCanvas);
            HookMouse(_clickedOn, true);
         }
      }

      /// <summary>
      /// Reacts only when the tracked control has really lost capture. The handlers are removed and
      /// tracking stops.
      /// </summary>
      private void Control_LostMouseCapture(object sender, MouseEventArgs args)
      {
         if (sender == _clickedOn
            && !_clickedOn.IsMouseCaptured) // ignore capture lost internally
         {
            HookMouse(_clickedOn, false);
            _clickedOn = null;
         }
      }

      /// <summary>
      /// Only a release on the tracked control counts. It is unhooked first, then handled as a
      /// click.
      /// </summary>
      private void Control_MouseUp(object sender, MouseButtonEventArgs args)
      {
         if (sender == _clickedOn)
         {
            args.Handled = true;
            HookMouse(_clickedOn, false);
            Control_MouseClick(sender, args);
            _clickedOn = null;
         }
      }

      /// <summary>
      /// Double-clicking a selected group member makes it the only selected control, so a single
      /// member of a group can be edited.
      /// </summary>
      protected override void OnPreviewMouseDoubleClick(MouseButtonEventArgs e)
      {
         base.OnPreviewMouseDoubleClick(e);
         System.Windows.DependencyObject dp = e.OriginalSource as DependencyObject;
         if (dp != null)
         {
            ControlHostControl hostControl = dp.FindVisualParent<ControlHostControl>();
            ControlHost host = hostControl?.DataContext as ControlHost;
            if (host != null)
            {
               if (_selection.Contains(host))
               {
                  if (host.GroupMembership != null && host.GroupMembership.Count > 0)
                  {   // if host is a group member then we make it the one and only selected control.
                     _selection.Replace(host, false);
                  }
               }
            }
         }
      }

      /// <summary>
      /// While the left button is held and captured, a move beyond the system drag distance selects
      /// the host if needed, stops this move tracking and starts move mode at the current point.
      /// </summary>
      private void Control_MouseMove(object sender, MouseEventArgs args)
      {
         ControlHostControl chc = _clickedOn;
         ControlHost ch = chc?.DataContext as ControlHost;
         if (chc != null && chc == sender && args.LeftButton == MouseButtonState.Pressed && chc.IsMouseCaptured)
         {
            args.Handled = true;
            System.Windows.Point p = args.GetPosition(EditorCanvas);
            if (Math.Abs(p.X - _clickPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
                Math.Abs(p.Y - _clickPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
            {
               if (!_selection.Contains(ch))
                  _selection.Replace(ch, true);
               chc.MouseMove -= Control_MouseMove;
               chc.MouseUp += Control_MouseUp;
               StartMoveMode(p, ch);
            }
         }
      }

      internal void StartMoveMode(System.Windows.Point startPos, ControlHost gripped)
      {
         // Move mode takes the gripped host and the start point converted to a drawing point.
         Mode = _modeMove.Start(gripped, UIElements.ToDr(startPos));
      }

      /// <summary>
      /// A left click with Ctrl toggles the host in the selection. Without Ctrl it makes the host
      /// the sole selection unless it already is. A right click within the drag threshold of the
      /// press selects an unselected host and opens the context menu.
      /// </summary>
      private void Control_MouseClick(object sender, MouseButtonEventArgs args)
      {
         ControlHostControl hostControl = sender as ControlHostControl;
         ControlHost host = hostControl?.DataContext as ControlHost;
         if (args.ChangedButton == MouseButton.Left)
         {
            if (host != null)
            {
               if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
               { // special selection mode
                  if (_selection.SelectedControls.Contains(host))
                     _selection.Remove(host, true);
                  else
                     _selection.Add(host, true);
               }
               else if (_selection.ControlsCount != 1 || !_selection.SelectedControls.Contains(host))
               {
                  _selection.Replace(host, true);
               }
            }
         }
         else if (args.ChangedButton == MouseButton.Right)
         {
            System.Windows.Point p = args.GetPosition(EditorCanvas);
            if (Math.Abs(p.X - _clickPoint.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(p.Y - _clickPoint.Y) < SystemParameters.MinimumVerticalDragDistance &&
                host != null)
            {
               if (!_selection.SelectedControls.Contains(host))
                  _selection.Replace(host, true);

               RaiseDisplayContextMenu();
            }
         }
      }

      #endregion

      private Mode_Pan _modePan;
      private Mode_Move _modeMove;
      private Mode_Resize _modeResize;
      private Mode_DragNew _modeDragNew;
      private Mode_ModifySelection _modeModifySelection;
      private Mode_TestPageSize _modeTestPageSize;

      /// <summary>
      /// Null modes are skipped. The mode is returned so it can be assigned to its typed field in
      /// one statement.
      /// </summary>
      private T RegisterMode<T>(T mode) where T : IMode
      {
         if (mode != null)
            _registeredModes.Add(mode);

         return mode;
      }

      #region Active mode handling

      /// <summary>
      /// Raised from Handler_ModeEnded when the current mode ends by itself. A mode replaced
      /// through the Mode setter is detached first and does not raise it.
      /// </summary>
      public event EventHandler EditModeFinished;

      IMode _currentMode;
      public IMode Mode
      {
         get { return _currentMode; }
         // A running previous mode is detached and then stopped, so its Ended event cannot
         // re-enter this setter. A null or already ended value leaves no current mode.
         set
         {
            if (_currentMode != null && !_currentMode.IsEnded)
            {
               _currentMode.Ended -= Handler_ModeEnded;
               _currentMode.Stop(true);
            }

            if (_currentMode != value)
            {
               _currentMode = value == null || value.IsEnded ? null : value;
               if (_currentMode != null)
                  _currentMode.Ended += Handler_ModeEnded;

               NotifyPropertyChanged("Mode");
            }
         }
      }

      /// <summary>
      /// Detaches itself, raises EditModeFinished, then clears Mode. The sender has already ended,
      /// so the setter does not stop it again.
      /// </summary>
      void Handler_ModeEnded(IMode sender, bool cancelled)
      {
         sender.Ended -= Handler_ModeEnded;
         EventHandler h = EditModeFinished;
         if (h != null)
            h(this, EventArgs.Empty);
         Mode = null;
      }

      #endregion

      #region Page mouse handling

      /// <summary>
      /// Ctrl+wheel steps through ScaleFactors in percent. Up takes the first entry above the
      /// current percent and down the last one below it, and nothing changes past either end.
      /// Example: 0.85 goes to 90% up or 80% down. Without Ctrl nothing is handled here.
      /// </summary>
      private void Editor_MouseWheel(object obj, MouseWheelEventArgs args)
      {
         if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
         {
            double currScale = this._scaleFactor;
            double newScale = currScale * 100.0;

            if (args.Delta > 0)
            {
               for (int i = 0, scaleCount = ScaleFactors.Length; i < scaleCount; ++i)
               {
                  double currentScaleFactor = ScaleFactors[i];
                  if (currentScaleFactor > newScale)
                  {
                     newScale = currentScaleFactor;
                     break;
                  }
               }
            }
            else if (args.Delta < 0)
            {
               for (int i = ScaleFactors.Length - 1; i >= 0; --i)
               {
                  double currentScaleFactor = ScaleFactors[i];
                  if (currentScaleFactor < newScale)
                  {
                     newScale = currentScaleFactor;
                     break;
                  }
               }
            }
            newScale /= 100.0;

            // newScale should contain the desired zoom factor; now nail down
            // the location where the user was pointing at (within the designer page) and zoom in/out,
            // so that the LT of the exposed part of the page is kept constant in screen coordinates
            System.Windows.Point pageLocation = args.GetPosition(__PageHostControl);
            double oldOffsetX = __Scroller.HorizontalOffset;
            double oldOffsetY = __Scroller.VerticalOffset;
            ScaleFactor = newScale; // triggers a re-layout immediately
            // Only when content overflows the viewport at the new scale are the offsets adjusted,
            // by (point + margin) × (new − old). Example: point X 100 and margin 5 going from 1.0
            // to 1.25 shift the offset by 105×0.25 = 26.25.
            if (__Scroller.ViewportWidth < newScale * (_editorMarginCore.Left + _pageHost.Width + _editorMarginCore.Right)
               || __Scroller.ViewportHeight < newScale * (_editorMarginCore.Top + _pageHost.Height + _editorMarginCore.Bottom))
            { // scroll bars were visible so the position saved needs to be reset
               double oldScreenX = (pageLocation.X + _editorMarginCore.Left) * currScale;
               double oldScreenY = (pageLocation.Y + _editorMarginCore.Top) * currScale;
               double newScreenX = (pageLocation.X + _editorMarginCore.Left) * newScale;
               double newScreenY = (pageLocation.Y + _editorMarginCore.Top) * newScale;
               __Scroller.ScrollToHorizontalOffset(oldOffsetX + newScreenX - oldScreenX);
               __Scroller.ScrollToVerticalOffset(oldOffsetY + newScreenY - oldScreenY);
            }
         }
      }

      public EditorSelection Selection { get { return _selection; } }
      public Jalvador.TGDLib.PrivateTGT TGTFilter { get { return _tgt; } }

      /// <summary>
      /// A press on empty page area. Like a control press it cancels any running mode, but here it
      /// captures the page host control for rubber-band selection.
      /// </summary>
      private void Editor_MouseDown(object obj, MouseButtonEventArgs e)
      {
         e.Handled = true;
         this.Focus();

         if (Mode != null)
         {
            CancelCurrentMode();
            return;
         }

         RaiseCloseContextMenu();

         _clickPoint = e.GetPosition(EditorCanvas);
         __PageHostControl.CaptureMouse();
      }

      /// <summary>
      /// Always reports the mouse position. A captured left-button drag beyond the system threshold
      /// starts modify-selection mode from the press point.
      /// </summary>
      private void Page_MouseMove(object obj, MouseEventArgs e)
      {
         var newXY = e.GetPosition(EditorCanvas);
         FireMousePosChanged(newXY.X, newXY.Y);
         if (_currentMode != _modeModifySelection && e.LeftButton == MouseButtonState.Pressed && __PageHostControl.IsMouseCaptured)
         {
            if (Math.Abs(newXY.X - _clickPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
                Math.Abs(newXY.Y - _clickPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
            {
               if (Mode != _modeModifySelection || _modeModifySelection.IsEnded)
               {
                  Mode = _modeModifySelection.Start(_clickPoint);
               }
            }
         }
      }

      /// <summary>
      /// A release with no active mode is a plain click. It clears the selection, releases capture,
      /// and on a right click within the threshold and inside the page control opens the context
      /// menu.
      /// </summary>
      private void Page_MouseUp(object sender, MouseButtonEventArgs args)
      {
         if (__PageHostControl.IsMouseCaptured)
         {
            if (_currentMode == null || _currentMode.IsEnded)
            {
               _selection.Clear();
               __PageHostControl.ReleaseMouseCapture();
               var newXY = args.GetPosition(EditorCanvas);

               if (args.ChangedButton == MouseButton.Right)
               {
                  if (Math.Abs(newXY.X - _clickPoint.X) < SystemParameters.MinimumHorizontalDragDistance &&
                      Math.Abs(newXY.Y - _clickPoint.Y) < SystemParameters.MinimumVerticalDragDistance)
                  {
                     if (newXY.X >= 0 && newXY.X < __PageHostControl.ActualWidth && newXY.Y >= 0 && newXY.Y < __PageHostControl.ActualHeight)
                     {
                        RaiseDisplayContextMenu();
                     }
                  }
               }
            }
         }
      }

      private void Page_LostMouseCapture(object obj, MouseEventArgs e)
      {
      }

      /// <summary>
      /// The gripper image's DataContext is the Gripper that resize mode is started with, at the
      /// press point converted to a drawing point.
      /// </summary>
      private void GripperResize_MouseDown(object sender, MouseButtonEventArgs args)
      {
         if (args.ChangedButton == MouseButton.Left)
         {
            Image image = sender as Image;
            if (image != null)
            {
               Gripper gripper = image.DataContext as Gripper;
               if (gripper != null)
               {
                  args.Handled = true;
                  Mode = _modeResize.Start(gripper, UIElements.ToDr(args.GetPosition(EditorCanvas)));
               }
            }
         }
      }

      /// <summary>
      /// The move gripper starts move mode gripping the first selected container, or the first
      /// selected control if none is a container.
      /// </summary>
      private void GripperMove_MouseDown(object sender, MouseButtonEventArgs args)
      {
         if (args.ChangedButton == MouseButton.Left)
         {
            Image image = sender as Image;
            if (image != null)
            {
               Gripper gripper = image.DataContext as Gripper;
               if (gripper != null)
               {
                  args.Handled = true;
                  ControlHost start = this.Selection.SelectedControls.FirstOrDefault(x => x.IsContainer);
                  if (start == null)
                     start = Selection.SelectedControls.First();
                  StartMoveMode(args.GetPosition(EditorCanvas), start);
               }
            }
         }
      }
      #endregion

      #region group

      /// <summary>
      /// Scans Hosts in post-order, so nested containers are tested before their parents. It skips
      /// hidden hosts and those inside excludeSearch. The first container whose page bounds,
      /// clipped by each ancestor's bounds up to the page, still contain the point wins. It falls
      /// back to the page host.
      /// </summary>
      internal ControlHost GetContainerAt(int x, int y, IEnumerable<ControlHost> excludeSearch)
      {
         ControlHost res = _pageHost;

         foreach (var cont in this.Hosts)
         {
            if (cont.GetTreeVisibleInEditor())
            {
               if (excludeSearch == null || !(excludeSearch.Contains(cont) || cont.IsContainedBy(excludeSearch) != null))
               {
                  var bounds = GetBounds(cont);
                  if (cont.IsContainer && bounds.Contains(x, y))
                  {
                     bool trueCont = true;
                     for (ControlHost parentCont = cont.Parent; parentCont != null && parentCont != _pageHost; parentCont = parentCont.Parent)
                     {
                        bounds.Intersect(GetBounds(parentCont));
                        if (!bounds.Contains(x, y))
                        {
                           trueCont = false;
                           break;
                        }
                     }

                     if (trueCont)
                     {
                        res = cont;
                        break;
                     }
                  }
               }
            }
         }

         return res ?? _pageHost;
      }

      /// <summary>
      /// Descends depth-first through containers intersecting the rectangle and returns the deepest
      /// one on the first matching branch, or null when no child container intersects.
      /// </summary>
      private ControlHost GetContainerUnder_Walker(ControlHost panel, System.Drawing.Rectangle rectInPage, IEnumerable<ControlHost> excludeSearch)
      {
         foreach (var child in panel.Children)
         {
            if (excludeSearch == null || !(excludeSearch.Contains(child) || child.IsContainedBy(excludeSearch) != null))
            {
               System.Drawing.Rectangle childRect = GetBounds(child);
               if (child.IsContainer && rectInPage.IntersectsWith(childRect))
               {
                  ControlHost underIt = GetContainerUnder_Walker(child, rectInPage, excludeSearch);
                  if (underIt != null)
                     return underIt;

                  return child;
               }
            }
         }
         return null;
      }

      /// <summary>
      /// Unlike GetContainerAt, a null result means no container lies under the rectangle, since
      /// the page is never returned.
      /// </summary>
      internal ControlHost GetContainerUnder(System.Drawing.Rectangle rectInPage, IEnumerable<ControlHost> excludeSearch)
      {
         return GetContainerUnder_Walker(this.PageHost, rectInPage, excludeSearch);
      }

      #endregion

      #region TGT access

      /// <summary>
      /// Returns null for a null object, while the Type overload always returns a list, which is
      /// empty without a TGT.
      /// </summary>
      public List<PropertyDescriptor> GetPropertyList(object obj, bool bindableOnly)
      {
         if (obj != null)
         {
            return GetPropertyList(obj.GetType(), bindableOnly);
         }
         else
         {
            return null;
         }
      }

      public List<PropertyDescriptor> GetPropertyList(Type objType, bool bindableOnly)
      {
         var items = new List<PropertyDescriptor>();
         if (this._tgt != null)
         {
            ((TGT)_tgt).EnumeratePropertiesOf(objType, (c, p, pd) =>
            {
               // With bindableOnly, only writable properties that the TGT marks bindable are kept.
               if ((!bindableOnly) || (!pd.IsReadOnly && p.IsBindable))
               {
                  items.Add(pd);
               }
               return true;
            });
         }

         return items;
      }

      public List<EventDescriptor> GetEventList(object obj)
      {
         if (obj != null)
         {
            return GetEventList(obj.GetType());
         }
         else
         {
            return null;
         }
      }

      /// <summary>
      /// Lists every event the TGT reports for the type. The result is empty when no TGT is loaded.
      /// </summary>
      public List<EventDescriptor> GetEventList(Type objType)
      {
         var items = new List<EventDescriptor>();
         if (this._tgt != null)
         {
            ((TGT)_tgt).EnumerateEventsOf(objType, (c, e, ed) =>
            {
               items.Add(ed);
               return true;
            });
         }

         return items;
      }

      /// <summary>
      /// Looks the property up by the type's full name. It returns null when no TGT is loaded.
      /// </summary>
      public Jalvador.TGDLib.Property GetPropertyTGTMetadata(object obj, string propertyName, bool bindableOnly)
      {
         if (this._tgt != null)
         {
            return ((TGT)this._tgt).GetProperty(obj.GetType().FullName, propertyName, bindableOnly);
         }
         else
         {
            return null;
         }
      }
      public Jalvador.TGDLib.Event GetEventTGTMetadata(object obj, string eventName)
      {
         if (this._tgt != null)
         {
            return ((TGT)this._tgt).GetEvent(obj.GetType().FullName, eventName);
         }
         else
         {
            return null;
         }
      }

      #endregion

      /// <summary>
      /// The page is matched by exact Name. Other hosts are matched by Name ignoring case, not by
      /// ContentName.
      /// </summary>
      internal ControlHost FindHostByName(string hostName)
      {
         if (hostName == this.PageHost.Name)
            return this.PageHost;

         foreach (ControlHost ch in this.Hosts)
         {
            if (string.Equals(ch.Name, hostName, StringComparison.OrdinalIgnoreCase))
            {
               return ch;
            }
         }
         return null;
      }

      /// <summary>
      /// Null gives null. A name equal to the page's content name gives the page. A name ending in
      /// ':' means the page when it is a lone ':' or when the part before the colon matches the
      /// same number of leading characters of the page name, ignoring case. Anything else is
      /// matched against host content names ignoring case.
      /// </summary>
      public ControlHost FindHostByContentName(string contentName)
      {
         if (contentName == null)
            return null;

         if (string.Equals(contentName, this.PageHost.ContentName, StringComparison.OrdinalIgnoreCase))
            return PageHost;

         if (contentName.Length > 0 && contentName[contentName.Length - 1] == ':')
         { // popups refer to the page by the page's name
            if (contentName.Length == 1 || string.Compare(contentName, 0, this.Page.Name, 0, contentName.Length - 1, StringComparison.OrdinalIgnoreCase) == 0)
               return PageHost;
         }

         // if the name is not in the form page:XXXX then the user wants to use the control
         foreach (ControlHost ch in this.Hosts)
         {
            if (ch != null && ch.Content != null && string.Equals(ch.ContentName, contentName, StringComparison.OrdinalIgnoreCase))
            {
               return ch;
            }
         }

         return null;
      }

      public void CreateSnapshot(ref System.Windows.Media.Imaging.RenderTargetBitmap result)
      {
         _pageHost.CreateSnapshot(null, ref result);
      }

      private void OnBindingsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
      {
         IsPageModified = true;
      }

      private void OnEventActionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
      {
         IsPageModified = true;
      }

      /// <summary>
      /// Setting it moves the ImageUpdated subscription from the old context to the new one. Style
      /// and descriptor values are constructed in this context.
      /// </summary>
      private IControlContext _controlContext;
      public IControlContext Environment
      {
         get { return _controlContext; }
         set
         {
            if (_controlContext != value)
            {
               if (_controlContext != null)
                  _controlContext.ImageUpdated -= OnExternalImageUpdated;
               _controlContext = value;
               NotifyPropertyChanged("Environment");
               if (_controlContext != null)
                  _controlContext.ImageUpdated += OnExternalImageUpdated;
            }
         }
      }



      /// <summary>
      /// Hosts that report using the replaced image drop their cached image so it is rendered
      /// again.
      /// </summary>
      private void OnExternalImageUpdated(System.Drawing.Image oldImage, System.Drawing.Image newImage)
      {
         foreach (ControlHost ch in Hosts)
         {
            if (ch.OnExternalImageUpdated(oldImage, newImage))
               ch.InvalidateCachedImage();
         }
      }

      public event EventHandler DisplayContextMenu;
      internal void RaiseDisplayContextMenu()
      {
         if (DisplayContextMenu != null)
            DisplayContextMenu(this, EventArgs.Empty);
      }

      public event EventHandler CloseContextMenu;
      internal void RaiseCloseContextMenu()
      {
         if (CloseContextMenu != null)
            CloseContextMenu(this, EventArgs.Empty);
      }

      bool _isHoverControlEffectEnabled = true;
      public bool IsHoverControlEffectEnabled
      {
         get { return _isHoverControlEffectEnabled; }
         set
         {
            if (_isHoverControlEffectEnabled != value)
            {
               _isHoverControlEffectEnabled = value;
               NotifyPropertyChanged("IsHoverControlEffectEnabled");
            }
         }
      }

      bool _drawControlOulines = true;
      public bool DrawControlOulines
      {
         get { return _drawControlOulines; }
         set
         {
            if (_drawControlOulines != value)
            {
               _drawControlOulines = value;
               NotifyPropertyChanged("DrawControlOulines");
            }
         }
      }

      /// <summary>
      /// Grid spacing in unscaled page units. The brush tile scales it by ScaleFactor.
      /// </summary>
      int _gridStep = 8;  // distance of grid lines
      bool _isClipboardCommandAllowed = true;

      #region IActiveElementProvider

      public event EventHandler ActiveElementChanged;
      /// <summary>
      /// Returns the selected controls, or the page host alone when nothing is selected, so
      /// consumers always receive at least one element.
      /// </summary>
      public IEnumerable<object> GetActiveElements
      {
         get
         {
            if (!_selection.IsEmpty)
               return _selection.SelectedControls;
            else
            {
               IReadOnlyList<ControlHost> rl = _pageHostEnum;
               return rl;
            }
         }
      }

      public IEnumerable<object> GetAllElements
      {
         get
         {
            return this.Hosts;
         }
      }

      public event EventHandler ElementCollectionChanged;
      void RaiseElementCollectionChanged()
      {
         if (ElementCollectionChanged != null)
            ElementCollectionChanged(this, EventArgs.Empty);
      }

      /// <summary>
      /// Null, or a sequence holding only the page, clears the selection. Otherwise the selection
      /// becomes the control hosts other than the page. The selection's own change event is
      /// suppressed during the update, and ActiveElementChanged is raised once afterwards.
      /// </summary>
      public void SetActiveElements(IEnumerable<object> elements)
      {
         try
         {
            _skipRaiseActiveElementChanged = true;
            // The Where query is lazy, so it is evaluated inside Replace.
            var activeHost = elements == null || (elements.Count() == 1 && elements.First() == _pageHost) ? null : elements.OfType<ControlHost>().Where(ch => ch != _pageHost);
            _selection.Replace(activeHost, true);
            ScrollToActiveControl();
         }
         finally
         {
            _skipRaiseActiveElementChanged = false;
         }

         RaiseActiveElementChanged();
      }

      bool _skipRaiseActiveElementChanged = false;
      void RaiseActiveElementChanged()
      {
         if (_skipRaiseActiveElementChanged)
            return;

         if (ActiveElementChanged != null)
            ActiveElementChanged(this, EventArgs.Empty);
      }

      #endregion

      #region IValidatorContext

      Jalvador.TGDLib.IValidatorContext _validator;
      public Jalvador.TGDLib.IValidatorContext Validator
      {
         get { return _validator; }
         set
         {
            if (_validator != value)
            {
               _validator = value;
               NotifyPropertyChanged("Validator");
            }
         }
      }

      /// <summary>
      /// Checks every host, including the page, ignoring case.
      /// </summary>
      public bool HasControlWithName(string name)
      {
         return IsNameClash(null, name);
      }

      #endregion

      #region IFileFolderContext
      public event ControlHostEventHandler ControlHostAdded;
      public event ControlHostEventHandler ControlHostRemoved;
      #endregion

      /// <summary>
      /// Hosts, which already ends with the page host, followed by _pageHostEnum and then the
      /// popups.
      /// </summary>
      public IEnumerable<ContentHost> GetAllHosts => this.Hosts.Concat(_pageHostEnum.OfType<ContentHost>().Concat(_popups.OfType<ContentHost>()));
      public IEnumerable<ContentHost> GetPopupHosts => _popups.OfType<ContentHost>();


      protected override void OnGotFocus(RoutedEventArgs e)
      {
         base.OnGotFocus(e);
      }

      protected override void OnLostFocus(RoutedEventArgs e)
      {
         base.OnLostFocus(e);
      }

      public PageHost PageHost { get { return _pageHost; } }
      /// <summary>
      /// Uses the part after the first colon, so "Main:Gauge1" looks up "Gauge1". "Main:" leaves an
      /// empty name and returns null here rather than the page. A name with no colon is used whole.
      /// </summary>
      public System.Windows.Media.Imaging.WriteableBitmap GetImageOf(string contentName)
      {
         if (string.IsNullOrEmpty(contentName))
            return null;

         int colonPos = contentName.IndexOf(':');

         string name = colonPos >= 0 ? contentName.Substring(colonPos + 1) : contentName;

         var host = string.IsNullOrEmpty(name) ? null : this.FindHostByContentName(name);
         return host?.CachedImage;
      }

      public string SkinId { get; set; }

      private void HiddenContent_Click(object obj, RoutedEventArgs args)
      {
         OpenHiddenContentManager?.Invoke(this, EventArgs.Empty);
      }

      public event EventHandler OpenHiddenContentManager;

      #region Alignment
      /// <summary>
      /// Needs at least two selected controls. All moves form one undo group. Each spatial object
      /// built from the selection moves to the smallest left edge of their combined bounds and
      /// keeps its Y.
      /// </summary>
      public void Selected_AlignToLeft()
      {
         if (_selection.ControlsCount <= 1)
            return;

         using (new Jalvador.BaseLib.UndoGroupScope(_undoStack, Properties.Localizable.StrAlignToLeft))
         {
            List<ISpatialObject> physSel = GroupTools.BuildSpatialGroups(_selection.SelectedControls, this);
            int minLeft = GroupSpatial.GetBounds(physSel).Left;
            foreach (ISpatialObject gi in physSel)
            {
               gi.MoveToGlobal(minLeft, gi.ContentGlobalLocation.Y);
            }
            ScrollToActiveControl();
         }
      }

      /// <summary>
      /// Each object's left becomes maxRight minus its width. Example: maxRight 500 and width 120
      /// give left 380.
      /// </summary>
      public void Selected_AlignToRight()
      {
         if (_selection.ControlsCount <= 1)
            return;

         using (new Jalvador.BaseLib.UndoGroupScope(_undoStack, Properties.Localizable.StrAlignToRight))
         {
            List<ISpatialObject> physSel = GroupTools.BuildSpatialGroups(_selection.SelectedControls, this);
            int maxRight = GroupSpatial.GetBounds(physSel).Right;

            foreach (ISpatialObject gi in physSel)
            {
               int left = maxRight - gi.ContentBounds.Width;
               gi.MoveToGlobal(left, gi.ContentGlobalLocation.Y);
            }
            ScrollToActiveControl();
         }
      }

      /// <summary>
      /// Each object moves to the smallest top of the combined bounds and keeps its X.
      /// </summary>
      public void Selected_AlignToTop()
      {
         if (_selection.ControlsCount <= 1)
            return;

         using (new Jalvador.BaseLib.UndoGroupScope(_undoStack, Properties.Localizable.StrAlignToTop))
         {
            List<ISpatialObject> physSel = GroupTools.BuildSpatialGroups(_selection.SelectedControls, this);
            int minTop = GroupSpatial.GetBounds(physSel).Top;
            foreach (ISpatialObject gi in physSel)
            {
               gi.MoveToGlobal(gi.ContentGlobalLocation.X, minTop);
            }
            ScrollToActiveControl();
         }
      }

      /// <summary>
      /// Each object's top becomes maxBottom minus its height, so all bottom edges line up.
      /// </summary>
      public void Selected_AlignToBottom()
      {
         if (_selection.ControlsCount <= 1)
            return;

         using (new Jalvador.BaseLib.UndoGroupScope(_undoStack, Properties.Localizable.StrAlignToBottom))
         {
            List<ISpatialObject> physSel = GroupTools.BuildSpatialGroups(_selection.SelectedControls, this);
            int maxBottom = GroupSpatial.GetBounds(physSel).Bottom;

            foreach (ISpatialObject gi in physSel)
            {
               int top = maxBottom - gi.ContentBounds.Height;
               gi.MoveToGlobal(gi.ContentGlobalLocation.X, top);
            }
            ScrollToActiveControl();
         }
      }

      /// <summary>
      /// The last spatial object is the anchor. Each top becomes anchorMid − height/2 with integer
      /// division. Example: anchor Y 100 and height 50 give a middle of 125, and an object of
      /// height 31 gets Y 110.
      /// </summary>
      public void Selected_AlignMiddles()
      {
         if (_selection.ControlsCount <= 1)
            return;

         using (new Jalvador.BaseLib.UndoGroupScope(_undoStack, Properties.Localizable.StrAlignMiddles))
         {
            List<ISpatialObject> physSel = GroupTools.BuildSpatialGroups(_selection.SelectedControls, this);
            System.Drawing.Rectangle bounds = physSel.Last().ContentBounds;
            int middY = bounds.Y + bounds.Height / 2;

            foreach (ISpatialObject gi in physSel)
            {
               bounds = gi.ContentBounds;
               bounds.Y = middY - bounds.Height / 2;
               gi.MoveToGlobal(bounds.X, bounds.Y);
            }
            ScrollToActiveControl();
         }
      }

      /// <summary>
      /// Same as the vertical middles but horizontal. Each left becomes the anchor's center X minus
      /// half the width, using integer division.
      /// </summary>
      public void Selected_AlignCenters()
      {
         if (_selection.ControlsCount <= 1)
            return;

         using (new Jalvador.BaseLib.UndoGroupScope(_undoStack, Properties.Localizable.StrAlignCenters))
         {
            List<ISpatialObject> physSel = GroupTools.BuildSpatialGroups(_selection.SelectedControls, this);
            System.Drawing.Rectangle bounds = physSel.Last().ContentBounds;
            int middX = bounds.X + bounds.Width / 2;

            foreach (ISpatialObject gi in physSel)
            {
               bounds = gi.ContentBounds;
               bounds.X = middX - bounds.Width / 2;
               gi.MoveToGlobal(bounds.X, bounds.Y);
            }
            ScrollToActiveControl();
         }
      }

      /// <summary>
      /// Needs at least three selected controls. The free space is the combined height minus the
      /// heights. Gaps are freeSpace/(n−1). The topmost and bottommost objects stay, and the inner
      /// ones are stacked downward. Example: total height 300 and three heights of 50 give gaps of
      /// 75, so the middle one lands at top 125.
      /// </summary>
      public void Selected_SameVerticalSpacing()
      {
         if (_selection.ControlsCount <= 2)
            return;

         using (new Jalvador.BaseLib.UndoGroupScope(_undoStack, Properties.Localizable.StrSameVerticalSpacing))
         {
            List<ISpatialObject> physSel = GroupTools.BuildSpatialGroups(_selection.SelectedControls, this);
            System.Drawing.Rectangle bounds = GroupSpatial.GetBounds(physSel);
            int freeSpace = bounds.Height;
            foreach (ISpatialObject gi in physSel)
            {
               freeSpace -= gi.ContentBounds.Height;
            }

            ISpatialObject[] sorted = physSel.ToArray();
            Array.Sort<ISpatialObject>(sorted, (a, b) => a.Top.CompareTo(b.Top));
            float offsetIncrement = freeSpace / (physSel.Count - 1f);
            float currOffset = sorted[0].ContentBounds.Bottom + offsetIncrement;
            for (int i = 1; i < sorted.Length - 1; ++i)
            {
               bounds = sorted[i].ContentBounds;
               // The float offset is truncated to int for each position, so rounding loss can
               // accumulate by up to a pixel per object.
               bounds.Y = (int)currOffset;
               sorted[i].MoveToGlobal(bounds.X, bounds.Y);
               currOffset += bounds.Height + offsetIncrement;
            }
            ScrollToActiveControl();
         }
      }

      /// <summary>
      /// The horizontal twin of vertical spacing. Objects are sorted by Left, and the first and
      /// last keep their places.
      /// </summary>
      public void Selected_SameHorizontalSpacing()
      {
         if (_selection.ControlsCount <= 2)
            return;

         using (new Jalvador.BaseLib.UndoGroupScope(_undoStack, Properties.Localizable.StrSameHorizontalSpacing))
         {
            List<ISpatialObject> physSel = GroupTools.BuildSpatialGroups(_selection.SelectedControls, this);
            System.Drawing.Rectangle bounds = GroupSpatial.GetBounds(physSel);
            int freeSpace = bounds.Width;
            foreach (ISpatialObject gi in physSel)
            {
               freeSpace -= gi.ContentBounds.Width;
            }

            ISpatialObject[] sorted = physSel.ToArray();
            Array.Sort<ISpatialObject>(sorted, (a, b) => a.Left.CompareTo(b.Left));
            float offsetIncrement = freeSpace / (physSel.Count - 1f);
            float currOffset = sorted[0].ContentBounds.Right + offsetIncrement;
            for (int i = 1; i < sorted.Length - 1; ++i)
            {
               bounds = sorted[i].ContentBounds;
               bounds.X = (int)currOffset;
               sorted[i].MoveToGlobal(bounds.X, bounds.Y);
               currOffset += bounds.Width + offsetIncrement;
            }
            ScrollToActiveControl();
         }
      }

      /// <summary>
      /// The last spatial object supplies the width. Each object keeps its position and height.
      /// </summary>
      public void Selected_SameWidth()
      {
         if (_selection.ControlsCount <= 1)
            return;

         using (new Jalvador.BaseLib.UndoGroupScope(_undoStack, Properties.Localizable.StrSameWidth))
         {
            List<ISpatialObject> physSel = GroupTools.BuildSpatialGroups(_selection.SelectedControls, this);
            int anchorWidth = physSel.Last().ContentBounds.Width;

            foreach (ISpatialObject gi in physSel)
            {
               System.Drawing.Rectangle bounds = gi.ContentBounds;
               bounds.Width = anchorWidth;
               gi.ContentBounds = bounds;
            }
            ScrollToActiveControl();
         }
      }

      /// <summary>
      /// The last spatial object supplies the height. Each object keeps its position and width.
      /// </summary>
      public void Selected_SameHeight()
      {
         if (_selection.ControlsCount <= 1)
            return;

         using (new Jalvador.BaseLib.UndoGroupScope(_undoStack, Properties.Localizable.StrSameHeight))
         {
            List<ISpatialObject> physSel = GroupTools.BuildSpatialGroups(_selection.SelectedControls, this);
            int anchorHeight = physSel.Last().ContentBounds.Height;
            foreach (ISpatialObject gi in physSel)
            {
               System.Drawing.Rectangle bounds = gi.ContentBounds;
               bounds.Height = anchorHeight;
               gi.ContentBounds = bounds;
            }
            ScrollToActiveControl();
         }
      }

      /// <summary>
      /// The last spatial object supplies the size. Each object keeps its location.
      /// </summary>
      public void Selected_SameSize()
      {
         if (_selection.ControlsCount <= 1)
            return;

         using (new Jalvador.BaseLib.UndoGroupScope(_undoStack, Properties.Localizable.StrSameSize))
         {
            List<ISpatialObject> physSel = GroupTools.BuildSpatialGroups(_selection.SelectedControls, this);
            System.Drawing.Size size = physSel.Last().ContentBounds.Size;

            foreach (ISpatialObject gi in physSel)
            {
               System.Drawing.Rectangle bounds = gi.ContentBounds;
               bounds.Size = size;
               gi.ContentBounds = bounds;
            }
            ScrollToActiveControl();
         }
      }
      #endregion

      public int GridStep
      {
         get
         {
            return _gridStep;
         }

         // A new step rebuilds the grid brush, whose tile is the step times the scale.
         set
         {
            if (_gridStep != value)
            {
               _gridStep = value;
               NotifyPropertyChanged("GridStep");
               InvalidateGridBrush();
            }
         }
      }

      bool _useGrid;
      /// <summary>
      /// Grid and object snapping are mutually exclusive. Enabling one turns the other off, and
      /// disabling one leaves the other as it was.
      /// </summary>
      public bool UseGrid
      {
         get { return _useGrid; }
         set
         {
            if (value != _useGrid)
            {
               _useGrid = value;
               NotifyPropertyChanged("UseGrid");
               if (value && this.UseObjectSnap)
                  this.UseObjectSnap = false;
            }
         }
      }

      Brush _gridBrush;
      /// <summary>
      /// Tiles a 1×1 dot at the top-left of each square of scaledGridStep. Example: step 8 at scale
      /// 1.5 gives 12-unit tiles. It is frozen and cached until InvalidateGridBrush.
      /// </summary>
      public System.Windows.Media.Brush GridBrush
      {
         get
         {
            if (_gridBrush == null)
            {
               double scaledGridStep = _gridStep * _scaleFactor;
               _gridBrush = new DrawingBrush()
               {
                  Viewbox = new Rect(0, 0, scaledGridStep, scaledGridStep),
                  ViewboxUnits = BrushMappingMode.Absolute,
                  Viewport = new Rect(0, 0, scaledGridStep, scaledGridStep),
                  ViewportUnits = BrushMappingMode.Absolute,
                  TileMode = TileMode.Tile,
                  Drawing = new GeometryDrawing()
                  {
                     Brush = new SolidColorBrush(CalcGridColor()),
                     Geometry = new RectangleGeometry(new Rect(0, 0, 1, 1))
                  }
               };
               _gridBrush.Freeze();
            }
            return _gridBrush;
         }
      }

      private void InvalidateGridBrush()
      {
         _gridBrush = null;
         NotifyPropertyChanged("GridBrush");
      }

      /// <summary>
      /// Uses half-transparent white on a dark page, where the page color's brightness is below
      /// 0.5, and half-transparent black otherwise.
      /// </summary>
      public System.Windows.Media.Color CalcGridColor()
      {
         if (_pageHost.ContentBackColor.GetBrightness() < 0.5)
         {
            return System.Windows.Media.Color.FromArgb(128, 0xff, 0xff, 0xff);
         }
         else
         {
            return System.Windows.Media.Color.FromArgb(128, 0, 0, 0);
         }
      }

      /// <summary>
      /// Rounds to the nearest grid multiple, with halves going up, only when the grid is on.
      /// Example with step 8: 12 gives 16, 11 gives 8, and −5 gives −8.
      /// </summary>
      public int SnapToGrid(int value)
      {
         if (_useGrid)
            return ((int)Math.Floor(((double)value + (_gridStep * .5)) / _gridStep)) * _gridStep;

         return value;
      }

      public void SnapToGrid(ref System.Drawing.Point pt)
      {
         if (_useGrid)
         {
            pt.X = ((int)Math.Floor(((double)pt.X + (_gridStep * .5)) / _gridStep)) * _gridStep;
            pt.Y = ((int)Math.Floor(((double)pt.Y + (_gridStep * .5)) / _gridStep)) * _gridStep;
         }
      }

      private PosSnapper _snapper;
      /// <summary>
      /// Created once, then re-initialised with the current host count on every call.
      /// </summary>
      public PosSnapper InitSnapper()
      {
         if (_snapper == null)
            _snapper = new PosSnapper(this);
         _snapper.Initialize(this.Hosts.Count());

         return _snapper;
      }

      bool _useObjectSnap = false;
      public bool UseObjectSnap
      {
         get { return _useObjectSnap; }
         set
         {
            if (value != _useObjectSnap)
            {
               _useObjectSnap = value;
               NotifyPropertyChanged("UseObjectSnap");
               if (value && this.UseGrid)
                  this.UseGrid = false;
            }
         }
      }

      System.Drawing.Point _mousePos = new System.Drawing.Point();
      public System.Drawing.Point MousePos => _mousePos;

      /// <summary>
      /// Truncates canvas coordinates to int and notifies MousePos.
      /// </summary>
      public void FireMousePosChanged(double x, double y)
      {
         _mousePos.X = (int)x;
         _mousePos.Y = (int)y;
         NotifyPropertyChanged("MousePos");
      }

      #region Copy/Paste handling

      /// <summary>
      /// Counts the ancestors between the host and the page. A direct child of the page gives 0.
      /// </summary>
      internal int GetChainDepth(ControlHost ch)
      {
         int depth = 0;
         for (ControlHost check = ch.Parent; check != _pageHost && check != null; check = check.Parent)
            ++depth;
         return depth;
      }

      #region TGD to clipboard
      /// <summary>
      /// Copies the selected roots, ordered by reversed CompareAbsZOrder. A root not directly on
      /// the page gets its Left and Top rewritten to page coordinates, so pasting places it on the
      /// page where it appeared. Page styles needed as bases are added, and everything is written
      /// with the TGT's compatibility.
      /// </summary>
      public void CopySelectedToClipboard()
      {
         if (_selection.ControlsCount > 0)
         {
            // copy the collection because selected controlhosts may be reordered during processing
            List<ControlHost> selected = _selection.GetSelectedRootsOnly();
            selected.Sort((l, r) => ControlHost.CompareAbsZOrder(r, l));

            ComponentDescriptorList controls = new ComponentDescriptorList();

            foreach (ControlHost host in selected)
            {
               controls.Add(host.CreateDescriptor());
            }

            //find the parent of each capture which is not being captured; set parent to be top leftmost of any captured children; track relative positions of other captures
            for (int rootIdx = 0; rootIdx < selected.Count; rootIdx++)
            {
               // Parent is cleared on the descriptor so the pasted copy is created at page level.
               controls[rootIdx].Parent = null;

               if (selected[rootIdx].Parent != _pageHost)
               {
                  ComponentDescriptor parentDesc = controls.FirstOrDefault(d => d.Name == selected[rootIdx].ContentName);
                  if (parentDesc != null)
                  {
                     System.Drawing.Point loc = GetBounds(selected[rootIdx]).Location;
                     parentDesc.Properties.Find(x => x.Name == "Left").Value = new SimpleValueHolder(loc.X, null);
                     parentDesc.Properties.Find(x => x.Name == "Top").Value = new SimpleValueHolder(loc.Y, null);
                  }
               }
            }
            // styles
            List<TGDData.Style> styles = null;
            foreach (ComponentDescriptor d in controls)
            {
               CheckBaseStyles(d, ref styles);
            }
            HMIEditor.HMIClipboardData.CopyToClipboard(controls, styles, this._tgt.Compatibility);
         }
      }

      /// <summary>
      /// Copy first, then delete. DeleteSelected opens its own undo group.
      /// </summary>
      public void CutSelectedToClipboard()
      {
         if (_selection.ControlsCount > 0)
         {
            CopySelectedToClipboard();
            DeleteSelected();
         }
      }

      /// <summary>
      /// Collects page styles that serve as bases for styles on the component or its descendants,
      /// each added once by name. A base defined on the component itself is not collected, and only
      /// the named base is taken, without following its own base.
      /// </summary>
      private void CheckBaseStyles(ComponentDescriptor component, ref List<TGDData.Style> usedStyles)
      {
         foreach (TGDData.Style style in component.Styles)
         {
            if (!string.IsNullOrEmpty(style.BaseStyle))
            {
               TGDData.Style baseStyle = FindPrivateBaseStyle(component, style.BaseStyle);
               if (baseStyle == null)
               {
                  baseStyle = FindPageBaseStyle(style.BaseStyle);
                  if (baseStyle != null)
                  {
                     if (usedStyles == null)
                        usedStyles = new List<TGDData.Style>();

                     if (usedStyles.FirstOrDefault(s => s.MatchName(baseStyle.Name)) == null)
                        usedStyles.Add(baseStyle);
                  }
               }
            }
         }

         foreach (ComponentDescriptor d in component.Children)
            CheckBaseStyles(d, ref usedStyles);
      }

      private TGDData.Style FindPrivateBaseStyle(ComponentDescriptor component, string baseStyleName)
      {
         foreach (TGDData.Style style in component.Styles)
         {
            if (style.MatchName(baseStyleName))
               return style;
         }
         return null;
      }

      private TGDData.Style FindPageBaseStyle(string baseStyleName)
      {
         foreach (TGDData.Style style in this.PageHost.Styles)
         {
            if (style.MatchName(baseStyleName))
               return style;
         }
         return null;
      }
      #endregion

      #region Clipboard to TGD
      /// <summary>
      /// Snapshots the existing controls and opens one undo group. It merges external styles the
      /// page lacks by name, creates hosts with collecting off, selects the top-level pasted hosts
      /// at index 0 and validates them. It restores collecting, records one creation undo per
      /// top-level host, then shifts the selection until no pasted control exactly covers an
      /// existing one.
      /// </summary>
      public void PasteFromData(PasteData pdata, Jalvador.TGDLib.IValidatorContext validator)
      {
         if (pdata == null)
            return;

         var externalStyles = pdata.ExternalStyles;
         ComponentDescriptorList components = pdata.Components;

         if (components != null)
         {
            var existingControls = this.Hosts.OfType<ControlHost>().ToList();
            _selection.Clear();

            bool hasUndo = OpenUndoGroup(Properties.Localizable.StrPaste);
            bool rememberCollectingUndo = _undoStack.IsCollecting;
            // Collecting is off so property changes during creation do not become separate
            // actions. Creation is recorded as whole-control actions below.
            _undoStack.IsCollecting = false;

            var styles = new List<TGDData.Style>(PageHost.Styles);
            bool styleSetChanged = false;
            if (externalStyles != null)
            {
               foreach (var baseStyle in externalStyles)
               {
                  if (styles.FirstOrDefault(s => baseStyle.MatchName(s.Name)) == null)
                  {
                     styles.Add(baseStyle);
                     styleSetChanged = true;
                  }
               }
               // The page's style list is reassigned only when at least one new style was added.
               if (styleSetChanged)
                  this.PageHost.Styles = styles;
            }

            var createdContentHosts = this.CreateAndAddControlHosts(components, false, false);
            this.PageHost.ResolveGroups(createdContentHosts.Where(x => x.Item2 != null).Select(x => x.Item2));
            // We handle the undo group open/close ourseleves so we can group the method results
            // into one transaction + placetransation to be executed after all the controlhosts are in place

            foreach (var compAndHostPair in createdContentHosts)
            {
               ControlHost addedControl = compAndHostPair.Item2;
               if (addedControl != null)
               {
                  var parent = addedControl.Parent;
                  if (parent == _pageHost)
                  {
                     _selection.Add(addedControl, true);
                     // Each pasted root moves to index 0 in turn, so later roots end up ahead of
                     // earlier ones.
                     addedControl.ChildIndex = 0;
                  }

                  try
                  {
                     // Validation errors are swallowed, so a control that fails validation stays
                     // pasted.
                     addedControl.ValidateAgainst(validator, null, null, null);
                  }
                  catch (Exception)
                  {
                  }
               }
            }

            _undoStack.IsCollecting = rememberCollectingUndo;

            if (hasUndo && IsCollectingUndo)
            {
               foreach (var tup in createdContentHosts.OrderBy(c => c.Item2.ChildIndex))
               {
                  ControlHost addedControl = tup.Item2;
                  var parent = addedControl?.Parent;
                  if (addedControl != null && parent == _pageHost)
                  {
                     AddUndoAction(new UndoCreateControl(addedControl, this));
                  }
               }
            }

            // the controlhost placement (what is being carried out above) is independent from positioning 
            bool noOverlapping = false;
            System.Drawing.Rectangle rect = _selection.Bounds;
            System.Drawing.Point oldLocation = rect.Location;

            // Makes at most existingControls.Count+1 attempts. In an attempt, once a created
            // control shifted by the offset so far has bounds equal to an existing one, the paste
            // rectangle moves 16 units for that control and for each later one in the pass.
            // Example: a copy over (40,40,100,30) moves to (56,56).
            for (int i = existingControls.Count + 1; i > 0 && !noOverlapping; --i)
            {
               noOverlapping = true;
               foreach (var tup in createdContentHosts)
               {
                  System.Drawing.Rectangle createdControlRect = GetBounds(tup.Item2);
                  createdControlRect.Offset(rect.Left - oldLocation.X, rect.Top - oldLocation.Y);
                  foreach (var existing in existingControls)
                  {
                     if (GetBounds(existing).Equals(createdControlRect))
                     {
                        noOverlapping = false;
                        break;
                     }
                  }

                  if (!noOverlapping)
                     rect = GetPasteRect(rect, 16);
               }
            }
            // The combined offset found above is applied once by moving the whole selection.
            _selection.MoveSelectedTo(rect.Location);

            if (hasUndo)
               this.CloseUndoGroup();
         }
      }

      /// <summary>
      /// Any exception from reading, parsing or pasting is swallowed, so a bad clipboard payload
      /// pastes nothing.
      /// </summary>
      public void PasteFromClipboard(Jalvador.TGDLib.IValidatorContext validator)
      {
         try
         {
            PasteData pdata = HMIEditor.HMIClipboardData.PasteFromClipboard();
            PasteFromData(pdata, validator);
         }
         catch (Exception)
         {
         }
      }

      /// <summary>
      /// Shifts right and down by offset when the result stays within the page. Otherwise it shifts
      /// left or up when that stays at or above zero. Otherwise it moves by the page edge minus the
      /// rect edge. Example: page width 800 and rect X 0, width 900 give X 100.
      /// </summary>
      internal System.Drawing.Rectangle GetPasteRect(System.Drawing.Rectangle rect, int offset)
      {
         var pasteLoc = rect;
         var pageRect = new System.Drawing.Rectangle(new System.Drawing.Point(), this._pageHost.PageSize);
         if (rect.Right + offset <= pageRect.Right)
            pasteLoc.X += offset;
         else if (rect.Left - offset >= 0)
            pasteLoc.X -= offset;
         else
            pasteLoc.X -= pageRect.Right - rect.Right;

         if (rect.Bottom + offset <= pageRect.Bottom)
            pasteLoc.Y += offset;
         else if (rect.Top - offset >= 0)
            pasteLoc.Y -= offset;
         else
            pasteLoc.Y -= pageRect.Bottom - rect.Bottom;

         return pasteLoc;
      }

      /// <summary>
      /// Requires the editor's format on the clipboard and clipboard commands allowed. Any
      /// exception gives false.
      /// </summary>
      public bool CanPaste()
      {
         try
         {
            return HMIEditor.HMIClipboardData.CanPaste && IsClipboardCommandAllowed;
         }
         catch (Exception)
         {
            return false;
         }
      }

      public bool CanCopy()
      {
         return !_selection.IsEmpty && IsClipboardCommandAllowed;
      }

      public bool CanCut()
      {
         return CanCopy();
      }
      #endregion

      /// <summary>
      /// Moves component XML through a private native clipboard format. The payload is one document
      /// with a "Root" element holding the component descriptors and an optional "styles" element.
      /// </summary>
      private class HMIClipboardData
      {
         const string s_clipboardDataIDString = "Jalvador.TGDLib.TGDData.Components";
         const string _keyRoot = "Root";

         /// <summary>
         /// Registered once per process. Windows returns the same ID for the same format name in
         /// every process, so another editor instance can paste the data.
         /// </summary>
         static uint s_clipboardDataID;
         static HMIClipboardData()
         {
            s_clipboardDataID = Windows.Native.User32.RegisterClipboardFormat(s_clipboardDataIDString);
         }

         public static bool CanPaste
         {
            get { return Windows.Native.User32.IsClipboardFormatAvailable(s_clipboardDataID); }
         }

         /// <summary>
         /// Styles are written only when compatibility is null or at least the styling level. The
         /// inner using closes the writer, flushing all XML into mem before its buffer is handed to
         /// the clipboard.
         /// </summary>
         public static void CopyToClipboard(ComponentDescriptorList data, IEnumerable<TGDData.Style> pageStyles, Version compatibility)
         {
            using (var mem = new System.IO.MemoryStream(32768))
            {
               using (var writer = new TGDXmlWriter(mem))
               {
                  writer.WriteStartDocument();
                  writer.WriteStartElement(_keyRoot); // need to write the root element name

                  data.WriteToXML(writer, compatibility, null);

                  if (pageStyles != null)
                  {
                     if (compatibility == null || compatibility >= TGDData.Compatibility_Styling)
                     {
                        writer.WriteStartElement("styles");
                        foreach (var style in pageStyles)
                           style.WriteToXML(writer, null);
                        writer.WriteEndElement();
                     }
                  }
                  writer.WriteEndElement();
                  writer.WriteEndDocument();
               }

               SetClipboardData(mem.GetBuffer());
            }
         }

         /// <summary>
         /// Returns null when the format is not on the clipboard. XmlResolver is null so the
         /// document loads without resolving external resources.
         /// </summary>
         public static PasteData PasteFromClipboard()
         {
            byte[] data = GetClipboardData();
            if (data != null)
            {
               using (var mem = new System.IO.MemoryStream(data))
               {
                  var doc = new System.Xml.XmlDocument();
                  doc.XmlResolver = null;
                  doc.Load(mem);
                  return PasteData.FromXmlElement(doc.DocumentElement);
               }
            }
            return null;
         }


         #region Windows Clipboard API
         /// <summary>
         /// Copies the bytes into movable global memory. After a successful SetClipboardData the
         /// clipboard owns the block, so it is freed here only when the clipboard could not be
         /// opened.
         /// </summary>
         public static void SetClipboardData(byte[] data)
         {
            IntPtr hGlobal = Kernel32.GlobalAlloc(Kernel32._GMEM_MOVEABLE | Kernel32._GMEM_ZEROINIT, (uint)data.Length);
            IntPtr lpGlobal = Kernel32.GlobalLock(hGlobal);
            Marshal.Copy(data, 0, lpGlobal, data.Length);
            Kernel32.GlobalUnlock(lpGlobal);

            if (User32.OpenClipboard(IntPtr.Zero))
            {
               User32.EmptyClipboard();
               User32.SetClipboardData(s_clipboardDataID, hGlobal);
               User32.CloseClipboard();
            }
            else
               Kernel32.GlobalFree(hGlobal);
         }

         /// <summary>
         /// Returns a copy of the format's global block, or null when the clipboard cannot be
         /// opened or lacks the format. GlobalSize can exceed the size originally written, so the
         /// copy may include trailing bytes.
         /// </summary>
         public static byte[] GetClipboardData()
         {
            byte[] data = null;
            if (User32.OpenClipboard(IntPtr.Zero))
            {
               IntPtr hGlobal = User32.GetClipboardData(s_clipboardDataID);
               if (hGlobal != IntPtr.Zero)
               {
                  UIntPtr size = Kernel32.GlobalSize(hGlobal);
                  IntPtr lpGlobal = Kernel32.GlobalLock(hGlobal);
                  data = new byte[(uint)size];
                  Marshal.Copy(lpGlobal, data, 0, (int)(uint)size);
                  Kernel32.GlobalUnlock(lpGlobal);
               }
               User32.CloseClipboard();
            }

            return data;
         }
         #endregion Windows Clipboard API
      }
      #endregion Copy/Paste handling

      #region Location handling
      /// <summary>
      /// A null parent means the page. Reparenting to the current parent is a no-op. With
      /// remapping, and only if the child already had a parent, its page bounds are captured before
      /// and restored after, so it stays in place. Example: (10,10) inside a panel at (100,50)
      /// becomes (110,60) on the page.
      /// </summary>
      internal void SetParent(ControlHost child, ControlHost parent, bool reMapLocaltion)
      {
         ControlHost newParent = parent ?? _pageHost;
         if (child.Parent == newParent)
            return;

         reMapLocaltion &= child.Parent != null;
         System.Drawing.Rectangle bounds = new System.Drawing.Rectangle();
         if (reMapLocaltion)
            bounds = GetBounds(child);

         child.Parent = newParent;
         if (reMapLocaltion)
            SetBounds(child, bounds);
      }

      /// <summary>
      /// Adds each ancestor's location up to, but not including, the page, giving page coordinates.
      /// </summary>
      public System.Drawing.Point GetLocation(ControlHost ch)
      {
         System.Drawing.Point location = ch.ContentLocation;
         for (ControlHost parent = ch.Parent; parent != null && parent != _pageHost; parent = parent.Parent)
         {
            System.Drawing.Point parentLocation = parent.ContentLocation;
            location.Offset(parentLocation);
         }
         return location;
      }

      /// <summary>
      /// The inverse of GetLocation. It subtracts each ancestor's location so the stored location
      /// is parent-relative.
      /// </summary>
      public void SetLocation(ControlHost ch, System.Drawing.Point loc)
      {
         for (ControlHost parent = ch.Parent; parent != null && parent != _pageHost; parent = parent.Parent)
         {
            System.Drawing.Point parentLocation = parent.ContentLocation;
            loc.Offset(-parentLocation.X, -parentLocation.Y);
         }
         ch.ContentLocation = loc;
      }

      /// <summary>
      /// The same ancestor walk as GetLocation, applied to the whole rectangle.
      /// </summary>
      public System.Drawing.Rectangle GetBounds(ControlHost ch)
      {
         System.Drawing.Rectangle bounds = ch.ContentBounds;
         for (ControlHost parent = ch.Parent; parent != null && parent != _pageHost; parent = parent.Parent)
         {
            bounds.Offset(parent.ContentBounds.Location);
         }
         return bounds;
      }

      /// <summary>
      /// Converts page bounds back to parent-relative bounds before storing them.
      /// </summary>
      public void SetBounds(ControlHost ch, System.Drawing.Rectangle bounds)
      {
         for (ControlHost parent = ch.Parent; parent != null && parent != _pageHost; parent = parent.Parent)
         {
            System.Drawing.Rectangle parentBounds = parent.ContentBounds;
            bounds.Offset(-parentBounds.X, -parentBounds.Y);
         }
         ch.ContentBounds = bounds;
      }
      #endregion

      #region Selection handling
      /// <summary>
      /// Caches the selected roots before clearing the selection, then deletes them in one undo
      /// group. Each deletion is recorded before disposal, and collecting is off during Dispose so
      /// removal notifications add no actions. An exception for one control is swallowed and the
      /// rest are still deleted.
      /// </summary>
      public void DeleteSelected()
      {
         List<ControlHost> selected = _selection.GetSelectedRootsOnly();

         _selection.Clear(); // may trigger property notifications - cache values needed

         bool openedGroup = OpenUndoGroup(Properties.Localizable.StrDeleteSelected);

         foreach (var d in selected)
         {
            try
            {
               if (openedGroup)
               {
                  _undoStack.AddAction(new UndoDeleteControl(d, this));
               }
               _undoStack.IsCollecting = false;
               d.Dispose();
               _undoStack.IsCollecting = openedGroup;
            }
            catch (Exception)
            {
            }
         }
         if (openedGroup)
            CloseUndoGroup();
      }

      /// <summary>
      /// Setting Mode to null stops a running mode with Stop(true).
      /// </summary>
      public void CancelCurrentMode()
      {
         Mode = null;
      }

      public void MoveSelectedUp()
      {
         MoveSelected(0, -1, UseGrid);
      }

      public void MoveSelectedDown()
      {
         MoveSelected(0, +1, UseGrid);
      }

      public void MoveSelectedLeft()
      {
         MoveSelected(-1, 0, UseGrid);
      }

      public void MoveSelectedRight()
      {
         MoveSelected(+1, 0, UseGrid);
      }

      /// <summary>
      /// Moves by one unit, or by one grid step and then snaps when the grid is on. Example: step 8
      /// and left edge 13 moved right gives 21, which snaps to 24.
      /// </summary>
      void MoveSelected(int dx, int dy, bool snapToGrid)
      {
         System.Drawing.Point pt = _selection.Bounds.Location;
         pt.X += (snapToGrid ? dx * _gridStep : dx);
         pt.Y += (snapToGrid ? dy * _gridStep : dy);
         if (snapToGrid)
            SnapToGrid(ref pt);
         _selection.MoveSelectedTo(pt);
      }

      /// <summary>
      /// With a grid step above 1, the bottom-right corner is moved whole steps and snapped, and
      /// the delta is taken from that. Example: right edge 100 with dx 1 goes to 108, snaps to 112,
      /// so ndx is 12.
      /// </summary>
      public void ResizeSelected(int dx, int dy)
      {
         bool snapToGrid = UseGrid;
         int ndx = dx, ndy = dy;
         if (snapToGrid)
         {
            if (_gridStep > 1)
            {
               System.Drawing.Rectangle bounds = _selection.Bounds;
               System.Drawing.Point pt = new System.Drawing.Point(bounds.Right + dx * _gridStep, bounds.Bottom + dy * _gridStep);
               SnapToGrid(ref pt);
               ndx = pt.X - bounds.Right;
               ndy = pt.Y - bounds.Bottom;
            }
         }

         Mode_Resize.ModelessResize(this, ndx, ndy);
   }

      /// <summary>
      /// Works only on selected siblings of the anchor. It repeatedly takes the highest index and
      /// assigns Count−1 downward, so they take the last indices in their original order. Example:
      /// five children with selected at 1 and 3 give 3→4 and then 1→3.
      /// </summary>
      public void SendSelectedToBack()
      {
         if (_selection.IsEmpty)
            return;

         ControlHost parent = _selection.AnchorControl.Parent;
         List<ControlHost> selected = _selection.SelectedControls.Where(c => c.Parent == parent).ToList();

         bool openedGroup = OpenUndoGroup(Properties.Localizable.StrChangedZOrder);
         int newChildIndex = parent.Children.Count - 1;

         while (selected.Count > 0)
         {
            ControlHost lastSelected = null;
            int maxIdx = -1;
            foreach (ControlHost ch in selected)
            {
               int idx = ch.ChildIndex;
               if (maxIdx < idx)
               {
                  maxIdx = idx;
                  lastSelected = ch;
               }
            }

            if (lastSelected != null)
            {
               AddUndoAction(new UndoZOrder(this, lastSelected, lastSelected.ChildIndex, newChildIndex));
               selected.Remove(lastSelected);
               lastSelected.ChildIndex = newChildIndex;
               --newChildIndex;
            }
         }
         if (openedGroup)
            CloseUndoGroup();
      }

      /// <summary>
      /// Repeatedly takes the lowest index among selected siblings and assigns 0, 1 and so on.
      /// Example: selected at 2 and 4 become 0 and 1, keeping their relative order.
      /// </summary>
      public void BringSelectedToFront()
      {
         if (_selection.IsEmpty)
            return;

         ControlHost parent = _selection.AnchorControl.Parent;
         List<ControlHost> selected = _selection.SelectedControls.Where(c => c.Parent == parent).ToList();

         int newChildIndex = 0;
         bool openedGroup = OpenUndoGroup(Properties.Localizable.StrChangedZOrder);
         while (selected.Count > 0)
         {
            ControlHost firstSelected = null;
            int minIdx = int.MaxValue;
            foreach (ControlHost ch in selected)
            {
               if (ch.Parent == parent)
               {
                  int idx = ch.ChildIndex;
                  if (idx < minIdx)
                  {
                     minIdx = idx;
                     firstSelected = ch;
                  }
               }
            }

            if (firstSelected != null)
            {
               AddUndoAction(new UndoZOrder(this, firstSelected, firstSelected.ChildIndex, newChildIndex));
               selected.Remove(firstSelected);
               firstSelected.ChildIndex = newChildIndex;
               ++newChildIndex;
            }
         }
         if (openedGroup)
            CloseUndoGroup();
   }

      /// <summary>
      /// Finds the first unselected sibling, in child order, that overlaps a selected control and
      /// has an index above the highest selected one. It moves that sibling to the lowest selected
      /// index, putting it ahead of the selection.
      /// </summary>
      public void SendSelectedBehind()
      {
         if (_selection.IsEmpty)
            return;

         List<ControlHost> selected = _selection.SelectedControls.ToList();
         ControlHost parent = _selection.AnchorControl.Parent;
         int maxIdx = 0;
         int minIdx = int.MaxValue;
         System.Drawing.Rectangle[] selectedWidgets = new System.Drawing.Rectangle[selected.Count];
         int ri = 0;
         foreach (ControlHost ch in selected)
         {
            if (ch.Parent == parent) // just to make sure, we have all of our widgets on the same level
            {
               selectedWidgets[ri++] = ch.ContentBounds;
               int idx = ch.ChildIndex;
               if (idx > maxIdx)
                  maxIdx = idx;
               if (idx < minIdx)
                  minIdx = idx;
            }
         }

         ControlHost sendBehind = null;
         int i = 0;
         foreach (var sib in parent.Children)
         {
            if (sib != null && !selected.Contains(sib))
            {
               System.Drawing.Rectangle test = sib.ContentBounds;
               for (ri = 0; ri < selectedWidgets.Length; ++ri)
               {
                  // ContentBounds are all relative to the same parent here, so sibling rectangles
                  // compare directly.
                  if (test.IntersectsWith(selectedWidgets[ri]) && i > maxIdx)
                     sendBehind = sib;
               }
            }
            if (sendBehind != null)
               break;
   
            ++i;
         }

         if (sendBehind != null)
         {
            AddUndoAction(new UndoZOrder(this, sendBehind, sendBehind.ChildIndex, minIdx));
            sendBehind.ChildIndex = minIdx;
         }
      }

      /// <summary>
      /// Scans siblings of the first selected control. The last overlapping unselected sibling with
      /// an index below the highest selected index is moved to that index. Example: selected at 3
      /// with overlapping siblings at 0 and 2 moves 2 to 3.
      /// </summary>
      public void BringSelectedAbove()
      {
         if (_selection.IsEmpty)
            return;

         List<ControlHost> selected = _selection.SelectedControls.ToList();
         var siblings = selected[0].Parent.Children;
         int maxIdx = 0;
         int minIdx = int.MaxValue;
         System.Drawing.Rectangle[] selectedWidgets = new System.Drawing.Rectangle[selected.Count];
         int ri = 0;
         foreach (ControlHost ch in selected)
         {
            selectedWidgets[ri++] = ch.ContentBounds;
            int idx = ch.ChildIndex;
            if (idx > maxIdx)
               maxIdx = idx;
            if (idx < minIdx)
               minIdx = idx;
         }

         ControlHost aboveMe = null;
         int i = 0;
         {
            foreach (var sib in siblings)
            {
               if (sib != null && !selected.Contains(sib))
               {
                  System.Drawing.Rectangle test = sib.ContentBounds;
                  for (ri = 0; ri < selectedWidgets.Length; ++ri)
                  {
                     if (test.IntersectsWith(selectedWidgets[ri]) && i < maxIdx)
                        aboveMe = sib;
                  }
               }
               ++i;
            }
         }

         if (aboveMe != null)
         {
            AddUndoAction(new UndoZOrder(this, aboveMe, aboveMe.ChildIndex, maxIdx));
            aboveMe.ChildIndex = maxIdx;
         }
      }

      public void SelectAll()
      {
         _selection.SelectAll();
      }

      public void SelectNone()
      {
         _selection.Clear();
   }

      /// <summary>
      /// Gates CanCopy and CanPaste, and notifies only on change.
      /// </summary>
      public bool IsClipboardCommandAllowed
      {
         get { return _isClipboardCommandAllowed; }
         set
         {
            if (_isClipboardCommandAllowed != value)
            {
               _isClipboardCommandAllowed = value;
               NotifyPropertyChanged("IsClipboardCommandAllowed");
            }
         }

      }
      #endregion

      /// <summary>
      /// A lazy sequence of page-tree hosts, then popups, whose content was not recognized.
      /// </summary>
      public IEnumerable<ContentHost> HostsOfUnrecognizedContent
      {
         get
         {
            foreach (ControlHost ch in Hosts)
            {
               if (ch.HasUnrecognizedContent)
                  yield return ch;
            }

            foreach (ControlHost ch in _popups)
            {
               if (ch.HasUnrecognizedContent)
                  yield return ch;
            }
         }
      }

      #region Toolbox query API

      public static Type Mode_TestPageSize;

      /// <summary>
      /// Only the test-page-size type is accepted. It returns whether a mode is now current, and
      /// false for any other type.
      /// </summary>
      public bool StartEditMode(Type mode)
      {
         if (mode == Mode_TestPageSize)
         {
            Mode = _modeTestPageSize.Start();
            return Mode != null;
         }

         return false;
      }

      /// <summary>
      /// Does not restart a drag-new mode that is already current and running. Null data is
      /// ignored.
      /// </summary>
      internal void StartDragMode(IHMIComponentDescription data)
      {
         if (data != null)
         {
            if (_modeDragNew != _currentMode || _modeDragNew.IsEnded)
            {
               Mode = _modeDragNew.Start(data);
            }
         }
      }

      /// <summary>
      /// Returns every host sharing the member's outermost group ID, the member included. A host
      /// with no group ID yields just itself.
      /// </summary>
      public List<ControlHost> GetGroupRelated(ControlHost member)
      {
         List<ControlHost> result = new List<ControlHost>(1);
         string rootCandidate = member.OutmostGroupId;
         if (rootCandidate == null)
            result.Add(member);         // this should not happen 
         else
         {
            foreach (var ch in Hosts)
            {
               ControlHost hosts;
               if (ch != null && ((hosts = ch as ControlHost) != null))
               {
                  if (hosts.OutmostGroupId == rootCandidate)
                     result.Add(hosts);
               }
            }
         }
         return result;
      }

      #endregion

      /// <summary>
      /// Template passed to TGD loading callbacks
      /// </summary>
      /// <param name="tgd"></param>
      /// <param name="issueList">List: String-type of node, NodeType-Kind of node, Issue description</param>
      public delegate void TGDIssueLoadCallback(TGDData tgd, List<Tuple<string, XmlNodeType, string>> issueList);

      #region Page/ContentHost wrappers, GUI variable Getters

      public HMIPage Page => _page;
      /// <summary>
      /// Unloads the current page, loads the TGD file through the folder provider and reports load
      /// issues once if any occurred. It then sets the TGT, builds the page with undo collecting
      /// off, resets the modified flag, queues zoom and scroll, and raises PageLoaded.
      /// OperationCanceledException passes through, and other failures are wrapped with a localized
      /// prefix.
      /// </summary>
      public void LoadPage(HMIPage data, IFileFolderContext folderPath, Jalvador.TGDLib.PrivateTGT tgt, TGDIssueLoadCallback issueReport)
      {
         try
         {
            UnloadPage();
            _page = data;
            _folderProivider = folderPath;
            if (_folderProivider == null)
               throw new Exception(Properties.Localizable.StrNoFolderProviderAvailable);

            string fileURN = _folderProivider.BuildFileLocation(_page.FileName);

            TGDData tgd = new TGDData();

            List<Tuple<string, XmlNodeType, string>> issueList = null;
            if (issueReport != null)
            {
               // Each issue is recorded as its node name, node type and message, and the callback
               // returns true for every issue.
               tgd.Load(fileURN, (n, s) =>
               {
                  if (issueList == null)
                  {
                     issueList = new List<Tuple<string, XmlNodeType, string>>(16);
                  }
                  issueList.Add(new Tuple<string, XmlNodeType, string>(n.Name, n.NodeType, s));
                  return true; // resolved
               });
               
               if (issueList != null)
               {
                  issueReport(tgd, issueList);
               }
            }
            else
               tgd.Load(fileURN, null);

            // The TGT must be set before Initialize, because creating hosts registers components
            // with it.
            _tgt = tgt;

            try
            {
               _undoStack.IsCollecting = false;
               _pageHost.Initialize(_tgt, tgd);
               _pageHost.ContentPropertyChanged = OnHostedControlPropertyChanged;
            }
            finally
            {
               // Collecting is switched on afterwards whatever it was before. UnloadPage had left
               // it off.
               _undoStack.IsCollecting = true;
            }

            IsPageModified = false;

            // we need to apply scaling/scrolling after the UI has updated to know the control metrics: dispatch!
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
               if (_pageHost != null)
               {
                  this.ZoomToFit(_pageHost);
                  ScrollToControl(_pageHost);
               }
            }));

            PageLoaded?.Invoke(this, EventArgs.Empty);
         }
         catch (OperationCanceledException)
         {
            throw;
         }
         catch (Exception e)
         {
            throw new ApplicationException(Properties.Localizable.StrTGDLoadFailed + e.Message, e);
         }
      }

      public event EventHandler PageLoaded;

      /// <summary>
      /// Turns collecting off (it stays off until the next LoadPage), clears the selection, the
      /// undo history, the page tree and the popups, and resets page state. The TGT is kept.
      /// </summary>
      public void UnloadPage()
      {
         _undoStack.IsCollecting = false;
         _selection.Clear();
         _undoStack.Clear();
         if (_pageHost != null)
            _pageHost.Clear();
         ClearPopups();
         // Assigned directly, bypassing the Mode setter, so no Stop call and no Mode notification
         // happen.
         _currentMode = null;
         IsPageModified = false;
         _page = null;
         _folderProivider = null;
      }
      /// <summary>
      /// Remove all the popup hosts on the UI and from the _popups list
      /// </summary>
      private void ClearPopups()
      {
         // Clearing the provider notifies bindings before the popup hosts, possibly including the
         // provider's own, are disposed.
         this.FocusedModeProvider = null;
         if (_popups.Count > 0)
         {
            foreach (ControlHost popup in _popups)   // destroy all open popups
            {
               popup.Dispose();
            }
            _popups.Clear();
         }
      }

      /// <summary>
      /// Requires a loaded page with a file name. It builds the page descriptor, copies size, back
      /// color, refresh period, TGT compatibility and designer version, and appends popups not
      /// flagged IgnoreOnSave.
      /// </summary>
      public TGDData SaveToTGD()
      {
         if (_page == null || string.IsNullOrEmpty(_page.FileName))
            throw new ApplicationException(Properties.Localizable.StrNoPageLoaded);

         TGDData data = this.PageHost.CreateDescriptor() as TGDData;

         data.Size = _pageHost.PageSize;
         data.BackColor = _pageHost.ContentBackColor;
         data.BindingRefreshPeriod = _pageHost.BindingRefreshPeriod;
         data.Compatibility = _tgt.Compatibility;
         data.DesignerVersion = DesignerVersion;
         AddPopupHosts(data.Components, this._popups);

         return data;
      }

      /// <summary>
      /// Maps a base name such as "Button" to the highest numeric suffix seen or issued.
      /// GenerateNextControlName and UpdateNextControlName maintain it.
      /// </summary>
      private Dictionary<string, uint> _componentIndexByType = new Dictionary<string, uint>();

      public string GenerateNextControlName(Type t)
      {
         return GenerateNextControlName(t.Name);
      }

      /// <summary>
      /// Drops a leading "TVB", then tries stored+1 (wrapping to 1 past 65535) and counts up past
      /// clashes before storing the result. Example: "TVBButton" with 3 stored and "Button4" taken
      /// returns "Button5" and stores 5.
      /// </summary>
      public string GenerateNextControlName(string name)
      {
         if (name.Length > 3 && name.StartsWith("TVB", StringComparison.Ordinal))
            name = name.Substring(3);

         uint idx = _componentIndexByType.ContainsKey(name) ? _componentIndexByType[name] : 0;
         if (idx == ushort.MaxValue)
            idx = 1;
         else
            ++idx;

         while (IsNameClash(null, (name + idx.ToString())))
         {
            // if we can't find an available name, there are some bad hard-coded ones, reset counter 
            if (idx >= ushort.MaxValue)
               idx = 0;
            ++idx;
         }

         _componentIndexByType[name] = idx;
         return (name + idx.ToString());
      }

      /// <summary>
      /// Splits off the trailing digits. Adding raises the stored number, or sets it when unknown.
      /// Removing lowers it by one only when the removed number equals the stored one. Example:
      /// with 5 stored, removing "Button5" stores 4 and removing "Button2" changes nothing. Names
      /// without digits, or whose digits overflow a uint, are ignored.
      /// </summary>
      public void UpdateNextControlName(ContentHost host, bool include)
      {
         string nm = host?.ContentName ?? string.Empty;
         var pos = nm.Length - 1;
         while (pos >= 0 && Char.IsDigit(nm[pos]))
            --pos;
         try
         {
            uint num = 1;
            if (pos < nm.Length - 1 && uint.TryParse(nm.Substring(pos + 1), out num))
            {
               string name = nm.Substring(0, pos + 1);
               if (_componentIndexByType.TryGetValue(name, out uint knownIdx))
               {
                  if (include)
                  {
                     if (knownIdx < num)
                        _componentIndexByType[name] = num;
                  }
                  else
                  {
                     if (knownIdx == num && knownIdx > 0)
                        _componentIndexByType[name] = knownIdx - 1;
                  }
               }
               else if (include)   // if we don't have info return number, possibel
                  _componentIndexByType[name] = num;
            }
         }
         catch (FormatException) { }
      }

      #endregion

      #region Undo Stack


      public Jalvador.BaseLib.UndoStack UndoStack => _undoStack;

      /// <summary>
      /// Re-raises the undo stack's notifications under the editor's names, mapping IsCollecting to
      /// IsCollectingUndo.
      /// </summary>
      private void UndoStack_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         if (e.PropertyName == "CanUndo")
            NotifyPropertyChanged("CanUndo");

         if (e.PropertyName == "FirstToUndo")
            NotifyPropertyChanged("FirstToUndo");

         else if (e.PropertyName == "CanRedo")
            NotifyPropertyChanged("CanRedo");
         else if (e.PropertyName == "FirstToRedo")
            NotifyPropertyChanged("FirstToRedo");
         else if (e.PropertyName == "IsCollecting")
            NotifyPropertyChanged("IsCollectingUndo");
      }
      public bool CanUndo
      {
         get
         {
            return _undoStack.CanUndo;
         }
      }

      public Jalvador.BaseLib.IUndoAction FirstToUndo => _undoStack.FirstToUndo;

      /// <summary>
      /// The whole undo step runs inside a GripperUpdateHelper scope on the selection, disposed
      /// when the step completes.
      /// </summary>
      public void Undo()
      {
         using (EditorSelection.GripperUpdateHelper ggh = new Editor.EditorSelection.GripperUpdateHelper(this._selection))
         {
            _undoStack.UndoLast();
         }
      }

      public bool CanRedo
      {
         get
         {
            return _undoStack.CanRedo;
         }
      }

      public Jalvador.BaseLib.IUndoAction FirstToRedo => _undoStack.FirstToRedo;

      public void Redo()
      {
         using (EditorSelection.GripperUpdateHelper ggh = new Editor.EditorSelection.GripperUpdateHelper(this._selection))
         {
            _undoStack.RedoLast();
         }
      }

      /// <summary>
      /// Returns whether a group was opened. Callers close it only when this was true.
      /// </summary>
      public bool OpenUndoGroup(string name)
      {
         return _undoStack.OpenGroup(name);
      }

      public void CloseUndoGroup()
      {
         _undoStack.CloseGroup();
      }

      public bool IsCollectingUndo
      {
         get { return _undoStack.IsCollecting; }
         set { _undoStack.IsCollecting = value; }
      }

      public IEnumerable<object> UndoActions => _undoStack.UndoActions;

      /// <summary>
      /// Every action added here also marks the page modified.
      /// </summary>
      internal void AddUndoAction(Jalvador.BaseLib.IUndoAction a)
      {
         _undoStack.AddAction(a);
         IsPageModified = true;
      }

      #endregion

      #region Page modified

      bool _pageModified;
      /// <summary>
      /// Notifies only on an actual change. LoadPage and UnloadPage reset it to false.
      /// </summary>
      public bool IsPageModified
      {
         get { return _pageModified; }
         set
         {
            if (value != _pageModified)
            {
               _pageModified = value;
               NotifyPropertyChanged("IsPageModified");
            }
         }
      }
      #endregion

      public void ClearUndo()
      {
         _undoStack.Clear();
      }
   }
}
