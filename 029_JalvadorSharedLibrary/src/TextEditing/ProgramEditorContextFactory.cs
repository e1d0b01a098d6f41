namespace Jalvador.SharedLibrary.TextEditing
{
  using System;
  using System.Collections.Generic;

  using Jalvador.SharedLibrary.Properties;

  /// <summary>
  /// Provides a factory to create specialized program editor context objects.
  /// </summary>
  public class ProgramEditorContextFactory
  {
    /// <summary>
    /// Association between item descriptors and context creators.
    /// </summary>
    private static Dictionary<IProjectItemDescriptor, Func<ProgramEditor, IProgramEditorContext>> _creators =
      new Dictionary<IProjectItemDescriptor, Func<ProgramEditor, IProgramEditorContext>>();

    /// <summary>
    /// Assigns a creator to an item descriptor.
    /// </summary>
    /// <param name="itemDescriptor">The item descriptor to assign the creator to.</param>
    /// <param name="creator">The method that can be called to create a specialized program editor context object.</param>
    public static void AssignCreator(IProjectItemDescriptor itemDescriptor, Func<ProgramEditor, IProgramEditorContext> creator)
    {
      // The registry is static and process wide, so one creator per descriptor holds for every
      // editor.
      if (itemDescriptor == null)
      {
        throw new ArgumentNullException("itemDescriptor");
      }

      if (creator == null)
      {
        throw new ArgumentNullException("creator");
      }

      // Registering the same descriptor twice throws instead of replacing the creator, so
      // registration must happen exactly once per descriptor.
      if (_creators.ContainsKey(itemDescriptor))
      {
        throw new ArgumentException(Localizable.StrItemDescriptorAlreadyHasProgramEditorContextAssigned, "itemDescriptor");
      }

      _creators[itemDescriptor] = creator;
    }

    /// <summary>
    /// Creates a program editor context.
    /// </summary>
    /// <param name="itemDescriptor">The descriptor used to look up a creator method in a dictionary.</param>
    /// <returns>A program editor context that will be set to the program editor as its context, or null if no creator method is found.</returns>
    public static IProgramEditorContext CreateContext(IProjectItemDescriptor itemDescriptor, ProgramEditor editor)
    {
      // Throwing here rather than returning null keeps null meaning only "no creator is
      // registered".
      if (itemDescriptor == null)
      {
        throw new ArgumentNullException("itemDescriptor");
      }

      Func<ProgramEditor, IProgramEditorContext> creatorMethod;

      if (_creators.TryGetValue(itemDescriptor, out creatorMethod))
      {
        // The creator gets the editor as passed, including null; the factory does no further
        // checks.
        return creatorMethod(editor);
      }

      return null;
    }
  }
}
