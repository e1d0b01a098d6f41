namespace Jalvador.HMIComponents
{
  public interface INameChangeDependant
  {
    /// <summary>
    /// Lets an object update stored control names when a control is renamed.
    /// </summary>
    bool ApplyControlNameChange(string oldName, string newName);
  }
}
