/*
 * Answers existence and type questions for binding validation inside an HMI design: pages,
 * controls, panels, properties, variables, events and property values. Almost every check goes
 * through GetControl, which resolves a possibly page-qualified name on the current page, on a
 * named page, or on any page, and adds a localized message to the caller's error list when that
 * fails. Property metadata comes from the design's parent target definition, while variables and
 * events come from the resolved descriptor. A process-wide converter table is the last resort for
 * checking values, and the aggregate class forwards editor queries to a wrapped context.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Jalvador.BaseLib;
using static Jalvador.CommunicationsLibrary.EDPROG;
using Jalvador.HMIComponents;
using Jalvador.HMIComponents.Editor;
using Jalvador.PlugIns.HMIDesigner.Properties;
using Jalvador.TGDLib;

namespace Jalvador.PlugIns.HMIDesigner
{
    public class TGDValidator : IValidatorContext
    {
        /// <summary>
        /// The design whose owner supplies pages, images and accessible-page lists for every
        /// lookup.
        /// </summary>
        private DesignItem _design;
        /// <summary>
        /// The page being validated. Names with no page part, or with this page's name, resolve
        /// against it.
        /// </summary>
        private TGDData _tgd;
        /// <summary>
        /// The parent target definition of the design, used to look up property metadata by control
        /// type.
        /// </summary>
        private TGT _tgt;
        /// <summary>
        /// Created on the first registration and shared by all instances; it stays null until then.
        /// </summary>
        private static Dictionary<string, TypeConverter> s_TypeConverters;

        public TGDValidator (DesignItem design, TGDData tgd)
        {
            _design = design;
            _tgd = tgd;
            _tgt = _design.PrivateTGT.ParentTGT;
        }

        #region IValidatorContext Member

        public IMCValidator MC
        {
            get { return _design.MCValidator; }
        }

        public bool HasPage (string pageName)
        {
            // The page name is compared without regard to case, and only pages the design may
            // access count.
            return _design.AccessiblePages().Any (p => string.Equals (p.ItemName, pageName, System.StringComparison.OrdinalIgnoreCase));
        }

        public virtual IEnumerable<string> PageNames
        {
            // Names are sorted by ItemName, so the order is stable no matter how the design stores
            // its pages.
            get { return _design.AccessiblePages().OrderBy (p => p.ItemName).Select (p => p.ItemName); }
        }

        /// <summary>
        /// Returns null, not an empty sequence, when the page or the component is missing. Unlike
        /// GetControl, the component name is matched with case.
        /// </summary>
        public IEnumerable<string> GetVariablesOf (string pageName, string componentName)
        {
            // The page is looked up through the owner, so it does not have to be one of the
            // accessible pages.
            var page = _design.Owner.GetPage (pageName);
            if (page == null)
            {
                return null;
            }

            var cd = ComponentDescriptor.WalkComponents (page).FirstOrDefault (x => x.Name == componentName);
            if (cd == null)
            {
                return null;
            }

            return cd.Variables.Select (v => v.Name);
        }

        public bool HasControl (string controlName, List<string> error)
        {
            TGDData page;
            // Pages count as controls here, so a name that only refers to a page also passes.
            ComponentDescriptor cd = GetControl (controlName, true, error, out page);
            return cd != null;
        }

        /// <summary>
        /// Resolves a control name to its descriptor and reports why it failed. The resolved page
        /// is returned through the out parameter. When includePages is true, a name with no control
        /// part resolves to the page itself.
        /// </summary>
        private ComponentDescriptor GetControl (string controlName, bool includePages, List<string> errorReport, out TGDData page)
        {
            // An empty name is reported, and both outputs are set to null before returning.
            if (string.IsNullOrEmpty (controlName))
            {
                errorReport.SafeAdd (Jalvador.HMIComponents.Properties.Localizable.StrEmptyControlName);
                page = null;
                return null;
            }

            string pageName, control;
            MCSourceToFixedControlProperty.SplitControlName (controlName, out pageName, out control);
            // The "*" page means any page. In this branch a missing control adds no message, so
            // callers only get null.
            if (pageName == "*")
            {
                // Search controls on any page.
                ComponentDescriptor tgd = null;
                if (string.IsNullOrEmpty (control))
                {
                    // A bare "*" that includes pages stands for the owner's first page.
                    if (includePages)
                    {
                        var page0 = _design.Owner.Pages.FirstOrDefault();
                        var pageTgd = _design.Owner.GetPage (page0.Name);
                        page = pageTgd;
                        tgd = pageTgd;
                    }
                    else
                    {
                        // A bare "*" without pages resolves to nothing, and no message is added.
                        page = null;
                    }
                }
                else
                {
                    // Otherwise the design's pages are searched in order, and the first page
                    // holding a control of that name wins.
                    tgd = GetAnyControlWithName (control, _design, out page);
                }

                return tgd;
            }
            // No page part, or the current page's own name compared without case, means the
            // current page. It is used directly, without looking it up through the owner.
            if (string.IsNullOrEmpty (pageName)
                || (_tgd != null && string.Compare (pageName, _tgd.Name, System.StringComparison.OrdinalIgnoreCase) == 0))
            {
                page = _tgd;
            }
            else
            {
                page = _design.Owner.GetPage (pageName);
            }

            // This message covers unknown page names only. The "*" branch has already returned
            // above.
            if (page == null)
            {
                errorReport.SafeAdd (string.Format (Jalvador.TGDLib.Properties.Localizable.StrUnknownPageNameX, pageName));
                return null;
            }

            // For example, a name that splits into page "Main" and no control returns page Main
            // itself, when pages are allowed.
            if (string.IsNullOrEmpty (control) && includePages)
            {
                return page;
            }
            // The first descriptor on the page whose name matches, ignoring case, is chosen;
            // duplicate names past the first are never reached.
            ComponentDescriptor cd = ComponentDescriptor.WalkComponents (page).FirstOrDefault (x => string.Compare (x.Name, control, System.StringComparison.OrdinalIgnoreCase) == 0);
            if (cd == null)
            {
                // A fallback for a bare name that split into no page part: if the whole name
                // equals the current page's name, it means that page, even when pages were
                // excluded.
                if (pageName == null && _tgd != null
                    && string.Compare (controlName, _tgd.Name, System.StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return _tgd;
                }
                errorReport.SafeAdd (string.Format (Jalvador.TGDLib.Properties.Localizable.StrMissingUIControlX, control));
            }

            return cd;
        }

        /// <summary>
        /// Walks design.Pages in their stored order and stops at the first match. Both outputs stay
        /// null when the name is blank or no page holds the control.
        /// </summary>
        private ComponentDescriptor GetAnyControlWithName (string controlName, DesignItem design, out TGDData page)
        {
            page = null;
            if (string.IsNullOrWhiteSpace (controlName))
            {
                return null;
            }

            ComponentDescriptor cd = null;
            foreach (var item in design.Pages)
            {
                // Pages the owner cannot resolve are skipped quietly instead of stopping the
                // search.
                var pg = design.Owner.GetPage (item.ItemName);
                if (pg != null)
                {
                    cd = ComponentDescriptor.WalkComponents (pg).FirstOrDefault (x => string.Compare (x.Name, controlName, System.StringComparison.OrdinalIgnoreCase) == 0);
                    if (cd != null)
                    {
                        page = pg;
                        break;
                    }
                }
            }

            return cd;
        }

        public bool HasPanel (string panelName, List<string> error)
        {
            TGDData page;
            // Pages are excluded here, so a page name alone never counts as a panel.
            ComponentDescriptor cd = GetControl (panelName, false, error, out page);
            if (cd == null)
            {
                return false;
            }
            // The control exists but is the wrong kind, so this message is added on top of a
            // successful resolution.
            if (!PrivateTGT.IsPanel (cd.ControlType))
            {
                error.SafeAdd (string.Format (Localizable.Str_0_IsNotAPanel_, panelName));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Always sets valueType. It is UNIV for a missing descriptor; for an unknown property it
        /// is whatever TypeToVariableType returns for a null type name.
        /// </summary>
        private bool HasControlProperty (ComponentDescriptor cd, string propertyName, bool bindableOnly, out VariableType valueType)
        {
            if (cd == null)
            {
                valueType = VariableType.UNIV;
                return false;
            }
            // The property is looked up by the control's type in the target definition, not on the
            // instance, so every control of one type shares the same answers.
            Property p = _tgt.GetProperty (cd.ControlType, propertyName, bindableOnly);
            valueType = UserVariableBase.TypeToVariableType (p == null ? null : p.TypeName);

            return p != null;
        }

        /// <summary>
        /// Resolution failures have already added their own message, so the unknown-property
        /// message is added only when the control itself was found.
        /// </summary>
        public bool HasControlProperty (string controlName, string propertyName, bool bindableOnly, out VariableType valueType, List<string> errorReport)
        {
            TGDData page;
            ComponentDescriptor tgd = GetControl (controlName, true, errorReport, out page);
            if (tgd == null)
            {
                valueType = VariableType.UNIV;
                return false;
            }
            if (!HasControlProperty (tgd, propertyName, bindableOnly, out valueType))
            {
                errorReport.SafeAdd (string.Format (Jalvador.TGDLib.Properties.Localizable.StrUnknownPropertyX, propertyName ?? HMIComponents.Properties.Localizable.Str_Unspecified_));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Declared variables are matched first, ignoring case, and their declared type is
        /// converted. If none matches, the descriptor's automatically generated variables decide
        /// the result.
        /// </summary>
        private bool HasControlVariable (ComponentDescriptor cd, string variableName, out VariableType valueType)
        {
            if (cd == null)
            {
                valueType = VariableType.UNIV;
                return false;
            }

            ComponentDescriptor.Variable v = cd.Variables.FirstOrDefault (vr => string.Equals (vr.Name, variableName, System.StringComparison.OrdinalIgnoreCase));
            if (v != null)
            {
                valueType = UserVariableBase.TypeToVariableType (v.Type);
                return true;
            }
            return cd.HasAutoGeneratedVariable (variableName, out valueType);
        }

        public bool HasControlVariable (string controlName, string variableName, out VariableType valueType, List<string> errorReport)
        {
            TGDData page;
            ComponentDescriptor cd = GetControl (controlName, true, errorReport, out page);
            if (cd == null)
            {
                valueType = VariableType.UNIV;
                return false;
            }
            if (!HasControlVariable (cd, variableName, out valueType))
            {
                errorReport.SafeAdd (string.Format (Jalvador.TGDLib.Properties.Localizable.StrUnknownVariableX, variableName ?? HMIComponents.Properties.Localizable.Str_Unspecified_));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Properties are tried before variables, so a name that is both resolves as a property,
        /// with isVariable false. A single combined message is added only when neither matches.
        /// </summary>
        public bool HasControlPropertyOrVariable (string controlName, string propVarName, bool bindableOnly, out VariableType valueType, out bool isVariable, List<string> errorReport)
        {
            TGDData page;
            ComponentDescriptor cd = GetControl (controlName, true, errorReport, out page);
            if (cd == null)
            {
                valueType = VariableType.UNIV;
                isVariable = false;
                return false;
            }
            if (HasControlProperty (cd, propVarName, bindableOnly, out valueType))
            {
                isVariable = false;
                return true;
            }
            isVariable = HasControlVariable (cd, propVarName, out valueType);
            if (isVariable)
            {
                return true;
            }

            errorReport.SafeAdd (string.Format (Jalvador.TGDLib.Properties.Localizable.StrUnknownPropertyOrVariableX, propVarName ?? (HMIComponents.Properties.Localizable.Str_Unspecified_)));
            return false;
        }

        public bool HasControlEvent (string controlName, string eventName, List<string> errorReport)
        {
            TGDData page;
            ComponentDescriptor cd = GetControl (controlName, true, errorReport, out page);
            if (cd == null)
            {
                return false;
            }
            // Event names are compared with case, unlike control, property and variable names.
            if (!cd.Events.Any (e => e.Name == eventName))
            {
                errorReport.SafeAdd (string.Format (Jalvador.TGDLib.Properties.Localizable.StrUnknownEventX, (eventName ?? HMIComponents.Properties.Localizable.Str_Unspecified_)));
                return false;
            }

            return true;
        }

        /// <summary>
        /// A missing control or property gives None instead of an error. No error list is passed to
        /// GetControl.
        /// </summary>
        public HMIBindingMode GetAllowedBindingMode (string controlName, string propertyName)
        {
            TGDData page;
            ComponentDescriptor cd = GetControl (controlName, true, null, out page);
            if (cd == null)
            {
                return HMIBindingMode.None;
            }
            var p = _tgt.GetProperty (cd.ControlType, propertyName, false);
            if (p == null)
            {
                return HMIBindingMode.None;
            }

            return p.BindingMode;
        }

        /// <summary>
        /// Returns null when the control or property cannot be resolved, or when the property has
        /// no default write event.
        /// </summary>
        public string GetDefaultWriteEvent (string controlName, string propertyName)
        {
            TGDData page;
            ComponentDescriptor cd = GetControl (controlName, true, null, out page);
            if (cd == null)
            {
                return null;
            }
            var p = _tgt.GetProperty (cd.ControlType, propertyName, false);
            if (p == null)
            {
                return null;
            }

            return p.DefaultWriteEvent;
        }

        /// <summary>
        /// Tells whether an image reference points outside the design's own image list. Empty
        /// strings count as valid.
        /// </summary>
        public static bool IsValidExternalImage (string image)
        {
            // Device storage prefixes are matched without case, so "sd:logo.png" is accepted.
            if ((string.IsNullOrEmpty (image))
                || image.StartsWith ("RAM:", System.StringComparison.OrdinalIgnoreCase)
                || image.StartsWith ("SD:", System.StringComparison.OrdinalIgnoreCase)
                || image.StartsWith ("USER:", System.StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            // For example, "C:\img.png" has a letter at index 0 and ':' at index 1. "img.png"
            // falls through to false.
            if (image.IndexOf (':') == 1 && char.IsLetter (image[0]))
            {
                // Drive letter path.
                return true;
            }
            // A leading single backslash is also accepted, so any rooted path on the current drive
            // passes this check.
            if (image.StartsWith ("\\") || image.StartsWith ("//"))
            {
                // UNC path.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks a value in three stages. Image properties accept external paths or a design image
        /// file name. Resolvable types must parse. Otherwise a registered converter decides, and
        /// with none the value is accepted.
        /// </summary>
        public bool IsValueValidForControlProperty (string value, string controlName, string propertyName)
        {
            TGDData page;
            ComponentDescriptor cd = GetControl (controlName, true, null, out page);
            if (cd == null)
            {
                return false;
            }
            var p = _tgt.GetProperty(cd.ControlType, propertyName, false);
            string type = p?.TypeName;
            if (type.IsImageType())
            {
                if (IsValidExternalImage (value))
                {
                    return true;
                }
                // Image file names are compared with the owner's images without regard to case.
                return _design.Owner.Images.Any (i => string.Equals (i.FileName, value, System.StringComparison.OrdinalIgnoreCase));
            }
            if (!string.IsNullOrEmpty(type))
            {
                var valueType = LoadedAssembly.ResolveType(null, type);
                if (valueType != null)
                {
                    // Parsing with a null IControlContext would always succeed by simply returning
                    // a default value for any type. That is arguably a good thing: e.g. validation of a 
                    // color value does not need to access the back-end device, which might be e.g. in an
                    // off-line plug-in on a connection to a real device. Validation of texts and variables
                    // has to be handled by inclusion of IControlContext objects in our logic though.
                    //
                    try
                    {
                        // Any exception during parsing counts as invalid, as does a null result.
                        return Serializers.ParseValue(value, valueType, null) != null;
                    }
                    catch { return false; }
                }
            }

            // This stage is reached when the type name is missing or cannot be resolved to a
            // loaded type.
            TypeConverter c = type != null ? GetTypeConverter (type) : null;
            if (c == null)
            {
                // With no converter registered for the type name, there is nothing to check
                // against, so the value passes.
                return true;
            }
            try
            {
                return (c.ConvertFromInvariantString (value) != null);
            }
            catch { return false; }
        }

        /// <summary>
        /// Returns null before any registration and for names that were never registered.
        /// </summary>
        public static TypeConverter GetTypeConverter (string typeName)
        {
            if (s_TypeConverters == null)
            {
                return null;
            }
            TypeConverter converter;
            s_TypeConverters.TryGetValue (typeName, out converter);
            return converter;
        }

        /// <summary>
        /// Registering the same converter instance again does nothing. A different instance for a
        /// name already taken throws InvalidOperationException, and the first one stays in place.
        /// </summary>
        public static void RegisterTypeConverter (string typeName, TypeConverter converter)
        {
            if (s_TypeConverters == null)
            {
                s_TypeConverters = new Dictionary<string, TypeConverter>();
            }
            TypeConverter existing;
            if (s_TypeConverters.TryGetValue (typeName, out existing))
            {
                if (existing != converter)
                {
                    throw new System.InvalidOperationException (
                        string.Format (Localizable.StrADifferentTypeConverterHasBeenAlreadyRegisteredFor_0_, typeName));
                }
                return;
            }
            s_TypeConverters[typeName] = converter;
        }

        /// <summary>
        /// Yields name, type name and the caller's marker for each property of the control's type.
        /// Properties that are not bindable are left out when bindableOnly is set.
        /// </summary>
        public IEnumerable<Tuple<string, string, object>> EnumPropertiesOfControl (string controlName, bool bindableOnly, object marker)
        {
            if (string.IsNullOrEmpty (controlName))
            {
                return null;
            }
            TGDData page;
            ComponentDescriptor cd = GetControl (controlName, true, null, out page);
            if (cd != null)
            {
                // A control whose type is unknown to the target definition yields null, the same
                // result as an unresolved name.
                var component = _tgt.FindComponent (cd.ControlType);
                if (component == null)
                {
                    return null;
                }

                return component.Properties.Where (p => !bindableOnly || p.IsBindable)
                    .Select (p => new Tuple<string, string, object> (p.Name, p.TypeName, marker));
            }

            return null;
        }

        /// <summary>
        /// Yields name, declared type and marker for each declared variable. Automatically
        /// generated variables are not included.
        /// </summary>
        public IEnumerable<Tuple<string, string, object>> EnumVariablesOfControl (string controlName, object marker)
        {
            if (string.IsNullOrEmpty (controlName))
            {
                return null;
            }
            TGDData page;
            ComponentDescriptor cd = GetControl (controlName, true, null, out page);
            if (cd != null)
            {
                var variables = cd.Variables;
                return variables.Select (vr => new Tuple<string, string, object> (vr.Name, vr.Type, marker));
            }

            return null;
        }

        /// <summary>
        /// The fonts come from the root item's shared provider, so every validator sees the same
        /// collection.
        /// </summary>
        public System.Drawing.Text.FontCollection Fonts
        {
            get { return RootItem.HmiFontCollectionProviderInstance.GetCollection(); }
        }

        #endregion IValidatorContext Member
    }

    /// <summary>
    /// Wraps an editor-aware validator context. Base-class members go through ValidatorAggregate,
    /// and each editor-specific member forwards to the same wrapped object. All of them are
    /// virtual, so a subclass can override single answers and forward the rest.
    /// </summary>
    internal class ValidatorInEditorContextAggregate : ValidatorAggregate, IValidatorInEditorContext
    {
        /// <summary>
        /// The same object that is passed to the base constructor, kept here with its
        /// editor-specific interface.
        /// </summary>
        private IValidatorInEditorContext _aggregate1;
        public ValidatorInEditorContextAggregate (IValidatorInEditorContext aggregate) : base(aggregate)
        {
            _aggregate1 = aggregate;
        }

        public virtual PageEditor PageEditor
        {
            get { return _aggregate1.PageEditor; }
        }

        public virtual DesignItem Design
        {
            get { return _aggregate1.Design; }
        }

        public virtual PrivateTGT PrivateTGT
        {
            get { return _aggregate1.PrivateTGT; }
        }

        public virtual IEnumerable<string> ControlNames
        {
            get { return _aggregate1.ControlNames; }
        }

        public virtual IEnumerable<TypeUIInfo> GetMCSourceTypes (IList<System.Type> ignore)
        {
            return _aggregate1.GetMCSourceTypes (ignore);
        }

        public virtual IEnumerable<Tuple<Jalvador.HMIComponents.Editor.ContentHost, IEnumerable<INamed>>>
            GetApplicableStyles (Jalvador.HMIComponents.Editor.ContentHost host)
        {
            return _aggregate1.GetApplicableStyles (host);
        }

        public virtual bool IsValidStyleName (Jalvador.HMIComponents.Editor.ContentHost forControl, string styleName, INamed exceptStyle, out string errorMessage)
        {
            return _aggregate1.IsValidStyleName (forControl, styleName, exceptStyle, out errorMessage);
        }
    }

}
