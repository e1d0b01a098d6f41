namespace Jalvador.TGDLib
{
    /// <summary>
    /// Implemented by data that refers to controls by name, so a rename can be carried into it.
    /// </summary>
    public interface INameChangeDependant
    {
        /// <summary>
        /// If a name change would impact this behaviour return true
        /// </summary>
        bool ApplyControlNameChange(string oldName, string newName);
    }
}
