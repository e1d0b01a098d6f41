/*
 * Answers validation queries from an HMI page editor about controls, panels, pages, properties,
 * variables, events, styles and binding source types. A control name is split into a page name and
 * a stage-relative path, and GetControl routes it one of three ways: "*" searches the pages of the
 * design, an empty or current page name searches the live hosts in the editor, and any other page
 * goes through the root's component descriptors after checking that this design references the
 * page. The result is wrapped in the nested ControlQuery, which answers each question either from
 * a live ContentHost or from a ComponentDescriptor together with the private TGT component
 * catalog. Lookup failures are appended as localized messages to a caller-supplied list, which
 * several methods pass as null. The list of binding source types is built once in the constructor
 * and filtered on each request.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Drawing.Text;
using System.Windows;
using Jalvador.BaseLib;
using static Jalvador.CommunicationsLibrary.EDPROG;
using Jalvador.HMIComponents;
using Jalvador.HMIComponents.Editor;
using Jalvador.PlugIns.HMIDesigner.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Themes;
using Jalvador.TGDLib;
using Component = Jalvador.TGDLib.Component;

namespace Jalvador.PlugIns.HMIDesigner
{
    internal class PageValidatorInEditorContext : IValidatorInEditorContext, IValidatorContext
    {
        #region Private methods

        /// <summary>
        /// Get a context by looking into a specified page, maybe optionally its children controls, and report an error if the requested control does not exist.
        /// </summary>
        /// <param name="controlName"></param>
        /// <param name="includePages"></param>
        /// <param name="errorReport"></param>
        /// <returns></returns>
        private ControlQuery GetControl(string controlName, bool includePages, List<string> errorReport)
        {
            // An empty name is rejected before splitting, so SplitControlName never sees it and
            // the caller gets the empty-name message.
            if (string.IsNullOrEmpty(controlName))
            {
                errorReport.SafeAdd(HMIComponents.Properties.Localizable.StrEmptyControlName);
                return null;
            }
            string pageName;
            string stageRelativePath;
            // The page part picks the lookup route below and the stage-relative part names the
            // control inside that page.
            MCSourceToFixedControlProperty.SplitControlName(controlName, out pageName, out stageRelativePath);
            ContentHost controlHost = null;
            // Returns null without adding any error, so the Has* methods return false silently
            // while the editor is still loading.
            if (_editor.Page == null)
            {
                //Editor not yet fully loaded -> ignore
                return null;
            }
            DesignItem design = _editor.Design;
            RootItem root = design.Owner;
            // "*" means the control may sit on any page of the design and is not tied to the page
            // being edited.
            if (pageName == "*")
            {
                //query on global controls
                ControlQuery retVal = null;
                // With "*" and no path, only includePages yields a result: the first page of the
                // design, wrapped with its page descriptor. Otherwise null is returned and no
                // error is added.
                if (string.IsNullOrEmpty(stageRelativePath))
                {
                    if (includePages)
                    {
                        //return first page
                        PageItem item = design.Pages.FirstOrDefault();
                        if (item != null)
                        {
                            ComponentDescriptor pageDescriptor = root.GetPage(item.ItemName);
                            if (pageDescriptor != null)
                                retVal = new ControlQuery(item, null, pageDescriptor);
                        }
                    }
                }
                else
                {
                    // The first page in design order that has a descriptor with this name wins,
                    // and nothing is reported when no page has one.
                    retVal = GetAnyControlWithName(stageRelativePath, design);
                }
                return retVal;
            }
            // An empty page name or a case-insensitive match with the open page resolves against
            // the live editor hosts rather than stored descriptors.
            if (String.IsNullOrEmpty(pageName) ||
                String.Equals(pageName, _editor.Page.Name, StringComparison.OrdinalIgnoreCase))
            {
                //current page
                if (!string.IsNullOrEmpty(stageRelativePath))
                {
                    // Hosted controls are searched first, then the page host itself, both by
                    // case-insensitive ContentName. A path equal to the page host's name therefore
                    // resolves to the page even when includePages is false.
                    controlHost =
                        _editor.EditorControl.Hosts.FirstOrDefault(
                            h =>
                                String.Equals(h.ContentName, stageRelativePath,
                                    StringComparison.OrdinalIgnoreCase)) ??
                        (String.Equals(_editor.PageHost.ContentName, stageRelativePath,
                            StringComparison.OrdinalIgnoreCase)
                            ? _editor.PageHost
                            : null);
                }
                else if (includePages)
                {
                    // With an empty path the page host stands for the page itself, but only when
                    // pages are acceptable answers.
                    controlHost = _editor.PageHost;
                }

                // This branch also covers an empty path with includePages false. A null path is
                // shown as the unspecified placeholder in the message.
                if (controlHost == null)
                {
                    errorReport.SafeAdd(string.Format(TGDLib.Properties.Localizable.StrMissingUIControlX,
                        stageRelativePath ?? HMIComponents.Properties.Localizable.Str_Unspecified_));
                }

                // A live result carries the host and no descriptor, so every ControlQuery method
                // takes its host branch.
                return controlHost != null ? new ControlQuery(_editor.PageItem, controlHost, null) : null;
            }

            //another page?
            DesignItem page = root.OwnerOf(pageName);
            if (page == null)
            {
                errorReport.SafeAdd(string.Format(TGDLib.Properties.Localizable.StrUnknownPageNameX, pageName));
                return null;
            }

            string path;
            // The page must be referenced by this design. A library design may also see pages
            // referenced by the main design.
            bool knownPage = design.RefersToPage(pageName, out path);
            if (!knownPage && design.IsLibrary)
            {
                //Maybe page is known to the main design
                DesignItem mainDesign = design.Owner.MainDesign;
                // The identity check keeps a library that is itself the main design from being
                // checked twice.
                if (mainDesign != null && mainDesign != design)
                    knownPage = mainDesign.RefersTo(pageName);
            }
            // An existing but unreferenced page gets its own message, naming the page and the
            // display name of the design that owns it.
            if (!knownPage)
            {
                errorReport.SafeAdd(string.Format(HMIComponents.Properties.Localizable.StrPageXExistsButNotReferencedY,
                    pageName, page.DisplayName));
                return null;
            }

            ComponentDescriptor cd = null;
            if (!string.IsNullOrEmpty(stageRelativePath))
            {
                // When no descriptor is found, the page is looked up again so the message can tell
                // a missing page from a missing control.
                cd = root.GetControlDescriptor(pageName, stageRelativePath);
                if (cd == null)
                {
                    if (root.GetPage(pageName) == null)
                        //page missing
                        errorReport.SafeAdd(string.Format(TGDLib.Properties.Localizable.StrUnknownPageNameX, pageName));
                    else
                        //control missing
                        errorReport.SafeAdd(
                            string.Format(TGDLib.Properties.Localizable.StrMissingUIControlX,
                                stageRelativePath));
                }
            }
            else if (includePages)
            {
                // An empty path resolves to the page's own descriptor. With includePages false, cd
                // stays null and null is returned with no error added.
                cd = root.GetPage(pageName);
                if (cd == null)
                    errorReport.SafeAdd(string.Format(TGDLib.Properties.Localizable.StrUnknownPageNameX, pageName));
            }
            PageItem pg = page.FindPageByName(pageName);

            // A descriptor-based result has a null host, so ControlQuery answers from the
            // descriptor and the TGT catalog.
            return cd != null ? new ControlQuery(pg, null, cd) : null;

        }

        /// <summary>
        /// Returns the first page, in design order, whose descriptor tree has a control with this
        /// name; null or whitespace names return null without searching.
        /// </summary>
        private ControlQuery GetAnyControlWithName(string controlName, DesignItem design)
        {
            if (String.IsNullOrWhiteSpace(controlName))
                return null;
            RootItem item = design.Owner;
            ControlQuery retVal = null;
            foreach (PageItem p in design.Pages)
            {
                ComponentDescriptor cd = item.GetControlDescriptor(p.ItemName, controlName);
                if (cd != null)
                {
                    retVal = new ControlQuery(p, null, cd);
                    break;
                }
            }

            return retVal;
        }

        #endregion

        #region Constructor

        /// <summary>
        /// InitMCSourceTypes does not touch the editor, so the source type list can be built here
        /// even before the editor has loaded its page.
        /// </summary>
        public PageValidatorInEditorContext(PageEditor editor)
        {
            _editor = editor;
            InitMCSourceTypes();
        }

        #endregion

        #region IValidatorContext

        /// <summary>
        /// MC and Design are read through the editor on each access, so they always follow the
        /// editor's current design.
        /// </summary>
        public IMCValidator MC { get { return _editor.Design.MCValidator; } }

        public DesignItem Design { get { return _editor.Design; } }

        #endregion

        #region IValidatorInEditorContext

        #region Fields and Properties
        private PageEditor _editor;
        /// <summary>
        /// One shared icon key is used for every program entry produced by ProgramSourceTypes.
        /// </summary>
        private static readonly ResourceKey _iconProgramKey = IconSet.ProgramBASIC;
        /// <summary>
        /// Set once by InitMCSourceTypes and only read afterwards by GetMCSourceTypes.
        /// </summary>
        private List<TypeUIInfo> _mcSourceTypes;

        public PageEditor PageEditor { get { return _editor; } }

        /// <summary>
        /// This filter comes from the editor control, while ControlQuery uses the PrivateTGT of the
        /// queried page's design.
        /// </summary>
        public PrivateTGT PrivateTGT { get { return _editor.EditorControl.TGTFilter; } }
        #endregion

        #region Methods

        #region General access
        /// <summary>
        /// Test if the current page or the design has a specific control.
        /// </summary>
        /// <param name="controlName">name of the checked control</param>
        /// <param name="errorReport"></param>
        /// <returns>true if a control with the specified name exists, false otherwise</returns>
        public bool HasControl(string controlName, List<string> errorReport)
        {
            // includePages is true, so a bare page name, or "*" alone when the design has a page,
            // also counts as a control.
            return this.GetControl(controlName, true, errorReport) != null;
        }

        /// <summary>
        /// Test if the current page or design has a specific panel.
        /// Report an error, if panelName is null.
        /// </summary>
        /// <param name="panelName">name of the checked panel</param>
        /// <param name="error"></param>
        /// <returns>true if a panel with the specified name exists, false otherwise</returns>
        public bool HasPanel(string panelName, List<string> error)
        {
            // includePages is false, so an empty path does not resolve to a page. A name equal to
            // the page host's ContentName still can, and then the type check decides.
            ControlQuery cq = GetControl(panelName, false, error);
            if (cq == null)
                return false;
            // The type string is the runtime type of the host content or the ControlType stored in
            // the descriptor.
            if (!PrivateTGT.IsPanel(cq.GetTypeStr()))
            {
                // Reaching this line means the control was found but is of a non-panel type, so
                // this is the only error added on this path.
                error.SafeAdd(String.Format(Localizable.Str_0_IsNotAPanel_, panelName));
                return false;
            }
            return true;
        }



        /// <summary>
        /// Test if the specified control has a property with the specified name
        /// </summary>
        public bool HasControlProperty(string controlName, string propertyName, bool bindableOnly, out VariableType valueType, List<string> errorReport)
        {
            // Preset so that callers get a defined type when the lookup fails before HasProperty
            // runs.
            valueType = VariableType.String;
            ControlQuery cq = GetControl(controlName,true, errorReport);
            if (cq == null)
                return false;

            // HasProperty also fills valueType. An error is added only when the control exists but
            // the property does not, because GetControl has already reported missing controls.
            bool retVal = cq.HasProperty(propertyName,bindableOnly, out valueType);
            if (!retVal)
                errorReport.SafeAdd(
                    string.Format(TGDLib.Properties.Localizable.StrUnknownPropertyX,
                        propertyName ?? HMIComponents.Properties.Localizable.Str_Unspecified_));

            return retVal;
        }
        /// <summary>
        /// Variable names match case-insensitively, and the names the HMI controls auto-generate
        /// are also accepted.
        /// </summary>
        public bool HasControlVariable(string controlName, string variableName, out VariableType valueType, List<string> errorReport)
        {
            valueType = VariableType.String;
            // A bare page name resolves here as well, so a page's own variables can be checked
            // through this method.
            ControlQuery cq = GetControl(controlName, true, errorReport);
            if (cq == null)
                return false;
            if (!cq.HasVariable(variableName, out valueType))
            {
                errorReport.SafeAdd(
                    String.Format(TGDLib.Properties.Localizable.StrUnknownVariableX,
                        variableName ?? HMIComponents.Properties.Localizable.Str_Unspecified_));
                return false;
            }

            return true;
        }
        /// <summary>
        /// Properties are checked before variables, so a name that is both reports isVariable
        /// false. The second lookup overwrites the valueType left by the first.
        /// </summary>
        public bool HasControlPropertyOrVariable(string controlName, string propVarName, bool bindableOnly, out VariableType valueType, out bool isVariable, List<string> errorReport)
        {
            isVariable = false;
            valueType = VariableType.String;
            ControlQuery cq = GetControl(controlName,true, errorReport);
            if (cq == null)
                return false;
            if (!cq.HasProperty(propVarName,bindableOnly, out valueType))
            {
                if (!cq.HasVariable(propVarName, out valueType))
                {
                    errorReport.SafeAdd(
                        string.Format(TGDLib.Properties.Localizable.StrUnknownPropertyOrVariableX,
                            propVarName ?? HMIComponents.Properties.Localizable.Str_Unspecified_));
                    return false;
                }
                else
                {
                    isVariable = true;
                }
            }
            return true;
        }

        /// <summary>
        /// Test if the specified casted control has an event with the specified name
        /// </summary>
        public bool HasControlEvent(string controlName, string eventName, List<string> errorReport)
        {
            // Event names are compared case-sensitively in both ControlQuery branches.
            ControlQuery cq = GetControl(controlName, true, errorReport);
            if (cq == null)
                return false;

            if (!cq.HasEvent(eventName))
            {
                errorReport.SafeAdd(String.Format(TGDLib.Properties.Localizable.StrUnknownEventX,
                    eventName ?? HMIComponents.Properties.Localizable.Str_Unspecified_));
                return false;
            }

            return true;
        }

        /// <summary>
        /// No error list is passed, so an unresolved control simply yields None.
        /// </summary>
        public HMIBindingMode GetAllowedBindingMode(string controlName, string propertyName)
        {
            ControlQuery cq = GetControl(controlName, true, null);
            if (cq == null)
                return HMIBindingMode.None;
            return cq.GetPropertyBindingMode(propertyName);
        }

        /// <summary>
        /// Returns null both when the control is unresolved and when the property has no default
        /// write event.
        /// </summary>
        public string GetDefaultWriteEvent(string controlName, string propertyName)
        {
            ControlQuery cq = GetControl(controlName, true, null);
            if (cq == null)
                return null;
            return cq.GetPropertyWriteEvent(propertyName);
        }

        /// <summary>
        /// Checks are tried in order: image types first, then parsing through the resolved .NET
        /// type, and only then the property's TypeConverter.
        /// </summary>
        public bool IsValueValidForControlProperty(string value, string controlName, string propertyName)
        {
            ControlQuery cq = GetControl(controlName,true, null);
            if (cq == null)
                return false;

            string tp = cq.GetPropertyTypeName(propertyName);

            // An image value passes if it is a valid external image reference or matches a project
            // image's file name case-insensitively.
            if (tp.IsImageType())
            {
                if (TGDValidator.IsValidExternalImage(value))
                    return true;
                else //must be a project image
                    return _editor.Design.Owner.Images.Any(i => string.Equals(i.FileName, value, StringComparison.OrdinalIgnoreCase));
            }
            else if (!string.IsNullOrEmpty(tp))
            {
                // If the type name cannot be resolved, the code falls through to the converter
                // check below instead of failing.
                Type tpRes = LoadedAssembly.ResolveType(null, tp);
                if (tpRes != null)
                    try
                    {

                        // Any parse exception or a null parse result makes the value invalid.
                        return Serializers.ParseValue(value, tpRes, null) != null;
                    }
                    catch
                    {
                        return false;
                    }
            }
            //default converter
            TypeConverter converter = cq.GetPropertyConverter(propertyName);
            // A property without a converter accepts any value.
            if (converter == null)
                return true;
            try
            {
                // Conversion uses the invariant culture, so a value such as "1.5" is checked the
                // same way under every UI culture.
                return converter.ConvertFromInvariantString(value) != null;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Allow to enumerate all properties of a control
        /// </summary>
        public IEnumerable<Tuple<string, string, object>> EnumPropertiesOfControl(string controlName, bool bindableOnly, object marker)
        {
            // An empty name returns null rather than an empty sequence, so callers must handle
            // null.
            if (string.IsNullOrEmpty(controlName))
                return null;
            // Each tuple holds the property name, its type name and the caller's marker, which is
            // passed through unchanged.
            ControlQuery cq = GetControl(controlName,true, null);
            if (cq == null)
                return null;
            return cq.EnumProperties(bindableOnly, marker);
        }

        /// <summary>
        /// Allow to enumerate all variables of a control
        /// </summary>
        public IEnumerable<Tuple<string, string, object>> EnumVariablesOfControl(string controlName, object marker)
        {
            // Same null contract as EnumPropertiesOfControl; the tuples hold the variable name,
            // its type name and the marker.
            if (string.IsNullOrEmpty(controlName))
                return null;
            ControlQuery cq = GetControl(controlName, true, null);
            if (cq == null)
                return null;
            return cq.EnumVariables(marker);
        }
        #endregion

        #region Master control items
        /// <summary>
        /// Retrieve a list of all known master control names by querying the hosts of the current page.
        /// May return an empty list of none known.
        /// </summary>
        public IEnumerable<string> ControlNames
        {
            get
            {
                // The sequence is lazy, so it reflects the hosts at the time it is enumerated.
                // Names are sorted with the default string comparer, and the host carried in the
                // projection is dropped.
                return
                    _editor.EditorControl.Hosts.Select(h => new {host = h, ctrlName = h.ContentName})
                        .OrderBy(a => a.ctrlName)
                        .Select(a => a.ctrlName);
            }
        }

        /// <summary>
        /// Yields the control's own styles first, then the page host's styles unless the control is
        /// the page host; scopes with no styles are skipped.
        /// </summary>
        public IEnumerable<Tuple<ContentHost,IEnumerable<INamed>>> GetApplicableStyles(ContentHost host)
        {
            if (host.StyleCount > 0)
                yield return Tuple.Create(host, (IEnumerable<INamed>) host.Styles);
            PageHost pageHost = _editor.PageHost;
            if (host != pageHost && pageHost.StyleCount > 0)
                yield return Tuple.Create((ContentHost)pageHost, (IEnumerable<INamed>)pageHost.Styles);
        }

        /// <summary>
        /// exceptStyle lets a style keep its own name during a rename. For example, with styles A
        /// and B, renaming B to "A" fails, but checking A against "A" with exceptStyle A passes.
        /// </summary>
        public bool IsValidStyleName(ContentHost forControl, string styleName, INamed exceptStyle, out string errorMessage)
        {
            errorMessage = string.Empty;
            if (string.IsNullOrEmpty(styleName))
            {
                errorMessage = Localizable.StrStyleNamesCanNotBeEmpty;
                return false;
            }

            //check for scope collisions
            foreach (var tpl in GetApplicableStyles(forControl))
            {
                // Only the control's own scope counts as a collision. Page styles from
                // GetApplicableStyles are skipped here, so a control style may reuse a page
                // style's name.
                if (tpl.Item1 == forControl)
                {
                    // Names are compared case-sensitively, so "Red" and "red" can coexist.
                    if (tpl.Item2.Any(s => (exceptStyle == null || exceptStyle != s) && s.Name == styleName))
                    {
                        errorMessage = Localizable.StrDuplicateStyleNames;
                        return false;
                    }
                }
            }

            return true;
        }
        /// <summary>
        /// One entry per program comes first, unless MCSourceToProgramVariable is ignored. The
        /// fixed list follows in the order InitMCSourceTypes built it, minus any ignored types.
        /// </summary>
        public IEnumerable<TypeUIInfo> GetMCSourceTypes(IList<Type> ignore)
        {
            if (ignore == null || !ignore.Contains(typeof(MCSourceToProgramVariable)))
                foreach (TypeUIInfo info in ProgramSourceTypes)
                    yield return info;

            foreach (TypeUIInfo info in _mcSourceTypes)
            {
                if (ignore == null || !ignore.Contains(info.Type))
                    yield return info;
            }
        }

        private IEnumerable<TypeUIInfo> ProgramSourceTypes
        {
            get
            {
                int i = 0;
                // The counter is captured by the lambda and lives for one call of this getter, so
                // each enumeration via GetMCSourceTypes starts at 0. Programs P1 and P2 get key
                // bindings [0] and [1]; the eleventh program and later ones get null.
                return MC.ProgramNames.Select(progName=> new TypeUIInfo(progName,_iconProgramKey,typeof(MCSourceToProgramVariable), i < 10 ? BindingCommands.KeyBinding_Cmd_BindToProgramXVar[i++] : null));
            }
        }

        /// <summary>
        /// Builds the fixed source types, each pairing a label, an icon, the source type and a key
        /// binding command. The order of the Add calls is the order in which they are later
        /// yielded.
        /// </summary>
        private void InitMCSourceTypes()
        {
            List<TypeUIInfo> infos = new List<TypeUIInfo>();

            TypeUIInfo mcAxisInfo = new TypeUIInfo(Localizable.StrAXIS, IconSet.ServoMotor16, typeof(MCSourceToAxis),
                BindingCommands.KeyBinding_Cmd_BindToAxis);
            infos.Add(mcAxisInfo);
            TypeUIInfo mcSysInfo = new TypeUIInfo(Localizable.StrSystem, Themes.IconSet.SystemParameter_16,
                typeof(MCSourceToSystemVariable),
                BindingCommands.KeyBinding_Cmd_BindToSystemVariable);
            infos.Add(mcSysInfo);
            TypeUIInfo mcPortInfo = new TypeUIInfo(Localizable.StrPORT, IconSet.Port_16, typeof(MCSourceToPortVariable),
                BindingCommands.KeyBinding_Cmd_BindToPortVariable);
            infos.Add(mcPortInfo);
            TypeUIInfo mcProcInfo = new TypeUIInfo(Localizable.StrPROC, IconSet.Process_16,
                typeof(MCSourceToProcessVariable),
                BindingCommands.KeyBinding_Cmd_BindToProcessVariable);
            infos.Add(mcProcInfo);
            TypeUIInfo mcSlotInfo = new TypeUIInfo(Localizable.StrSLOT, IconSet.Slot_16, typeof(MCSourceToSlotVariable),
                BindingCommands.KeyBinding_Cmd_BindToSlotVariable);
            infos.Add(mcSlotInfo);
            TypeUIInfo mcTableInfo = new TypeUIInfo(SharedLibrary.Properties.Localizable.StrTABLE, IconSet.TableViewer_16,
                typeof(MCSourceToTABLE),
                BindingCommands.KeyBinding_Cmd_BindToTABLE);
            infos.Add(mcTableInfo);
            TypeUIInfo mcVRInfo = new TypeUIInfo(SharedLibrary.Properties.Localizable.StrVR, IconSet.VR16,
                typeof(MCSourceToVR),
                BindingCommands.KeyBinding_Cmd_BindToVr);
            infos.Add(mcVRInfo);
            TypeUIInfo mcInOutInfo = new TypeUIInfo(Localizable.StrDigitalIO, IconSet.DigitalIO_16,
                typeof(MCSourceToIN_OUT),
                BindingCommands.KeyBinding_Cmd_BindToDigitalInput);
            infos.Add(mcInOutInfo);
            TypeUIInfo mcAInInfo = new TypeUIInfo(Localizable.StrAnalogIO, IconSet.AnalogueIO_16,
                typeof(MCSourceToAIN),
                BindingCommands.KeyBinding_Cmd_BindToAnalogInput);
            infos.Add(mcAInInfo);
            TypeUIInfo mcDevInfo = new TypeUIInfo(Localizable.StrDeviceVariable, IconSet.UnderConstruction16,
                typeof(MCSourceToDV_XXX),
                BindingCommands.KeyBinding_Cmd_BindToDeviceVar);
            infos.Add(mcDevInfo);
            TypeUIInfo mcFixedControlInfo = new TypeUIInfo(Localizable.StrUIProperty, IconSet.PropertiesIcon,
                typeof(MCSourceToFixedControlProperty),
                BindingCommands.KeyBinding_Cmd_BindToControlProperty);
            infos.Add(mcFixedControlInfo);
            TypeUIInfo mcHmiLocalVarInfo = new TypeUIInfo(SharedLibrary.Properties.Localizable.StrHmiLocalVariable, Themes.IconSet.HmiLocalVar16,
                typeof(MCSourceToHmiLocalVariable),
                BindingCommands.KeyBinding_Cmd_BindHmiLocalVar);
            infos.Add(mcHmiLocalVarInfo);
            TypeUIInfo mcExpressionInfo = new TypeUIInfo(Localizable.StrExpression, IconSet.Expression,
                typeof(MCSourceToExpression),
                BindingCommands.KeyBinding_Cmd_BindToExpression);
            infos.Add(mcExpressionInfo);

            // The list is assigned only after it is complete, so _mcSourceTypes is either null or
            // fully populated.
            _mcSourceTypes = infos;
        }

        #endregion

        #region Pages
        public bool HasPage(string pageName)
        {
            // Page names match case-insensitively and only among pages the design can access.
            return _editor.Design.AccessiblePages().Any(p => string.Equals(p.ItemName, pageName, StringComparison.OrdinalIgnoreCase));
        }

        public virtual IEnumerable<string> PageNames
        {
            get
            {
                // Sorted by item name with the default comparer; the property is virtual, so a
                // derived context may supply other names.
                return _editor.Design.AccessiblePages().OrderBy(p => p.ItemName).Select(p => p.ItemName);
            }
        }
        #endregion

        #region Controls
        public IEnumerable<string> GetVariablesOf(string pageName,string componentName)
        {
            // Walks the named page's component tree and takes the first component whose name
            // matches exactly, case-sensitively.
            ComponentDescriptor cd =
                ComponentDescriptor.WalkComponents(_editor.Design.Owner.GetPage(pageName))
                    .FirstOrDefault(x => x.Name == componentName);
            // Returns null rather than an empty sequence when no such component exists.
            return cd == null ? null : cd.Variables.Select(v => v.Name);
        }

        /// <summary>
        /// The collection comes from a provider instance held by RootItem, not from this editor, so
        /// every context sees the same fonts.
        /// </summary>
        public FontCollection Fonts { get { return RootItem.HmiFontCollectionProviderInstance.GetCollection(); } }


       
        #endregion
        #endregion

        #endregion

        #region ControlQuery helper class

        /// <summary>
        /// Encapsulate rendering and conversion of queried controls
        /// </summary>
        private class ControlQuery
        {
            /// <summary>
            /// Exactly one of _host and _cd is set by every constructor call in GetControl; each
            /// method branches on _host to choose its source.
            /// </summary>
            private ContentHost _host;
            private ComponentDescriptor _cd;
            private PageItem _page;
            private PrivateTGT _privateTGT;

            /// <summary>
            /// Caches converters by type name for all instances. Entries stored by the host branch
            /// under a .NET full name can serve later descriptor lookups with the same type name.
            /// </summary>
            private static Dictionary<string, TypeConverter> s_TypeConverters;

            public ControlQuery(PageItem page, ContentHost host, ComponentDescriptor cd)
            {
                _page = page;
                _host = host;
                _cd = cd;
                // The catalog comes from the queried page's design, so lookups follow that
                // design's component set.
                _privateTGT = _page.Design.PrivateTGT;
            }

            public string GetTypeStr()
            {
                // Both forms are full type-name strings, so one catalog lookup by GetTypeStr
                // serves both branches.
                return _host == null ? _cd.ControlType : _host.Content.GetType().FullName;
            }

            internal IEnumerable<Tuple<string, string, object>> EnumProperties(bool bindableOnly, object marker)
            {
                // Host properties report the short .NET type name, while catalog properties report
                // their TypeName string.
                if (_host != null)
                {
                    foreach (ContentHost.PropertyHost ph in _host.PropertyHosts)
                    {
                        if (!bindableOnly || ph.TGTInfo.IsBindable)
                            yield return new Tuple<string, string, object>(ph.Descriptor.Name,
                                ph.Descriptor.PropertyType.Name, marker);
                    }
                }
                else
                {
                    Component cmp = _privateTGT.FindComponent(_cd.ControlType);
                    if (cmp != null)
                    {
                        // On an unencrypted page every catalog property of the component is
                        // listed; an encrypted page lists only properties that its descriptor
                        // stores and the catalog knows.
                        if (!_page.Page.IsEncrypted)
                            foreach (Property p in cmp.Properties)
                            {
                                if (!bindableOnly || p.IsBindable)
                                    yield return new Tuple<string, string, object>(p.Name, p.TypeName,
                                        marker);
                            }
                        else
                        {
                            foreach (ComponentDescriptor.Property cp in _cd.Properties)
                            {
                                Property p = cmp.GetProperty(cp.Name, true, bindableOnly);
                                if (p != null)
                                    yield return new Tuple<string, string, object>(p.Name, p.TypeName,
                                        marker);
                            }

                        }
                    }
                }
            }

            internal IEnumerable<Tuple<string, string, object>> EnumVariables(object marker)
            {
                // Host variables expose a .NET Type, so its short Name is used; descriptor
                // variables already carry a type string.
                return _host != null
                    ? _host.Variables.Select(
                        vr => new Tuple<string, string, object>(vr.Name, vr.Type.Name, marker))
                    : _cd.Variables.Select(vr => new Tuple<string, string, object>(vr.Name, vr.Type, marker));
            }

            /// <summary>
            /// check if the design (VS) or current page (WPF) contains a control of 
            /// itemName and a property of propertyName
            /// </summary>
            /// <param name="propertyName">Name of the property (NOT PropertyID)</param>
            /// <returns>true if the sourceControl containing class has a property propertyName</returns>
            internal bool HasProperty(string propertyName, bool bindableOnly, out VariableType valueType)
            {
                // Host lookups match descriptor names exactly, and with bindableOnly a property
                // also needs bindable TGT info.
                if (_host != null)
                {
                    ContentHost.PropertyHost ph =
                        _host.PropertyHosts.FirstOrDefault(
                            p => p.Descriptor.Name == propertyName && (!bindableOnly || p.TGTInfo.IsBindable));
                    valueType = UserVariableBase.TypeToVariableType(ph == null ? null : ph.Descriptor.PropertyType);

                    return ph != null;
                }
                // Descriptor queries use the catalog entry for the control's type, so a property
                // known to the type but absent from the page still counts, unless the page is
                // encrypted.
                Property p1 = _privateTGT.GetProperty(GetTypeStr(), propertyName, bindableOnly);
                if (p1 == null)
                {
                    valueType = VariableType.String;
                    return false;
                }
                valueType = UserVariableBase.TypeToVariableType(p1.TypeName);
                // p1 is non-null here, so an unencrypted page always returns true.
                if (!_page.Page.IsEncrypted) return p1 != null;
                // On an encrypted page the descriptor must also store the property, with the same
                // type name string as the catalog.
                ComponentDescriptor.Property cp = _cd.GetProperty(propertyName);
                return cp != null && cp.PropertyType == p1.TypeName;
            }

            internal bool HasVariable(string variableName, out VariableType valueType)
            {
                if (_host != null)
                {
                    UserVariable uv =
                        _host.Variables.FirstOrDefault(
                            vr => String.Equals(vr.Name, variableName, StringComparison.OrdinalIgnoreCase));
                    valueType = UserVariableBase.TypeToVariableType(uv == null ? null : uv.Type);

                    return uv != null || HasAutoGeneratedVariable(variableName, out valueType);
                }

                ComponentDescriptor.Variable v =
                    _cd.Variables.FirstOrDefault(
                        vr => String.Equals(vr.Name, variableName, StringComparison.OrdinalIgnoreCase));
                // The descriptor branch applies the same case-insensitive match and fallback to
                // stored variable descriptors.
                valueType = UserVariableBase.TypeToVariableType(v == null ? null : v.Type);
                return v != null || HasAutoGeneratedVariable(variableName, out valueType);
            }

            internal bool HasEvent(string eventName)
            {
                if (_host != null)
                {
                    // Event names are compared exactly, case-sensitively, on both branches.
                    return _host.EventHosts.Any(eh => eh.Descriptor.Name == eventName);
                }
                return _cd.Events.Any(e => e.Name == eventName);
            }

            internal HMIBindingMode GetPropertyBindingMode(string propertyName)
            {
                if (_host != null)
                {
                    var ph =
                        _host.PropertyHosts.FirstOrDefault(
                            p => p.Descriptor.Name == propertyName);
                    // On a live host a property returns its TGT binding mode, a variable with the
                    // name counts as ReadOnly, and anything else is None.
                    if (ph != null)
                        return ph.TGTInfo.BindingMode;
                    return _host.Variables.FirstOrDefault(vr => String.Equals(vr.Name, propertyName, StringComparison.OrdinalIgnoreCase)) != null ? HMIBindingMode.ReadOnly : HMIBindingMode.None;
                }
                // Descriptor queries ignore variables and rely only on the catalog, including
                // properties that are not bindable.
                Property p1 = _privateTGT.GetProperty(GetTypeStr(), propertyName, false);
                return p1 == null ? HMIBindingMode.None : p1.BindingMode;
            }

            internal string GetPropertyTypeName(string propertyName)
            {
                if (_host != null)
                {
                    var ph =
                        _host.PropertyHosts.FirstOrDefault(
                            p => p.Descriptor.Name == propertyName);
                    // The TGT type name is returned for properties and the .NET full name for
                    // variables; IsValueValidForControlProperty checks this string.
                    if (ph != null)
                        return ph.TGTInfo.TypeName;
                    var uv = _host.Variables.FirstOrDefault(
                        vr => String.Equals(vr.Name, propertyName, StringComparison.OrdinalIgnoreCase));
                    return uv == null ? null : uv.Type.FullName;
                }
                Property p1 = _privateTGT.GetProperty(GetTypeStr(), propertyName, false);
                return p1 == null ? null : p1.TypeName;
            }

            internal string GetPropertyWriteEvent(string propertyName)
            {
                if (_host != null)
                {
                    var ph =
                        _host.PropertyHosts.FirstOrDefault(
                            p => p.Descriptor.Name == propertyName);
                    // Variables have no write event, so only property hosts are consulted on a
                    // live host.
                    return ph == null ? null : ph.TGTInfo.DefaultWriteEvent;
                }
                Property p1 = _privateTGT.GetProperty(GetTypeStr(), propertyName, false);
                return p1 == null ? null : p1.DefaultWriteEvent;
            }

            internal TypeConverter GetPropertyConverter(string propertyName)
            {
                if (_host != null)
                {
                    var ph =
                        _host.PropertyHosts.FirstOrDefault(
                            p => p.Descriptor.Name == propertyName);
                    if (ph != null)
                    {
                        // The cache is created on first use by either branch.
                        if (s_TypeConverters == null)
                            s_TypeConverters = new Dictionary<string, TypeConverter>();
                        string tName = ph.Descriptor.PropertyType.FullName;
                        if (!s_TypeConverters.ContainsKey(tName))
                            s_TypeConverters[tName] = ph.Descriptor.Converter;
                        // The host branch records the converter but always returns the
                        // descriptor's own converter and never reads the cache.
                        return ph.Descriptor.Converter;
                    }
                    return null;
                }
                Property p1 = _privateTGT.GetProperty(GetTypeStr(), propertyName, false);
                if (p1 != null)
                {
                    string tName = p1.TypeName;
                    if (s_TypeConverters == null)
                        s_TypeConverters = new Dictionary<string, TypeConverter>();
                    TypeConverter tc;
                    // The descriptor branch reads the cache first. A TypeName is resolved and its
                    // converter fetched only on the first request, then reused.
                    if (s_TypeConverters.TryGetValue(tName, out tc))
                        return tc;
                    Type tp = LoadedAssembly.ResolveType(null, tName);
                    // Unresolved type names are not cached, so resolution is retried on each call
                    // and null is returned.
                    if (tp != null)
                    {

                        tc = TypeDescriptor.GetConverter(tp);
                        s_TypeConverters[tName] = tc;
                        return tc;
                    }
                }
                return null;
            }

            /// <summary>
            /// Test if the variable is an autogenerated variable of HMI controls
            /// </summary>
            private bool HasAutoGeneratedVariable(string variableName, out VariableType valueType)
            {
                // Accepts only the names "0" and "1", compared ordinally, for the listed control
                // types; the value type is String in every case.
                if (String.CompareOrdinal(variableName, "0") == 0)
                {
                    string htp = GetTypeStr();
                    // "0" is accepted for the data grid, editor and list box types.
                    if (String.CompareOrdinal(htp, "Jalvador.HMI.Controls.TVBDataGrid") == 0 || String.CompareOrdinal(htp, "Jalvador.HMI.Controls.TVBEditor") == 0 || String.CompareOrdinal(htp, "Jalvador.HMI.Controls.TVBListBox") == 0)
                    {
                        valueType = VariableType.String;
                        return true;
                    }
                }	// end if ( variableName == "0" )
                else if (String.CompareOrdinal(variableName, "1") == 0)
                {
                    // "1" is accepted only for the data grid type.
                    if (String.CompareOrdinal(GetTypeStr(), "Jalvador.HMI.Controls.TVBDataGrid") == 0)
                    {
                        valueType = VariableType.String;
                        return true;
                    }
                }	// end if ( variableName == "1" )
                valueType = VariableType.String;
                return false;
            }
        }	// end of ControlQuery inner class
        #endregion
    }
}
