using System;
using Jalvador.BaseLib;
using Jalvador.HMIComponents;
using Jalvador.HMIComponents.Editor;
using Jalvador.SharedLibrary;
using Jalvador.TGDLib;
using Properties = Jalvador.PlugIns.HMIDesigner.Properties;

namespace Jalvador.PlugIns.HMIDesigner
{
  /// <summary>
  /// Analyzes an HMIPage in order to find content that requires conversion and/or manual intervention.
  /// </summary>
  public class TGDConverter {

    /// <summary>
    /// Builds the whole issue list once, in host order. Issues are never added or dropped
    /// afterwards, so HasIssues and IssueCount stay fixed for this instance.
    /// </summary>
    public TGDConverter(PageEditor pe) {
      Page = pe.Page;
      // instead of analyzing HMIPage.Components we can analyze the ContentHost dummies, which keep
      // track of missing type information. Dummies were created while loading the page
      foreach (var host in pe.EditorControl.HostsOfUnrecognizedContent) {
        if (host.HasUnrecognizedContent) {
          // A host whose type is unknown yields a single ControlType issue. Its properties and
          // events are not listed separately.
          if (host.IsDummy) {                     // unrecognized type
            _issues.Add(new ControlType(host));
          } else {                                // unrecognized members
            foreach (var prop in host.UnrecognizedProperties) {      // unrecognized properties
              _issues.Add(new MissingProperty(host, prop.Name));
            }
            foreach (var evt in host.UnrecognizedEvents) {           // unrecognized events
              _issues.Add(new MissingEvent(host, evt.Name));
            }
          }
        }
      }
    }
    private System.Collections.Generic.List<Issue> _issues = new System.Collections.Generic.List<Issue>();

    /// <summary>
    /// The HMIPage to convert or inspect (removed properties or events, updated immutables, missing types)
    /// </summary>
    public HMIPage Page { get; private set; }
    
    /// <summary>
    /// indicates if any issues were found
    /// </summary>
    public bool HasIssues => (_issues.Count > 0);
    
    /// <summary>
    /// Provides the list of issues for the page.
    /// </summary>
    public System.Collections.Generic.IEnumerable<Issue> Issues {
      // Returns the list itself, not a copy.
      get { return _issues; }
    }

    /// <summary>
    /// count of issues found in content
    /// </summary>
    public int IssueCount { get { return _issues.Count; } }

    /// <summary>
    /// Attempts to resolve issues in the content, left in explicitly defined states by the user.
    /// </summary>
    /// <returns>The number of issues have been resolved. 
    /// <seealso cref="Issue.ResolveAction" />
    /// <seealso cref="HasIssues" /></returns>
    public int Resolve() {
      // Counts only issues whose Resolve returned true. Resolved issues stay in the list, and a
      // second call finds nothing left to remove, so those issues no longer count.
      int resolved = 0;
      foreach (var issue in _issues) {
        if (issue.Resolve()) {
          resolved++;
        }
      }
      return resolved;
    }

    /// <summary>
    /// Represents an issue that was found during analysis of an HMIPage, 
    /// either a missing type, member, or HMI content lacking conversion.
    /// <seealso cref="TGDConverter.Resolve" />
    /// <seealso cref="TGDConverter.HasIssues" />
    /// <seealso cref="TGDConverter.IssueCount" />
    /// </summary>
    public abstract class Issue : NotifyPropertyChangedBase {
      /// <summary>
      /// Only Remove leads to a change in the Resolve overrides shown. Compatible and Preserve both
      /// leave the host untouched.
      /// </summary>
      public enum Resolution { Compatible, Preserve, Remove };

      public abstract bool Resolve();

      /// <summary>
      /// Identifies the component in which an unrecognized member or missing type resides
      /// </summary>
      public string ComponentName { get; protected set; }

      /// <summary>
      /// Identifies the unrecoginzed member name or missing type
      /// </summary>
      public string Object { get; protected set; }

      /// <summary>
      /// Provides debug details for an issue 
      /// </summary>
      public string Details { get; protected set; }

      /// <summary>
      /// The actual contenthost and type that has issues
      /// </summary>
      public ContentHost Target { get; protected set; }

      /// <summary>
      /// The action suggested by the converter to mitigate stated issue
      /// </summary>
      public Resolution SuggestedAction { get; protected set; }

      /// <summary>
      /// The action suggested by the converter to mitigate stated issue (such as supportable, removable, etc.)
      /// </summary>
      public virtual Resolution ResolveAction {
        get { return _resolveAction; }
        set {
          if (_resolveAction != value) {
            _resolveAction = value;
            NotifyPropertyChanged(nameof(ResolveAction));
          }
        }
      }
      /// <summary>
      /// Defaults to Compatible, the first enum member, until the constructor sets Preserve.
      /// </summary>
      private Resolution _resolveAction;

      /// <summary>
      /// Describes what will happen when issue is resolved
      /// </summary>
      public virtual string ResolveActionDescription {
        get { return Properties.Localizable.StrResolutionSafeToResolve; }
      }

      public Issue(ContentHost target, string componentName, string objectName, string details) {
        Target = target;
        ComponentName = componentName;
        Object = objectName;
        Details = details;
        // This goes through the virtual setter. For MissingProperty the override therefore runs
        // before the derived constructor body and sets _resolveByRemoving to false.
        ResolveAction = SuggestedAction = Resolution.Preserve;
      }
    }

    /// <summary>
    /// Contains details about a property that was unable to load on HMIPage load
    /// </summary>
    public class MissingProperty : Issue {

      /// <summary>
      /// A null UnrecognizedType is passed on as an empty string. Object then reads as the short
      /// type name, a dot and the property name.
      /// </summary>
      public MissingProperty(ContentHost target, string propertyName) : base(target, target.ContentName, string.Format("{0}.{1}", TGT.ShortTypeName(target.UnrecognizedType ?? string.Empty), propertyName), Properties.Localizable.StrPropertyIsUnsupported) {
        _propertyName = propertyName;
        //Suggest removal where we know it doesn't make sense to invest in conversion
        if (string.IsNullOrEmpty(target.UnrecognizedType)) {
          if (propertyName == "ForeColor") {      //these controls set their foreground with the ForeColor
            // The match is by exact full type name, so a renamed or moved control class no longer
            // gets the suggestion.
            if (target.Content.GetType().FullName == "Jalvador.HMI.Controls.TVBVKPad" ||
                target.Content.GetType().FullName == "Jalvador.HMI.Controls.TVBVirtKeyBoard") {
              _resolveByRemoving = true;
              // Setting both properties makes the list show Remove as the default choice, not just
              // the suggestion.
              ResolveAction = SuggestedAction = Resolution.Remove;
              return;
            }
          } else if (propertyName == "Enabled") {
            if (target.Content.GetType().FullName == "Jalvador.HMI.Controls.TVBLabel" ||
                target.Content.GetType().FullName == "Jalvador.HMI.Controls.TVBProgressBar") {
              _resolveByRemoving = true;
              ResolveAction = SuggestedAction = Resolution.Remove;
              return;
            }
          } else if (propertyName == "EnableStreamedInput") {
            if (target.Content.GetType().FullName == "Jalvador.HMI.Controls.TVBVirtKeyBoard") {
              _resolveByRemoving = true;
              ResolveAction = SuggestedAction = Resolution.Remove;
              return;
            }
          }
        }
      }
      private string _propertyName;
      private bool _resolveByRemoving;

      public override string ResolveActionDescription {
        get {
          // _resolveByRemoving is kept in step by the ResolveAction setter, so the description
          // follows the user's choice.
          return _resolveByRemoving ? Properties.Localizable.StrPropertyWillBeRemoved : base.ResolveActionDescription;
        }
      }

      /// <summary>
      /// Removes only the first stored property with this name. It returns false once that entry is
      /// gone or when the action is not Remove.
      /// </summary>
      public override bool Resolve() {
        //in this class, the intent is to remove the members for which controls no longer support them
        if (_resolveByRemoving) {
          var prop = System.Linq.Enumerable.FirstOrDefault(Target.UnrecognizedProperties, p => p.Name == _propertyName);
          if (prop != null) {
            Target.UnrecognizedProperties.Remove(prop);
            return true;
          }
        }
        return false;
      }
      public override Resolution ResolveAction {
        get { return base.ResolveAction; }
        set {
          // This keeps _resolveByRemoving equal to (value == Remove). Setting the same value again
          // changes nothing.
          if (value != base.ResolveAction) {
            if (value == Resolution.Remove) {
              _resolveByRemoving = true;
            } else {
              _resolveByRemoving = false;
            }
            base.ResolveAction = value;
          }
        }
      }
    }

    /// <summary>
    /// Contains details about a component that was unable to load on HMIPage load
    /// </summary>
    public class MissingEvent : Issue {

      public MissingEvent(ContentHost target, string eventName) : base(target, target.ContentName, string.Format("{0}.{1}", TGT.ShortTypeName(target.UnrecognizedType ?? string.Empty), eventName), Properties.Localizable.StrEventIsUnsupported) {
        _eventName = eventName;
      }
      private string _eventName;

      /// <summary>
      /// Unlike MissingProperty, this keeps no flag and reads ResolveAction directly.
      /// </summary>
      public override bool Resolve() {
        //in this class, the intent is to remove the members for which controls no longer support them
        if (ResolveAction == Resolution.Remove) {
          var evt = System.Linq.Enumerable.FirstOrDefault(Target.UnrecognizedEvents, e => e.Name == _eventName);
          if (evt != null) {
            Target.UnrecognizedEvents.Remove(evt);
            return true;
          }
        }
        return false;
      }
    }

    /// <summary>
    /// Contains details about a type that was unable to load on HMIPage load (type no longer compatible with 
    /// current release.)
    /// </summary>
    public class ControlType : Issue {
      public ControlType(ContentHost target) : base(target, target.ContentName, TGT.ShortTypeName(target.UnrecognizedType), Properties.Localizable.StrComponentIsUnsupported) {
      }
      /// <summary>
      /// Always returns false, so choosing Remove for a missing type changes nothing and is never
      /// counted.
      /// </summary>
      public override bool Resolve() {
        //not enough data to reconstruct a control here any more
        return false;
      }
    }
  }
}
