/*
 * A user control edits a PropertyDataBinding either in a non-direct view or as one line of direct
 * text, chosen by the DirectEdit setting; the file also holds several WPF converters and the body
 * of a warning dialog. The control follows its DataContext: it hooks the binding's validation and
 * property events and the settings, then SelectEditorView loads the matching view. In direct mode,
 * text edits are split into expression and comment and written into an MCSourceToExpression.
 * ConvertTextToBinding turns the text back into a binding source and starts validation. IsModified
 * tracks edits and raises IsModifiedChanged, except while the view is being switched.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Jalvador.BaseLib;
using Jalvador.HMIComponents;
using Jalvador.HMIComponents.Properties;
using Jalvador.SharedLibrary;
using Jalvador.TGDLib;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Folding;
using ICSharpCode.AvalonEdit.Highlighting;
using Settings = Jalvador.PlugIns.HMIDesigner.Properties.Settings;

namespace Jalvador.PlugIns.HMIDesigner
{
  /// <summary>
  /// User control for editing a property data binding, either through the mapper or as direct text
  /// </summary>
  public partial class PropertyBindingControl : UserControl
  {
    #region Construction
    public PropertyBindingControl()
    {
      // Handlers on the previous binding are removed before new ones are attached, so a reused
      // control never reacts to an old binding. The settings handler is detached even when the new
      // context is not a PropertyDataBinding, and the direct-mode state is cleared so the next
      // view selection reloads text from the new binding.
      DataContextChanged += (s, e) =>
      {
        if (_currentContext != null)
        {
          _currentContext.ValidationEvent -= OnCurrentContextValidationEvent;
          _currentContext.PropertyChanged -= OnCurrentContext_PropertyChanged;
          _currentContext = null;
        }

        Settings.Default.PropertyChanged -= OnSettingsDefault_PropertyChanged;

        _isDirectModeInitialized = false;
        _mcSourceForDirectEdit = null;
        _currentContext = DataContext as PropertyDataBinding;
        if (_currentContext != null)
        {
          _currentContext.ValidationEvent += OnCurrentContextValidationEvent;
          _currentContext.PropertyChanged += OnCurrentContext_PropertyChanged;
          Settings.Default.PropertyChanged += OnSettingsDefault_PropertyChanged;

          SelectEditorView();
        }

        // Reset last, after SelectEditorView, so loading a binding never counts as an edit.
        IsModified = false;
      };

      InitializeComponent();
      _viewDirect.EditingEventActions = false;
    }
    #endregion
    #region Properties
    public bool IsModified
    {
      get
      {
        return _isModified;
      }
      set
      {
        // The event is raised only on a real change and only while notification is enabled; the
        // backing field is still updated while notification is suppressed.
        if (_isModified != value)
        {
          _isModified = value;
          if (_enableModifiedEventNotification && IsModifiedChanged != null)
            IsModifiedChanged(this, EventArgs.Empty);
        }
      }
    }
    public bool DirectTextEmpty
    {
      get { return (bool)GetValue(DirectTextEmptyProperty); }
      set { SetValue(DirectTextEmptyProperty, value); }
    }
    static Type MyType = typeof(PropertyBindingControl);
    /// <summary>
    /// Defaults to true, which matches an editor that holds no text yet.
    /// </summary>
    public static readonly DependencyProperty DirectTextEmptyProperty = DependencyProperty.Register("DirectTextEmpty", typeof(bool), 
      MyType, new PropertyMetadata(BoxedBool.True));


    #endregion
    #region Events
    public event EventHandler IsModifiedChanged;
    #endregion
    #region Methods
    private void OnCurrentContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Only a replaced MCSource counts as a modification; other property changes on the binding
      // are ignored.
      if (_currentContext != null && e.PropertyName == "MCSource")
      {
        IsModified = true;
      }
    }
    private void OnSettingsDefault_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Toggling DirectEdit while a binding is shown switches the view at once.
      if (e.PropertyName == "DirectEdit" && DataContext is PropertyDataBinding)
      {
        SelectEditorView();
      }
    }
    private void OnCurrentContextValidationEvent(object sender, EventArgs e)
    {
      IsModified = true;
    }

    private void OnDirectTextEditor_Loaded(object sender, RoutedEventArgs e)
    {
      var textEditor = sender as DirectTextEditor;
      if (textEditor != null)
      {
        // ConvertTextToBinding reads only the first document line, so the editor is made
        // single-line as soon as it loads.
        textEditor.MakeSingleLine();
      }
    }
    private void OnDirectTextEditor_TextChanged(object sender, EventArgs e)
    {
      // DirectTextEmpty is written only when its value flips, which avoids a dependency property
      // write on every keystroke.
      bool isEmpty = _viewDirect.Document.TextLength == 0;
      if (isEmpty != DirectTextEmpty)
        DirectTextEmpty = isEmpty;
      IsModified = true;
      if (_currentContext != null)
      {
        string script = _viewDirect.Text;
        string expr, comment;
        // The expression goes to the direct-edit source and the comment goes to the binding. The
        // allowed mode is computed from the whole script.
        Utilities.SplitExpressionAndComment(script, 0, out expr, out comment);

        GetMCSourceForDirectEdit().Expression = expr;
        _currentContext.Comment = comment;
        _currentContext.AllowedMode = DetectAllowedBindingMode(script);
      }
    }
    /// <summary>
    /// The current modified state is saved and notifications are switched off; the finally block
    /// restores both even if switching throws, so loading text into the editor does not count as an
    /// edit.
    /// </summary>
    private void SelectEditorView()
    {
      PropertyDataBinding pdb = _currentContext;
      if (pdb != null)
      {
        bool modified = _isModified;
        try
        {
          _enableModifiedEventNotification = false;
          if (!Settings.Default.DirectEdit)
          {
            // Leaving direct mode writes the text back into the binding with deferred validation,
            // but only if direct text was loaded for this context.
            if (_isDirectModeInitialized)
              ConvertTextToBinding(true);
            pdb.AllowedMode = HMIBindingMode.ReadWrite;
          }
          else
          {
            string script, expr, comment;

            // For an existing expression source the binding's separate Comment is appended to the
            // script when the expression carries no inline comment, then cleared, so the comment
            // exists only in the text. Any other source is shown through ToScript.
            var mcs = pdb.MCSource as MCSourceToExpression;
            if (mcs != null)
            {
              script = mcs.Expression;
              Utilities.SplitExpressionAndComment(script, 0, out expr, out comment);
              if (string.IsNullOrEmpty(comment))
                script += pdb.Comment;
              pdb.Comment = null;
            }
            else
              script = pdb.ToScript();

            _isDirectModeInitialized = true;
            mcs = GetMCSourceForDirectEdit();
            mcs.Expression = script;
            _viewDirect.Text = script;
            // The binding now holds the direct-edit source, so later text changes reach it through
            // GetMCSourceForDirectEdit.
            pdb.MCSource = mcs;
            // The editor's own modified flag starts clean after the text is loaded
            // programmatically.
            _viewDirect.IsModified = false;

            // Queued on the dispatcher rather than run now, so focusing happens after the current
            // handler has finished.
            Dispatcher.BeginInvoke(new Action(() => FocusAndPositionCaret()));
            Utilities.SplitExpressionAndComment(script, 0, out expr, out comment);
            // Here the mode is derived from the expression alone, without the comment.
            pdb.AllowedMode = DetectAllowedBindingMode(expr);
          }
        }
        finally
        {
          _isModified = modified;
          _enableModifiedEventNotification = true;
        }
      }
    }
    private void FocusAndPositionCaret()
    {
      Keyboard.Focus(_viewDirect.TextArea);

      var docLineCount = _viewDirect.Document.LineCount;
      var docLine = _viewDirect.Document.Lines.Last();
      var docLineLength = docLine != null ? docLine.Length : 0;
      // TextLocation is 1-based, so the line count and length + 1 place the caret after the last
      // character; for one line "abc" that gives (1, 4).
      _viewDirect.TextArea.Caret.Location = new TextLocation(docLineCount, docLineLength + 1);
      _viewDirect.TextArea.Caret.BringCaretToView();
    }

    /// <summary>
    /// Called from outside in order to flush changes made in edit mode to the binding
    /// </summary>
    public bool ConvertTextToBinding(bool deferredValidation)
    {
      // Returns false when direct text was never loaded, when there is no binding, or when no
      // source could be built. It returns true otherwise, including the early return for unchanged
      // text. Only the first line is used, trimmed.
      PropertyDataBinding pdb = _currentContext;
      if (_isDirectModeInitialized && pdb != null)
      {
        DocumentLine line = _viewDirect.Document.Lines[0];
        string script = _viewDirect.Document.GetText(line).Trim();
        if (!string.IsNullOrWhiteSpace(script))
        {
          MCSourceBase mcs = null;
          // Try to convert the code based on old MCSource
          string expr, comment;
          Utilities.SplitExpressionAndComment(script, 0, out expr, out comment);
          // When the text equals the binding's current script and parses to the same source type,
          // the binding is left as it is and no validation runs. A parse error here falls back to
          // the direct-edit source.
          if (pdb.MCSource != null && script == pdb.ToScript())
          {
            try
            {
              mcs = MCSourceBase.FromExpression(expr);
              if (mcs != null && pdb.MCSource != null && mcs.GetType() == pdb.MCSource.GetType())
                return true;
            }
            catch (ApplicationException)
            {
              mcs = GetMCSourceForDirectEdit();
            }
          }
          // regenerate the MCSource
          try
          {
            // Otherwise the expression is parsed; if the parser returns null, the direct-edit
            // expression source is used.
            if (mcs == null)
              mcs = MCSourceBase.FromExpression(expr);
            if (mcs == null)
              mcs = GetMCSourceForDirectEdit();

            // include the comment into the expression
            MCSourceToExpression mcsToExpr = mcs as MCSourceToExpression;
            // An expression source keeps the whole script, comment included, as its Expression, so
            // the binding's Comment is cleared; other source types keep the comment on the
            // binding.
            if (mcsToExpr != null)
            {
              mcsToExpr.Expression = script;
              comment = null;
            }
              
            if (_currentContext != null)
              _currentContext.MCSource = mcs;
          }
          catch (ApplicationException)
          {
            // An ApplicationException ends the conversion with false.
            mcs = null;
          }

          // and execute validation
          if (mcs == null)
            return false;
            
          pdb.MCSource = mcs;
          pdb.Comment = comment;
        }
        else
        {
          // Blank text clears both source and comment; nothing is validated and the method returns
          // true.
          pdb.MCSource = null;
          pdb.Comment = null;
        }

        if (pdb.MCSource != null)
        {
          // The name passed to validation comes from the nearest element with a control name
          // context, searched from this control up the visual tree; it is null when none is found.
          // With deferredValidation, validation is scheduled; otherwise it runs immediately.
          var validator = ValidatorHelper.GetValidator(this);
          INamed controlOrPageOrSelf = null;
          DependencyObject d = this;
          while (d != null)
          {
            controlOrPageOrSelf = ValidatorHelper.GetControlNameContext(d);
            if (controlOrPageOrSelf != null)
              break;
            d = VisualTreeHelper.GetParent(d);
          }
          if (deferredValidation)
            AsyncValidationHelper.ScheduleValidation(pdb, validator, controlOrPageOrSelf != null ? controlOrPageOrSelf.Name : null, null);
          else
            pdb.ValidateAgainst(validator, controlOrPageOrSelf != null ? controlOrPageOrSelf.Name : null);
        }

        return true;
      }
      return false;
    }

    private HMIBindingMode DetectAllowedBindingMode(string script)
    {
      HMIBindingMode mode;
      // In direct edit, blank or writable text gives ReadWrite and anything else ReadOnly; outside
      // direct edit the result is always ReadWrite.
      if (Settings.Default.DirectEdit)
      {
        var validator = ValidatorHelper.GetValidator(this);
        mode = string.IsNullOrWhiteSpace(script) || MCSourceBase.IsExpressionWritable(script, validator) ? HMIBindingMode.ReadWrite : HMIBindingMode.ReadOnly;
      }
      else
      {
        mode = HMIBindingMode.ReadWrite;
      }
      
      return mode;
    }
    /// <summary>
    /// Returns binding source that supports direct edit
    /// </summary>
    /// <returns></returns>
    private MCSourceToExpression GetMCSourceForDirectEdit()
    {
      // The binding's own expression source takes precedence; otherwise one instance is created
      // lazily and reused until a DataContext change clears it.
      MCSourceToExpression direct = _currentContext?.MCSource as MCSourceToExpression;
      if (direct != null)
        return direct;

      return _mcSourceForDirectEdit != null ? _mcSourceForDirectEdit : _mcSourceForDirectEdit = new MCSourceToExpression();
    }
    #endregion
    #region Fields
    bool _isModified;

    PropertyDataBinding _currentContext;
    /// <summary>
    /// Set once SelectEditorView has loaded direct text for the current binding; it gates
    /// ConvertTextToBinding and the write-back when leaving direct mode.
    /// </summary>
    bool _isDirectModeInitialized;
    MCSourceToExpression _mcSourceForDirectEdit;

    /// <summary>
    /// While the editor view is being switched, we do not want to notify change event.
    /// We use this value to suppress it.
    /// </summary>
    bool _enableModifiedEventNotification = true;
    #endregion
  }

  /// <summary>
  /// Converter class that translates selected nodes to a comma separated enumeration of names
  /// </summary>
  [ValueConversion(typeof(System.Collections.Generic.IEnumerable<string>), typeof(string))]
  public class SelectedNamesConverter : IValueConverter
  {
    /// <summary>
    /// A non-sequence or empty sequence gives null, one name gives that name, and two or more give
    /// the first name plus ",...". For example, ["A","B","C"] gives "A,..." and enumeration stops
    /// at the second element.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      IEnumerable<string> names = value as IEnumerable<string>;
      if (names == null) return null;

      int index = 0;
      string name1 = null;
      foreach (var n in names)
      {
        if (index++ == 1)
          return name1 + ",...";
        name1 = n;
      }
      return name1;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // Binding.DoNothing leaves the source untouched, so the conversion is one-way in effect.
      return Binding.DoNothing;
    }
  }

  public partial class BaseStyleNotFoundWarning : UserControl
  {
    #region Construction
    public BaseStyleNotFoundWarning(IEnumerable<BaseStyleMissingIssue> stylesWithInvalidBase)
    {
      // The DataContext is set before InitializeComponent so the markup's bindings resolve against
      // this control.
      DataContext = this;
      InitializeComponent();

      _List.ItemsSource = stylesWithInvalidBase;
    }
    #endregion

    #region BaseStyleMissingIssue class
    public class BaseStyleMissingIssue
    {
      #region Construction
      public BaseStyleMissingIssue(string baseName, string styleName, string controlName, object dataContext)
      {
        BaseName = baseName; StyleName = styleName; ComponentName = controlName;
        DataContext = dataContext;
      }
      #endregion
      #region Properties
      public string BaseName { get; private set; }
      public string StyleName { get; private set; }
      public string ComponentName { get; private set; }
      public object DataContext { get; private set; }
      #endregion
    }
    #endregion

    #region Enums
    public enum UserChoice
    {
      Continue, RemoveAndContinue, EditStyles, Cancel
    }
    #endregion
    #region Properties
    public UserChoice Result
    {
      get; private set;
    }
    #endregion
    #region Methods
    /// <summary>
    /// Must be called with the hosting dialog before any button is used. Every button, Cancel
    /// included, stores its choice and closes the dialog with DialogResult true, so callers must
    /// read Result to tell them apart.
    /// </summary>
    public void InitializeHandlers(Pelrorix.Windows.Controls.TaskDialogWindow dlg)
    {
      _parent = dlg;
      _buttonEdit.Click += (a, b) =>
      {
        Result = UserChoice.Continue;
        _parent.DialogResult = true;
      };
      _buttonResolveAndEdit.Click += (a, b) =>
      {
        Result = UserChoice.RemoveAndContinue;
        _parent.DialogResult = true;
      };
      _buttonEditStyles.Click += (a, b) =>
      {
        Result = UserChoice.EditStyles;
        _parent.DialogResult = true;
      };
      _buttonCancel.Click += (a, b) =>
      {
        Result = UserChoice.Cancel;
        _parent.DialogResult = true;
      };
    }
    #endregion
    #region Fields
    Pelrorix.Windows.Controls.TaskDialogWindow _parent;
    #endregion
  }

  /// <summary>
  /// Class that displays the references to a fixed control
  /// </summary>
  public class ControlPropRefToUIConverter : Singleton<ControlPropRefToUIConverter>, IMultiValueConverter 
  {
    /// <summary>
    /// Expects [name string, hasPage bool, editor context, fixed-control source] and returns Inline
    /// runs; anything else gives Binding.DoNothing. An unset control name shows the select-control
    /// prompt, an empty name shows the Str_my text, and a name without a page shows in the
    /// wrong-value brush.
    /// </summary>
    public object Convert(object[] value, Type targetType, object parameter, 
      System.Globalization.CultureInfo culture)
    {
      if (value.Length >= 4 && value[1] is bool && value[2] is IValidatorInEditorContext && value[3] is MCSourceToFixedControlProperty)
      {
        var str = value[0] as string;
        bool hasPage = (bool)value[1];
        var ctx = value[2] as IValidatorInEditorContext;
        var mcs = value[3] as MCSourceToFixedControlProperty;

        if (ctx != null)
        {
          var res = new System.Collections.Generic.List<System.Windows.Documents.Inline>(2);
          if (mcs.IsControlNameSet)
          {
            if (string.IsNullOrEmpty(str))
            {
              res.Add(new Run(Localizable.Str_my) { FontStyle = FontStyles.Italic, Foreground = SystemColors.GrayTextBrush });
            }
            else if (hasPage)
            {
              int pageSeparatorIndex = str.IndexOf(':');
              // A name ending in ':' refers to a page. With current page "P1", ":" or "P1:" show
              // only the page text, while "P2:" shows bold "P2:" followed by the page text.
              if (pageSeparatorIndex == str.Length - 1) // local page slot or page itself
              {
                if (str.Length == 1 || (ctx != null && str.StartsWith(ctx.PageEditor.Page.Name) && pageSeparatorIndex == ctx.PageEditor.Page.Name.Length))
                  res.Add(new Run(Localizable.Str_page) { FontStyle = FontStyles.Italic, Foreground = SystemColors.GrayTextBrush });
                else
                {
                  res.Add(new Run(str) { FontWeight = FontWeights.Bold } );
                  res.Add(new Run(Localizable.Str_page) { FontStyle = FontStyles.Italic, Foreground = SystemColors.GrayTextBrush });
                }
              }
              else if (ctx != null && str.StartsWith(ctx.PageEditor.Page.Name) && pageSeparatorIndex == ctx.PageEditor.Page.Name.Length)
                res.Add(new Run(str.Substring(pageSeparatorIndex + 1)));
              else
              {
                res.Add(new Run(str.Substring(0, pageSeparatorIndex + 1)) { FontWeight = FontWeights.Bold });
                res.Add(new Run (str.Substring(pageSeparatorIndex + 1)));
              }
            }
            else
              res.Add(new Run(str) { Foreground = HMIResourceDictionary_PropertyGrid.Instance.BrushWrongValue });
          }
          else
            res.Add(new Run(PlugIns.HMIDesigner.Properties.Localizable.StrSelectControl) { FontStyle = FontStyles.Italic, Foreground = HMIResourceDictionary_PropertyGrid.Instance.BrushUnsetValue });
          return res;
        }
      }
      return Binding.DoNothing;
    }

    public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture) { return null; }
  }

  /// <summary>
  /// Converter class between string values and booleans.
  /// </summary>
  public class StringToBoolConverter : Singleton<StringToBoolConverter>, System.Windows.Data.IValueConverter
  {
    #region IValueConverter members
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      var str = value as string;
      if (str == null)
        return null;

      // Matching ignores case, so "on" gives true. Null, non-string or unrecognised input gives
      // null.
      switch (str.ToUpperInvariant())
      {
        case "1":
        case "TRUE":
        case "ON":
          return BoxedBool.True;
        case "0":
        case "FALSE":
        case "OFF":
          return BoxedBool.False;
        default:
          return null;
      }
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // Only a bool converts back, to "1" or "0"; anything else yields UnsetValue.
      if (value is Boolean)
        return ((bool)value) ? "1" : "0";
      return DependencyProperty.UnsetValue;
    }
    #endregion
  }

  /// <summary>
  /// Converter class that calculates the coordinates of a value centered in the panel
  /// </summary>
  public class PanelCenteredOffsetConverter : Singleton<PanelCenteredOffsetConverter>, System.Windows.Data.IMultiValueConverter
  {
      object System.Windows.Data.IMultiValueConverter.Convert(Object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // Expects [control path, editor context]; any missing piece yields UnsetValue.
      if (values == null || values.Length < 2)
        return DependencyProperty.UnsetValue;
      var path = values[0] as string;
      if (string.IsNullOrEmpty(path))
        return DependencyProperty.UnsetValue;
      var ctx = values[1] as IValidatorInEditorContext;
      if (ctx == null)
        return DependencyProperty.UnsetValue;

      var page = ctx.PageEditor.Page;
      var root = page?.Owner as RootItem;
      if (root == null)
        return DependencyProperty.UnsetValue;

      string pageName, ctrlName;
      MCSourceToFixedControlProperty.SplitControlName(path, out pageName, out ctrlName);
      if (string.IsNullOrEmpty(ctrlName))
        return DependencyProperty.UnsetValue;
      // A path without a page part refers to the current page.
      if (string.IsNullOrEmpty(pageName))
        pageName = page.Name;
      System.Drawing.Size s;
      if (!root.GetControlSize(pageName, ctrlName, out s))
        return DependencyProperty.UnsetValue;

      var pageSize = ctx.PageEditor.EditorControl.PageHost.PageSize;
      // Gives the offset that centres the control in the page as an "x, y" string; for an 800×600
      // page and a 200×100 control the result is "300, 250".
      return string.Format("{0}, {1}", (pageSize.Width - s.Width) / 2, (pageSize.Height - s.Height) / 2);
    }

    object[] System.Windows.Data.IMultiValueConverter.ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) { throw new NotSupportedException(); }
  }
}
