using System;
using System.Linq;
using System.Windows;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.MotionPerfect
{
  /// <summary>
  /// Represents the item group that holds the robot programs and robot libraries of the robot project.
  /// It cannot be deleted and is always sorted first.
  /// </summary>
  public class ItemGroupRobotPrograms : ItemGroupNormal
  {
    #region Constants
    /// <summary>
    /// GUID used to identify the robot programs item group which can be stored as an attached object for 
    /// projectless situations.
    /// </summary>
    public const string ROBOT_PROGRAMS_GROUP_ID = "5888AAC2-AA0A-4259-B826-0E99306F148C";
    #endregion

    #region Static members

    /// <summary>
    /// Registers the item group factory for this type
    /// </summary>
    public static void Register()
    {
      // Register the factory objects
      ItemGroupFactoryRegistry.RegisterFactory(string.Empty, "RobotProject", Factory);
      // Both factories use the same "RobotProject" key that the Type property returns.
      ItemGroupUIFactoryRegistry.RegisterFactory(string.Empty, "RobotProject", UIFactory);
      // Register which DragDrop subtypes are supported
      DragDropManager.AddDragDropMapping(typeof(ItemGroupRobotPrograms), typeof(RobotProgram));
      // Only robot programs and robot libraries get a drag-drop mapping to this group.
      DragDropManager.AddDragDropMapping(typeof(ItemGroupRobotPrograms), typeof(RobotLibrary));
    }
    #endregion

    #region Instance Members
    #region Fields
    /// <summary>
    /// This is here so we can cache the decorated display name since its used a lot in showing the item group in the tree.
    /// </summary>
    private string _decoratedDisplayName;

    #endregion

    #region Public Properties
    /// <summary>
    /// Gets the type name of the item group.
    /// </summary>
    public override string Type
    {
      get
      {
        return "RobotProject";
      }
    }

    /// <summary>
    /// Gets the sort id we use to ensure the robot program group is first.
    /// </summary>
    public override int SortId
    {
      get
      {
        // Lower than any non-negative sort id, which keeps this group ahead of them.
        return -1;
      }
    }

    /// <summary>
    /// The robot programs group cannot be deleted.
    /// </summary>
    public override bool CanBeDeleted
    {
      get
      {
        return false;
      }
    }

    /// <summary>
    /// Gets or sets the display name of the item group.
    /// </summary>
    public override string DisplayName
    {
      get
      {
        return base.DisplayName;
      }
      set
      {
        // The decorated name is rebuilt only when the name changes. A null or empty name gives the
        // bare robot project label; "Cell1" gives the label followed by "Cell1" in quotes.
        if (base.DisplayName != value)
        {
          _decoratedDisplayName = string.IsNullOrEmpty(value) ? Localizable.StrUserRobotProject : string.Format("{0} \"{1}\"", Localizable.StrUserRobotProject, value);
        }
        base.DisplayName = value;
      }
    }

    /// <summary>
    /// Gets the decorated display name which includes the robot project text as a prefix.
    /// </summary>
    public override string DecoratedDisplayName
    {
      get
      {
        // Assigned only by the DisplayName setter, so this is null until that setter has changed
        // the name.
        return _decoratedDisplayName;
      }
    }

    /// <summary>
    /// Renames the robot project
    /// </summary>
    public void Rename(string newName)
    {
      // Rename both properties
      Controller controller = MPSingletons.Controller as Controller;
      // Without a controller of the concrete Controller type, only the group's own name changes.
      if (controller != null)
      {
        controller.RobotProjectName = newName;
      }
      DisplayName = newName;
    }

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the ItemGroupRobotPrograms class.
    /// </summary>
    /// <param name="displayName">The name.</param>
    /// <param name="project">The project</param>
    private ItemGroupRobotPrograms(string displayName, IGroupManager project)
      : base(ROBOT_PROGRAMS_GROUP_ID, displayName, project)
    {
    }
    #endregion

    #region Methods

    /// <summary>
    /// Indicates whether or not this item is applicable to the specified controller
    /// </summary>
    /// <param name="controller">The controller setting. Can be null.</param>
    /// <param name="errorMessage">An error message to display</param>
    /// <returns>
    /// True if supported, otherwise false.
    /// </returns>
    public override bool IsSupportedBy(IController controller, out string errorMessage)
    {
      errorMessage = String.Empty;
      // Any controller, including null, is accepted.
      return true;
    }

    /// <summary>
    /// Gets a value indicating if this type of item can be added to this group. 
    /// </summary>
    /// <param name="descriptor">The descriptor of the item to check</param>
    /// <returns>True if the group supports this type of object.</returns>
    /// <remarks>
    /// Item groups that perform specific actions based on the items they contain, could use this method to ensure
    /// that the item contained in it is one that can be supported.  
    /// <para/>
    /// This will be verified when an item is dropped into the tree, but in addition it also can be used
    /// to prevent undesired objects from being created inside the group. 
    /// </remarks>
    public override bool SupportsItemsOfType(IProjectItemDescriptor descriptor)
    {
      // Only descriptors in the robot program list may be created in or dropped onto this group.
      return UserRobotProjectManager.RobotProgramDescriptors.Contains(descriptor);
    }
    #endregion

    #region Static Methods
    /// <summary>
    /// Used in either project or non-project mode to return an existing (or potentially create a new
    /// instance of the class) so that it can be added to an item group or manage separately depending
    /// on the application state.
    /// </summary>
    /// <param name="project">The project instance.</param>
    /// <param name="controller">The controller isntance.</param>
    /// <param name="name">The name of the robot project.</param>
    /// <returns>An instance of the robot programs item group.</returns>
    public static ItemGroupRobotPrograms GetOrCreate(IProject project, IController controller, string name)
    {
      // A project without a group list yields null, so callers must handle a null result.
      if (project != null && project.Groups == null)
      {
        // This should not happen.
        return null;
      }

      // Null is treated as empty, so it never replaces an existing name below.
      name = name ?? string.Empty;

      ItemGroupRobotPrograms group = null;
      if (project != null)
      {
        // Looked up by the fixed id, so repeated calls for one project return the same group
        // instead of adding another.
        group = project.Groups.FirstOrDefault(g => g.Id == ROBOT_PROGRAMS_GROUP_ID) as ItemGroupRobotPrograms;
        if (group == null)
        {
          group = new ItemGroupRobotPrograms(name, project) { DisplayName = name } as ItemGroupRobotPrograms;
          project.AddGroup(group);
        }
      }
      else
      {
        // No project - store/retrieve attached object from controller
        group = controller.GetAttachedObject(ROBOT_PROGRAMS_GROUP_ID) as ItemGroupRobotPrograms;
        if (group == null)
        {
          // The controller serves as the group manager in this mode.
          group = new ItemGroupRobotPrograms(name, controller);
          controller.SetAttachedObject(ROBOT_PROGRAMS_GROUP_ID, group);
        }
      }

      // A non-empty name renames a group found above. An empty name keeps that group's current
      // name.
      if (!string.IsNullOrEmpty(name))
      {
        group.DisplayName = name;
      }

      return group;
    }
    #endregion

    #region IItemGroupFactory
    /// <summary>
    /// Gets a singleton factory that can be used to create instances of this object.
    /// </summary>
    public static readonly IItemGroupFactory Factory = new ItemGroupFactoryImpl((id, name, project, controller) =>
      ItemGroupRobotPrograms.GetOrCreate(project, controller, name));
    #endregion

    #region IItemGroupUIFactory

    /// <summary>
    /// Gets a singleton factory that can be used to create default UI for this object.
    /// </summary>
    public static readonly IItemGroupUIFactory UIFactory = new ItemGroupUIFactoryImpl(
      (menu, group, relativeToGroup, window) => { return ProgramTreeCommands.Instance.SyncModeItemGroupRobotProjectContextMenu; },
      (window, group) => { return false; },
      string.Empty,
      Jalvador.SharedLibrary.Themes.IconSet.RobotPrograms);
    #endregion

    #endregion
  }
}
