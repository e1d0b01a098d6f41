namespace Jalvador.DrivesLib.Properties
{
    /// <summary>
    /// The names and descriptions of the parameters 039 describes itself (the test moves'), looked up as
    /// "Str_Pn000_Name"; where Parameters.resx gives none, the parameter's own name is shown.
    /// </summary>
    public class Parameters
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal Parameters()
        {
        }

        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("Jalvador.DrivesLib.Properties.Parameters", typeof(Parameters).Assembly);
                }
                return resourceMan;
            }
        }
    }
}
