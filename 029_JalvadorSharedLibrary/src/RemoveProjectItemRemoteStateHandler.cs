namespace Jalvador.SharedLibrary
{
  /// <summary>
  /// Signature of a method that is invoked when a <see cref="ProjectItem"/> has
  /// a remote shadow. The handler can do house keeping such as removing active
  /// breakpoints before deleting or resetting the remote item. That way these
  /// controllers remain in a clean state.
  /// </summary>
  /// <param name="sender"></param>
  /// <param name="p"></param>
  public delegate void RemoveProjectItemRemoteStateHandler(object sender, IProjectItemRemoteState p);
}
