using System;
using System.Windows.Forms;
using System.ComponentModel;

namespace Jalvador.HMI.Controls {
  /// <summary>
  /// Recipe list.
  /// </summary>
  public class TVBRecipeList: TVBDataGrid {
    #region Public Properties.
    /// <summary>
    /// Recipe file on the controller.
    /// </summary>
    [Description("Recipe file on the controller.")]
    [DefaultValue(null)]
    public string RecipeFile {
      get {
        return
        _recipeFile;
      }
      set {
        // String != compares contents, so assigning an equal string raises no event. Null and the
        // empty string count as different values, so switching between them does raise it.
        if (value != _recipeFile) {
          _recipeFile =
          value;
          // The event is raised only after the field is updated, so handlers read the new value.
          RecipeFileChanged
          ?.Invoke(this, EventArgs.Empty);
        }
      }
    }
    /// <summary>
    /// Event raised when RecipeFile changed.
    /// </summary>
    [Description("Event raised when RecipeFile changed.")]
    public event EventHandler
    RecipeFileChanged;
    #endregion
    #region Private data members.
    /// <summary>
    /// Recipe file on controller. <see cref="RecipeFile"/>
    /// </summary>
    private string
    _recipeFile = null;
    #endregion
    #region Public Properties.
    /// <summary>
    /// Column filter or null.
    /// </summary>
    [Description("Column filter or null.")]
    [DefaultValue(null)]
    public string IngredientFilter {
      get {
        return
        _ingredientFilter;
      }
      set {
        // Like RecipeFile, only a change in content raises IngredientFilterChanged. Null means no
        // value is set.
        if (value != _ingredientFilter) {
          _ingredientFilter =
          value;
          IngredientFilterChanged
          ?.Invoke(this, EventArgs.Empty);
        }
      }
    }
    /// <summary>
    /// Event raised when IngredientFilter changed.
    /// </summary>
    [Description("Event raised when IngredientFilter changed.")]
    public event EventHandler
    IngredientFilterChanged;
    #endregion
    #region Private data members.
    /// <summary>
    /// Ingredient index to filter at.
    /// </summary>
    string
    _ingredientFilter;
    #endregion
    #region Public Properties.
    /// <summary>
    /// Sort by or null.
    /// </summary>
    [Description("Sort by or null.")]
    [DefaultValue(null)]
    public string SortBy {
      get {
        return
        _sortBy;
      }
      set {
        // Only a change in content raises SortByChanged. Null means no value is set.
        if (value != _sortBy) {
          _sortBy =
          value;
          SortByChanged
          ?.Invoke(this, EventArgs.Empty);
        }
      }
    }
    /// <summary>
    /// Event raised when SortBy changed.
    /// </summary>
    [Description("Event raised when SortBy changed.")]
    public event EventHandler
    SortByChanged;
    #endregion
    #region Private data members.
    /// <summary>
    /// Sort by parameter.
    /// </summary>
    string
    _sortBy;
    #endregion
    #region Public Properties.
    /// <summary>
    /// Sort direction.
    /// </summary>
    [Description("Sort direction.")]
    [DefaultValue(null)]
    public bool SortAscending {
      get {
        return
        _sortAscending;
      }
      set {
        // Only an actual flip of the flag raises SortAscendingChanged.
        if (value != _sortAscending) {
          _sortAscending =
          value;
          SortAscendingChanged
          ?.Invoke(this, EventArgs.Empty);
        }
      }
    }
    /// <summary>
    /// Event raised when SortAscending changed.
    /// </summary>
    [Description("Event raised when SortAscending changed.")]
    public event EventHandler
    SortAscendingChanged;
    #endregion
    #region Private data members.
    /// <summary>
    /// Sort direction.
    /// </summary>
    bool
    _sortAscending;
    #endregion
    #region Public Properties.
    /// <summary>
    /// Date and time format.
    /// </summary>
    [Description("Date and time format.")]
    [DefaultValue("yyyy-MM-dd HH:mm:ss")]
    public string DateTimeFormat {
      get {
        return _dateTimeFormat;
      }
      set {
        // Only a change in content raises DateTimeFormatChanged. The field starts as null, so the
        // first non-null assignment always raises it.
        if (value != _dateTimeFormat) {
          _dateTimeFormat = value;
          DateTimeFormatChanged
          ?.Invoke(this, EventArgs.Empty);
        }
      }
    }
    /// <summary>
    /// Event raised when DateTimeFormat changed.
    /// </summary>
    [Description("Event raised when DateTimeFormat changed.")]
    public event EventHandler
    DateTimeFormatChanged;
    #endregion
    #region Private data members.
    /// <summary>
    /// DateTime format.
    /// </summary>
    string
    _dateTimeFormat;
    #endregion
    #region Public Properties.
    /// <summary>
    /// Recipe data orientation.
    /// </summary>
    [Description("Recipe data orientation.")]
    [DefaultValue("Horizontal")]
    public Orientation Orientation {
      get {
        return _orientation;
      }
      set {
        // Assigning the current orientation leaves the grid untouched. The rebuild below runs only
        // on a real change.
        if (_orientation != value) {
          _orientation = value;
          OrientationChanged?.Invoke(this, EventArgs.Empty);
          // The event fires before the grid is rebuilt, so handlers see the new Orientation while
          // the rows and columns still have the old layout.
          if (_orientation == Orientation.Horizontal) {
            // Switching to horizontal turns each row into a column whose header is the text in
            // that row's first cell. For example, three rows holding "A", "B" and "C" become three
            // columns headed A, B and C, with no rows.
            var columns = new TVBDataGridColumnBase[RowCount];
            for (int i = 0; i < RowCount; ++i) {
              columns[i] = new TVBDataGridColumnText() { HeaderText = this[i, 0].ToString() };
            }
            // The rows are cleared before the columns are replaced, so the old row data is not
            // kept under the new column set.
            RowCount = 0;
            Columns = columns;
          } else {
            // The header texts are captured here because assigning Columns below replaces the
            // columns that hold them.
            var headerTexts = new string[ColumnCount];
            for (int i = 0; i < ColumnCount; ++i) {
              headerTexts[i] = Columns[i].HeaderText;
            }
            // Vertical layout uses a single text column, with one row per former column header.
            Columns = new TVBDataGridColumnBase[] { new TVBDataGridColumnText() };
            // RowCount is set before the cells are written so that each index 0..Length-1 exists
            // when it is assigned. For example, columns headed A and B become two rows whose first
            // cells hold "A" and "B".
            RowCount = headerTexts.Length;
            for (int i = 0; i < headerTexts.Length; ++i) {
              this[i, 0] = headerTexts[i];
            }
          }
        }
      }
    }
    /// <summary>
    /// Event raised when Orientation changed.
    /// </summary>
    [Description("Event raised when Orientation changed.")]
    public event EventHandler OrientationChanged;
    #endregion
    #region Private data members.
    /// <summary>
    /// Orientation.
    /// </summary>
    Orientation _orientation;
    #endregion
    #region Public Properties.
    /// <summary>
    /// Selected recipe index.
    /// </summary>
    [Description("Selected recipe index.")]
    [DefaultValue(null)]
    public int SelectedRecipeIndex {
      get {
        return _selectedRecipeIndex;
      }
      set {
        // Only a different index raises SelectedRecipeIndexChanged. The value is stored without a
        // range check against the grid rows.
        if (value != _selectedRecipeIndex) {
          _selectedRecipeIndex = value;
          SelectedRecipeIndexChanged?.Invoke(this, EventArgs.Empty);
        }
      }
    }
    /// <summary>
    /// Event raised when SelectedRecipeIndex changed.
    /// </summary>
    [Description("Event raised when SelectedRecipeIndex changed.")]
    public event EventHandler SelectedRecipeIndexChanged;
    #endregion
    #region Private data members.
    /// <summary>
    /// Index of selected recipe.
    /// </summary>
    int _selectedRecipeIndex;
    #endregion
    #region Public Properties.
    /// <summary>
    /// Selected recipe name.
    /// </summary>
    [Description("Selected recipe name.")]
    [DefaultValue(null)]
    public string SelectedRecipeName {
      get {
        return _selectedRecipeName;
      }
      set {
        // Only a change in content raises SelectedRecipeNameChanged. It is kept separately from
        // SelectedRecipeIndex, and setting one does not update the other.
        if (value != _selectedRecipeName) {
          _selectedRecipeName = value;
          SelectedRecipeNameChanged?.Invoke(this, EventArgs.Empty);
        }
      }
    }
    /// <summary>
    /// Event raised when SelectedRecipeName changed.
    /// </summary>
    [Description("Event raised when SelectedRecipeName changed.")]
    public event EventHandler SelectedRecipeNameChanged;
    #endregion
    #region Private data members.
    /// <summary>
    /// Name of selected recipe. <see cref="SelectedRecipeName"/>
    /// </summary>
    string _selectedRecipeName;
    #endregion
    #region Public Properties.
    /// <summary>
    /// Filter target (ingredient ID/Name.
    /// </summary>
    [Description("Filter target (ingredient ID/Name.")]
    [DefaultValue(null)]
    public string FilterBy {
      get {
        return _filterBy;
      }
      set {
        // Only a change in content raises FilterByChanged.
        if (value != _filterBy) {
          _filterBy = value;
          FilterByChanged?.Invoke(this, EventArgs.Empty);
        }
      }
    }
    /// <summary>
    /// Event raised when FilterBy changed.
    /// </summary>
    [Description("Event raised when FilterByChanged changed.")]
    public event EventHandler FilterByChanged;
    #endregion
    #region Private data members.
    /// <summary>
    /// Backing field for FilterBy. It starts as null.
    /// </summary>
    string _filterBy;
    #endregion
    #region Public Properties.
    /// <summary>
    /// Filter pattern.
    /// </summary>
    [Description("Selected recipe name.")]
    [DefaultValue(null)]
    public string FilterPattern {
      get {
        return _filterPattern;
      }
      set {
        // Only a change in content raises FilterPatternChanged.
        if (value != _filterPattern) {
          _filterPattern = value;
          FilterPatternChanged?.Invoke(this, EventArgs.Empty);
        }
      }
    }
    /// <summary>
    /// Event raised when FilterPattern changed.
    /// </summary>
    [Description("Event raised when FilterPattern changed.")]
    public event EventHandler FilterPatternChanged;
    #endregion
    #region Private data members.
    /// <summary>
    /// Backing field for FilterPattern. It starts as null.
    /// </summary>
    string _filterPattern;
    #endregion
    #region Public properties.
    /// <summary>
    /// Comma-separated list of minimum colum width.
    /// </summary>
    [Description("Comma-separated list of minimum colum width.")]
    public string MinColumnWidths {
      get {
        return _minColumnWidths;
      }
      set {
        // The raw comma-separated text is stored and compared as a whole string, so "10,20" and
        // "10, 20" count as different values. No parsing happens here.
        if (value != _minColumnWidths) {
          _minColumnWidths = value;
          MinColumnWidthsChanged?.Invoke(this, EventArgs.Empty);
        }
      }
    }
    /// <summary>
    /// Event raised when MinColumnWidths changed.
    /// </summary>
    [Description("Event raised when MinColumnWidths changed.")]
    public event EventHandler MinColumnWidthsChanged;
    #endregion
    #region Private data members.
    /// <summary>
    /// <see cref="MinColumnWidths"/>
    /// </summary>
    string _minColumnWidths;
    #endregion
    #region public properties.
    /// <summary>
    /// Comma-separated list of maximum colum width.
    /// </summary>
    [Description("Comma-separated list of maximum colum width.")]
    public string MaxColumnWidths {
      get {
        return _maxColumnWidths;
      }
      set {
        // The stored text is compared as a whole string, as with MinColumnWidths. No parsing or
        // check against the minimum widths happens here.
        if (value != _maxColumnWidths) {
          _maxColumnWidths = value;
          MaxColumnWidthsChanged?.Invoke(this, EventArgs.Empty);
        }
      }
    }
    /// <summary>
    /// Event raised when MaxColumnWidths changed.
    /// </summary>
    [Description("Event raised when MaxColumnWidths changed.")]
    public event EventHandler MaxColumnWidthsChanged;
    #endregion
    #region Private data members.
    /// <summary>
    /// <see cref="MaxColumnWidths"/>
    /// </summary>
    string _maxColumnWidths;
    #endregion
  }
}
