namespace Jalvador.HMIComponents.Editor
{
    /// <summary>
    /// Another name (Aka) under which a group shows a member's property (FullName, e.g.
    /// "Button1.Text").
    /// </summary>
    public class PropertyAlias
    {
        public PropertyAlias(string fullName, string aka)
        {
            FullName = fullName;
            Aka = aka;
        }

        public string FullName { get; private set; }

        public string Aka { get; private set; }
    }
}
